/*
 * Builds the settings for a grand prix event import. It first fills lists and defaults from the
 * timing service client: tracks, race classes, point schemes, promoters and karts. It then
 * overlays values from an optional JSON template, and finally from an externally booked event.
 * Template and booking failures are written to settings.Error and are not thrown. A failed
 * template list lookup does throw. CreateEvent turns a filled-in core settings object into
 * practice, heat and final settings and asks the client to create the grand prix.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Core;
using ObriNo.Core.Enums;
using ObriNo.Core.Extensions;
using ObriNo.Core.Model;
using ObriNoService.Contracts.Dto;
using ObriNoService.Contracts.Dto.Import;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObriNoService.Client.Services.Import
{
    public class GrandPrixEventImportService
    {

        /// <summary>
        /// The only state, shared by every method; each call goes through this client.
        /// </summary>
        private readonly ITimingServiceClient _timingServiceClient;

        public GrandPrixEventImportService(ITimingServiceClient timingServiceClient)
        {
            _timingServiceClient = timingServiceClient;
        }

        /// <summary>
        /// Looks up the template by id and hands its parameter string to the string overload.
        /// </summary>
        public async Task<GrandPrixEventSettings> Initialize(string externalEventBookingId, int? promoterId,
            DateTime externalEventDate, int templateId)
        {

            var templateResult = await _timingServiceClient.GetEventTemplates();

            if (!templateResult.Success)
            {
                // Unlike the later steps, a failed template load throws instead of being stored in
                // settings.Error.
                throw new Exception($"Error loading template - {templateResult.Error}");
            }


            var template = templateResult.Templates.FirstOrDefault(t => t.Id == templateId);


            // An unknown templateId gives a null template here, so the overload skips the template
            // step and keeps only the defaults.
            return await Initialize(externalEventBookingId, promoterId, externalEventDate, template?.TemplateParameters);

        }

        public async Task<GrandPrixEventSettings> Initialize(string externalEventBookingId, int? promoterId,
            DateTime externalEventDate, string template)
        {
            // The lists start empty, so if a service call fails, the later FirstOrDefault
            // selections fall back to 0.
            var settings = new GrandPrixEventSettings();

            settings.Tracks = new List<TrackInfo>();
            settings.SelectedTrackId = 0;

            settings.Classes = new List<RaceClassInfo>();
            settings.SelectedClassId = 0;
            settings.ShowClassSelection = false;

            settings.HeatPoints = new List<PointSchemeInfo>();
            settings.SelectedHeatPointsId = 0;

            var tracksResult = await _timingServiceClient.GetTracks(false);
            if (tracksResult.Success)
            {
                settings.Tracks.AddRange(tracksResult.Tracks);

                // A track is auto-selected only when exactly one exists. Otherwise SelectedTrackId
                // stays 0 until the template or the booking sets it.
                if (settings.Tracks.Count == 1)
                {
                    settings.SelectedTrackId = settings.Tracks.Select(t => t.TrackId).First();
                }
            }

            var classesResult = await _timingServiceClient.GetRaceClasses(false);
            if (classesResult.Success)
            {
                settings.Classes.AddRange(classesResult.Classes);

                // Picks the first class. ShowClassSelection is turned on only when classes loaded,
                // and a matching template class turns it off again.
                settings.SelectedClassId =
                    settings.Classes.Select(c => c.RaceClassId).FirstOrDefault();

                settings.ShowClassSelection = true;
            }

            var pointSchemesResult = await _timingServiceClient.GetPointSchemes(false);
            if (pointSchemesResult.Success)
            {
                settings.HeatPoints.AddRange(pointSchemesResult.PointSchemes);
            }

            // If the point scheme call failed or returned none, this yields 0.
            settings.SelectedHeatPointsId =
                settings.HeatPoints.Select(p => p.PointSchemeId).FirstOrDefault();

            settings.EventName = "";
            settings.EventDate = DateTime.Today;
            // Only the time of day of the rounded current time is kept; the date comes from
            // EventDate.
            settings.EventStartTime = DateTime.Now.RoundUp(5).TimeOfDay;

            settings.NumberOfDrivers = 0;

            var promotersResult = await _timingServiceClient.GetPromoters();

            var defaultPromoter = promotersResult.Success
                ? promotersResult.Promoters.FirstOrDefault(p => p.IsDefault)
                : null;

            // With no default promoter, or a failed promoter call, SelectedKartAssignment keeps
            // whatever value the new settings object started with.
            if (defaultPromoter != null)
            {
                settings.SelectedKartAssignment = defaultPromoter.DefaultKartAssignmentType;
            }

            var kartsResult = await _timingServiceClient.GetKarts(false, false);

            // Kart numbers are shown only when the kart call succeeded and returned at least one
            // kart.
            settings.SelectedNumberDisplayOption = kartsResult.Success && kartsResult.Karts.Any()
                ? NumberDisplayMode.Kart
                : NumberDisplayMode.Competitor;

            // Print counts for result, grid and competitor sheets. A template with a heats or
            // finals section replaces them.
            settings.NumHeatResults = 1;
            settings.NumHeatCompetitorResults = 0;
            settings.NumHeatGrids = 0;
            settings.NumFinalResults = 1;
            settings.NumFinalGrids = 1;
            settings.NumFinalCompetitorResults = 1;

            settings.PublishResults = false;
            // Error is cleared here. A later failure overwrites an earlier message, so a booking
            // error replaces a template error.
            settings.Error = null;

            if (template != null)
            {

                try
                {
                    var converter = new ExpandoObjectConverter();

                    // The converter turns nested JSON objects into ExpandoObjects, so the
                    // practice, heats and finals sections can be read as dynamic objects too.
                    dynamic templateData = JsonConvert.DeserializeObject<ExpandoObject>(template, converter);

                    if (templateData != null)
                    {
                        // Helpers are set up on the object before any helper such as
                        // GetStringValue is called on it. The same is done for each nested
                        // section.
                        Dynamic.SetupHelpers(templateData);

                        SetValuesFromTemplate(templateData, settings);
                    }
                }
                catch (Exception ex)
                {
                    // This catch covers JSON parsing; SetValuesFromTemplate catches its own
                    // errors.
                    settings.Error = $"Unable to prcess template. Error {ex.Message}";
                }
            }


            settings.ExternalEventBookingId = externalEventBookingId;
            settings.Booking = null;

            // A blank id or "0" means no booking, so Booking stays null and the template or
            // default values stand.
            if (!string.IsNullOrWhiteSpace(externalEventBookingId) &&
                externalEventBookingId != "0")
            {
                try
                {
                    // A missing promoterId is sent as 0.
                    var loadEventResult = await _timingServiceClient.Import.LoadEvent(promoterId ?? 0, externalEventBookingId, externalEventDate);

                    if (loadEventResult.Success)
                    {
                        settings.Booking = loadEventResult.Event;
                        settings.EventImportId = loadEventResult.Event.ImportId;
                        settings.EventName = loadEventResult.Event.EventName;
                        settings.EventDate = loadEventResult.Event.EventDate;
                        settings.EventStartTime = loadEventResult.Event.StartTime;
                        settings.NumberOfDrivers = loadEventResult.Event.BookedCompetitors;

                        // Prefers the booked event's track and falls back to the first loaded
                        // track. With tracks [3, 7], booking track 7 gives 7 and booking track 9
                        // gives 3. This overrides any track chosen by the template.
                        settings.SelectedTrackId = settings.Tracks.Where(t => t.TrackId == loadEventResult.Event.TrackId)
                            .Concat(settings.Tracks.Take(1))
                            .Select(t => t.TrackId)
                            .FirstOrDefault();
                    }
                    else
                    {
                        // On failure the name, date, time and driver count keep their template or
                        // default values.
                        settings.Error = $"Error importing event - {loadEventResult.Error}";
                    }
                }
                catch (Exception ex)
                {
                    settings.Error = $"Error importing event - {ex.Message}";
                }
            }

            return settings;

        }


        /// <summary>
        /// Returns the client's success flag, new event id and error. Exceptions are folded into
        /// (false, 0, message).
        /// </summary>
        public async Task<(bool success, int eventId, string error)> CreateEvent(
            GrandPrixEventCoreSettings settings)
        {
            try
            {

                // An unset practice duration is sent as an empty string.
                var practiceSettings = new GrandPrixPracticeSettings
                {
                    MaxPerPractice = settings.MaxPerPractice,
                    Settings = new SessionSettingsInfo
                    {
                        Duration = settings.PracticeDuration?.EditValue ?? ""
                    }
                };


                var heatSettings = new GrandPrixHeatSettings
                {
                    MaxOnGrid = settings.MaxPerHeat,
                    HeatsPerDriver = settings.HeatsPerDriver,
                    HeatPointsId = settings.SelectedHeatPointsId,
                    Settings = new SessionSettingsInfo()
                    {
                        Duration = settings.HeatDuration.EditValue,
                        ResultSheetsToprint = settings.NumHeatResults,
                        GridSheetsToPrint = settings.NumHeatGrids,
                        CompetitorResultsToPrint = settings.NumHeatCompetitorResults
                    }
                };

                // A stage's duration is sent only when that stage has a count above 0. For
                // example, NumberOfSemiFinals 0 sends an empty SemiFinalDuration even if the
                // template set one.
                var finalSettings = new GrandPrixFinalSettings
                {
                    NumberOfQuarterFinals = settings.NumberOfQuarterFinals,
                    MaxPerQuarterFinal = settings.MaxPerQuarterFinal,
                    QuarterFinalDuration =
                        settings.NumberOfQuarterFinals > 0 ? settings.QuarterFinalDuration.EditValue : string.Empty,
                    NumberOfSemiFinals = settings.NumberOfSemiFinals,
                    MaxPerSemiFinal = settings.MaxPerSemiFinal,
                    SemiFinalDuration =
                        settings.NumberOfSemiFinals > 0 ? settings.SemiFinalDuration.EditValue : string.Empty,
                    NumberOfFinals = settings.NumberOfFinals,
                    MaxPerFinal = settings.MaxPerFinal,
                    FinalDuration = settings.NumberOfFinals > 0 ? settings.FinalDuration.EditValue : string.Empty,
                    FinalGridCalculationType = settings.FinalGridCalculationType,
                    Settings = new SessionSettingsInfo
                    {
                        ResultSheetsToprint = settings.NumFinalResults,
                        CompetitorResultsToPrint = settings.NumFinalCompetitorResults,
                        GridSheetsToPrint = settings.NumFinalGrids
                    }
                };

                // Takes the date at midnight and adds the start time, so a start time of 14:05
                // gives that day at 14:05.
                var eventStartDate = settings.EventDate.Date.Add(settings.EventStartTime);

                var createResult = await _timingServiceClient.CreateGrandPrix(
                    settings.EventName,
                    eventStartDate,
                    settings.SelectedTrackId,
                    settings.SelectedClassId,
                    settings.NumberOfDrivers,
                    settings.SelectedKartAssignment,
                    settings.UseSameKartForWholeEvent,
                    settings.SelectedNumberDisplayOption,
                    settings.UseTxMap,
                    practiceSettings,
                    heatSettings,
                    finalSettings,
                    settings.ExternalEventBookingId,
                    settings.EventImportId,
                    settings.PublishResults);

                return (createResult.Success, createResult.NewEventId, createResult.Error);
            }
            catch (Exception ex)
            {
                // No exception leaves this method; callers check the success flag.
                return (false, 0, ex.Message);
            }
        }


        /// <summary>
        /// Copies template values onto settings. Ids are accepted only when they match an item
        /// already loaded from the service.
        /// </summary>
        private void SetValuesFromTemplate(dynamic template, GrandPrixEventSettings settings)
        {
            if (template == null)
            {
                return;
            }


            try
            {
                // Assigned without a presence check, so the template always replaces the empty
                // default name with whatever GetStringValue returns.
                settings.EventName = template.GetStringValue("eventName");

                var trackId = template.GetIntValue("trackId");
                // A track id not among the loaded tracks leaves the current selection unchanged.
                var selectedTrack = settings.Tracks.FirstOrDefault(t => t.TrackId == trackId);

                if (selectedTrack != null)
                {
                    settings.SelectedTrackId = selectedTrack.TrackId;
                }


                dynamic kartAssignmentOption = template.GetByteValue("kartAssignment");
                // The value is dynamic, so IsDefined binds at runtime. Values outside the enum are
                // ignored rather than cast.
                if (KartAssignmentType.IsDefined(typeof(KartAssignmentType), kartAssignmentOption))
                {
                    settings.SelectedKartAssignment = (KartAssignmentType) kartAssignmentOption;
                }


                // Only a present classId that matches a loaded class is used. A match also hides
                // class selection, fixing the class.
                if (template.HasValue("classId"))
                {
                    var classId = template.GetIntValue("classId");

                    var matchingClass = settings.Classes.FirstOrDefault(c => c.RaceClassId == classId);

                    if (matchingClass != null)
                    {
                        settings.SelectedClassId = matchingClass.RaceClassId;
                        settings.ShowClassSelection = false;
                    }
                }


                // Same runtime check as kart assignment: an undefined mode keeps the kart-based or
                // competitor-based default.
                dynamic numberDisplayOption = template.GetIntValue("numberDisplayOption");
                if (NumberDisplayMode.IsDefined(typeof(NumberDisplayMode), numberDisplayOption))
                {
                    settings.SelectedNumberDisplayOption = (NumberDisplayMode) numberDisplayOption;
                }

                // Only a present key changes UseTxMap; otherwise the existing value stays.
                if (template.HasValue("useTxMap"))
                {
                    settings.UseTxMap = template.GetBoolValue("useTxMap");
                }

                // Combined with OR, so the template can turn this on but never turn it off.
                settings.UseSameKartForWholeEvent =
                    settings.UseSameKartForWholeEvent ||  template.GetBoolValue("useSameKart");


                if (template.HasValue("publish"))
                {
                    settings.PublishResults = template.GetBoolValue("publish");
                }


                // Each section is optional; a missing section leaves the defaults set in
                // Initialize.
                dynamic practice = template.GetValue("practice");
                if (practice != null)
                {
                    // The nested ExpandoObject needs its own helper setup before GetIntValue and
                    // GetDuration are called on it.
                    Dynamic.SetupHelpers(practice);

                    settings.MaxPerPractice = practice.GetIntValue("maxPerPractice");
                    settings.PracticeDuration = practice.GetDuration("duration", "5m");

                }


                dynamic heats = template.GetValue("heats");
                if (heats != null)
                {
                    Dynamic.SetupHelpers(heats);

                    settings.HeatsPerDriver = heats.GetIntValue("heatsPerDriver");
                    settings.MaxPerHeat = heats.GetIntValue("maxPerHeat");

                    var ptsId = heats.GetIntValue("pointsId");
                    // The heat point scheme changes only when the id matches a loaded scheme.
                    var selectedPoints = settings.HeatPoints.FirstOrDefault(x => x.PointSchemeId == ptsId);

                    if (selectedPoints != null)
                    {
                        settings.SelectedHeatPointsId = selectedPoints.PointSchemeId;
                    }


                    settings.HeatDuration = heats.GetDuration("duration", "5m");
                    // These replace the defaults of 1, 0 and 0 without checking that the keys
                    // exist.
                    settings.NumHeatResults = heats.GetIntValue("results");
                    settings.NumHeatCompetitorResults = heats.GetIntValue("competitorResults");
                    settings.NumHeatGrids = heats.GetIntValue("grids");
                }


                dynamic finals = template.GetValue("finals");
                if (finals != null)
                {
                    Dynamic.SetupHelpers(finals);

                    // Counts, sizes and durations for each final stage. CreateEvent later drops
                    // the duration of any stage whose count is 0.
                    settings.NumberOfQuarterFinals = finals.GetIntValue("numberOfQuarterFinals");
                    settings.MaxPerQuarterFinal = finals.GetIntValue("maxPerQuarterFinal");
                    settings.QuarterFinalDuration = finals.GetDuration("quarterFinalDuration", "5m");


                    settings.NumberOfSemiFinals = finals.GetIntValue("numberOfSemiFinals");
                    settings.MaxPerSemiFinal = finals.GetIntValue("maxPerSemiFinal");
                    settings.SemiFinalDuration = finals.GetDuration("semiFinalDuration", "5m");


                    settings.NumberOfFinals = finals.GetIntValue("numberOfFinals");
                    settings.MaxPerFinal = finals.GetIntValue("maxPerFinal");
                    settings.FinalDuration = finals.GetDuration("finalDuration", "5m");


                    // These replace the final print defaults of 1 each with whatever GetIntValue
                    // returns.
                    settings.NumFinalResults = finals.GetIntValue("results");
                    settings.NumFinalCompetitorResults = finals.GetIntValue("competitorResults");
                    settings.NumFinalGrids = finals.GetIntValue("grids");


                    dynamic finalGridCalculationType = finals.GetIntValue("finalGridCalculationType");
                    // Undefined grid calculation values are skipped, keeping the current type.
                    if (GrandPrixGridCalculationType.IsDefined(typeof(GrandPrixGridCalculationType), finalGridCalculationType))
                    {
                        settings.FinalGridCalculationType = (GrandPrixGridCalculationType) finalGridCalculationType;
                    }
                }
            }
            catch (Exception ex)
            {
                // Values assigned before the failure stay on settings; only the rest of the
                // template is skipped.
                settings.Error = $"Unable to prcess template. Error {ex.Message}";
            }
        }

    }
}
