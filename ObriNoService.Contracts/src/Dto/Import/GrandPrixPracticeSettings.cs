/*
 * Practice settings: a practice type code, a per-session maximum and session settings.
 */
namespace ObriNoService.Contracts.Dto.Import
{
    public class GrandPrixPracticeSettings
    {
        public int PracticeType { get; set; }
		public int MaxPerPractice { get; set; }
		public SessionSettingsInfo Settings { get; set; }
	}
}
