/*
 * Request carrying an event id, a championship id, a first transponder number, a list of missing
 * numbers and an allocation type; the reply holds only the common status fields.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class AllocateTranspondersArgs : CommandArgsBase<AllocateTranspondersArgs.Response>
    {
        public static readonly string Command = "ALOCTXPS";
        
        public int EventId { get; set; }
        public int ChampionshipId { get; set; }
        public int FirstTransponderNumber { get; set; }
        public int[] MissingTransponderNumbers { get; set; }
        public AllocationTypeInfo AllocationType { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
