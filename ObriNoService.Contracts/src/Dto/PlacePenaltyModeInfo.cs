/*
 * Place penalty modes, each with a Description attribute that holds its display text.
 * NoRestriction is zero and so the default.
 */
using System.ComponentModel;

namespace ObriNoService.Contracts.Dto
{
    public enum PlacePenaltyModeInfo
    {
        [Description("No restriction")]
        NoRestriction = 0,

        [Description("Classify before non starters")]
        InFrontOfNonStarters = 1,

        [Description("Classify before non finishers")]
        InFrontOfNonFinishers = 2
    }
}
