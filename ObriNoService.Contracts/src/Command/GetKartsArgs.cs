/*
 * Kart list request with two boolean filters; the Response returns KartListInfo items under the
 * same GETKART code.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Lists the karts.
    /// </summary>
    public class GetKartsArgs : CommandArgsBase<GetKartsArgs.Response>
    {
        public static readonly string Command = "GETKART";

        public bool IncludeArchived { get; set; }

        /// <summary>
        /// Set independently of IncludeArchived; both are false unless the caller sets them.
        /// </summary>
        public bool AvailableOnly { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public KartListInfo[] Karts { get; set; }
        }
    }
}
