/*
 * Settings for one timing loop: type, sequence, name, owning decoder and its connection details,
 * and a disabled flag. It also holds the channel names for two photocells, a manual trigger and
 * time sync.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Decoder
{
    public class LoopSettingsInfo
    {
        public int LoopId { get; set; }
		public LoopType LoopType { get; set; }
		public int Sequence { get; set; }
		public string Name { get; set; }
		public int DecoderId { get; set; }
		public string DecoderConnectionDetails { get; set; }
		public bool Disabled { get; set; }
		public string Photocell1Channel { get; set; }
		public string Photocell2Channel { get; set; }
		public string ManTriggerChannel { get; set; }
		public string TimeSyncChannel { get; set; }
	}
}
