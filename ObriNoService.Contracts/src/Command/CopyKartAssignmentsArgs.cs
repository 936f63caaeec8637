/*
 * Request to copy kart assignments into a session from another one, with a flag for using the
 * transponder map; the reply holds only status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class CopyKartAssignmentsArgs : CommandArgsBase<CopyKartAssignmentsArgs.Response>
    {
        public static readonly string Command = "CPYKRTASMTS";

        public int SessionId { get; set; }

        public int FromSessionId { get; set; }

        public bool UseTransponderMap { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
