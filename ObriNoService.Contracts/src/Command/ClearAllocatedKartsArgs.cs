/*
 * Request to clear kart allocations in a session of an event for the listed race competitor ids;
 * the reply holds only common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class ClearAllocatedKartsArgs : CommandArgsBase<ClearAllocatedKartsArgs.Response>
    {
        public static readonly string Command = "CLRALOCKTS";

        public int EventId { get; set; }

        public int SessionId { get; set; }

        public int[] RaceCompetitorIds { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
