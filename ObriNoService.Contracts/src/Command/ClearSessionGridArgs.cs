/*
 * Request carrying only a session id for clearing that session's grid; the reply holds only common
 * status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class ClearSessionGridArgs : CommandArgsBase<ClearSessionGridArgs.Response>
    {
        public static readonly string Command = "CLRSESGRD";

        public int SessionId { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
