/*
 * Drives the simulator's WinForms windows from tests by reading private fields by name and
 * invoking private click handlers through reflection. Fixed loop ports and a process-wide
 * environment variable force these tests into one non-parallel collection. Replay builds a sample
 * SQLite database in a temp folder and points XDG_CONFIG_HOME at it. It then runs Heat 1, collects
 * the Tranx2 passings the start/finish Peer receives, and compares them with the grid's rows. The
 * variable and folder are restored or removed in finally, even on failure. Other tests work
 * against a decoder proxy that only records calls, query laps straight from the data provider, or
 * connect to a StandIn timing service and check what it logged or received.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Castle.DynamicProxy;
using ObriNo.Tests.Client;
using ObriNoService.Contracts.Dto;
using TimingServer;
using TranxDecoderSimulator;
using TranxDecoderSimulator.DataProviders;
using TranxDecoderSimulator.Decoder;
using TranxDecoderSimulator.Decoder.Photocells;
using Xunit;

namespace ObriNo.Tests.Simulator
{
    /// <summary>
    /// With DisableParallelization, xUnit runs this collection on its own, never alongside other
    /// collections.
    /// </summary>
    [CollectionDefinition(nameof(WindowJobs), DisableParallelization = true)]
    public class WindowJobs
    {
    }

    /// <summary>
    /// The jobs that run through the windows; the Tranx2 loops listen on their fixed ports (start/finish
    /// 5100, split 1 5300) and the race simulator's data folder is set for the whole process
    /// (XDG_CONFIG_HOME), so these tests run alone.
    /// </summary>
    [Collection(nameof(WindowJobs))]
    public class WindowJobTests
    {
        /// <summary>
        /// Field matches the exact private field name. A wrong name makes GetField return null, and
        /// the call throws.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// The handler is invoked as (sender, e) with the owner as sender, so Call only fits
        /// methods taking those two arguments.
        /// </summary>
        private static void Call(object owner, string name) =>
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { owner, EventArgs.Empty });

        [Fact]
        public void ManualPassingsCellSuspendMapAndGpsGoOutOnTheirLoops()
        {
            IDecoder decoder = new TranxDecoderSimulator.Decoder.TranxDecoder(false);
            decoder.EnableStartFinish();
            decoder.EnableS2();
            try
            {
                using (var sf = new Peer(5100, (byte)'\n'))
                using (var s2 = new Peer(5400, (byte)'\n'))
                {
                    // Both clients wait for a time answer first, so each loop has taken its client
                    // before any passing is sent.
                    sf.AskTranx2Time(15);
                    s2.AskTranx2Time(45);
                    decoder.SendPassing(Loop.S2, 501);
                    Assert.Equal(new[] { "@", "45", "501" }, s2.NextTranx2().Where((f, i) => i != 2).Take(3));
                    decoder.Suspend(501);
                    decoder.SendPassing(Loop.SF, 501);
                    decoder.SendAux(Loop.SF, AuxChannel.Photocell1);
                    // Field 3 of the next start/finish record is the photocell's 9991. A passing
                    // for the suspended 501 arriving first would have failed this assert.
                    Assert.Equal("9991", sf.NextTranx2()[3]);
                    decoder.Reinstate(501);
                    decoder.AddMapping(501, 777);
                    decoder.IsGpsSynchronised = true;
                    decoder.SendPassing(Loop.SF, 501);
                    var passing = sf.NextTranx2();
                    // The mapping makes the record carry 777 where 501 was sent.
                    Assert.Equal("777", passing[3]);
                    // With GPS synchronised, field 4 is expected to be above 1e9.
                    Assert.True(double.Parse(passing[4]) > 1e9);
                }
            }
            finally
            {
                // The loops are disabled in finally, so they do not stay enabled after a failed
                // assert.
                decoder.DisableStartFinish();
                decoder.DisableS2();
            }
        }

        [Fact]
        public void ListPortsShowsTheSerialPorts()
        {
            using (var main = new TranxDecoderSimulator.TranxDecoder())
            {
                Call(main, "btnListPorts_Click");
                var list = Application.OpenForms.OfType<frmListPorts>().Single();
                // The list box must hold exactly the system's serial port names, in the same
                // order.
                Assert.Equal(SerialPort.GetPortNames(), Field<ListBox>(list, "lbPorts").Items.Cast<string>());
                list.Close();
            }
        }

        /// <summary>
        /// Stands in for the decoder behind the loop boxes, listing the calls it gets.
        /// </summary>
        private sealed class DecoderCalls : List<string>, IInterceptor
        {
            /// <summary>
            /// Every call is added by method name. Only Tuple&lt;string, Loop&gt; results are
            /// filled, with ("", SF); no other return value is set.
            /// </summary>
            public void Intercept(IInvocation invocation)
            {
                Add(invocation.Method.Name);
                if (invocation.Method.ReturnType == typeof(Tuple<string, Loop>)) invocation.ReturnValue = Tuple.Create("", Loop.SF);
            }
        }

        [Fact]
        public void AfterASecondGoOneTickEnablesTheLoopOnce()
        {
            using (var main = new TranxDecoderSimulator.TranxDecoder())
            {
                main.Show();
                Field<ComboBox>(main, "DecoderTypes").SelectedItem = "Tranx2";
                // Setup runs twice, so the assert below shows that a repeated setup still gives
                // one decoder call per check change.
                Call(main, "SetupDecoders_Click");
                Call(main, "SetupDecoders_Click");
                var calls = new DecoderCalls();
                // The proxy replaces the decoders built above, so later calls are recorded instead
                // of reaching a loop.
                main.GetType().GetField("_decoders", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(main, new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IDecoder>(calls));
                Field<CheckBox>(main, "StartFinishEnabled").Checked = true;
                Field<CheckBox>(main, "StartFinishEnabled").Checked = false;
                // Exactly two names in this order: a third would mean a check change reached the
                // decoder twice.
                Assert.Equal(new[] { "EnableStartFinish", "DisableStartFinish" }, calls);
            }
        }

        /// <summary>
        /// Makes the sample database from timing.sql, and then the given SQL, in the app-data folder; returns its path.
        /// </summary>
        private static string SampleDb(string appData, string moreSql = "")
        {
            // The file goes to <appData>/ObriNo/Sample/timing.db3; the folder chain is created
            // first, as SQLite does not create folders.
            var db = Path.Combine(appData, "ObriNo", "Sample", "timing.db3");
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            using (var conn = new SQLiteConnection($"Data Source={db}"))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // timing.sql is read from the test assembly's folder, and the extra SQL is
                    // appended so one ExecuteNonQuery runs both.
                    cmd.CommandText = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(WindowJobTests).Assembly.Location), "timing.sql")) + moreSql;
                    cmd.ExecuteNonQuery();
                }
            }
            return db;
        }

        /// <summary>
        /// Opens the race simulator on the sample database (made from timing.sql in a temp app-data
        /// folder) with start/finish and split 1 enabled, picks the event and Heat 1, and runs it with
        /// no delays; returns the transponders start/finish got, in order (photocell passings as 9991).
        /// </summary>
        private static List<string> Replay(Action<RaceSimulator> beforeRun = null, Func<bool> until = null)
        {
            // A random folder name keeps each run's database apart from earlier runs.
            var appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            SampleDb(appData);
            // The old value is kept so finally can put it back for later tests.
            var oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            var decoder = new TranxDecoderSimulator.Decoder.TranxDecoder(false);
            decoder.EnableStartFinish();
            decoder.EnableS1();
            try
            {
                using (var sim = new RaceSimulator(decoder, new DecoderPhotocell(decoder), CellTypes.Decoder))
                using (var sf = new Peer(5100, (byte)'\n'))
                {
                    sim.Show();
                    sf.AskTranx2Time(15);
                    Call(sim, "btnConnect_Click");
                    Call(sim, "SelectV2EventClick");
                    // Index 1 is Heat 1 in the race list.
                    Field<ComboBox>(sim, "cbRace").SelectedIndex = 1;
                    // The rows are taken before the run, and rows with no bound data, such as the
                    // grid's new row, are dropped.
                    var rows = Field<DataGridView>(sim, "dgLaps").Rows.Cast<DataGridViewRow>().Select(r => (DataRowView)r.DataBoundItem).Where(r => r != null).ToList();
                    // beforeRun runs after the race is picked and before the run starts, so hooks
                    // see the grid as loaded.
                    beforeRun?.Invoke(sim);
                    Call(sim, "RunNoDelays_Click");
                    // A chip detection (aux flags 2) starts the photocell and sends nothing; with "Transponder
                    // passings only" ticked no photocell row is sent.
                    var txpOnly = Field<CheckBox>(sim, "txpOnly").Checked;
                    // Only start/finish rows count, since only that loop has a Peer. A "pc" row
                    // becomes "9991", and a row with auxFlags 2 is left out.
                    var expected = rows.Where(r => (string)r["Loop"] == "SF" && Convert.ToInt64(r["auxFlags"]) != 2 && !(txpOnly && (string)r["src"] == "pc"))
                        .Select(r => (string)r["src"] == "pc" ? "9991" : r["LongCode"].ToString()).ToList();
                    var got = new List<string>();
                    while (got.Count < expected.Count)
                    {
                        var record = sf.NextTranx2();
                        // Records other than passings ("@"), such as time answers, are read but
                        // not counted.
                        if (record[0] == "@") got.Add(record[3]);
                    }
                    // until is checked while messages are pumped, after every passing has arrived
                    // and before the window closes.
                    if (until != null) Peer.PumpUntil(until);
                    sim.Close();
                    Assert.Equal(expected, got);
                    return got;
                }
            }
            finally
            {
                decoder.DisableStartFinish();
                decoder.DisableS1();
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
                Directory.Delete(appData, true);
            }
        }

        [Fact]
        public void TheRaceSimulatorReplaysTheRecordedPassingsInOrder()
        {
            // The sample heat yields 14 start/finish passings.
            Assert.Equal(14, Replay().Count);
        }

        [Fact]
        public void TransponderPassingsOnlyLeavesThePhotocellRowsOut()
        {
            var got = Replay(sim => Field<CheckBox>(sim, "txpOnly").Checked = true);
            Assert.NotEmpty(got);
            Assert.DoesNotContain("9991", got);
        }

        [Fact]
        public void NothingReSortsTheGridWhileAReplayRunsSoEveryReplayedPassingKeepsItsRunColour()
        {
            // Run right after the race is picked, with the first Tx delay's re-sort still pending.
            var sortEnabled = new List<bool>();
            // A replayed "tx" row counts only once its back colour is one of these two.
            var runColours = new[] { System.Drawing.Color.FromArgb(230, 164, 71), System.Drawing.Color.FromArgb(116, 214, 139) };
            DataGridView grid = null;
            Replay(sim =>
            {
                var sort = Field<ComboBox>(sim, "SortSelection");
                sort.EnabledChanged += (s, e) => sortEnabled.Add(sort.Enabled);
                grid = Field<DataGridView>(sim, "dgLaps");
            }, () => sortEnabled.Count == 2 && grid.Rows.Cast<DataGridViewRow>().Where(r => (r.DataBoundItem as DataRowView)?["src"] as string == "tx")
                .All(r => runColours.Contains(r.DefaultCellStyle.BackColor)));
            // One false then one true means the sort box was disabled once for the run and enabled
            // once after it.
            Assert.Equal(new[] { false, true }, sortEnabled);
        }

        [Fact]
        public void WithNoCellTypeTheLapsComeInRaceTimeOrderWithTheirSectorTimes()
        {
            var appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                // Recorded later than the rest: a start/finish passing of 4100001 between its split 1 (25 s) and its line (35 s).
                var db = SampleDb(appData, "INSERT INTO Passing VALUES (100, 1, 1, 4100001, 36015000, 50, 120, 1, 2, 1, 0, 0, '2024-06-01 10:00:15.000', 0);");
                var laps = new SqLiteDataProvider { DatabaseName = db }.GetLaps(1, 0, false, CellTypes.None, new HashSet<Loop> { Loop.SF, Loop.S1 })
                    .Rows.Cast<DataRow>().ToList();
                // Comparing with the sorted list shows the laps come back in ascending race time,
                // including the inserted passing.
                Assert.Equal(laps.Select(r => (long)r["ZRaceTime"]).OrderBy(t => t), laps.Select(r => (long)r["ZRaceTime"]));
                // The lap at race time 30000 ms is 30 s less the split at 25 s, so its sector is 5
                // s.
                Assert.Equal(TimeSpan.FromSeconds(5), laps.Single(r => (long)r["ZRaceTime"] == 30000)["SectorTime"]);
                Assert.DoesNotContain(laps, r => (TimeSpan)r["SectorTime"] < TimeSpan.Zero);
            }
            finally
            {
                Directory.Delete(appData, true);
            }
        }

        private static void ConnectToTiming(RaceSimulator sim, StandIn standIn)
        {
            Field<TextBox>(sim, "textTimingIp").Text = standIn.Host;
            Call(sim, "btnConnectToTiming_Click");
            // The IP box turning LightGreen is taken as the sign that the connection is up.
            Peer.PumpUntil(() => Field<TextBox>(sim, "textTimingIp").BackColor == System.Drawing.Color.LightGreen);
        }

        [Fact]
        public void ClosingTheRaceSimulatorEndsItsTimingConnection()
        {
            using (var standIn = StandIn.Start(false).Result)
            {
                var disconnected = false;
                // The handler marks the connection as ended once the service logs the simulator's
                // disconnect line.
                standIn.Service.Log += line => disconnected |= line == "client disconnected: Simulator";
                Replay(sim => ConnectToTiming(sim, standIn));
                // Replay closes the window before returning, so the disconnect must be logged
                // within 5 s after that.
                Peer.PumpUntil(() => disconnected, 5000);
            }
        }

        [Fact]
        public void AutoModeFollowsTheSessionAndSendsItsNotificationAndFlag()
        {
            using (var standIn = StandIn.Start(false).Result)
            {
                // Session 7 has one competitor, 70 with number "12"; the asserts below expect
                // exactly these values.
                standIn.Service.Events.Add(new StoredEvent
                {
                    EventId = 1,
                    Sessions = { new StoredSession { SessionId = 7, Competitors = new List<SessionCompetitorInfo> { new SessionCompetitorInfo { RaceCompetitorId = 70, Number = "12" } } } }
                });
                Replay(sim =>
                {
                    ConnectToTiming(sim, standIn);
                    standIn.Service.StartSession(7);
                    // The run starts only after the simulator has loaded the session's one
                    // competitor.
                    Peer.PumpUntil(() => Field<IDictionary>(sim, "_currentSessionCompetitors").Count == 1);
                }, () => standIn.Service.Flags.Count == 1);
                var notification = Assert.Single(standIn.Service.DriverNotifications);
                Assert.Equal((7, 70, "12"), (notification.SessionId, notification.RaceCompetitorId, notification.CompetitorNumber));
                Assert.Equal(7, standIn.Service.Flags[0].SessionId);
            }
        }
    }
}
