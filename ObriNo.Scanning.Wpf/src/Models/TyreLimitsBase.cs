/*
 * The tyre rule fields that TyreLimits, AppClassSettings and EventClassSettings inherit, so
 * app-wide, remembered per-class and per-event rules all keep the same set of columns.
 */
namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// Tyre rules: the flags, the warning thresholds and the per-championship maximums (0 is no
    /// limit).
    /// </summary>
    public class TyreLimitsBase
    {
        public bool RestrictTyres { get; set; }
        public bool RequireTyreType { get; set; }
        public bool RecordWetTyres { get; set; }
        public bool RecordPracticeTyres { get; set; }
        public int SlickTyreWarningThreshold { get; set; }
        public int WetTyreWarningThreshold { get; set; }
        public int PracticeTyreWarningThreshold { get; set; }
        /// <summary>
        /// Each maximum counts per championship and 0 means no limit, so any check against these
        /// must treat 0 as unlimited rather than as none allowed.
        /// </summary>
        public int MaxTyresPerChamp { get; set; }
        public int MaxFrontsPerChamp { get; set; }
        public int MaxRearsPerChamp { get; set; }
        public int MaxWetTyresPerChamp { get; set; }
        public int MaxWetFrontsPerChamp { get; set; }
        public int MaxWetRearsPerChamp { get; set; }
    }
}
