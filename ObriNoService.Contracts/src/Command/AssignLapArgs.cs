/*
 * Request to assign one lap passing, by long id, to a race competitor in a session; the reply
 * holds only common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class AssignLapArgs : CommandArgsBase<AssignLapArgs.Response>
    {
        public static readonly string Command = "ASGNLAP";

        public int SessionId { get; set; }

        public long LapPassingId { get; set; }

        public int RaceCompetitorId { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
