/*
 * Grand prix knockout settings. Quarter finals, semi finals and finals each get a count, a
 * per-session maximum and a duration string. The settings also include how the final grid is
 * calculated and shared session settings.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Import
{
    public class GrandPrixFinalSettings
    {
        public int NumberOfQuarterFinals { get; set; }
		public int MaxPerQuarterFinal { get; set; }
		public string QuarterFinalDuration { get; set; }
		public int NumberOfSemiFinals { get; set; }
		public int MaxPerSemiFinal { get; set; }
		public string SemiFinalDuration { get; set; }
		public int NumberOfFinals { get; set; }
		public int MaxPerFinal { get; set; }
		public string FinalDuration { get; set; }
		public GrandPrixGridCalculationType FinalGridCalculationType { get; set; }
		public SessionSettingsInfo Settings { get; set; }
	}
}
