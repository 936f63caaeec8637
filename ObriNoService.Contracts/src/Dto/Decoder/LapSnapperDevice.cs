/*
 * Identifies one device by IP address and device id strings.
 */
namespace ObriNoService.Contracts.Dto.Decoder
{
    public class LapSnapperDevice
    {
        public string IpAddress { get; set; }
		public string DeviceId { get; set; }
	}
}
