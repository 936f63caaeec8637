/*
 * Tests edge cases of the scanning service layer. These include imports missing optional JSON
 * arrays, a resync after an OMS entry changes class, tyre listing before class settings exist, and
 * a refused token. They also cover duplicate and re-registration, changes picked up by a
 * time-based sync, restriction rules and limits, bulk reregistration and case-insensitive search.
 * Each test builds its own ScanningApp over a new SQLite file and the OMS server it starts, and
 * disposes it at the end. A second class runs alone in its own xUnit collection because it changes
 * the process-wide TZ variable.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service.Contracts;
using Xunit;

namespace ObriNo.Tests.Scanning
{
    /// <summary>
    /// The rules, branches and error paths that the scanning jobs rest on.
    /// </summary>
    public class ScanningFaultTests
    {
        [Fact]
        public async Task AnImportWithoutTheOptionalArraysStoresTheEvent()
        {
            using (var app = new ScanningApp())
            {
                // The event's JSON is edited and written to a file before importing. Without the
                // events and tyres arrays, the entries still give three competitors.
                var details = app.Oms.Store.EventDetails(501);
                details.Remove("events");
                details.Remove("tyres");
                var file = Path.Combine(app.Folder, "round1.json");
                File.WriteAllText(file, details.ToString());

                var evt = await app.Service.ImportEventFromFile(file);
                Assert.Equal(3, (await app.Service.GetCompetitors(evt.EventId, DateTime.MinValue)).Count());

                ((JObject)details["event"]).Remove("event_entries");
                // The id is changed so the second import is a different OMS event. Once
                // event_entries is also removed, the import must still succeed and yield no
                // competitors.
                details["event"]["id"] = 601;
                File.WriteAllText(file, details.ToString());
                evt = await app.Service.ImportEventFromFile(file);
                Assert.Empty(await app.Service.GetCompetitors(evt.EventId, DateTime.MinValue));
            }
        }

        [Fact]
        public async Task AResyncMovesACompetitorWhoseEntryChangedClass()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                // The entry is edited in the server's store, so the resync below reads the new
                // class code from the OMS.
                var entries = (JArray)app.Oms.Store.Events.Single(e => (int)e["id"] == 502)["event_entries"];
                entries.Single(e => (string)e["lastname"] == "Carter")["class_code"] = "SX";

                await app.Service.ResyncCompetitors(evt.EventId, evt.TmsEventId);

                Assert.Equal("SX", (await app.Competitor(evt.EventId, "Ben Carter")).ClassCode);
            }
        }

        [Fact]
        public async Task ACompetitorsTyresAreListedBeforeTheClassHasSettingsForTheEvent()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                var amy = await app.Competitor(evt.EventId, "Amy Walker");

                // No class settings have been saved for this event. All three tyres are still
                // listed, and none is restricted.
                var tyres = (await app.Service.GetCompetitorTyres(amy.CompetitorId)).ToList();

                Assert.Equal(3, tyres.Count);
                Assert.All(tyres, t => Assert.False(t.IsRestricted));
            }
        }

        [Fact]
        public async Task AnOmsThatRefusesTheTokenFailsTheImportAndTheUpload()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                // The token is replaced after round 2 is imported, so the next import and the
                // queued upload both meet the refusal.
                await app.Service.SaveSettings(app.Oms.BaseUri, "wrong-token", new TyreLimits(), Enumerable.Empty<AppItemSettings>());

                await Assert.ThrowsAnyAsync<Exception>(() => app.Service.ImportEvent(501));
                // A failed import stores no event for 501.
                Assert.DoesNotContain(await app.Service.FindRecentEvents(DateTime.MinValue, DateTime.MaxValue), e => e.TmsEventId == 501);

                await app.Service.RegisterTyre(evt.EventId, ScanningApp.Tyre(evt, await app.Competitor(evt.EventId, "Dan Moss"), "MG500001", TyreType.Dry), "scanner-1");
                // Registration returns before the upload runs, so the test polls until the queued
                // message is marked Failed. The single failed message then carries the server's
                // reason.
                Assert.True(await ScanningApp.Eventually(() => app.Service.GetTmsMessageStates().Result.Any(s => s.State == OmsMessageStatus.Failed)));
                Assert.Contains("invalid token", (await app.Service.GetTmsMessageBreakdown(OmsMessageStatus.Failed)).Single().Message);
            }
        }

        [Fact]
        public async Task ARepeatedRegistrationIsStoredAndPostedOnce()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                var tyre = ScanningApp.Tyre(evt, await app.Competitor(evt.EventId, "Dan Moss"), "MG500001", TyreType.Dry);

                // Both calls send the same TyreHistoryId, from two different scanners. The second
                // call adds neither a stored tyre nor a queued message, so there is one of each.
                await app.Service.RegisterTyre(evt.EventId, tyre, "scanner-1");
                await app.Service.RegisterTyre(evt.EventId, tyre, "scanner-2");

                Assert.Single(await app.Service.GetAccountTyresForCompetitor(tyre.CompetitorId, "MG500001"));
                Assert.Equal(1, (await app.Service.GetTmsMessageStates()).Sum(s => s.Count));
            }
        }

        [Fact]
        public async Task ReregisteringATyreTheAppDoesNotHoldStoresAndPostsIt()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                var tyre = ScanningApp.Tyre(evt, await app.Competitor(evt.EventId, "Dan Moss"), "MG500001", TyreType.Dry);

                // The tyre was never registered here, yet reregistering it stores exactly one
                // record and the OMS gets a registration for its id.
                await app.Service.ReregisterTyre(evt.EventId, tyre, "scanner-1");

                Assert.Single(await app.Service.GetAccountTyresForCompetitor(tyre.CompetitorId, "MG500001"));
                Assert.True(await ScanningApp.Eventually(() => app.Oms.Store.Registration(tyre.TyreHistoryId) != null));
            }
        }

        [Fact]
        public async Task ChangesToATyreReachScannersThatSyncFromATime()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                var tyre = ScanningApp.Tyre(evt, await app.Competitor(evt.EventId, "Dan Moss"), "MG500001", TyreType.Front | TyreType.Dry);
                await app.Service.RegisterTyre(evt.EventId, tyre, "scanner-1");
                // The sync compares whole seconds.
                await Task.Delay(1100);

                // The since time is taken after the delay, so the registration falls in an earlier
                // second. The tyre is returned only because of the later type change.
                var since = DateTime.UtcNow;
                await app.Service.ChangeTyreType(tyre.TyreHistoryId, TyreType.Front | TyreType.Wet, "scanner-1");
                // scanner-2 asks for the changes, not the scanner that made them.
                var synced = (await app.Service.GetAccountTyreHistory(evt.EventId, since, "scanner-2")).SingleOrDefault(t => t.TyreHistoryId == tyre.TyreHistoryId);
                Assert.Equal(TyreType.Front | TyreType.Wet, synced?.TyreType);

                await Task.Delay(1100);
                since = DateTime.UtcNow;
                // Only the competitor is updated here, not the tyre. The tyre is still returned by
                // the sync and carries the new licence number.
                await app.Service.UpdateCompetitor(tyre.CompetitorId, "44", "L-4004", "P2004");
                synced = (await app.Service.GetAccountTyreHistory(evt.EventId, since, "scanner-2")).SingleOrDefault(t => t.TyreHistoryId == tyre.TyreHistoryId);
                Assert.Equal("L-4004", synced?.LicenceNumber);
            }
        }

        [Fact]
        public async Task TheRestrictionRulesFollowTheTyresPositionAndType()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c =>
                {
                    c.RestrictTyres = true;
                    c.RequireTyreType = true;
                    c.MaxFrontsPerChamp = 4;
                    c.MaxTyresPerChamp = 8;
                });
                var dan = await app.Competitor(evt.EventId, "Dan Moss");
                // In barcode order, MG500000 to MG500004 are a dry front, a dry rear, a wet front,
                // a practice front and a dry tyre with no position.
                var types = new[] { TyreType.Front | TyreType.Dry, TyreType.Rear | TyreType.Dry, TyreType.Front | TyreType.Wet, TyreType.Front | TyreType.Practice, TyreType.Dry };
                for (var i = 0; i < types.Length; i++)
                {
                    await app.Service.RegisterTyre(evt.EventId, ScanningApp.Tyre(evt, dan, "MG50000" + i, types[i]), "scanner-1");
                }

                await app.Service.UpdateRestrictionGroupIdForEvent(evt.EventId, -1);

                // A front limit only restricts fronts, wet tyres follow the wet limits (none here),
                // practice tyres are never restricted, and a tyre of no position follows the total.
                var restricted = (await app.Service.GetCompetitorTyres(dan.CompetitorId)).OrderBy(t => t.Barcode).Select(t => t.IsRestricted);
                // Traced: MG500000 counts against the front limit of 4 and MG500004 against the
                // total of 8. MG500001 is a rear and no rear limit is set. MG500002 is wet, and
                // MG500003 is practice.
                Assert.Equal(new[] { true, false, false, false, true }, restricted);
            }
        }

        [Fact]
        public async Task ABulkReregistrationCarriesThePreviousEventsRestrictedTyresOverOnce()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                // Only RestrictTyres is set, and every class is marked racing by
                // SaveClassSettings.
                await app.SaveClassSettings(evt.EventId, c => c.RestrictTyres = true);
                var jr = (await app.Service.GetClasses()).Single(c => c.ClassCode == "JR");

                // The second identical call adds nothing. If it did, the counts below would be
                // doubled.
                await app.Service.ReregisterTyres(evt.EventId, TyreType.Dry, TyreType.Wet, new[] { jr.ClassId });
                await app.Service.ReregisterTyres(evt.EventId, TyreType.Dry, TyreType.Wet, new[] { jr.ClassId });

                // Amy's two and Ben's one restricted round 1 tyres, each now wet at round 2, keeping its position.
                var amy = await app.Competitor(evt.EventId, "Amy Walker");
                // Only the history rows for the current event are kept, in barcode order, so the
                // two rows compare against front-then-rear.
                var wet = (await app.Service.GetCompetitorTyres(amy.CompetitorId))
                    .SelectMany(t => t.History).Where(h => h.TmsEventId == evt.TmsEventId).OrderBy(h => h.Barcode).ToList();
                Assert.Equal(new[] { "Front, Wet", "Rear, Wet" }, wet.Select(h => h.TyreType.ToString()));
                Assert.Equal(1, (await app.Competitor(evt.EventId, "Ben Carter")).NumberOfWetTyres);
            }
        }

        [Fact]
        public async Task ALimitOfZeroPutsNoTyreOverTheLimit()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c =>
                {
                    c.RestrictTyres = true;
                    c.RequireTyreType = true;
                    c.MaxFrontsPerChamp = 1;
                    // The same group id is passed to GetRestrictedTyreUsage below to read these
                    // tyres back.
                    c.RestrictionGroupId = 9001;
                });
                var dan = await app.Competitor(evt.EventId, "Dan Moss");
                foreach (var (barcode, type) in new[] { ("MG500001", TyreType.Front), ("MG500002", TyreType.Front), ("MG500003", TyreType.Dry) })
                {
                    // Each tyre is flagged restricted as it arrives from the scanner.
                    await app.Service.RegisterTyre(evt.EventId, ScanningApp.Tyre(evt, dan, barcode, type, restricted: true), "scanner-1");
                }

                var usage = (await app.Service.GetRestrictedTyreUsage(9001, dan.RaceClassId, false)).Single();

                // Traced in barcode order: MG500001 is the first front, within the front limit of
                // 1 (N), and MG500002 is the second front, over it (X). MG500003 is dry with no
                // position, and the total limit left at zero puts it over nothing (N).
                Assert.Equal(new[] { "N", "X", "N" }, usage.Events.Single().Tyres.OrderBy(t => t.Barcode).Select(t => t.Key));
            }
        }

        [Fact]
        public async Task ABarcodeSearchIgnoresCaseInBothTables()
        {
            using (var app = new ScanningApp())
            {
                await app.ImportRound2();

                // A lower-case query still matches the upper-case barcode in both the account rows
                // and the other rows, giving one of each.
                var found = await app.Service.Search("mg100001", SearchOn.Barcode);

                Assert.Equal(new[] { false, true }, found.Select(r => r.AccountEntry).OrderBy(a => a));
            }
        }
    }

    /// <summary>
    /// DisableParallelization stops this collection from running alongside any other test, because
    /// TZ is shared by the whole process.
    /// </summary>
    [CollectionDefinition(nameof(LocalTimeZone), DisableParallelization = true)]
    public class LocalTimeZone
    {
    }

    /// <summary>
    /// Runs with the process's local time zone set ahead of UTC, alone, since the zone is shared.
    /// </summary>
    [Collection(nameof(LocalTimeZone))]
    public class ScanningTimeZoneTests
    {
        [Fact]
        public async Task CompetitorsChangedSinceAUniversalTimeAreFoundInAZoneAheadOfUtc()
        {
            // The previous TZ value, which may be null, is kept and restored in the finally block.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            // Clears the runtime's cached local zone so the new TZ takes effect. It is called
            // again after restoring so later tests see the original zone.
            TimeZoneInfo.ClearCachedData();
            try
            {
                using (var app = new ScanningApp())
                {
                    var evt = await app.ImportRound2();
                    // As the scanners' route reads "from": sortable universal text, parsed to local time.
                    var since = DateTime.ParseExact(DateTime.UtcNow.ToString("u"), "u", System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeUniversal);
                    // "from" has whole seconds: the change comes in a later one.
                    await Task.Delay(1100);

                    // The update comes after the delay, so it falls in a later whole second than
                    // since.
                    await app.Service.UpdateCompetitor((await app.Competitor(evt.EventId, "Dan Moss")).CompetitorId, "45", "L-2004", "P2004");

                    // Parsing with AssumeUniversal and no AdjustToUniversal yields a local-kind
                    // DateTime. The service must still treat it as the same instant, so only the
                    // competitor updated after it is returned.
                    Assert.Equal(new[] { "Dan Moss" }, (await app.Service.GetCompetitors(evt.EventId, since)).Select(c => c.Name));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
