/*
 * Builds the settings for creating an event from an optional external booking and a stored
 * template, and later submits the user's final choices to the timing service. Initialize loads
 * tracks, race classes, championships, the promoter and the booking, then overlays template values
 * through SetValuesFromTemplate, SetClassFromTemplate and SetTrackFromTemplate, and only after
 * that derives the panel visibility flags. CreateEvent copies the chosen class settings onto the
 * booking's first class group or onto the template, then sends the request. Resume rebuilds the
 * template arguments and reloads a cached import. All remote work goes through the one injected
 * client; failures loading templates, promoters or events throw, while tracks, classes and
 * championships fall back to empty arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Core.Enums;
using ObriNoService.Contracts;
using ObriNoService.Contracts.Command;
using ObriNoService.Contracts.Command.Import;
using ObriNoService.Contracts.Dto;
using ObriNoService.Contracts.Dto.Import;
using ObriNoService.Contracts.Dto.Template;
using EventTemplateArgs = ObriNoService.Contracts.Dto.Template.EventTemplateArgs;

namespace ObriNoService.Client.Services.Import
{
    public class GeneralEventImportService
    {
        private readonly ITimingServiceClient _timingServiceClient;

        public GeneralEventImportService(ITimingServiceClient timingServiceClient)
        {
            _timingServiceClient = timingServiceClient;
        }

        /// <summary>
        /// Mutates both the template and the booking's class groupings in place, then returns the
        /// service's success flag, new event id and error text without throwing on failure.
        /// </summary>
        public async Task<(bool, int, string)> CreateEvent(EventTemplateArgs template,
            ImportEventDetailsInfo? booking,
            string eventName,
            int trackId,
            bool importDrivers,
            int? champRoundNumber,
            int numberOfCompetitors,
            IEnumerable<ClassSetting> classSettings,
            IEnumerable<CompetitorGroupTemplateInfo> competitorGroups)
        {
            template.TrackId = trackId;

            // Class choices go onto the booking only when there is a booking, drivers are imported
            // and at least one class group exists, and only the first group is touched; otherwise
            // they are written to the template as id lists.
            if (booking != null && importDrivers && booking.ClassGroups.Length > 0)
            {
                if (booking.ClassGroups[0].ClassGrouping.Length > 0)
                {
                    foreach (var group in booking.ClassGroups[0].ClassGrouping)
                    {
                        // Groupings are matched to settings by Id, which SetClassFromTemplate
                        // copies from each grouping; unmatched groupings keep their values, and if
                        // two settings share an Id the first wins.
                        var classSetting = classSettings.FirstOrDefault(x => x.Id == group.Id);
                        if (classSetting != null)
                        {
                            group.RaceClassId = classSetting.RaceClassId;
                            group.ChampionshipId = classSetting.ChampionshipId;
                            group.SubClass = classSetting.SubClass;
                        }
                    }
                }
                else
                {
                    // With no existing groupings, one grouping is built per class setting; group
                    // names, codes and Ids from the settings are not carried over.
                    booking.ClassGroups[0].ClassGrouping = classSettings.Select(cs => new GroupedClassInfo
                    {
                        RaceClassId = cs.RaceClassId,
                        ChampionshipId = cs.ChampionshipId,
                        SubClass = cs.SubClass
                    }).ToArray();
                }
            }
            else
            {
                // Settings without a race class are dropped, and championship ids of zero or less
                // are dropped. For example, ChampionshipIds 0, 5, 5 yield [5, 5]; duplicates are
                // kept.
                template.RaceClassIds = classSettings.Where(cs => cs.RaceClassId.HasValue).Select(cs => cs.RaceClassId!.Value).ToArray();
                template.ChampionshipIds = classSettings.Where(cs => cs.ChampionshipId > 0).Select(cs => cs.ChampionshipId).ToArray();
            }

            template.ChampRound = champRoundNumber;
            template.NumberOfCompetitors = numberOfCompetitors;
            template.CompetitorGroups = competitorGroups.ToArray();
            
            var response = await _timingServiceClient.CreateEvent(eventName, template, booking);

            return (response.Success, response.NewEventId, response.Error);
        }

        /// <summary>
        /// When no template matches templateId, the first tuple item is null. Templates are fetched
        /// before the cached event, so a template load failure throws before the import cache is
        /// read.
        /// </summary>
        public async Task<(EventTemplateArgs, ImportEventDetailsInfo)> Resume(int promoterId, int templateId, Guid importId, KartAssignmentType defaultKartAssignmentType)
        {
            var templates = await _timingServiceClient.GetEventTemplates();
            if (!templates.Success)
            {
                throw new Exception(templates.Error);
            }

            var template = templates.Templates.FirstOrDefault(t => t.Id == templateId);
            
            EventTemplateArgs? templateArgs = null;
            if (template != null)
            {
                var templateParams = TemplateParser.DeserializeTemplateParameters(template.TemplateParameters);
                var parsed = TemplateParser.ParseTemplate(template.Id, template.Name, templateParams, defaultKartAssignmentType);
                templateArgs = parsed.TemplateArgs;
            }

            var loadEvent = await _timingServiceClient.Import.LoadCachedEvent(promoterId, importId);

            if (!loadEvent.Success)
            {
                throw new Exception(loadEvent.Error);
            }
            
            return (templateArgs!, loadEvent.Event);
        }
        
        /// <summary>
        /// When no template has this id, the other overload receives id 0 and null name and
        /// parameters, so no template values are applied.
        /// </summary>
        public async Task<GeneralEventSettings> Initialize(string externalEventBookingId, int? promoterId, DateTime externalEventDate, int templateId)
        {
            var templates = await _timingServiceClient.GetEventTemplates();
            if (!templates.Success)
            {
                throw new Exception("Error loading template - " + templates.Error);
            }

            var template = templates.Templates.FirstOrDefault(t => t.Id == templateId);
            
            return await Initialize(externalEventBookingId, promoterId, externalEventDate, template?.Id ?? 0, template?.Name, template?.TemplateParameters);
        }

        /// <summary>
        /// The order matters: the reference data and booking must exist before the template
        /// overlay, and the visibility flags below read the class rows that the overlay may
        /// replace.
        /// </summary>
        public async Task<GeneralEventSettings> Initialize(string externalEventBookingId, int? promoterId, DateTime externalEventDate, int templateId, string? templateName, string? template)
        {
            var tracksResponse = await _timingServiceClient.GetTracks();
            // A failed lookup here yields an empty list rather than an exception, so the settings
            // can still be built with nothing to choose from.
            var tracks = tracksResponse.Success ? tracksResponse.Tracks : Array.Empty<TrackInfo>();
            
            var classesResponse = await _timingServiceClient.GetRaceClasses();
            var classes = classesResponse.Success ? classesResponse.Classes : Array.Empty<RaceClassInfo>();

            var championships = await _timingServiceClient.GetChampionships();
            var champs = championships.Success ? championships.Championships : Array.Empty<ChampionshipInfo>();

            var promoter = await GetPromoter(promoterId);
            var defaultKartAssignmentType = promoter.DefaultKartAssignmentType;
            
            ImportEventDetailsInfo? booking = null;
            // A blank id or "0" means no booking; a null promoterId is sent as 0.
            if (!string.IsNullOrWhiteSpace(externalEventBookingId) && externalEventBookingId != "0")
            {
                var eventDetailsResponse = await _timingServiceClient.Import.LoadEvent(promoterId.GetValueOrDefault(), externalEventBookingId, externalEventDate);
                if (!eventDetailsResponse.Success)
                {
                    throw new Exception("Unable to load event details: " + eventDetailsResponse.Error);
                }

                booking = eventDetailsResponse.Event;
            }

            var bookedCompetitors = booking?.BookedCompetitors ?? 0;
            
            // The single blank class row is replaced only when the booking has groupings or there
            // is no booking, so a booking without groupings keeps this row.
            var settings = new GeneralEventSettings
            {
                TemplateId = templateId,
                ImportId = booking?.ImportId,
                PromoterId = promoter.PromoterId,
                EventName = "",
                Tracks = tracks,
                ClassSettings = new [] {new ClassSetting(Guid.Empty)
                {
                    RaceClassId = 0,
                    ChampionshipId = 0,
                    GroupName = "",
                    SubClass = "",
                    ClassCode = "",
                    NumberOfCompetitors = 0
                } },
                Classes = classes,
                Championships = champs,
                DefaultKartAssignmentType = defaultKartAssignmentType,
                NumberOfCompetitors = bookedCompetitors,
                Booking = booking,
            };

            if (template != null)
            {
                var templateParams = TemplateParser.DeserializeTemplateParameters(template);
                SetValuesFromTemplate(settings, templateId, templateName, templateParams, booking, promoter, tracks, classes, champs);
            }

            // Read after the template overlay so the flags below use the replaced rows.
            var classSettings = settings.ClassSettings;
            
            // A booking name overrides the template name and is always shown; otherwise the name
            // field is shown only when the template gave no name.
            if (!string.IsNullOrWhiteSpace(booking?.EventName))
            {
                settings.EventName = booking.EventName;
                settings.ShowName = true;
            }
            else
            {
                settings.ShowName = string.IsNullOrWhiteSpace(settings.EventName);
            }
            
            // These flags are OR-ed with any value the template set, so they can only be switched
            // on here. ShowSubClass depends on any known class having subclasses, whether or not
            // it is selected.
            settings.ShowGroup = settings.ShowGroup || classSettings.Any(x => !string.IsNullOrWhiteSpace(x.GroupName));
            settings.ShowSubClass = settings.ShowSubClass || classes.Any(c => c.SubClasses != null && c.SubClasses.Length > 0);
            settings.IsChampEvent = settings.IsChampEvent || classes.Any(c => c.IsChampClass && classSettings.Any(cs => cs.RaceClassId == c.RaceClassId));
            settings.ShowChampsPanel = settings.ShowChampsPanel || settings.IsChampEvent;
            settings.ShowChamp = settings.ShowChamp || settings.IsChampEvent;
            // For example, the blank row has RaceClassId 0, so when no known class has id 0 the
            // race classes panel is shown.
            settings.ShowRaceClassesPanel = settings.ShowRaceClassesPanel
                                            || classSettings.Any(x => classes.All(c => c.RaceClassId != x.RaceClassId)) // Does our template contain classes that are not among the known race classes?
                                            || settings.IsChampEvent
                                            || (booking != null && (booking.ClassGroups.Length > 1 || booking.ClassGroups.Any(g => g.ClassGrouping.Length > 0)));

            // Competitor groups come only from the template; without any, the list is set to empty
            // and the panel is hidden.
            if (settings.Template.CompetitorGroups is {Length: > 0})
            {
                settings.ShowCompetitorGroups = true;
                settings.CompetitorGroups = settings.Template.CompetitorGroups;
            }
            else
            {
                settings.ShowCompetitorGroups = false;
                settings.CompetitorGroups = [];
            }
            

            return settings;
        }

        /// <summary>
        /// Looks for an exact promoter id match first and falls back to the promoter marked
        /// IsDefault, so an unknown id also falls back silently; with neither it throws.
        /// </summary>
        private async Task<PromoterListInfo> GetPromoter(int? promoterId)
        {
            var promoters = await _timingServiceClient.GetPromoters();
            if (!promoters.Success)
            {
                throw new Exception("Unable to load promoters: " + promoters.Error);
            }

            var promoter = promoters.Promoters.FirstOrDefault(p => promoterId != null && p.PromoterId == promoterId )
                           ?? promoters.Promoters.FirstOrDefault(p => p.IsDefault);

            if (promoter == null)
            {
                throw new Exception($"Promoter {promoterId} not found and no default promoter");
            }

            return promoter;
        }

        /// <summary>
        /// Drivers are imported only when a booking exists. The template's event name set here can
        /// later be replaced by the booking's name in Initialize.
        /// </summary>
        private void SetValuesFromTemplate(GeneralEventSettings settings,
            int templateId,
            string templateName,
            ObriNoService.Contracts.EventTemplateArgs templateParams,
            ImportEventDetailsInfo? booking,
            PromoterListInfo promoter,
            TrackInfo[] tracks,
            RaceClassInfo[] classes,
            ChampionshipInfo[] champs)
        {
            var parsed = TemplateParser.ParseTemplate(templateId, templateName, templateParams,
                promoter.DefaultKartAssignmentType);
            var templateArgs = parsed.TemplateArgs;
            settings.Template = templateArgs;
            settings.ImportDrivers = booking != null && parsed.ImportDrivers;
            settings.EventName = templateArgs.EventName;
            settings.IsChampEvent = parsed.IsChampEvent;

            // A template without championship ids is treated as having none.
            SetClassFromTemplate(templateArgs.RaceClassIds, templateArgs.ChampionshipIds ?? [], booking, settings, classes,
                champs);

            SetTrackFromTemplate(templateArgs.TrackId, booking, tracks, settings);

            // settings.Template is this same object, so the promoter default replaces a None
            // assignment type in the stored settings too.
            if (templateArgs.KartAssignmentType == KartAssignmentType.None)
            {
                templateArgs.KartAssignmentType = promoter.DefaultKartAssignmentType;
            }

            // The template's competitor count replaces the booked count that Initialize set.
            if (parsed.CreateKarts)
            {
                settings.ShowNumberOfCompetitorsPanel = true;
                settings.NumberOfCompetitors = templateArgs.NumberOfCompetitors;
            }
        }

        /// <summary>
        /// Chooses the class rows in one of three cases: booking groupings, the template's class
        /// ids when there is no booking, or the existing rows for a booking without groupings. The
        /// race classes panel is always shown, and the championships panel is shown when any known
        /// class is a championship class.
        /// </summary>
        private void SetClassFromTemplate(int[] classIds,
            int[] championshipIds,
            ImportEventDetailsInfo? booking,
            GeneralEventSettings settings,
            RaceClassInfo[] classes,
            ChampionshipInfo[] champs)
        {
            var classSettings = settings.ClassSettings;
            settings.ShowRaceClassesPanel = true;
            settings.ShowChampsPanel = classes.Any(c => c.IsChampClass);

            if (booking != null && booking.ClassGroups.Length > 0 && booking.ClassGroups[0].ClassGrouping.Length > 0)
            {
                // The default is the first known class id, or 0 when there are no classes;
                // groupings without a race class take it. Each row keeps the grouping Id that
                // CreateEvent later matches on.
                var defaultClassId = classes.Select(c => c.RaceClassId).FirstOrDefault();
                classSettings = booking.ClassGroups[0].ClassGrouping.Select(c => new ClassSetting(c.Id)
                {
                    RaceClassId = c.RaceClassId ?? defaultClassId,
                    GroupName = c.ClassName,
                    ClassCode = c.ClassCode,
                    NumberOfCompetitors = c.NumberOfCompetitors,
                }).ToArray();
            }
            else if (booking == null)
            {
                // Template ids are mapped in order to known classes, and unknown ids are dropped.
                // For example, classIds [3, 9] with only class 3 known, and championship 10 for
                // class 3 listed in championshipIds, give one row with RaceClassId 3 and
                // ChampionshipId 10; without a match ChampionshipId is 0.
                classSettings = (classIds ?? Enumerable.Empty<int>()).Select(clsId => classes.FirstOrDefault(c => c.RaceClassId == clsId))
                    .Where(c => c != null).Select(c => new ClassSetting(Guid.Empty)
                    {
                        GroupName = c.Name,
                        ClassCode = c.Code,
                        RaceClassId =  c.RaceClassId,
                        SubClass = "",
                        NumberOfCompetitors = 0,
                        ChampionshipId =  champs.Where(ch =>
                            ch.RaceClass.RaceClassId == c.RaceClassId && championshipIds.Contains(ch.ChampionshipId))
                            .Select(ch => ch.ChampionshipId).FirstOrDefault(),
                    }).ToArray();

                if (classSettings.Length == 0)
                {
                    // Keeps at least one row when no template class was recognised.
                    classSettings = new ClassSetting[1] {new ClassSetting(Guid.Empty)};
                }
            }

            settings.ClassSettings = classSettings;
        }

        /// <summary>
        /// The booking's track comes first, then the template's track, then the only track if there
        /// is exactly one. An id missing from tracks resolves to 0.
        /// </summary>
        private void SetTrackFromTemplate(int trackId, ImportEventDetailsInfo? booking, TrackInfo[] tracks, GeneralEventSettings settings)
        {
            if (booking?.TrackId > 0)
            {
                settings.TrackId = tracks.Where(x => x.TrackId == booking.TrackId).Select(t => t.TrackId).FirstOrDefault();
            }
            else if (trackId > 0)
            {
                settings.TrackId = tracks.Where(x => x.TrackId == trackId).Select(t => t.TrackId).FirstOrDefault();
            }
            else if (tracks.Length == 1)
            {
                settings.TrackId = tracks[0].TrackId;
            }

            // Computed before the fallback, so the panel is shown whenever no track was picked
            // automatically. For example, booking track 7 with tracks [2, 5] gives 0, the panel is
            // shown, and track 2 is preselected.
            settings.ShowTracksPanel = settings.TrackId == 0;

            if (settings.TrackId == 0)
            {
                settings.TrackId = tracks.Select(t => t.TrackId).FirstOrDefault();
            }
        }
    }
}
