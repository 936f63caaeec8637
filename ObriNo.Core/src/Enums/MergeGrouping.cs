/*
 * Merge grouping by competitor or by team; values start at 1, so zero is unnamed.
 */
namespace ObriNo.Core.Enums
{
    public enum MergeGrouping
    {
        Competitor = 1,
        Team = 2
    }
}
