/*
 * Adds three competitor counts for an event to the inherited class id, code and name.
 */
namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class EventClassInfo : ClassInfo
    {
        public int CompetitorCount { get; set; }
        public int ScannedCompetitorCount { get; set; }
        public int ScCompetitorCount { get; set; }
    }
}
