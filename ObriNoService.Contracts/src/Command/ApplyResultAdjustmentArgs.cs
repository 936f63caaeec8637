/*
 * Request to adjust one race competitor's result in a session, covering position, laps, times,
 * points and starter or finisher status, plus four flags; the reply holds only common status
 * fields.
 */
using ObriNo.Core.Model;

namespace ObriNoService.Contracts.Command
{
    public class ApplyResultAdjustmentArgs : CommandArgsBase<ApplyResultAdjustmentArgs.Response>
    {
        public static readonly string Command = "ADJREST";

        public int SessionId { get; set; }

        public int RaceCompetitorId { get; set; }

        /// <summary>
        /// The Adjusted values are nullable, so any one of them can be left unset, while the four
        /// flags below are plain bools that default to false.
        /// </summary>
        public short? AdjustedPosition { get; set; }

        public short? AdjustedLaps { get; set; }

        public TimeStamp? AdjustedRaceTime { get; set; }

        public TimeStamp? AdjustedBestLapTime { get; set; }

        public TimeStamp? AdjustedSecondBestLapTime { get; set; }

        public double? AdjustedHeatPoints { get; set; }

        public double? AdjustedChampPoints { get; set; }

        public bool MustCountHeatPoints { get; set; }

        public bool MustCountChampPoints { get; set; }

        public bool IneligibleForChampPoints { get; set; }

        public bool IneligibleForHeatPoints { get; set; }

        public bool? AdjustedStarter { get; set; }

        public bool? AdjustedFinisher { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
