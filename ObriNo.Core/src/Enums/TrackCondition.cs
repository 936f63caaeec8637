/*
 * Track surface conditions; only NotSet and DryLine carry a Description label.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum TrackCondition
    {
        [Description("Not set")]
        NotSet = 0,
        Dry = 1,
        [Description("Dry line")]
        DryLine = 2,
        Wet = 3,
        Damp = 4
    }
}
