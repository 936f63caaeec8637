/*
 * Request carrying only a session id for the all-finished command; its reply adds nothing to the
 * common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class AllCompetitorsFinishedArgs : CommandArgsBase<AllCompetitorsFinishedArgs.Response>
    {
        public static readonly string Command = "ALLFIN";

        public int SessionId { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
