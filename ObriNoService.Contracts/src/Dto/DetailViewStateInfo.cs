/*
 * Bit flags for the detail view, combined with bitwise OR. For example, Enabled with
 * UpdateOnSectorPassings gives 1 | 4 = 5, and no member is named for zero.
 */
using System;

namespace ObriNoService.Contracts.Dto
{
    [Flags]
    public enum DetailViewStateInfo : int
    {
        Enabled = 1,
        DefaultTimingView = 2,
        UpdateOnSectorPassings = 4
    }
}
