namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A session's result, one row per competitor.
    /// </summary>
    public class SessionResultInfo
    {
        public CompetitorResultInfo[] Result { get; set; }
    }
}
