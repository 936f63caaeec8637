/*
 * Request to assign a kart, by id, to a race competitor in a session; the reply holds only common
 * status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class AssignKartArgs : CommandArgsBase<AssignKartArgs.Response>
    {
        public static readonly string Command = "ASGNKART";

        public int SessionId { get; set; }

        public int RaceCompetitorId { get; set; }

        public int KartId { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
