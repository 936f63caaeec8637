/*
 * Request with one archive filter, false unless set; the Response returns TrackInfo items and
 * echoes GETTRK as its CommandId.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Lists the tracks.
    /// </summary>
    public class GetTracksArgs : CommandArgsBase<GetTracksArgs.Response>
    {
        public static readonly string Command = "GETTRK";

        public bool IncludeArchived { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public TrackInfo[] Tracks { get; set; }
        }
    }
}
