using System;
using ObriNo.Core.Enums;
using ObriNoService.Contracts.Dto;
using ObriNoService.Contracts.Dto.Import;
using ObriNoService.Contracts.Dto.Template;

namespace ObriNoService.Client.Services.Import
{
    /// <summary>
    /// What GeneralEventImportService.Initialize gathers for the event form: the lists to pick
    /// from, the values from the template and booking, and which panels to show.
    /// </summary>
    public class GeneralEventSettings
    {
        public int TemplateId { get; set; }
        public Guid? ImportId { get; set; }
        public int PromoterId { get; set; }
        public string EventName { get; set; } = "";
        public int TrackId { get; set; }
        public int NumberOfCompetitors { get; set; }
        public bool ImportDrivers { get; set; }
        public bool IsChampEvent { get; set; }
        public KartAssignmentType DefaultKartAssignmentType { get; set; }

        /// <summary>
        /// Starts as empty args, so an event without template text still has one to read.
        /// </summary>
        public EventTemplateArgs Template { get; set; } = new EventTemplateArgs();

        public ImportEventDetailsInfo? Booking { get; set; }
        public TrackInfo[] Tracks { get; set; } = [];
        public RaceClassInfo[] Classes { get; set; } = [];
        public ChampionshipInfo[] Championships { get; set; } = [];
        public ClassSetting[] ClassSettings { get; set; } = [];
        public CompetitorGroupTemplateInfo[] CompetitorGroups { get; set; } = [];

        public bool ShowName { get; set; }
        public bool ShowGroup { get; set; }
        public bool ShowSubClass { get; set; }
        public bool ShowChamp { get; set; }
        public bool ShowChampsPanel { get; set; }
        public bool ShowRaceClassesPanel { get; set; }
        public bool ShowTracksPanel { get; set; }
        public bool ShowNumberOfCompetitorsPanel { get; set; }
        public bool ShowCompetitorGroups { get; set; }
    }
}
