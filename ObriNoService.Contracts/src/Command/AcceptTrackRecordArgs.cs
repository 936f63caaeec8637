/*
 * Request arguments for the ACPTTRKRCD command, naming a session and a race competitor; the nested
 * response reports that same command identifier.
 */
using ObriNoService.Contracts.Command;

namespace ObriNoService.Contracts.Command
{
    public class AcceptTrackRecordArgs : CommandArgsBase<AcceptTrackRecordArgs.Response>
	{
		public static readonly string Command = "ACPTTRKRCD";

		public int SessionId { get; set; }
		public int RaceCompetitorId { get; set; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AcceptTrackRecordArgs.Command; } }
		}
	}
}
