/*
 * Which number is shown, the competitor's or the kart's; values start at 1.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum NumberDisplayMode
    {
        [Description("Owner-Driver")]
        Competitor = 1,

        [Description("Rental")]
        Kart = 2
    }
}
