/*
 * Request arguments for ADDCOMTOSES, giving an event, a session and an array of event competitor
 * ids to add to it; the response returns only the command identifier.
 */
using ObriNoService.Contracts.Command;

namespace ObriNoService.Contracts.Command
{
    public class AddCompetitorsToSessionArgs : CommandArgsBase<AddCompetitorsToSessionArgs.Response>
	{
		public static readonly string Command = "ADDCOMTOSES";
		public int EventId { get; set; }
		public int SessionId { get; set; }
		public int[] EventCompetitorIds { set; get; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AddCompetitorsToSessionArgs.Command; } }
		}
	}
}
