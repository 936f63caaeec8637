/*
 * Request with one archive filter, false unless set; the Response returns RaceClassInfo items,
 * each with its sub classes and championship flag, echoing GETCLS as CommandId.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Lists the race classes.
    /// </summary>
    public class GetRaceClassesArgs : CommandArgsBase<GetRaceClassesArgs.Response>
    {
        public static readonly string Command = "GETCLS";

        public bool IncludeArchived { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public RaceClassInfo[] Classes { get; set; }
        }
    }
}
