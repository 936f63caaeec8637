/*
 * Per-session settings from a template: identity and type, print copy counts, scheduling offsets,
 * grouping, grid and points references, and links that sync grids or kart assignments with another
 * session named by text.
 */
using System;
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Template
{
    /// <summary>
    /// One session to create from a template.
    /// </summary>
    public class SessionTemplateInfo
    {
        public string Name { get; set; }
        public int SessionTypeId { get; set; }
        public string Duration { get; set; }
        /// <summary>
        /// Copy counts for result, grid and competitor result sheets, the same three counts that
        /// SessionSettingsInfo holds as print counts.
        /// </summary>
        public int ResultCopies { get; set; }
        public int GridCopies { get; set; }
        public int CompetitorResultCopies { get; set; }
        public bool SplitPointsByClass { get; set; }
        public bool SplitGridPointsByClass { get; set; }
        public bool SeparateResultsByClass { get; set; }
        /// <summary>
        /// Nullable time and day offsets; null leaves each one unset, and the two are held
        /// separately.
        /// </summary>
        public TimeSpan? StartTimeOffset { get; set; }
        public int? StartDayOffset { get; set; }
        public string CompetitorGroupCode { get; set; }
        public ChampionshipSessionType? ChampSessionTypeId { get; set; }
        public int? MinGroups { get; set; }
        public int? HeatGridNumber { get; set; }
        public int? TrackId { get; set; }
        public int? MinCompetitorsThreshold { get; set; }
        public bool HideUnknownTxpOnResult { get; set; }
        /// <summary>
        /// A nullable float, so sequence values need not be whole numbers.
        /// </summary>
        public float? Sequence { get; set; }
        public string Repecharge { get; set; }
        public int Promote { get; set; }
        /// <summary>
        /// A double, unlike the int Promote and Skip beside it, so a fractional value can be held.
        /// </summary>
        public double AutoQualifiers { get; set; }
        public int Skip { get; set; }
        public string GridKey { get; set; }
        public string Group { get; set; }
        public int[] PointsSchemeIds { get; set; }
        public int[] ChampPointsSchemeIds { get; set; }
        public SessionTemplateGrid Grid { get; set; }
        public string[] MergeGroups { get; set; }
        public bool AllCompetitors { get; set; }
        public bool AutoAssignTx { get; set; }
        public string SyncGridsWithSession { get; set; }
        public string SyncKartAssignmentsWithSession { get; set; }
    }
}
