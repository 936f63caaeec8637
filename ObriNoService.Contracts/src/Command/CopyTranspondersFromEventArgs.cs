/*
 * Request to copy transponders from one event to another for the listed championship ids; the
 * reply holds only common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class CopyTranspondersFromEventArgs : CommandArgsBase<CopyTranspondersFromEventArgs.Response>
    {
        public static readonly string Command = "COPTXPSFRMEVT";
        
        public int OriginalEventId { get; set; }
        public int TargetEventId { get; set; }
        public int[] ChampionshipIds  { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
