/*
 * Request to assign a transponder number to an event competitor in a session, with a
 * UseForRestOfevent flag; the reply holds only common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class AssignTransponderArgs : CommandArgsBase<AssignTransponderArgs.Response>
    {
        public static readonly string Command = "ASGNTX";

        public int SessionId { get; set; }

        public int Transponder { get; set; }

        public int EventCompetitorId { get; set; }

        public bool UseForRestOfevent { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
