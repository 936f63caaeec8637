/*
 * Request arguments for ADDCOMP, which adds a competitor to a race class at an event. Only EventId
 * and RaceClassId are required value types; nearly every other field is nullable or a reference,
 * so a caller can send just the values it has. The nested response returns the command identifier
 * with nullable event and race competitor ids.
 */
using ObriNoService.Contracts.Command;

namespace ObriNoService.Contracts.Command
{
    public class AddCompetitorArgs : CommandArgsBase<AddCompetitorArgs.Response>
	{
		public static readonly string Command = "ADDCOMP";
		public int EventId { get; set; }
		public int RaceClassId { get; set; }
		/// <summary>
		/// Both competitor ids are nullable, so a request may carry either one, both or neither.
		/// </summary>
		public int? CompetitorId { get; set; }
		public int? EventCompetitorId { get; set; }
		public string CompetitorName { get; set; }
		public bool? HideOnResults { get; set; }
		public string ResultsNickname { get; set; }
		public string CompetitorNumber { get; set; }
		public string SubClass { get; set; }
		public int? SessionId { get; set; }
		public int? KartId { get; set; }
		/// <summary>
		/// Personal and hire transponder numbers are separate optional fields.
		/// </summary>
		public int? PersonalTx { get; set; }
		public int? HireTx { get; set; }
		public bool? IsNovice { get; set; }
		public string TeamName { get; set; }
		public string[] TeamDrivers { get; set; }
		public string Chassis { get; set; }
		public string Engine { get; set; }
		public bool? IsMember { get; set; }
		public bool? IsLateEntry { get; set; }
		public short? RegistrationOrder { get; set; }
		public int? GroupId { get; set; }
		public string LicenseNumber { get; set; }
		public string ExternalId { get; set; }
		public bool? IsRacing { get; set; }
		public System.DateTime? MembershipStartDate { get; set; }
		public bool? IneligibleForChampPoints { get; set; }
		public bool? IneligibleForHeatPoints { get; set; }
		public bool? EligableForBonusPoints { get; set; }
		public string CountryCode { get; set; }
		/// <summary>
		/// Further transponders beyond the personal and hire ones, as an array of the shared DTO
		/// type.
		/// </summary>
		public ObriNoService.Contracts.Dto.AdditionalTransponderInfo[] AdditionalTransponders { get; set; }

		public class Response : CommandResponseBase
		{
			/// <summary>
			/// Returns the request's static Command value, so request and response share one
			/// identifier.
			/// </summary>
			public override string CommandId { get { return AddCompetitorArgs.Command; } }
			public int? EventCompetitorId { get; set; }
			public int? RaceCompetitorId { get; set; }
		}
	}
}
