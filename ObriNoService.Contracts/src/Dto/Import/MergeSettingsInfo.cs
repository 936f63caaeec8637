/*
 * Merge settings for an import: a merge type id, up to three tiebreak settings, grouping and
 * options. They also include sessions to count, championship points and a split-by-class flag.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Import
{
    public class MergeSettingsInfo
    {
        public int MergeTypeId { get; set; }
		public MergeTiebreakSettingInfo MergeTiebreak { get; set; }
		public MergeTiebreakSettingInfo MergeTiebreak2 { get; set; }
		public MergeTiebreakSettingInfo MergeTiebreak3 { get; set; }
		public MergeGrouping MergeOn { get; set; }
		public MergeOptions MergeOption { get; set; }
		public int SessionsToCount { get; set; }
		public int[] ChampPoints { get; set; }
		public bool SplitByClass { get; set; }
	}
}
