/*
 * Request to complete an event by id, with a flag to force the decoder to stop; the reply holds
 * only common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class CompleteEventArgs : CommandArgsBase<CompleteEventArgs.Response>
    {
        public static readonly string Command = "CMPLTEVT";

        public int EventId { get; set; }

        public bool ForceStopDecoder { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
