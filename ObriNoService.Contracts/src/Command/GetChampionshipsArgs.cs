/*
 * Parameterless request: the Command code alone asks for the list, and the Response returns
 * ChampionshipInfo items, each naming its race class, under the same code.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Lists the championships.
    /// </summary>
    public class GetChampionshipsArgs : CommandArgsBase<GetChampionshipsArgs.Response>
    {
        public static readonly string Command = "GETCHMP";

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public ChampionshipInfo[] Championships { get; set; }
        }
    }
}
