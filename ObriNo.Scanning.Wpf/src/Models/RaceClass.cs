/*
 * A race class's id, short code and name; EventRaceClass adds per-event counts.
 */
namespace ObriNo.Scanning.Wpf.Models
{
    public class RaceClass
    {
        public int RaceClassId { get; set; }
        public string RaceClassCode { get; set; }
        public string RaceClassName { get; set; }
    }
}
