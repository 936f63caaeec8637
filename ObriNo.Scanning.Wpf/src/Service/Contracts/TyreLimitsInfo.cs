#region


#endregion

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    /// <summary>
    /// Warning thresholds and per-championship maximums are stored separately for slick, wet and
    /// practice tyres.
    /// </summary>
    public class TyreLimitsInfo
    {
        public bool RestrictTyres { get; set; }

        public bool RequireTyreType { get; set; }

        public int SlickTyreWarningThreshold { get; set; }

        public int WetTyreWarningThreshold { get; set; }

        public int PracticeTyreWarningThreshold { get; set; }

        /// <summary>
        ///     Champ - and Practice
        /// </summary>
        public bool RecordWetTyres { get; set; }

        /// <summary>
        ///     Champ only
        /// </summary>
        public bool RecordPracticeTyres { get; set; }

        public int MaxFrontsPerChamp { get; set; }

        public int MaxRearsPerChamp { get; set; }

        public int MaxTyresPerChamp { get; set; }

        public int MaxWetFrontsPerChamp { get; set; }

        public int MaxWetRearsPerChamp { get; set; }

        public int MaxWetTyresPerChamp { get; set; }

        /// <summary>
        ///     Also used in awkward situations where we are not using the member list, over riding settings that are not applicable
        ///     for non-members
        /// </summary>
        public bool MemberOnlyLimits { get; set; }
    }
}
