/*
 * Request carrying an event, an event competitor and a double leaderboard adjustment; the reply
 * holds only the common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class ApplyLeaderboardAdjustmentArgs : CommandArgsBase<ApplyLeaderboardAdjustmentArgs.Response>
    {
        public static readonly string Command = "ADJLDBD";

        public int EventId { get; set; }

        public int EventCompetitorId { get; set; }

        public double Adjustment { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
