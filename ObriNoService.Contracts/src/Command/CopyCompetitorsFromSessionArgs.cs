/*
 * Request to copy competitors from one session of an event to another, named by source and target
 * ids; the reply holds only status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class CopyCompetitorsFromSessionArgs : CommandArgsBase<CopyCompetitorsFromSessionArgs.Response>
    {
        public static readonly string Command = "CPYSESCMPS";

        public int EventId { get; set; }

        public int SourceSessionId { get; set; }

        public int TargetSessionId { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
