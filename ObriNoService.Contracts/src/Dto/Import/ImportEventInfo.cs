/*
 * Summary of an external event that can be imported, plus the state of the event created from it.
 * It carries external identifiers, date, name and circuit, and the event types involved. It also
 * holds import state and timestamps, status, and publishing and transponder options.
 */
using System;
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Import
{
    public class ImportEventInfo
    {
        public string ExternalId { get; set; }
		public string ExternalRef { get; set; }
		public string Key { get; set; }
		public DateTime DateTime { get; set; }
		public string Name { get; set; }
		public string Circuit { get; set; }
		public string TemplateName { get; set; }
		public EventType ImportEventType { get; set; }
		/// <summary>
		/// Unlike ImportEventType, this type is nullable, so it may be unset.
		/// </summary>
		public EventType? CreatedEventType { get; set; }
		public ImportEventType BookedEventType { get; set; }
		public bool HasBeenImported { get; set; }
		public int EventId { get; set; }
		public DateTime EventCreationDateTime { get; set; }
		public int CompetitorCount { get; set; }
		/// <summary>
		/// Last import and actual start times are nullable, while EventId and EventCreationDateTime
		/// always carry a value.
		/// </summary>
		public DateTime? LastImportDateTime { get; set; }
		public DateTime? ActualStartTime { get; set; }
		public EventStatus Status { get; set; }
		public bool UseTxMap { get; set; }
		public bool RetainKartAcrossSessions { get; set; }
		public bool PublishResults { get; set; }
		public string ResultsEventCode { get; set; }
		public bool ShowInWebsiteEventList { get; set; }
		public bool IsOwnerDriver { get; set; }
	}
}
