/*
 * Request for creating a track with its code, name, length, grid type, start-line flags, minimum
 * lap time, map and flag points; the nested Response returns the new track id.
 */
using ObriNo.Core.Model;

namespace ObriNoService.Contracts.Command
{
    public class AddTrackArgs : CommandArgsBase<AddTrackArgs.Response>
    {
        public static readonly string Command = "ADDTRK";

        public string TrackCode { get; set; }

        public string TrackName { get; set; }

        public int TrackLength { get; set; }

        public string GridType { get; set; }

        public bool ShortcutOnFirstLap { get; set; }

        public bool StartLineAfterLoop { get; set; }

        /// <summary>
        /// Nullable TimeStamp, so the minimum lap time may be left out.
        /// </summary>
        public TimeStamp? MinimumLaptime { get; set; }

        public string CircuitMap { get; set; }

        public Dto.TrackFlagPointInfo[] FlagPoints { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public int TrackId { get; set; }        
        }
    }
}
