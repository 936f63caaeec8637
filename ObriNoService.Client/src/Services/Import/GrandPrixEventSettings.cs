using System.Collections.Generic;
using ObriNoService.Contracts.Dto;
using ObriNoService.Contracts.Dto.Import;

namespace ObriNoService.Client.Services.Import
{
    /// <summary>
    /// GrandPrixEventCoreSettings plus the lists to pick from, the loaded booking and an error
    /// to show, as GrandPrixEventImportService.Initialize fills them.
    /// </summary>
    public class GrandPrixEventSettings : GrandPrixEventCoreSettings
    {
        public List<TrackInfo> Tracks { get; set; } = new List<TrackInfo>();
        public List<RaceClassInfo> Classes { get; set; } = new List<RaceClassInfo>();
        public List<PointSchemeInfo> HeatPoints { get; set; } = new List<PointSchemeInfo>();
        public bool ShowClassSelection { get; set; }
        public ImportEventDetailsInfo? Booking { get; set; }
        public string? Error { get; set; }
    }
}
