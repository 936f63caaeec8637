/*
 * Request arguments for ADDECTOQ, naming an event, an event competitor and a booked session; the
 * nested response carries only the command identifier.
 */
namespace ObriNoService.Contracts.Command
{
    public class AddCompetitorToQueueArgs : CommandArgsBase<AddCompetitorToQueueArgs.Response>
	{
		public static readonly string Command = "ADDECTOQ";
		public int EventId { get; set; }
		public int EventCompetitorId { get; set; }
		public int BookedSessionId { get; set; }

		public class Response : CommandResponseBase
		{
			public override string CommandId { get { return AddCompetitorToQueueArgs.Command; } }
		}
	}
}
