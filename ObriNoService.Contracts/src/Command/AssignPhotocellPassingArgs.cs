/*
 * Request to give the passing named by AuxInputId, a long, to a race competitor in a session; the
 * reply holds only common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class AssignPhotocellPassingArgs : CommandArgsBase<AssignPhotocellPassingArgs.Response>
    {
        public static readonly string Command = "ASGNPCEL";

        public int SessionId { get; set; }

        public long AuxInputId { get; set; }

        public int RaceCompetitorId { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
