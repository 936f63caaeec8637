/*
 * Import defaults: a default class format, class formats keyed by string, heat settings and track
 * defaults.
 */
using System.Collections.Generic;

namespace ObriNoService.Contracts.Dto.Import
{
    public class ImportDefaultInfo
    {
        public ImportFormatInfo DefaultClassFormat { get; set; }
		public Dictionary<string, ImportFormatInfo> ClassFormats { get; set; }
		public Heatsettings HeatSettings { get; set; }
		public ImportTrackDefaults TrackDefaults { get; set; }
	}
}
