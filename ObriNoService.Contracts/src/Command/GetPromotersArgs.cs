/*
 * Parameterless request returning PromoterListInfo items, each with its default kart assignment
 * type and a flag marking the default promoter; the Response echoes GETPRM.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Lists the promoters.
    /// </summary>
    public class GetPromotersArgs : CommandArgsBase<GetPromotersArgs.Response>
    {
        public static readonly string Command = "GETPRM";

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public PromoterListInfo[] Promoters { get; set; }
        }
    }
}
