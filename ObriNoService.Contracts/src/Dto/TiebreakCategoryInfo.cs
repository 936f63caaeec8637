/*
 * Tiebreak categories, with None as zero and so the default.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum TiebreakCategoryInfo
    {
        None = 0,
        Laptime = 1,
        Points = 2
    }
}
