/*
 * Grid ordering choices with display labels. None, zero, has no label, and the last two both use
 * best-in-session times.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum GridOption
    {
        None = 0,

        [Description("Overall Best")]
        OverallBest = 1,

        [Description("Best in session - fastest session")]
        BestInSessionBestSessionFirst = 2,

        [Description("Best in session - fastest in row")]
        BestInSessionBestByPosition = 3,
    }
}
