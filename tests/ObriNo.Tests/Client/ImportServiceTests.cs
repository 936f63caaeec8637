/*
 * Runs the general-event and grand-prix import services against a timing service that each test
 * starts and disposes itself. Success cases check the settings that Initialize fills, then read
 * back what the service stored: StoredEvent.CreatedFrom holds the exact request the client sent,
 * and the session names show how it was expanded. Failure cases pin down the two services'
 * different contracts: grand-prix problems come back in settings.Error or as a false tuple, while
 * general-event problems are thrown as an Exception carrying the service's message. Resuming only
 * works on an import that an earlier booking load cached in the same test.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Core.Enums;
using ObriNoService.Client.Services.Import;
using ObriNoService.Contracts.Command;
using Xunit;

namespace ObriNo.Tests.Client
{
    public class ImportServiceTests
    {
        /// <summary>
        /// Passes the settings' own values straight through, so each test creates exactly what
        /// Initialize produced plus any edits made in between; the sixth argument is always null
        /// here.
        /// </summary>
        private static Task<(bool, int, string)> Create(GeneralEventImportService service, GeneralEventSettings settings) =>
            service.CreateEvent(settings.Template, settings.Booking, settings.EventName, settings.TrackId, settings.ImportDrivers,
                null, settings.NumberOfCompetitors, settings.ClassSettings, settings.CompetitorGroups);

        [Fact]
        public async Task AGeneralEventIsCreatedFromTheTemplateWithAndWithoutABooking()
        {
            using (var standIn = await StandIn.Start())
            {
                var service = new GeneralEventImportService(standIn.Client);

                // An empty booking id with a null promoter builds the settings from the template
                // alone, which is why the Booking sent with the create request is checked as null
                // further down.
                var settings = await service.Initialize("", null, DateTime.Today, 1);
                Assert.Equal(new[] { 1, 2 }, settings.Tracks.Select(t => t.TrackId));
                Assert.Equal(3, settings.Classes.Length);
                Assert.Single(settings.Championships);
                Assert.Equal(1, settings.PromoterId);
                Assert.Equal("Club Sprint", settings.EventName);
                Assert.Equal(1, settings.TrackId);
                var row = Assert.Single(settings.ClassSettings);
                Assert.Equal((1, 1, "SEN"), (row.RaceClassId, row.ChampionshipId, row.ClassCode));
                Assert.True(settings.IsChampEvent);
                Assert.Equal(KartAssignmentType.Manual, settings.Template.KartAssignmentType);
                Assert.Equal(12, settings.NumberOfCompetitors);
                Assert.Equal("A", Assert.Single(settings.CompetitorGroups).Code);

                // Create reports failure as created false plus the error text, so the assertion
                // below shows the service's message when it fails.
                var (created, eventId, error) = await Create(service, settings);
                Assert.True(created, error);
                // Events can be read as soon as the call returns because the CreateEvent handler
                // runs AddEvent, which adds the event, before Serve writes the reply.
                var stored = standIn.Service.Events.Single(e => e.EventId == eventId);
                // General events take session names verbatim from the template's session list,
                // without the numbering that AddStage gives grand prix stages.
                Assert.Equal(new[] { "Practice", "Heat 1", "Final" }, stored.Sessions.Select(s => s.Name));
                var sent = (CreateEventArgs)stored.CreatedFrom;
                Assert.Equal("Club Sprint", sent.EventName);
                Assert.Equal(new[] { 1 }, sent.Template.RaceClassIds);
                Assert.Equal(new[] { 1 }, sent.Template.ChampionshipIds);
                Assert.Null(sent.Booking);

                // Loading booking B-1001 for promoter 1 makes the LoadEvent handler cache a fresh
                // import under a new Guid, so ImportId is set and must come back unchanged inside
                // the Booking of the create request.
                var booked = await service.Initialize("B-1001", 1, DateTime.Today, 1);
                Assert.NotNull(booked.ImportId);
                Assert.Equal("Stag Party", booked.EventName);
                Assert.Equal(2, booked.TrackId);
                Assert.True(booked.ImportDrivers);
                var bookedRow = Assert.Single(booked.ClassSettings);
                Assert.Equal(("Adults", 1), (bookedRow.GroupName, bookedRow.RaceClassId));
                // Editing the class row before creating must reach the request: the grouping sent
                // for the booking is expected to carry class 2 and sub-class Heavy rather than the
                // values that were loaded.
                bookedRow.RaceClassId = 2;
                bookedRow.SubClass = "Heavy";

                (created, eventId, error) = await Create(service, booked);
                Assert.True(created, error);
                var bookedSent = (CreateEventArgs)standIn.Service.Events.Single(e => e.EventId == eventId).CreatedFrom;
                Assert.Equal("Stag Party", bookedSent.EventName);
                Assert.Equal(booked.ImportId, bookedSent.Booking.ImportId);
                var grouping = Assert.Single(bookedSent.Booking.ClassGroups[0].ClassGrouping);
                Assert.Equal((2, "Heavy"), (grouping.RaceClassId, grouping.SubClass));
            }
        }

        [Fact]
        public async Task ResumePicksUpACachedImport()
        {
            using (var standIn = await StandIn.Start())
            {
                var service = new GeneralEventImportService(standIn.Client);
                var booked = await service.Initialize("B-1001", 1, DateTime.Today, 1);

                // LoadCachedEvent only finds ids that LoadEvent stored in _imports, so this must
                // follow a booking load on the same running service; the template values come back
                // alongside the cached event.
                var (template, cached) = await service.Resume(1, 1, booked.ImportId.Value, KartAssignmentType.Manual);

                Assert.Equal("Club Sprint", template.EventName);
                Assert.Equal(booked.ImportId, cached.ImportId);
                Assert.Equal("Stag Party", cached.EventName);
            }
        }

        [Fact]
        public async Task AGrandPrixIsCreatedWithPracticeHeatsAndFinals()
        {
            using (var standIn = await StandIn.Start())
            {
                var service = new GrandPrixEventImportService(standIn.Client);

                var settings = await service.Initialize("", null, DateTime.Today, 2);
                Assert.Null(settings.Error);
                Assert.Equal(("Grand Prix", 2, 3), (settings.EventName, settings.SelectedTrackId, settings.SelectedClassId));
                Assert.False(settings.ShowClassSelection);
                Assert.Equal(KartAssignmentType.FirstLoopPassing, settings.SelectedKartAssignment);
                Assert.Equal(NumberDisplayMode.Kart, settings.SelectedNumberDisplayOption);
                Assert.True(settings.UseSameKartForWholeEvent);
                Assert.Equal(2, settings.SelectedHeatPointsId);
                Assert.Equal(GrandPrixGridCalculationType.TotalPoints, settings.FinalGridCalculationType);
                // Set before creating because the number of stored sessions below is derived from
                // NumberOfDrivers.
                settings.NumberOfDrivers = 12;

                var (created, eventId, error) = await service.CreateEvent(settings);

                Assert.True(created, error);
                var stored = standIn.Service.Events.Single(e => e.EventId == eventId);
                // For 12 drivers, AddStage numbers each stage from 1. Two practices mean
                // SessionsFor(12, MaxPerPractice) rounds up to 2, so any size from 6 to 11 fits.
                // Four heats mean 12 × HeatsPerDriver entries over MaxOnGrid round up to 4. No
                // quarter final appears because its count is 0, which matches the empty
                // QuarterFinalDuration checked below.
                Assert.Equal(new[] { "Practice 1", "Practice 2", "Heat 1", "Heat 2", "Heat 3", "Heat 4", "Semi Final 1", "Final 1" },
                    stored.Sessions.Select(s => s.Name));
                var sent = (CreateGrandPrixArgs)stored.CreatedFrom;
                // The start sent is today's date plus the settings' start time, since Initialize
                // was given DateTime.Today.
                Assert.Equal(DateTime.Today.Add(settings.EventStartTime), sent.EventStart);
                Assert.Equal("5m", sent.Practice.Settings.Duration);
                Assert.Equal(("8 Laps", 1), (sent.Heats.Settings.Duration, sent.Heats.Settings.GridSheetsToPrint));
                Assert.Equal(("10 Laps", "12 Laps", ""), (sent.Finals.SemiFinalDuration, sent.Finals.FinalDuration, sent.Finals.QuarterFinalDuration));
            }
        }

        [Fact]
        public async Task GrandPrixFailuresAreReportedNotThrown()
        {
            using (var standIn = await StandIn.Start())
            {
                var service = new GrandPrixEventImportService(standIn.Client);

                // A booking the service does not know keeps the template's values and reports why.
                var settings = await service.Initialize("B-9999", 1, DateTime.Today, 2);
                Assert.Equal("Grand Prix", settings.EventName);
                Assert.Equal("Error importing event - Booking B-9999 not found", settings.Error);

                settings.SelectedTrackId = 99;
                // AddEvent's track check throws, Serve turns the exception into an ErrorResponse
                // with its message, and the grand prix service is expected to return that message
                // as a tuple instead of throwing.
                Assert.Equal((false, 0, "Track 99 not found"), await service.CreateEvent(settings));

                // A template value that does not read stops the template part way and says so.
                settings = await service.Initialize("", null, DateTime.Today, "{\"eventName\": \"Short\", \"numberDisplayOption\": \"Kart\"}");
                Assert.Equal("Short", settings.EventName);
                Assert.StartsWith("Unable to prcess template.", settings.Error);

                // So does a connection lost while the booking loads.
                standIn.Service.Log += line => { if (line.StartsWith("booking")) standIn.Service.Dispose(); };
                settings = await service.Initialize("B-1001", 1, DateTime.Today, 2);
                Assert.StartsWith("Error importing event - The connection to the timing service was", settings.Error);
            }
        }

        [Fact]
        public async Task AGrandPrixTemplateWithoutSectionsKeepsTheDefaults()
        {
            using (var standIn = await StandIn.Start())
            {
                var service = new GrandPrixEventImportService(standIn.Client);

                // Template parameters can be given as a JSON string instead of a template id; here
                // class 42 matches none of the seeded classes.
                var settings = await service.Initialize("", null, DateTime.Today, "{\"eventName\": \"Short\", \"classId\": 42}");

                Assert.Null(settings.Error);
                Assert.Equal("Short", settings.EventName);
                // An unknown class leaves the first class selected and the picker shown.
                Assert.Equal(1, settings.SelectedClassId);
                Assert.True(settings.ShowClassSelection);
                Assert.Equal(NumberDisplayMode.Kart, settings.SelectedNumberDisplayOption);
                Assert.Equal(1, settings.SelectedHeatPointsId);
                Assert.Equal((1, 0, 1), (settings.NumHeatResults, settings.NumHeatGrids, settings.NumFinalGrids));
            }
        }

        [Fact]
        public async Task GeneralEventFailuresThrowTheServicesError()
        {
            using (var standIn = await StandIn.Start())
            {
                var service = new GeneralEventImportService(standIn.Client);

                // The general-event service throws the booking failure with an "Unable to load
                // event details: " prefix, where the grand prix service reported the same failure
                // in Error.
                var error = await Assert.ThrowsAsync<Exception>(() => service.Initialize("B-9999", 1, DateTime.Today, 1));
                Assert.Equal("Unable to load event details: Booking B-9999 not found", error.Message);

                // A random Guid was never cached by LoadEvent, so LoadCachedEvent's "Import ...
                // not found" message is expected to surface as the thrown message.
                error = await Assert.ThrowsAsync<Exception>(() => service.Resume(1, 1, Guid.NewGuid(), KartAssignmentType.Manual));
                Assert.StartsWith("Import ", error.Message);

                // An unknown template id gives settings without template values.
                var settings = await service.Initialize("", null, DateTime.Today, 77);
                // With no template values, the template id reads as 0 and the event name as empty.
                Assert.Equal(0, settings.TemplateId);
                Assert.Equal("", settings.EventName);
                Assert.True(settings.ShowName);
                Assert.False(settings.ShowCompetitorGroups);
            }
        }
    }
}
