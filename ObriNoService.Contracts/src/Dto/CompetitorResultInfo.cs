namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// One competitor's row in a session result.
    /// </summary>
    public class CompetitorResultInfo
    {
        public int RaceCompetitorId { get; set; }
        public string CompetitorNumber { get; set; }
        public string CompetitorName { get; set; }
        public string CompetitorClass { get; set; }
        public bool IsKartCompetitor { get; set; }
        public string KartNumber { get; set; }
    }
}
