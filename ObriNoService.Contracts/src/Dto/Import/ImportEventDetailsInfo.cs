/*
 * Details of an event being imported, keyed by an import GUID. They cover name, date and start
 * time of day, track, and booked and registered counts. They also hold web publishing options, an
 * emergency practice count, class groups and warning messages.
 */
using System;

namespace ObriNoService.Contracts.Dto.Import
{
    public class ImportEventDetailsInfo
    {
        public Guid ImportId { get; set; }
		public string EventName { get; set; }
		public DateTime EventDate { get; set; }
		public TimeSpan StartTime { get; set; }
		public int TrackId { get; set; }
		public int BookedCompetitors { get; set; }
		public int RegisteredCompetitors { get; set; }
		public bool PublishResultsToWeb { get; set; }
		public string ResultsEventCode { get; set; }
		public int NumberOfEmergencyPracticeSessions { get; set; }
		public RaceClassGroupInfo[] ClassGroups { get; set; }
		public string[] Warnings { get; set; }
		public bool EnableClassTrackSelection { get; set; }
	}
}
