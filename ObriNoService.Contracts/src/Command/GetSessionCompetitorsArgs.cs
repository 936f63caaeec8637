/*
 * Request scoped to one session by id; the Response returns SessionCompetitorInfo items, each with
 * number, name, class code and kart details, under GETSESCOMP.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Lists the competitors entered in a session.
    /// </summary>
    public class GetSessionCompetitorsArgs : CommandArgsBase<GetSessionCompetitorsArgs.Response>
    {
        public static readonly string Command = "GETSESCOMP";

        public int SessionId { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public SessionCompetitorInfo[] SessionCompetitors { get; set; }
        }
    }
}
