/*
 * Request carrying only a session id for cancelling its chequered flag; the reply holds only
 * common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class CancelChequeredFlagArgs : CommandArgsBase<CancelChequeredFlagArgs.Response>
    {
        public static readonly string Command = "CANCQDFLG";

        public int SessionId { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
