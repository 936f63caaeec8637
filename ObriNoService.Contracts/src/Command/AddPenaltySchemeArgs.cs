/*
 * Request and reply for adding a penalty scheme: the request carries one PenaltySchemeInfo, and
 * the nested Response returns both the new id and the scheme.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class AddPenaltySchemeArgs : CommandArgsBase<AddPenaltySchemeArgs.Response>
    {
        public static readonly string Command = "ADDPENSCHMS";

        public PenaltySchemeInfo PenaltyScheme { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public int NewPenaltySchemeId { get; set; }

            public PenaltySchemeInfo NewPenaltyScheme { get; set; }
        }
    }
}
