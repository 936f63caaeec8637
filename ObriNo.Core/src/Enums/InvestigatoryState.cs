/*
 * Stages of investigation, each with a display label. Unknown is zero and is labelled "Not set".
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum InvestigatoryState
    {
        [Description("Not set")]
        Unknown = 0,

        [Description("Clear - no investigations")]
        ClearNoInvestigations = 1,

        [Description("On hold")]
        OnHold = 2,

        /// <summary>
        /// Values 3 to 5 are the concluded states, moving from no action, to penalties issued, to
        /// penalties applied.
        /// </summary>
        [Description("Clear - No further action")]
        InvestigationsConcludedNoAction = 3,

        [Description("All penalties issued")]
        InvestigationsConcludedPenalties = 4,

        [Description("All penalties applied")]
        InvestigationsConcludedPenaltiesApplied = 5
    }
}
