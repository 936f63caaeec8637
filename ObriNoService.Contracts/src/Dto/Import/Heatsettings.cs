/*
 * Heat and finals settings for an import. These include grid and championship points arrays for
 * heats and each final level, duration strings, and C and B final thresholds. They also cover
 * auto-qualifier and promotion counts, per-class duration overrides, and optional merge settings.
 */
using System.Collections.Generic;

namespace ObriNoService.Contracts.Dto.Import
{
    public class Heatsettings
    {
        public int[] HeatGridPoints { get; set; }
		/// <summary>
		/// Each points group has its own split-by-class flag, and the C, B and A final championship
		/// points share one flag.
		/// </summary>
		public bool SplitHeatGridPointsByClass { get; set; }
		public int FinalsGridTiebreak { get; set; }
		public int FinalsGridType { get; set; }
		public int[] HeatChampPoints { get; set; }
		public bool SplitHeatChampPointsByClass { get; set; }
		public int[] CFinalChampPoints { get; set; }
		public int[] BFinalChampPoints { get; set; }
		public int[] AFinalChampPoints { get; set; }
		public bool SplitFinalChampPointsByClass { get; set; }
		public string PracticeDuration { get; set; }
		public string HeatDuration { get; set; }
		public string BFinalDuration { get; set; }
		public string CFinalDuration { get; set; }
		public string FinalDuration { get; set; }
		public int GroupPracticeThreshold { get; set; }
		public string MultiGroupDefault { get; set; }
		public int CFinalThreshold { get; set; }
		public int BFinalThreshold { get; set; }
		public int AFinalAutoQualifiers { get; set; }
		public int BFinalAutoQualifiers { get; set; }
		public int NumberToPromoteFromB { get; set; }
		public int NumberToPromoteFromC { get; set; }
		/// <summary>
		/// Maps a string key to a DurationSettingsInfo, which has the same five duration fields
		/// this class holds at top level.
		/// </summary>
		public Dictionary<string, DurationSettingsInfo> ClassOverrides { get; set; }
		public bool CreateResultMerge { get; set; }
		public MergeSettingsInfo MergeSettings { get; set; }
		public bool AutoPrintResults { get; set; }
		public int HeatsPerDriver { get; set; }
	}
}
