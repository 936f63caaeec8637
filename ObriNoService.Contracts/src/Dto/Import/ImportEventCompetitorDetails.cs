using System;

namespace ObriNoService.Contracts.Dto.Import
{
    /// <summary>
    /// An entrant as read from the booking source before it is matched to a timing competitor.
    /// </summary>
    public class ImportEventCompetitorDetails
    {
        public string ExternalId { get; set; }
		public string CustomerId { get; set; } //who the competitor is registered to
		public bool IsCareOf { get; set; } // true if a parent is registering for a child
		/// <summary>
		/// The existing comment ends mid-sentence; these ids are matched as well as CustomerId.
		/// </summary>
		public string[] MergedFromCustomerIds { get; set; } //alternative cutomerids that.
		public int PrivenexId { get; set; } //PrivenexId (0) if this is a new competitor
		public string Name { get; set; }
		public string ResultsNickname { get; set; }
		public bool HideOnResults { get; set; }
		public bool Unregistered { get; set; }
		public string Number { get; set; }
		public string ExternalClassId { get; set; }
		public string ClassCode { get; set; }
		public bool SignedOn { get; set; }
		public string SubClass { get; set; }
		public string CompetitorGroupCode { get; set; }
		public string TeamName { get; set; }
		public string ImageUri { get; set; }
		/// <summary>
		/// Short and nullable: an entrant with no value has no registration order.
		/// </summary>
		public short? RegistrationOrder { get; set; }
		public bool? IsNovice { get; set; }
		public string LicenseNumber { get; set; }
		/// <summary>
		/// A personal transponder, kept apart from HireTransponder.
		/// </summary>
		public int? TransponderNumber { get; set; }
		public int? HireTransponder { get; set; }
		public bool IsLateEntry { get; set; }
		public bool IsClubMember { get; set; }
		public DateTime? MembershipStartDate { get; set; }
		public string CountryCode { get; set; }
		public string Chassis { get; set; }
		public string Engine { get; set; }
		public ImportTeamDriverDetails[] TeamDriverNames { get; set; }
		public bool EmailResults { get; set; }
		public bool PrintLaptimes { get; set; }
		public DateTimeOffset? LastChanged { get; set; } //Datetime of latest change if we know it.
		/// <summary>
		/// Compared with ImportCompetitorChange.NewBookingHash to tell whether the booking changed.
		/// </summary>
		public int BookingHash { get; set; }
	}
}
