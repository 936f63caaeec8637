namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// A class's settings at one event.
    /// </summary>
    public class EventClassSettings : TyreLimitsBase
    {
        public int EventClassSettingsId { get; set; }
        public int EventId { get; set; }
        public int RaceClassId { get; set; }
        public bool IsRacing { get; set; }
        public int? RestrictionGroupId { get; set; }
    }
}
