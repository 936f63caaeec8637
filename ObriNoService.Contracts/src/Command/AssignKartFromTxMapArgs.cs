/*
 * Like the assignment by kart id, but here the kart is named by its number as a string; the reply
 * holds only common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class AssignKartFromTxMapArgs : CommandArgsBase<AssignKartFromTxMapArgs.Response>
    {
        public static readonly string Command = "ASGNTXMAPKART";

        public int SessionId { get; set; }

        public int RaceCompetitorId { get; set; }

        public string KartNumber { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
