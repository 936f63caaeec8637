/*
 * Covers the main jobs of the scanning service, one per test. These are finding and importing
 * events from the OMS or a file, resyncing competitors, listing and editing classes and
 * competitors, and the tyre message queue to the OMS. They also include restriction and usage
 * reporting, search and the scan log, saving settings and the competitor PDF report. Every test
 * builds its own ScanningApp, so each starts from a new SQLite file and a freshly seeded OMS
 * server. The usual order is import round 2, save class settings, then act. Uploads to the OMS run
 * after the service call returns, so those checks poll through Eventually.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Reports;
using ObriNo.Scanning.Wpf.Service.Contracts;
using Xunit;

namespace ObriNo.Tests.Scanning
{
    /// <summary>
    /// One test per job of the scanning app's service layer, against a new SQLite file and the OMS
    /// stand-in seeded with two rounds of one account, three of its tyres and two of another club.
    /// </summary>
    public class ScanningJobTests
    {
        [Fact]
        public async Task ImportsAnEventFromTheOmsAndResyncsItAfterTheOmsChanged()
        {
            using (var app = new ScanningApp())
            {
                // Only event 502 falls inside the month searched, so round 1 and the other club's
                // event are not offered.
                var offered = await app.OmsClient.FindEvents(new DateTime(2026, 5, 1), new DateTime(2026, 5, 31));
                Assert.Equal(new[] { 502 }, offered.Select(e => e.ExternalId));

                var evt = await app.ImportRound2();

                Assert.Equal("Club Championship Round 2", evt.EventName);
                Assert.True(evt.IsCurrentEvent);
                Assert.Equal(new[] { "JR", "SX" }, (await app.Service.GetClasses()).Select(c => c.ClassCode).OrderBy(c => c));
                // Round 2 has four entries across the two classes, so four competitors are stored.
                Assert.Equal(4, (await app.Service.GetCompetitors(evt.EventId, DateTime.MinValue)).Count());

                // Amy's round 1 tyres are hers by customer id; another club's use of MG100001 joins it.
                await app.SaveClassSettings(evt.EventId, c => { });
                var amy = await app.Competitor(evt.EventId, "Amy Walker");
                var tyres = (await app.Service.GetCompetitorTyres(amy.CompetitorId)).ToList();
                // MG900001 is listed for this competitor alongside her two round-1 tyres.
                Assert.Equal(new[] { "MG100001", "MG100002", "MG900001" }, tyres.Select(t => t.Barcode).OrderBy(b => b));
                var shared = tyres.Single(t => t.Barcode == "MG100001");
                Assert.True(shared.IsAccountTyre);
                // The shared barcode has two history rows, one from the account and one from the
                // other club.
                Assert.Equal(new[] { false, true }, shared.History.Select(h => h.IsAccountTyre).OrderBy(a => a));

                // The server's entries are changed in place: one entry gets a new race number and
                // a new entry is added. The resync should then report exactly those two
                // competitors as changed.
                var entries = (JArray)app.Oms.Store.Events.Single(e => (int)e["id"] == 502)["event_entries"];
                entries.Single(e => (string)e["lastname"] == "Carter")["race_number"] = "72";
                entries.Add(new JObject
                {
                    ["id"] = 7105, ["class_configuration_id"] = 31, ["class_name"] = "Junior Rotax", ["class_code"] = "JR",
                    ["oms_customer_id"] = 2005, ["firstname"] = "Eve", ["lastname"] = "Lowe", ["race_number"] = "3",
                    ["license_number"] = "L-2005", ["nationality"] = "GB", ["oms_member"] = true
                });
                // Taken before the resync, so GetCompetitors returns only competitors that the
                // resync touched.
                var since = DateTime.UtcNow;
                var resynchronized = false;
                // The subscription is disposed right after the resync, so the flag records only a
                // message sent during it.
                using (app.Messenger.Register<CompetitorsResynchronized>().Subscribe(_ => resynchronized = true))
                {
                    await app.Service.ResyncCompetitors(evt.EventId, evt.TmsEventId);
                }

                var changed = (await app.Service.GetCompetitors(evt.EventId, since)).OrderBy(c => c.Name).ToList();
                Assert.Equal(new[] { "Ben Carter", "Eve Lowe" }, changed.Select(c => c.Name));
                // The list is ordered by name, so index 0 is the entry whose number was set to 72.
                Assert.Equal("72", changed[0].Number);
                Assert.True(resynchronized);
            }
        }

        [Fact]
        public async Task ImportsAnEventFromAFile()
        {
            using (var app = new ScanningApp())
            {
                var file = Path.Combine(app.Folder, "round1.json");
                File.WriteAllText(file, app.Oms.Store.EventDetails(501).ToString());

                var evt = await app.Service.ImportEventFromFile(file);

                Assert.Equal(501, evt.TmsEventId);
                Assert.Equal("Club Championship Round 1", evt.EventName);
                Assert.Equal(new DateTime(2026, 4, 12), evt.EventDate);
                Assert.Equal(new[] { "Amy Walker", "Ben Carter", "Cara Singh" },
                    (await app.Service.GetCompetitors(evt.EventId, DateTime.MinValue)).Select(c => c.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public async Task ListsClassesAndCompetitorsAndAddsAndUpdatesACompetitor()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                // Only JR is marked racing, so the racing-class query returns that one class, with
                // its two competitors.
                await app.SaveClassSettings(evt.EventId, c => c.IsRacing = c.Class.ClassCode == "JR");

                var jr = (await app.Service.GetClasses(evt.EventId, true)).Single();
                Assert.Equal("JR", jr.ClassCode);
                Assert.Equal(2, jr.CompetitorCount);
                Assert.Equal(new[] { "Amy Walker", "Ben Carter" },
                    (await app.Service.GetCompetitorsForClass(evt.EventId, jr.ClassId)).Select(c => c.Name).OrderBy(n => n));

                var since = DateTime.UtcNow;
                // The number is passed with spaces around it. The new competitor is the only one
                // changed since the timestamp, and it raises the JR count from 2 to 3.
                var added = await app.Service.AddCompetitor(evt.EventId, jr.ClassId, " 99 ", "Fay Hill", "L-9", "P9");
                Assert.Equal(new[] { "Fay Hill" }, (await app.Service.GetCompetitors(evt.EventId, since)).Select(c => c.Name));
                Assert.Equal(3, (await app.Service.GetClassCounts(evt.EventId, jr.ClassId)).CompetitorCount);

                await app.Service.UpdateCompetitor(added.CompetitorId, "98", "L-98", "P98");
                // The detail reads back the three edited fields, and the class name comes from the
                // class the competitor was added to.
                var detail = await app.Service.GetCompetitor(added.CompetitorId);
                Assert.Equal("98", detail.Number);
                Assert.Equal("L-98", detail.LicenceNumber);
                Assert.Equal("P98", detail.PassBarcode);
                Assert.Equal("Junior Rotax", detail.ClassName);
            }
        }

        [Fact]
        public async Task TyreChangesReachTheOmsThroughTheQueue()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                var tyre = ScanningApp.Tyre(evt, await app.Competitor(evt.EventId, "Cara Singh"), "MG300001", TyreType.Front | TyreType.Dry);
                var id = tyre.TyreHistoryId;
                var oms = app.Oms.Store;

                // Each step waits until the OMS record shows it before the next step runs, so the
                // five messages reach the OMS in order.
                await app.Service.RegisterTyre(evt.EventId, tyre, "scanner-1");
                Assert.True(await ScanningApp.Eventually(() => (string)oms.Registration(id)?["barcode"] == "MG300001"));

                await app.Service.UnregisterTyre(id, "scanner-1", null);
                Assert.True(await ScanningApp.Eventually(() => (bool?)oms.Registration(id)?["unregistered"] == true));

                await app.Service.ReregisterTyre(evt.EventId, tyre, "scanner-1");
                Assert.True(await ScanningApp.Eventually(() => (bool?)oms.Registration(id)?["unregistered"] == false));

                await app.Service.ChangeTyreType(id, TyreType.Front | TyreType.Wet, "scanner-1");
                // The OMS receives the type as its integer flag value, asserted here as 9 for
                // Front | Wet.
                Assert.True(await ScanningApp.Eventually(() => (int?)oms.Registration(id)?["tyre_type"] == 9));

                await app.Service.DeleteTyre(id, "scanner-1");
                // After the delete the OMS holds no record for the id.
                Assert.True(await ScanningApp.Eventually(() => oms.Registration(id) == null));

                // Five operations queue five messages. The poll waits until five are Complete, and
                // the next line checks that no other state remains.
                Assert.True(await ScanningApp.Eventually(() =>
                    app.Service.GetTmsMessageStates().Result.SingleOrDefault(s => s.State == OmsMessageStatus.Complete)?.Count == 5));
                Assert.All(await app.Service.GetTmsMessageStates(), s => Assert.Equal(OmsMessageStatus.Complete, s.State));
            }
        }

        [Fact]
        public async Task RestrictsTyresOfALimitedClassAndReportsTheirUsage()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c =>
                {
                    // MaxTyresPerChamp of 2 is set on every class, but only JR restricts tyres.
                    c.RestrictTyres = c.Class.ClassCode == "JR";
                    c.MaxTyresPerChamp = 2;
                });
                var jr = (await app.Service.GetEventClassSettings(evt.EventId)).Single(c => c.Class.ClassCode == "JR");
                Assert.True(jr.RestrictTyres);
                Assert.Equal(2, jr.MaxTyresPerChamp);

                var ben = await app.Competitor(evt.EventId, "Ben Carter");
                var cara = await app.Competitor(evt.EventId, "Cara Singh");
                // The first competitor gets three tyres against a JR limit of 2. The second
                // competitor is not in JR, so that tyre is never restricted.
                foreach (var barcode in new[] { "MG200001", "MG200002", "MG200003" })
                {
                    await app.Service.RegisterTyre(evt.EventId, ScanningApp.Tyre(evt, ben, barcode, TyreType.Dry), "scanner-1");
                }
                await app.Service.RegisterTyre(evt.EventId, ScanningApp.Tyre(evt, cara, "MG400001", TyreType.Dry), "scanner-1");

                // The group id is fetched from the service for this event and applied only after
                // all registrations.
                var group = await app.Service.GetRestrictionGroupIdAsync(evt.EventId, true);
                await app.Service.UpdateRestrictionGroupIdForEvent(evt.EventId, group);

                Assert.All(await app.Service.GetCompetitorTyres(ben.CompetitorId), t => Assert.Equal(t.Barcode.StartsWith("MG2"), t.IsRestricted));
                Assert.All(await app.Service.GetCompetitorTyres(cara.CompetitorId), t => Assert.False(t.IsRestricted));
                Assert.Contains(await app.Service.GetRestrictionGroups("JR"), g => g.RestrictionGroupId == group);

                var usage = (await app.Service.GetRestrictedTyreUsage(group, jr.Class.ClassId, false)).Single();
                Assert.Equal("Ben Carter", usage.CompetitorName);
                // The keys are sorted, so the order of the tyres is not checked: two tyres within
                // the limit of 2 are N, and the one over it is X.
                Assert.Equal(new[] { "N", "N", "X" }, usage.Events.Single().Tyres.Select(t => t.Key).OrderBy(k => k));
            }
        }

        [Fact]
        public async Task SearchesByBarcodeAndCompetitorAndKeepsTheScanLog()
        {
            using (var app = new ScanningApp())
            {
                await app.ImportRound2();

                // MG100001 appears in round 1 and in another club's event, giving two results, one
                // of them an account entry.
                var byBarcode = (await app.Service.Search("MG100001", SearchOn.Barcode)).ToList();
                Assert.Equal(new[] { "Club Championship Round 1", "Winter Open" }, byBarcode.Select(r => r.EventName).OrderBy(n => n));
                Assert.Equal(new[] { false, true }, byBarcode.Select(r => r.AccountEntry).OrderBy(a => a));

                var byName = await app.Service.Search("amy walk", SearchOn.Competitor);
                // A partial, lower-case name finds the competitor's tyres, with MG100001 coming
                // back twice.
                Assert.Equal(new[] { "MG100001", "MG100001", "MG100002", "MG900001" }, byName.Select(r => r.Barcode).OrderBy(b => b));

                // The scanner is connected before the scan is logged, and the log then shows it as
                // Scanner 1 rather than its id.
                await app.Service.ConnectScanner("scanner-1");
                app.Service.LogScan(new ScanLogInfo
                {
                    Id = Guid.NewGuid(),
                    Barcode = "MG100001",
                    ScanType = "Check",
                    CompetitorClassAndNumber = "JR 12",
                    CompetitorName = "Amy Walker",
                    ScanTime = DateTime.UtcNow
                }, "scanner-1");

                // A two-hour window around now contains only the one logged scan.
                var log = (await app.Service.GetScanLog(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1))).Single();
                Assert.Equal("MG100001", log.Barcode);
                Assert.Equal("Scanner 1", log.ScannerName);
            }
        }

        [Fact]
        public async Task SavesAndLoadsTheSettings()
        {
            using (var app = new ScanningApp())
            {
                // Front, rear and wet-warning get the distinct values 4, 3 and 2, so the round
                // trip checks each limit field separately.
                var limits = new TyreLimits { RestrictTyres = true, RequireTyreType = true, MaxFrontsPerChamp = 4, MaxRearsPerChamp = 3, WetTyreWarningThreshold = 2, MemberOnlyLimits = true };
                var items = new[]
                {
                    new AppItemSettings { ItemSettingType = ItemType.Tyre, IsEnabled = true, BarcodeFormat = "^MG\\d{6}$" },
                    new AppItemSettings { ItemSettingType = ItemType.ScrutineeringCard, IsEnabled = true, BarcodeFormat = "" }
                };
                var changed = false;
                using (app.Messenger.Register<AppSettingsChanged>().Subscribe(_ => changed = true))
                {
                    await app.Service.SaveSettings(app.Oms.BaseUri, "another-token", limits, items);
                }

                var settings = await app.Service.GetAppSettings();
                Assert.Equal(app.Oms.BaseUri, settings.OmsBaseUri);
                Assert.Equal("another-token", settings.OmsAuthToken);
                Assert.True(settings.GeneralTyreLimits.RequireTyreType && settings.GeneralTyreLimits.MemberOnlyLimits);
                Assert.Equal(new[] { 4, 3, 2 }, new[] { settings.GeneralTyreLimits.MaxFrontsPerChamp, settings.GeneralTyreLimits.MaxRearsPerChamp, settings.GeneralTyreLimits.WetTyreWarningThreshold });
                // Four item settings come back though only two were saved, and the two saved as
                // enabled are the only enabled ones.
                Assert.Equal(new[] { true, false, false, true }, settings.ItemSettings.OrderBy(i => i.ItemSettingType).Select(i => i.IsEnabled));
                Assert.Equal("^MG\\d{6}$", settings.ItemSettings.Single(i => i.ItemSettingType == ItemType.Tyre).BarcodeFormat);
                Assert.True(changed);
                // Once a base URI and a token are saved, the client reports itself as configured.
                Assert.True(app.OmsClient.IsConfigured());
            }
        }

        [Fact]
        public async Task TheCompetitorDetailReportWritesAPdf()
        {
            using (var app = new ScanningApp())
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                var amy = await app.Competitor(evt.EventId, "Amy Walker");

                // PrepareReport must run before ExportToPdf, which writes into the given folder
                // and returns the file path.
                var report = new CompetitorDetailReport(await app.Service.GetCompetitor(amy.CompetitorId), await app.Service.GetCompetitorTyres(amy.CompetitorId));
                report.PrepareReport();
                var file = report.ExportToPdf(app.Folder);

                // The file name is built from the competitor name and class code, and the first
                // four bytes are the PDF header.
                Assert.Equal("Amy Walker [JR] Details.pdf", Path.GetFileName(file));
                var pdf = File.ReadAllBytes(file);
                Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            }
        }
    }
}
