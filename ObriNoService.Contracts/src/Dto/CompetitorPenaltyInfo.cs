namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A penalty as stored against a competitor.
    /// </summary>
    public class CompetitorPenaltyInfo
    {
    }
}
