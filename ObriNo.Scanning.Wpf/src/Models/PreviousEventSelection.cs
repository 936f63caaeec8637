using System.ComponentModel;

namespace ObriNo.Scanning.Wpf.Models
{
    public enum PreviousEventSelection
    {
        /// <summary>
        /// The previously entered event.
        /// </summary>
        [Description("Previously entered event")]
        PreviouslyEnteredEvent
    }
}
