namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// A class with its counts of racing competitors at one event.
    /// </summary>
    public class EventRaceClass : RaceClass
    {
        public int CompetitorCount { get; set; }
        public int ScannedCompetitorCount { get; set; }
        public int ScCompetitorCount { get; set; }
    }
}
