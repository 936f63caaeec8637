/*
 * Request to copy a championship under a new name and code for a race class; the reply returns the
 * id of the new championship.
 */
namespace ObriNoService.Contracts.Command
{
    public class CopyChampionshipArgs : CommandArgsBase<CopyChampionshipArgs.Response>
    {
        public static readonly string Command = "COPYCHAMP";

        public int ChampionshipIdToCopy { get; set; }

        public int RaceClassId { get; set; }

        public string NewName { get; set; }

        public string ChampionshipCode { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public int NewChampionshipId { get; set; }
        }
    }
}
