/*
 * External photocell models; None is the zero default and has no label.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum ExternalPhotocellType
    {
        None = 0,

        [Description("Microgate REI2")]
        MicrogateREI2 = 1
    }
}
