/*
 * Point scheme kinds, each with a Description attribute that holds its display text. Standard is
 * zero, and the by-sub-class variants sit at 1, 4 and 5 rather than next to their base kinds.
 */
using System.ComponentModel;

namespace ObriNoService.Contracts.Dto
{
    public enum PointSchemeTypeInfo
    {
        [Description("Standard")]
        Standard = 0,
        [Description("Split by sub class")]
        SplitBySubClass = 1,
        [Description("Best lap in race")]
        BestLapInRace = 2,
        [Description("Grid position")]
        GridPosition = 3,
        [Description("Grid position (by sub class)")]
        GridPositionBySubClass = 4,
        [Description("Best lap in race (by sub class)")]
        BestLapInRaceBySubClass = 5,
    }
}
