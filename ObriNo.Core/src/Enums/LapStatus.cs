/*
 * Lap states stored in one byte, each with a short letter code as its Description. Ignored and
 * AutoIgnored both use "D", so the code cannot tell them apart. Names and values match
 * PassingStatus one for one.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum LapStatus : byte
    {
        [Description("?")]
        NotSet = 0,

        [Description("F")]
        WarmUp = 1,

        [Description("L")]
        Race = 2,

        [Description("S")]
        SlowDown = 3,

        [Description("D")]
        Ignored = 4,

        [Description("I")]
        CompetitorIgnored = 5,

        [Description("R")]
        RedFlagRollback = 6,

        [Description("FR")]
        RedFlagFormation = 7,

        [Description("D")]
        AutoIgnored = 8
    }
}
