/*
 * Import track defaults: an enable flag, an optional default track id and track ids keyed by
 * string.
 */
using System.Collections.Generic;

namespace ObriNoService.Contracts.Dto.Import
{
    public class ImportTrackDefaults
    {
        public bool Enabled { get; set; }
		public int? DefaultTrackId { get; set; }
		public Dictionary<string, int> ClassDefaultTracks { get; set; }
	}
}
