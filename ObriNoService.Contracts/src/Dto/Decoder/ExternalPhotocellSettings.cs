/*
 * Settings for an external photocell: its type, connection type and string, and whether its start
 * signal starts the clock.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Decoder
{
    public class ExternalPhotocellSettings
    {
        public ExternalPhotocellType Type { get; set; }
		public PhotocellConnectionType ConnectionType { get; set; }
		public string ConnectionString { get; set; }
		public bool AutoStartClockOnPhotocellStart { get; set; }
	}
}
