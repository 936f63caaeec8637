namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A tiebreak that can be chosen for a grid.
    /// </summary>
    public class GridTiebreakInfo
    {
    }
}
