/*
 * Request with a single filter flag, left false unless set; the Response returns PointSchemeInfo
 * items and echoes GETPTS as its CommandId.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Lists the point schemes.
    /// </summary>
    public class GetPointSchemesArgs : CommandArgsBase<GetPointSchemesArgs.Response>
    {
        public static readonly string Command = "GETPTS";

        public bool IncludeArchived { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public PointSchemeInfo[] PointSchemes { get; set; }
        }
    }
}
