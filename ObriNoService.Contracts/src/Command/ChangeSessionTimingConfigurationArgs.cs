/*
 * Request carrying timing settings: an optional track id, a clock start mode, an optional minimum
 * lap time and an optional start lap number, with no session id among them.
 */
using ObriNo.Core.Enums;
using ObriNo.Core.Model;

namespace ObriNoService.Contracts.Command
{
    public class ChangeSessionTimingConfigurationArgs : CommandArgsBase<ChangeSessionTimingConfigurationArgs.Response>
    {
        public static readonly string Command = "CHGSESTMGCFG";

        public int? TrackId { get; set; }

        public ClockStartMode ClockStartMode { get; set; }

        public TimeStamp? MinLaptime { get; set; }

        public int? StartLapNumber { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
