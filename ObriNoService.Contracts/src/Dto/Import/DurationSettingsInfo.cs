/*
 * Session durations held as strings for practice, heats, C and B finals and finals; Heatsettings
 * uses it for per-class overrides.
 */
namespace ObriNoService.Contracts.Dto.Import
{
    public class DurationSettingsInfo
    {
        public string PracticeDuration { get; set; }
		public string HeatDuration { get; set; }
		public string CFinalDuration { get; set; }
		public string BFinalDuration { get; set; }
		public string FinalDuration { get; set; }
	}
}
