/*
 * Request carrying an event id and a session id for the change-session command; its reply holds
 * only common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class ChangeSessionArgs : CommandArgsBase<ChangeSessionArgs.Response>
    {
        public static readonly string Command = "CHGSES";

        public int EventId { get; set; }

        public int SessionId { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
