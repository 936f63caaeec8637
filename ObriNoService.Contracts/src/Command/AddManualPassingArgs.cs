/*
 * Request arguments for ADDMANPAS, recording a manual passing in a session. Both competitor and
 * timestamp are nullable, so either may be omitted. The response returns the new passing id as a
 * long.
 */
using ObriNoService.Contracts.Command;
using ObriNo.Core.Model;

namespace ObriNoService.Contracts.Command
{
    public class AddManualPassingArgs : CommandArgsBase<AddManualPassingArgs.Response>
	{
		public static readonly string Command = "ADDMANPAS";

		public int SessionId { get; set; }
		public int? RaceCompetitorId { get; set; }
		public RawTimeStamp? TimeStamp { get; set; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AddManualPassingArgs.Command; } }

			public long NewPassingId { get; set; }
		}
	}
}
