/*
 * Request arguments for ADDCOMPPEN, applying a penalty of a given type and float value to a race
 * competitor in a session, with a championship flag and value. The response returns the created
 * penalty as a DTO.
 */
using ObriNoService.Contracts.Command;
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class AddPenaltyArgs : CommandArgsBase<AddPenaltyArgs.Response>
	{
		public static readonly string Command = "ADDCOMPPEN";

		public int SessionId { get; set; }
		public int RaceCompetitorId { get; set; }
		public PenaltyTypeInfo PenaltyType { get; set; }
		public float PenaltyValue { get; set; }
		public string Comment { get; set; }
		public bool ApplyToChamp { get; set; }
		public int ChampPenalty { get; set; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AddPenaltyArgs.Command; } }

			public CompetitorPenaltyInfo Penalty { get; set; }
		}
	}
}
