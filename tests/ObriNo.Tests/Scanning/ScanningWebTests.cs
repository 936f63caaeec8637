/*
 * Runs the scanners' HTTP API end to end: each test starts a ScanningApp with its web host, sends
 * requests through a client from Client that carries a deviceId header, and checks the JSON
 * answers and the effects on the app's service, database and messenger. Post sends bodies as
 * camel-cased JSON and fails the test on any status but 200 OK before it returns the body text.
 * Tests that watch messages subscribe before their requests and dispose the subscriptions with
 * using blocks, so only messages raised in between are recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Nancy.Bootstrapper;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service.Contracts;
using ObriNo.Scanning.Wpf.Web;
using Xunit;

namespace ObriNo.Tests.Scanning
{
    /// <summary>
    /// One test per job of the scanners' web API, over HTTP on 127.0.0.1 against the host that the
    /// app's installer builds, with the service on a new SQLite file.
    /// </summary>
    public class ScanningWebTests
    {
        /// <summary>
        /// Camel case turns TyreHistoryId into tyreHistoryId, the same casing the tests read back
        /// from answers, such as "serverTimeUtc" and "eventId".
        /// </summary>
        private static readonly JsonSerializerSettings CamelCase = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        /// <summary>
        /// The base address is the app's WebUrl, so the tests pass relative paths such as
        /// "api/ping"; the deviceId header is what the server reports back, for example in
        /// PingReceived.DeviceId.
        /// </summary>
        private static HttpClient Client(ScanningApp app, string deviceId)
        {
            var http = new HttpClient { BaseAddress = new Uri(app.WebUrl) };
            http.DefaultRequestHeaders.Add("deviceId", deviceId);
            return http;
        }

        private static async Task<string> Post(HttpClient http, string path, object body)
        {
            // A null body is sent as empty content rather than the JSON text null, as for
            // connectScanner below.
            var json = body == null ? "" : JsonConvert.SerializeObject(body, CamelCase);
            var response = await http.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json"));
            // Asserting here fails the test at the call that went wrong, before a non-200 body
            // could be read as if it were an answer.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task APingAnswersTheServerTimeAndAConnectNamesTheScanner()
        {
            using (var app = new ScanningApp(web: true))
            using (var http = Client(app, "scanner-7"))
            {
                var pings = new List<string>();
                var connected = new List<DeviceConnected>();
                using (app.Messenger.Register<PingReceived>().Subscribe(m => pings.Add(m.DeviceId)))
                using (app.Messenger.Register<DeviceConnected>().Subscribe(connected.Add))
                {
                    // A second of slack on each side lets the server's reading of its clock fall
                    // just outside the request; ToUniversalTime keeps the comparison in UTC
                    // whatever kind the parsed date has.
                    var before = DateTime.UtcNow.AddSeconds(-1);
                    var ping = JObject.Parse(await http.GetStringAsync("api/ping"));
                    Assert.InRange(((DateTime)ping["serverTimeUtc"]).ToUniversalTime(), before, DateTime.UtcNow.AddSeconds(1));
                    Assert.Equal(new[] { "scanner-7" }, pings);

                    // The answer is a JSON string, hence the quotes; the same name must then be
                    // stored for the device and carried by the single DeviceConnected message.
                    Assert.Equal("\"Scanner 1\"", await Post(http, "api/connectScanner", null));
                    Assert.Equal("Scanner 1", (await app.Service.GetScanner("scanner-7")).Name);
                    Assert.Equal("Scanner 1", connected.Single().ScannerName);
                }
            }
        }

        [Fact]
        public async Task ListsTheBarcodeSettingsAndFindsTheCurrentEvent()
        {
            using (var app = new ScanningApp(web: true))
            using (var http = Client(app, "scanner-1"))
            {
                var evt = await app.ImportRound2();

                var settings = JArray.Parse(await http.GetStringAsync("api/barcodesettings"));
                var expected = (await app.Service.GetAppSettings()).ItemSettings;
                // Types and enabled flags must match the service's settings in the same order; the
                // type is cast to int because the JSON holds the enum as a number.
                Assert.Equal(expected.Select(s => (int)s.ItemSettingType), settings.Select(s => (int)s["itemSettingType"]));
                Assert.Equal(expected.Select(s => s.IsEnabled), settings.Select(s => (bool)s["isEnabled"]));

                // The search covers May 2026 and expects exactly one event, the imported one,
                // marked as current.
                var found = JArray.Parse(await http.GetStringAsync("api/events/find?fromDate=2026-05-01&toDate=2026-05-31"));
                Assert.Equal(evt.EventId, (int)found.Single()["eventId"]);
                Assert.True((bool)found.Single()["isCurrentEvent"]);
            }
        }

        [Fact]
        public async Task SyncsOnlyWhatChangedSinceFrom()
        {
            using (var app = new ScanningApp(web: true))
            using (var http = Client(app, "scanner-1"))
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                // Everything imported changed at 10:00; from 11:00 on only the two changes below.
                lock (app.Db.DbLock)
                using (var db = app.Db.Database())
                {
                    // Every imported row is set to 10:00 on 1 January 2020, so a from of 11:00
                    // that day keeps only rows changed by the two calls below.
                    var ten = new DateTime(2020, 1, 1, 10, 0, 0, DateTimeKind.Utc);
                    db.Execute("UPDATE Competitor SET LastUpdate=@0", ten);
                    db.Execute("UPDATE AccountTyreHistory SET LastUpdate=@0", ten);
                }
                var dan = await app.Competitor(evt.EventId, "Dan Moss");
                await app.Service.UpdateCompetitor(dan.CompetitorId, "44", dan.LicenceNumber, dan.PassBarcode);
                var cara = await app.Competitor(evt.EventId, "Cara Singh");
                await app.Service.RegisterTyre(evt.EventId, ScanningApp.Tyre(evt, cara, "MG300009", TyreType.Front | TyreType.Dry), "scanner-1");

                // The space and colons in the timestamp must be escaped to travel in the query
                // string.
                var from = Uri.EscapeDataString("2020-01-01 11:00:00Z");
                var competitors = JArray.Parse(await http.GetStringAsync($"api/event/{evt.EventId}/competitors?from={from}"));
                // Only Dan Moss was edited after 11:00; without from, all 4 imported competitors
                // come back.
                Assert.Equal(new[] { "Dan Moss" }, competitors.Select(c => (string)c["name"]));
                Assert.Equal(4, JArray.Parse(await http.GetStringAsync($"api/event/{evt.EventId}/competitors")).Count);

                var tyres = JArray.Parse(await http.GetStringAsync($"api/event/{evt.EventId}/accountTyreUsageHistory?from={from}"));
                // Cara's new tyre is the only tyre row written after 11:00.
                Assert.Equal(new[] { "MG300009" }, tyres.Select(t => (string)t["barcode"]));

                var history = JArray.Parse(await http.GetStringAsync($"api/event/{evt.EventId}/tyreUsageHistory"));
                // Ids are sorted on both sides so that order does not matter; NotEmpty stops the
                // test passing on two empty lists.
                Assert.Equal((await app.Service.GetTyreHistory()).Select(t => t.TyreHistoryId).OrderBy(i => i), history.Select(t => (Guid)t["tyreHistoryId"]).OrderBy(i => i));
                Assert.NotEmpty(history);
            }
        }

        [Fact]
        public async Task TyrePostsChangeTheStoreAndRaiseTheirMessages()
        {
            using (var app = new ScanningApp(web: true))
            using (var http = Client(app, "scanner-1"))
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                var tyre = ScanningApp.Tyre(evt, await app.Competitor(evt.EventId, "Cara Singh"), "MG300001", TyreType.Front | TyreType.Dry);
                var id = tyre.TyreHistoryId;
                var path = $"api/event/{evt.EventId}/";
                // Reads the row straight from the database under DbLock; it returns null once the
                // row is gone, which the last step relies on.
                AccountTyreHistory Stored()
                {
                    lock (app.Db.DbLock)
                    using (var db = app.Db.Database())
                    {
                        return db.SingleOrDefault<AccountTyreHistory>("SELECT * FROM AccountTyreHistory WHERE TyreHistoryId=@0", id);
                    }
                }

                var messages = new List<string>();
                using (app.Messenger.Register<TyreRegistered>().Subscribe(m => messages.Add("registered " + m.Barcode)))
                using (app.Messenger.Register<TyreUpdated>().Subscribe(m => messages.Add("updated " + m.TyreType)))
                using (app.Messenger.Register<TyreUnregistered>().Subscribe(m => messages.Add("unregistered")))
                using (app.Messenger.Register<TyreDeleted>().Subscribe(m => messages.Add("deleted " + m.Barcode)))
                {
                    await Post(http, path + "registerTyre", tyre);
                    Assert.Equal("MG300001", Stored().Barcode);

                    // TyreType is a flags enum, so the message below records the combined value as
                    // "Front, Wet".
                    await Post(http, path + "changeTyreType", new ChangeTyreTypeArgs { TyreHistoryId = id, TyreType = TyreType.Front | TyreType.Wet });
                    Assert.Equal(TyreType.Front | TyreType.Wet, Stored().TyreType);

                    // A scanner may leave out the time: the tyre is unregistered now.
                    var before = DateTime.UtcNow.AddSeconds(-1);
                    // An anonymous body with only the id, so no unregister time reaches the
                    // server.
                    await Post(http, path + "unregisterTyre", new { tyreHistoryId = id });
                    Assert.True(Stored().Unregistered);
                    Assert.InRange(Stored().UnregisteredTimestamp.Value, before, DateTime.UtcNow.AddSeconds(1));

                    // Reregistering posts the same tyre again, and the expected messages show it
                    // raises TyreRegistered a second time.
                    await Post(http, path + "reregisterTyre", tyre);
                    Assert.False(Stored().Unregistered);

                    await Post(http, path + "deleteTyre", new TyreHistoryIdArgs { TyreHistoryId = id });
                    Assert.Null(Stored());
                }
                // Checked after the subscriptions are disposed: the five posts raised exactly
                // these messages, in this order.
                Assert.Equal(new[] { "registered MG300001", "updated Front, Wet", "unregistered", "registered MG300001", "deleted MG300001" }, messages);

                var scan = new ScanLogInfo { Id = Guid.NewGuid(), ScanType = "Tyre", Barcode = "MG300001", CompetitorClassAndNumber = "SX 33", CompetitorName = "Cara Singh", ScanTime = DateTime.UtcNow };
                await Post(http, path + "logScan", scan);
                // A window of an hour either side of now; Single holds because this app's store
                // has no other scans.
                var logged = (await app.Service.GetScanLog(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1))).Single();
                Assert.Equal(new[] { "MG300001", "SX 33" }, new[] { logged.Barcode, logged.CompetitorClassAndNumber });
            }
        }

        [Fact]
        public async Task AnUploadedFileIsStoredUnderTheDeviceAndFileType()
        {
            // A new device id per run gives a folder that no earlier run or other test has used.
            var device = "test-" + Guid.NewGuid().ToString("N");
            // Uploads land under the device's folder, then a subfolder named by the fileType
            // field, keeping the uploaded file name.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ObriNo", "Scanner Downloads", device);
            using (var app = new ScanningApp(web: true))
            using (var http = Client(app, device))
            {
                var bytes = Encoding.UTF8.GetBytes("MG300001;Tyre\n");
                var content = new MultipartFormDataContent
                {
                    { new StringContent("scans"), "fileType" },
                    { new ByteArrayContent(bytes), "file", "scans.txt" }
                };
                // The finally removes the folder even when an assert fails; Exists guards the case
                // where the upload never created it.
                try
                {
                    var response = await http.PostAsync("file/upload", content);

                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "scans", "scans.txt")));
                }
                finally
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
            }
        }

        [Fact]
        public async Task AHostGivenLocalhostAnswersOnEveryAddress()
        {
            // The default WebHostUrl is localhost, and the scanners call this machine's network address.
            using (var app = new ScanningApp(web: true))
            using (var host = new WebHost(app.Container.Resolve<INancyBootstrapper>(), $"http://localhost:{FreePort.Next()}/"))
            using (var http = new HttpClient())
            {
                host.Start();
                // This client does not come from Client, so it adds the deviceId header itself.
                http.DefaultRequestHeaders.Add("deviceId", "scanner-1");
                var ping = await http.GetAsync($"http://127.0.0.1:{host.Url.Port}/api/ping");
                Assert.Equal(HttpStatusCode.OK, ping.StatusCode);
            }
        }

        [Fact]
        public async Task TheIndexAndAppDownloadPagesRender()
        {
            using (var app = new ScanningApp(web: true))
            using (var http = Client(app, "browser"))
            {
                // The empty path asks for the root page at WebUrl, which must come back as HTML.
                var index = await http.GetAsync("");
                Assert.Equal("text/html", index.Content.Headers.ContentType.MediaType);
                Assert.Contains("<h1>Tyre scanning</h1>", await index.Content.ReadAsStringAsync());

                Assert.Contains("<h1>Scanner app downloads</h1>", await http.GetStringAsync("app"));
                // Only the presence of a "packages" key is checked, not its contents.
                Assert.NotNull(JObject.Parse(await http.GetStringAsync("packages/appinfo"))["packages"]);
            }
        }
    }
}
