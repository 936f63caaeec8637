/*
 * One detected change to an imported competitor. It records the change type, the external and
 * internal ids involved, the original number and name, old and new values as strings, an
 * acceptance flag and a new booking hash.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Import
{
    public class ImportCompetitorChange
    {
        public ImportChangeType Type { get; set; }
		public string ExternalId { get; set; }
		public int EventCompetitorId { get; set; }
		public int CompetitorId { get; set; }
		public int RaceClassId { get; set; }
		public string RaceClassName { get; set; }
		public string OriginalNumber { get; set; }
		public string OriginalName { get; set; }
		public string OriginalValue { get; set; }
		public string NewValue { get; set; }
		public bool Acccepted { get; set; }
		public int NewBookingHash { get; set; }
	}
}
