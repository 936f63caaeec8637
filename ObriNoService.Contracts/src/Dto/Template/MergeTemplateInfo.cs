/*
 * Describes one merge of session scores: ids select the merge type and point schemes, flags
 * control splitting and publishing, and the tiebreaks sit in three numbered fields rather than an
 * array.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Template
{
    /// <summary>
    /// One merge to create from a template; up to three tiebreaks, applied in order.
    /// </summary>
    public class MergeTemplateInfo
    {
        public string Name { get; set; }
        public MergeGrouping MergeOn { get; set; }
        public MergeOptions MergeOption { get; set; }
        public int MergeTypeId { get; set; }
        public int ScoresToCount { get; set; }
        public bool SplitBySubClass { get; set; }
        public bool SplitByClass { get; set; }
        /// <summary>
        /// Nullable: null leaves the group count unset.
        /// </summary>
        public int? NumberOfGroups { get; set; }
        public MergeBreakdownOption BreakdownOption { get; set; }
        public bool PublishAsLeaderboard { get; set; }
        /// <summary>
        /// First tiebreak; MergeTiebreak2 and MergeTiebreak3 follow in that order, and each of them
        /// may be null as a reference type.
        /// </summary>
        public MergeTiebreakTemplateInfo MergeTiebreak { get; set; }
        public MergeTiebreakTemplateInfo MergeTiebreak2 { get; set; }
        public MergeTiebreakTemplateInfo MergeTiebreak3 { get; set; }
        public string[] GroupNames { get; set; }
        public int PointsSchemeId { get; set; }
        public int[] ChampPointsSchemeIds { get; set; }
        public string ChampSessionTypeCode { get; set; }
    }
}
