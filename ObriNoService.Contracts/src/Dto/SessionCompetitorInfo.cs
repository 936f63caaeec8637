namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A competitor entered in a session.
    /// </summary>
    public class SessionCompetitorInfo
    {
        public int RaceCompetitorId { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string ClassCode { get; set; }
        public bool IsKart { get; set; }
        public string KartNumber { get; set; }
    }
}
