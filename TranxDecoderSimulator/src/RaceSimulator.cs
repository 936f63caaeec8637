/*
 * Replays a stored race through a simulated decoder and photocell, one grid row at a time, in step
 * with the decoder's clock. The user picks a database, then an event, then a race; GetLaps reads
 * its passings and notifications into one table, and SortTable binds a sorted copy of that table
 * to the laps grid, ordered by time (tx rows pushed back by the Tx delay) or by passing number.
 * Run and Run (no delays) start a background thread in RunRace that walks the grid in displayed
 * order and sends each due row to the decoder, to the photocell or, for notifications, to the
 * timing service, colouring rows through the UI thread. StopRace, the run's cancellation token and
 * the _running flag end a run, and _paused with _offset let it be held and resumed. The delay and
 * sort controls are locked during a run, because a re-sort rebinds the rows it walks by index. The
 * timing service connection is optional and only supplies the active session and its competitors
 * to SendNotification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using ObriNo.Core.Enums;
using ObriNoService.Client;
using ObriNoService.Contracts.Command;
using ObriNoService.Contracts.Dto;
using ObriNoService.Contracts.Notification;
using TranxDecoderSimulator.DataProviders;
using TranxDecoderSimulator.Decoder;
using TranxDecoderSimulator.Decoder.Photocells;
using TranxDecoderSimulator.Extensions;
using Timer = System.Windows.Forms.Timer;

namespace TranxDecoderSimulator
{
    public partial class RaceSimulator : Form
    {
        /// <summary>
        /// The simulated decoder that every passing and aux signal goes through; its CurrentTime is
        /// the replay clock, and its suspend events recolour the grid.
        /// </summary>
        private readonly IDecoder _decoders;
        /// <summary>
        /// Photocell simulator that the run starts, sends to and stops; photocell rows and
        /// SendPhotocell reach it.
        /// </summary>
        private readonly IPhotocell _photocell;
        /// <summary>
        /// Cell type handed to the data provider with the laps; only REI2 makes StopPhotocell stop
        /// the photocell.
        /// </summary>
        private readonly CellTypes _cellType;
        /// <summary>
        /// Set by RunRace and cleared by StopRace; a run thread checks it after each 50 ms sleep
        /// and returns once it is false.
        /// </summary>
        private bool _running;
        private IDataProvider _dataProvider;
        /// <summary>
        /// Decoder time at which pause was pressed; on resume, the time elapsed since then is added
        /// to _offset.
        /// </summary>
        private TimeSpan _pauseTimestamp;
        /// <summary>
        /// While this is set, RunRace sends nothing and waits on its current row; a resume or
        /// StopRace clears it.
        /// </summary>
        private bool _paused;
        /// <summary>
        /// Length of the run's pauses in ms, subtracted from the replay clock.
        /// </summary>
        private double _offset;

        /// <summary>
        /// Each status has a pair of colours: the lighter one for rows not yet run
        /// (GetNotRunColour) and the stronger "Run" one for rows the run has sent (GetRunColour).
        /// </summary>
        private readonly Color _formation = Color.FromArgb(227, 200, 161);
        private readonly Color _formationRun = Color.FromArgb(230, 164, 71);
        private readonly Color _race = Color.FromArgb(204, 227, 210);
        private readonly Color _raceRun = Color.FromArgb(116, 214, 139);

        private readonly Color _redFlag = Color.FromArgb(255, 219, 219);
        private readonly Color _redFlagRun = Color.FromArgb(250, 170, 170);
        private readonly Color _slowDown = Color.FromArgb(192, 241, 247);
        private readonly Color _slowDownRun = Color.FromArgb(87, 231, 250);

        /// <summary>
        /// The suspended pair overrides any status while the row's transponder is in
        /// _suspendedTransponders.
        /// </summary>
        private readonly Color _suspended = Color.FromArgb(176, 145, 186);
        private readonly Color _suspendedRun = Color.FromArgb(154, 66, 184);

        private readonly Color _notification = Color.FromArgb(255, 169, 229);
        private readonly Color _notificationRun = Color.FromArgb(255, 69, 199);

        /// <summary>
        /// Run threads with their cancellation sources; StopRace cancels and clears them, so after
        /// a Run click this holds just the new run.
        /// </summary>
        private readonly List<(Thread thread, CancellationTokenSource cts)> _raceRunners = new List<(Thread thread, CancellationTokenSource cts)>();
        /// <summary>
        /// Decoder subscriptions, disposed when the form closes.
        /// </summary>
        private readonly List<IDisposable> _decoderSubscriptions = new List<IDisposable>();
        /// <summary>
        /// Maps a transponder number from the laps to the number sent to the decoder; it is
        /// replaced by the provider's map on database connect, and numbers not in it are sent
        /// unchanged.
        /// </summary>
        private Dictionary<int, int> _transponderMap = new Dictionary<int, int>();
        /// <summary>
        /// Transponders the decoder reports as suspended; only true entries are stored, and a
        /// release removes the entry.
        /// </summary>
        private readonly Dictionary<int, bool> _suspendedTransponders = new Dictionary<int, bool>();
        /// <summary>
        /// Timing client subscriptions, disposed and cleared on each reconnect and disposed on
        /// close.
        /// </summary>
        private readonly List<IDisposable> _timingSubscriptions = new List<IDisposable>();
        /// <summary>
        /// Competitors of the active timing session keyed by race competitor id, searched by number
        /// in SendNotification.
        /// </summary>
        private readonly Dictionary<int, SessionCompetitorInfo> _currentSessionCompetitors = new Dictionary<int, SessionCompetitorInfo>();
        /// <summary>
        /// Decoder time at run start, rounded down to whole seconds; row times are added to it to
        /// give absolute timestamps.
        /// </summary>
        private TimeSpan _startTime;
        /// <summary>
        /// Race time in seconds of the last coloured row; rows at or after it count as not yet run
        /// when suspensions recolour the grid.
        /// </summary>
        private double _lastRowRaceTime;

        private ITimingServiceClient _timingServiceClient;
        private SessionInfo _currentTimingSession;
        /// <summary>
        /// Debounces the delay box: each text change restarts it, and only its tick re-sorts.
        /// </summary>
        private Timer _txDelayChangedTimer;
        /// <summary>
        /// Unsorted laps and notification rows from GetLaps; SortTable binds a sorted copy, so this
        /// table stays in provider order.
        /// </summary>
        private DataTable _data;

        public delegate void MessageHandler(string msg);

        /// <summary>
        /// Wires decoder suspension events, builds the 750 ms re-sort debounce, sets the starting
        /// control states and a delay of 250, offers the two sort orders, then lists the databases.
        /// </summary>
        public RaceSimulator(IDecoder decoders, IPhotocell photocell, CellTypes cellType)
        {
            InitializeComponent();
            _decoders = decoders;
            _photocell = photocell;
            _cellType = cellType;
            // Item1 is the transponder id and Item2 whether it is now suspended.
            _decoderSubscriptions.Add(_decoders.SuspendStateChanged.Subscribe(x => OnTransponderStateChanged(x.Item1, x.Item2)));
            _txDelayChangedTimer = new Timer { Interval = 750 };
            // Example: typing "300" as three keystrokes less than 750 ms apart gives one re-sort,
            // 750 ms after the last; stopping the timer first makes each tick one-shot.
            _txDelayChangedTimer.Tick += (timer, e) =>
            {
                ((Timer)timer).Stop();
                if (_data != null)
                    SortTable(_data);
            };
            // The race list stays locked until an event is chosen, Run until a race is loaded, and
            // the timing IP box and its button until Auto mode is toggled.
            SetFieldProtection(false);
            btnRun.Enabled = false;
            textTimingIp.Enabled = false;
            btnConnectToTiming.Enabled = false;
            tbTxDelay.Text = "250";
            // SortTable matches these strings exactly: "Passing No." switches to passing-number
            // order, and anything else sorts by time.
            SortSelection.DataSource = new List<string> { "Timestamp", "Passing No." };

            _dataProvider = new SqLiteDataProvider(); //for now always uses SQLite
            ReloadDatabases();
        }

        /// <summary>
        /// Sends a photocell signal on loop SF, channel 2, stamped with the decoder's current
        /// timestamp.
        /// </summary>
        public void SendPhotocell()
        {
            var ts = _decoders.GetTimestampAsLong();
            _photocell.Send(Loop.SF, ts, 2);
        }

        public void SendSync()
        {
            // Sends an aux Photocell1 signal on loop SF through the decoder.
            _decoders.SendAux(Loop.SF, AuxChannel.Photocell1);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The stopped run is waited for, so that it does not reach the form once it is gone;
            // the timing connection ends with the form.
            var runners = _raceRunners.Select(r => r.thread).ToList();
            // The threads were copied beforehand because StopRace clears _raceRunners; the joins
            // after it give each cancelled thread up to one second to end.
            StopRace();
            runners.ForEach(t => t.Join(1000));
            _decoderSubscriptions.ForEach(d => d.Dispose());
            _timingServiceClient?.Dispose();
            _timingSubscriptions.ForEach(d => d.Dispose());
            base.OnClosed(e);
        }

        /// <summary>
        /// Keeps _suspendedTransponders in step with the decoder, then recolours the rows that have
        /// not been run.
        /// </summary>
        private void OnTransponderStateChanged(int transponderId, bool suspended)
        {
            if (suspended)
                _suspendedTransponders[transponderId] = true;
            else
                _suspendedTransponders.Remove(transponderId);
            //recolor
            foreach (DataGridViewRow row in dgLaps.Rows)
            {
                var status = row.Cells["Status"].Value;
                // Only rows at or past the last run row are recoloured: the row's ZRaceTime in ms
                // over 1000 is compared with _lastRowRaceTime in seconds, so 45250 ms gives 45.25,
                // which is at or past a last-run 45.0; rows already run keep their run colour.
                if (status != null && Int32.TryParse(row.Cells["LongCode"].Value.ToString(), out var rowTransponderId) && Int64.TryParse(row.Cells["ZRaceTime"].Value.ToString(), out var raceTime))
                    if (raceTime / 1000.0 >= _lastRowRaceTime) 
                        row.DefaultCellStyle.BackColor = GetNotRunColour(rowTransponderId, Convert.ToByte(status));
            }
        }

        /// <summary>
        /// Only the race list is switched; SelectV2EventClick turns it on once an event's races are
        /// loaded.
        /// </summary>
        private void SetFieldProtection(bool enabled)
        {
            cbRace.Enabled = enabled;
        }

        private void GetRacesFromPassingsLog()
        {

        }

        /// <summary>
        /// Binds the current event's entrants to the Entrants tab, with columns generated from the
        /// data.
        /// </summary>
        private void GetEntrants()
        {

            var entrants = _dataProvider.GetEntrants();
            dgEntrants.DataSource = entrants;
            dgEntrants.AutoGenerateColumns = true;
        }

        /// <summary>
        /// Any running replay is stopped before the grid is rebuilt for the new race.
        /// </summary>
        private void CbRaceSelectedIndexChanged(object sender, EventArgs e)
        {
            StopRace();
            var row = cbRace.SelectedItem as DataRowView;
            // The Id comes from the selected DataRowView; ids of 0 or below load nothing and leave
            // Run as it was.
            var id = Convert.ToInt32(row.Row["Id"]);
            if (id > 0)
            {
                // Notifications are read first because GetLaps merges them into the same table as
                // the laps.
                var notifications = GetNotifications(id);
                GetLaps(id, cbSkipRollingLaps.Checked, _cellType, notifications);
                btnRun.Enabled = true;
            }
        }

        private void GetLaps(int raceNo, bool skipRollingLaps, CellTypes cellType, List<DataProviders.Notification> notifications)
        {
            // Only loops the decoder has enabled are requested; RunRace also checks LoopEnabled
            // for each row when sending.
            var allLoops = new HashSet<Loop>(Enum.GetValues(typeof(Loop)).Cast<Loop>().Where(l => _decoders.LoopEnabled(l)));
            var data = _dataProvider.GetLaps(raceNo, _decoders.NumberOfSectors, skipRollingLaps, cellType, allLoops);
            long raceStartTime = 0;
            DateTime? raceStartUtc = null;
            for (var i = 0; i < data.Rows.Count; i++)
            {
                // ix numbers the provider's rows from 1 in their order; notification rows are
                // added after this loop and get no number from it.
                data.Rows[i]["ix"] = i + 1;
                if (notifications.Any())
                {
                    // The first row's PassingTime less its ZRaceTime is the laps' zero, kept only
                    // when there are notifications to place.
                    if (!raceStartUtc.HasValue)
                        raceStartUtc = Convert.ToDateTime(data.Rows[i]["PassingTime"]).AddMilliseconds(-(long)data.Rows[i]["ZRaceTime"]);
                    var status = Convert.ToInt32(data.Rows[i]["Status"]);
                    var raceTimeReqOffset = (long)data.Rows[i]["ZRaceTime"];
                    if (status == (int)PassingStatus.Race && raceStartTime == 0 || raceStartTime > raceTimeReqOffset)
                        raceStartTime = raceTimeReqOffset;
                }
            }

            // Each notification becomes a row of its own; its empty Loop tells RunRace to send it
            // through SendNotification instead of the decoder.
            foreach (var n in notifications)
            {
                var row = data.NewRow();
                // Offset of the notification from the laps' zero, in ms. With no rows, the
                // notification's own race start is used instead. Example: a zero at 14:00:00.000
                // and a request at 14:02:30.500 give 150500 ms.
                var timeOff = (n.RequestedTime - (raceStartUtc ?? n.RaceStartTime)).TotalMilliseconds;
                row["Loop"] = "";
                row["ZRaceTime"] = timeOff;
                row["RaceTime"] = TimeSpan.FromMilliseconds(timeOff);
                // The race competitor number is preferred; the plain competitor number is used
                // when it is blank.
                row["carno"] = string.IsNullOrWhiteSpace(n.RaceCompetitorNumber)
                    ? n.CompetitorNumber
                    : n.RaceCompetitorNumber;
                // firstname shows the type's description and the message, while src keeps the type
                // itself for RunRace to parse back.
                row["firstname"] = n.NotificationType.Description() + " - " + n.NotificationMessage;
                row["src"] = n.NotificationType;
                // Status 128 selects the notification colours in GetRunColour and GetNotRunColour.
                row["Status"] = (byte)128; //"Notification"
                data.Rows.Add(row);
            }

            // SetColumnWidths sets widths by position 0 to 12, so those widths follow this order.
            var desiredOrder = new List<string>
            {
                "ix",
                "Loop",
                "carno",
                "firstname",
                "transno",
                "LongCode",
                "ZRaceTime",
                "Hits",
                "SigLevel",
                "Lap",
                "Status",
                "RaceCompetitorId",
                "StatusFlags",
                "ClassCode",
                "src",
                "SectorTime",
                "RaceTime",
                "Split1",
                "Split2",
                "Split3"
            };

            var columns = data.Columns.OfType<DataColumn>().ToList();
            foreach (var column in columns)
            {
                // Each listed column is moved to its index in desiredOrder; unlisted columns are
                // shifted by these moves.
                var ix = desiredOrder.IndexOf(column.ColumnName);
                if (ix >= 0)
                {
                    column.SetOrdinal(ix);
                }
            }
                
            // Kept so that a change of delay or sort order can re-sort from the same rows.
            _data = data;

            SortTable(_data);
        }

        /// <summary>
        /// Builds a sorted copy of the table and binds it to the laps grid, then restores row
        /// colours and column widths.
        /// </summary>
        private void SortTable(DataTable table)
        {
            var sorted = table.Clone();
            var rows = new List<DataRow>();
            foreach (DataRow r in table.Rows)
            {
                rows.Add(r);
            }

            // Delay in ms from the delay box; text that is not an integer counts as 0.
            int txDelay = int.TryParse(tbTxDelay.Text, out var td) ? td : 0;
            // Example: with a 250 ms delay, a tx row at 10000 ms sorts as 10250, after a row of
            // another source at 10100. Only src "tx" gets the delay.
            rows.Sort((r1, r2) =>
            {
                var src1 = (string)r1["src"];
                var src2 = (string)r2["src"];
                var l1 = (long)r1["ZRaceTime"];
                if (src1 == "tx") l1 += txDelay;
                var l2 = (long)r2["ZRaceTime"];
                if (src2 == "tx") l2 += txDelay;
                // In "Passing No." order, two tx rows compare by passing number when the first is
                // above 0 and the numbers differ; any other pair compares by time. Example: tx
                // passings 41 at 12000 ms and 40 at 12100 ms put 40 first.
                if ("Passing No.".Equals(SortSelection.SelectedItem))
                {
                    if (src1 == "tx" && src2 == "tx")
                    {
                        var r1Pn = Convert.ToInt64(r1["passingNumber"]);
                        var r2Pn = Convert.ToInt64(r2["passingNumber"]);
                        if (r1Pn > 0 && r1Pn != r2Pn)
                            return r1Pn.CompareTo(r2Pn);  
                    }
                }
                return l1.CompareTo(l2);
            });
            foreach (var r in rows)
                sorted.Rows.Add(r.ItemArray);

            // Rebinding gives the grid new rows, so colours and column widths are applied again
            // after it.
            dgLaps.DataSource = sorted.DefaultView;
            dgLaps.AutoGenerateColumns = true;
            ResetRowColours();
            SetColumnWidths();
        }

        /// <summary>
        /// Orders DataRows after anything that is not a row. A fixed 250 ms is added to tx times,
        /// two tx rows with positive passing numbers compare by number, and unreadable times or
        /// numbers count as 0.
        /// </summary>
        class RowComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                var xIsRow = x is DataRow;
                var yIsRow = y is DataRow;
                if (!xIsRow && !yIsRow) //both are not data rows - equal
                    return 0;
                if (xIsRow && !yIsRow) //first is a data row but second is not - first is greater
                    return 1;
                if (yIsRow && !xIsRow) //second is a data row but first is not - second is greater
                    return -1;
                var row1 = (DataRow)x;
                var row2 = (DataRow)y;
                var src1 = row1["src"].ToString();
                var src2 = row2["src"].ToString();
                // Example: a tx row at 5000 gives 5250, so a pc row at 5100 keeps 5100 and sorts
                // first.
                var r1Timestamp = long.TryParse(row1["ZRaceTime"].ToString(), out var t1) ? src1 == "tx" ? t1 + 250 : t1 : 0;
                var r2Timestamp = long.TryParse(row2["ZRaceTime"].ToString(), out var t2) ? src2 == "tx" ? t2 + 250 : t2 : 0;
                var r1Pn = int.TryParse(row1["passingNumber"].ToString(), out var pn1) ? pn1 : 0;
                var r2Pn = int.TryParse(row2["passingNumber"].ToString(), out var pn2) ? pn2 : 0;
                if (src1 == "tx" && src2 == "tx" && r1Pn > 0 && r2Pn > 0)
                    return r1Pn.CompareTo(r2Pn);
                return r1Timestamp.CompareTo(r2Timestamp);
            }
        }

        /// <summary>
        /// The race's notifications, straight from the provider.
        /// </summary>
        private List<DataProviders.Notification> GetNotifications(int raceNo)
        {
            return _dataProvider.GetNotifications(raceNo);
        }

        private void SetColumnWidths()
        {
            // Fixed widths only take effect with auto-sizing off (the designer sets None too:
            // Mono throws binding this grid with AllCells). Columns 0 to 12 must exist.
            dgLaps.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            dgLaps.Columns[0].Width = 45;
            dgLaps.Columns[1].Width = 40;
            dgLaps.Columns[2].Width = 40;
            dgLaps.Columns[3].Width = 100;
            dgLaps.Columns[4].Width = 60;
            dgLaps.Columns[5].Width = 60;
            dgLaps.Columns[6].Width = 80;
            dgLaps.Columns[7].Width = 35;
            dgLaps.Columns[8].Width = 35;
            dgLaps.Columns[9].Width = 40;
            dgLaps.Columns[10].Width = 60;
            dgLaps.Columns[11].Width = 35;
            dgLaps.Columns[12].Width = 60;
        }

        /// <summary>
        /// Paints each row that has a status in its not-run colour; a missing or unreadable
        /// LongCode counts as transponder 0.
        /// </summary>
        private void ResetRowColours()
        {
            foreach (DataGridViewRow row in dgLaps.Rows)
            {
                var status = row.Cells["Status"].Value;
                var transponderNumber = 0;
                if (row.Cells["LongCode"].Value != null)
                    Int32.TryParse(row.Cells["LongCode"].Value.ToString(), out transponderNumber);
                if (status != null)
                {
                    row.DefaultCellStyle.BackColor = GetNotRunColour(transponderNumber, Convert.ToByte(status));
                }
            }
        }

        private void BtnRunClick(object sender, EventArgs e)
        {
            // Resume keeps the same thread and only adds the pause length to the replay clock's offset.
            if (_paused)
            {
                // Example: paused at decoder time 60 s and resumed at 75 s adds 15000 ms, so the
                // replay clock carries on from 60 s.
                _offset += (_decoders.CurrentTime - _pauseTimestamp).TotalMilliseconds;
                _paused = false;
            }
            else
            {
                // When not paused, any run is stopped and a new timed run starts from the top of
                // the grid.
                StopRace();
                var cts = new CancellationTokenSource();
                // StopRace has just emptied _raceRunners, so the loop starts only the new thread;
                // as a background thread it does not keep the process alive.
                _raceRunners.Add((new Thread(() => RunRace(_decoders, true, false, cts.Token)) { IsBackground = true }, cts));
                foreach (var (thread, _) in _raceRunners)
                    thread.Start();
            }
        }

        /// <summary>
        /// Starts a run that sends rows as fast as the loop goes, without waiting for their race
        /// times; it always starts over and never resumes.
        /// </summary>
        private void RunNoDelays_Click(object sender, EventArgs e)
        {
            StopRace();
            var cts = new CancellationTokenSource();
            _raceRunners.Add((new Thread(() => RunRace(_decoders, true, true, cts.Token)) { IsBackground = true }, cts));
            foreach (var (thread, _) in _raceRunners)
                thread.Start();
        }

        private void StopRace()
        {
            // A run thread returns at its next 50 ms check once this is false, and cancellation
            // also ends its row loops.
            _running = false;
            // Queued on the UI thread, as the run's start queues the lock of the boxes that re-sort
            // the grid.
            this.BeginInvoke(new Action(() => tbTxDelay.Enabled = SortSelection.Enabled = true ));
            foreach (var (thread, cts) in _raceRunners)
            {
                cts.Cancel();
            }
            _raceRunners.Clear();
            // Clearing the pause makes the next Run click start over instead of resuming.
            _paused = false;
        }

        /// <summary>
        /// Runs on a background thread. It walks the grid rows in displayed order and holds each
        /// row until the replay clock reaches its ZRaceTime (unless noDelay), then sends it
        /// according to its src and colours it.
        /// </summary>
        private void RunRace(IDecoder decoders, bool highlightGrid, bool noDelay, CancellationToken ct)
        {
            try
            {
                // StopRace clears this flag again; the run reads it after each sleep.
                _running = true;
                // The run walks the grid by index, so nothing may re-sort it until the run stops;
                // the controls and the grid are read and coloured on the UI thread.
                this.BeginInvoke(new Action(() => tbTxDelay.Enabled = SortSelection.Enabled = false));
                // A re-sort still pending from the delay box is done before the run walks the grid.
                Invoke(new Action(() => { if (_txDelayChangedTimer.Enabled && _data != null) { _txDelayChangedTimer.Stop(); SortTable(_data); } }));
                int txDelay = (int)Invoke(new Func<int>(() => int.TryParse(tbTxDelay.Text, out var td) ? td : 0));
                // "Transponder passings only" leaves the photocell rows out of this run.
                var transponderPassingsOnly = (bool)Invoke(new Func<bool>(() => txpOnly.Checked));
                if (highlightGrid)
                {
                    // Done synchronously, so every row is in its not-run colour before the first
                    // send.
                    Invoke(new Action(ResetRowColours));
                }
                // When any row is a ChipDetection aux row, that row starts the photocell itself,
                // and the early start below is skipped.
                var containsNonPassingRows = (bool)Invoke(new Func<bool>(() => dgLaps.Rows.Cast<DataGridViewRow>().Any(r =>
                {
                    var cell = r.Cells["auxFlags"];
                    var cellValue = cell?.Value;
                    return cellValue != null && cellValue != DBNull.Value && (long)cellValue == (long)AuxInputFlag.ChipDetection;
                })));
                // State at run start: no pause offset, decoder time rounded down (123.7 s gives
                // 123 s), and no row run yet.
                _offset = 0;
                _startTime = TimeSpan.FromSeconds(Math.Floor(decoders.CurrentTime.TotalSeconds));
                // Wall clock used only for the race time label; decoder time drives the sending.
                var raceStartUtc = DateTime.Now;
                _lastRowRaceTime = 0;

                var photocellSent = false;
                var i = 0;
                // Each pass sends every due row, then sleeps 50 ms and comes back to the first row
                // not yet sent; it ends on cancellation or once the index passes the last row.
                while (!ct.IsCancellationRequested)
                {
                    if (i >= dgLaps.Rows.Count)
                        break;
                    while (i < dgLaps.Rows.Count)
                    {
                        if (ct.IsCancellationRequested)
                            break;
                        // The label shows wall-clock time since start, pauses included; it is set
                        // through BeginInvoke because this runs off the UI thread.
                        var span = DateTime.Now.Subtract(raceStartUtc);
                        var raceTimeText = span.ToString("hh\\:mm\\:ss");
                        RaceTime.BeginInvoke(new Action(() => RaceTime.Text = raceTimeText));
                        // Rows without a readable ZRaceTime are skipped.
                        if (dgLaps.Rows[i].Cells["ZRaceTime"].Value == null ||
                            !long.TryParse(dgLaps.Rows[i].Cells["ZRaceTime"].Value.ToString(),
                                out var lapRaceTime))
                        {
                            i++;
                        }
                        else
                        {
                            var row = dgLaps.Rows[i];
                            var rowData = (DataRowView)row.DataBoundItem;
                            if (rowData == null)
                                i++;
                            else
                            {
                                var r = rowData.Row;
                                // Example: a _startTime of 123 s and a row at 45250 ms give
                                // absTime 168250 ms, tsFormatted 45.25 and tsFormattedAbs 168.25
                                // s.
                                var timestampMs = lapRaceTime;
                                var absTime = (long)_startTime.TotalMilliseconds + timestampMs;
                                var tsFormatted = timestampMs / 1000.0;
                                var tsFormattedAbs = Math.Floor(_startTime.TotalSeconds) + tsFormatted;
                                var status = Convert.ToByte(row.Cells["Status"].Value ?? 0);
                                // Replay clock in milliseconds since the run began, less _offset
                                // (the length of the pauses), so a resumed run carries on from
                                // the row where it stopped rather than catching up.
                                var simTimeMs = (decoders.CurrentTime - _startTime)
                                    .TotalSeconds * 1000 - _offset;
                                // A row waits while paused or, in timed mode, until the clock
                                // reaches its time: a row at 10000 ms waits with the clock at 9500
                                // and is sent at 10000. Leaving the inner loop here leads to the
                                // 50 ms sleep.
                                if (_paused || !noDelay && timestampMs >= simTimeMs)
                                {
                                    // The photocell is started once, 2 s before the first waiting
                                    // Race row, as soon as the clock is within 2 s of it: for a
                                    // row at 10000 ms this happens from 8000 ms, at absTime minus
                                    // 2000.
                                    if (!containsNonPassingRows && !photocellSent &&
                                        timestampMs <= simTimeMs + 2000 && status == (byte)PassingStatus.Race)
                                    {
                                        _photocell.Start(absTime - 2000);
                                        photocellSent = true;
                                    }

                                    break;
                                }

                                // An empty Loop marks a notification row built in GetLaps.
                                var loopId = r["Loop"].ToString();
                                if (string.IsNullOrWhiteSpace(loopId))
                                {
                                    //none-passing message
                                    var number = r["carno"].ToString();
                                    // A src that does not parse as a DriverNotificationType skips
                                    // the send, but the row still counts as run.
                                    if (Enum.TryParse(r["src"].ToString(), false, out DriverNotificationType type))
                                    {
                                        SendNotification(number, type);
                                    }

                                    i++;
                                }
                                else
                                {
                                    // The Loop column holds a Loop name; rows on loops disabled on
                                    // the decoder are skipped.
                                    var loop = (Loop)Enum.Parse(typeof(Loop), loopId);
                                    if (!decoders.LoopEnabled(loop))
                                    {
                                        i++;
                                        continue;
                                    }

                                    // The index moves on before the transponder check, so the
                                    // continue below cannot repeat the row.
                                    i++;
                                    if (!int.TryParse(r["LongCode"].ToString(), out var transponder))
                                        continue;
                                    // Numbers loaded from the provider's transponder map are
                                    // swapped in before sending and colouring.
                                    if (_transponderMap.TryGetValue(transponder, out var newNumber))
                                        transponder = newNumber;
                                    var hits = Convert.ToInt16(r["Hits"]);
                                    var sigLevel = Convert.ToDouble(r["SigLevel"]);
                                    // Positive levels pass through unchanged; others become 2 ×
                                    // level + 284, so −100 gives 84.
                                    var rawSiglevel = sigLevel > 0 ? (int)sigLevel : (int)(2 * sigLevel + 284);
                                    // Only bit 0 of StatusFlags is passed on, as the boolean after
                                    // the null argument.
                                    var transpondingStatus = Convert.ToInt32(r["StatusFlags"]);
                                    var src = r["src"].ToString();
                                    // pc rows go to the photocell (skipped with Transponder
                                    // passings only), man rows send nothing, and any other source,
                                    // tx included, becomes a decoder passing at the absolute time
                                    // in seconds.
                                    switch (src)
                                    {
                                        case "pc":
                                            if (transponderPassingsOnly)
                                                break;
                                            var auxFlags = (AuxInputFlag)Convert.ToInt32(r["auxFlags"]);
                                            {
                                                // A ChipDetection row starts the photocell at the
                                                // row's time and sends nothing else.
                                                if (auxFlags == AuxInputFlag.ChipDetection)
                                                {
                                                    _photocell.Start(absTime);
                                                    photocellSent = true;
                                                    break;
                                                }

                                                // Only an exact Photocell2 value gives channel 2;
                                                // other values go through the HasFlag checks for
                                                // channels 3 to 6 in that order, and anything else
                                                // uses channel 1.
                                                var ch = 0;
                                                if (auxFlags == AuxInputFlag.Photocell2)
                                                    ch = 2;
                                                else if (auxFlags.HasFlag(AuxInputFlag.Photocell3))
                                                    ch = 3;
                                                else if (auxFlags.HasFlag(AuxInputFlag.Photocell4))
                                                    ch = 4;
                                                else if (auxFlags.HasFlag(AuxInputFlag.Photocell5))
                                                    ch = 5;
                                                else if (auxFlags.HasFlag(AuxInputFlag.Photocell6))
                                                    ch = 6;
                                                else
                                                    ch = 1;

                                                _photocell.Send(loop, absTime, ch);
                                            }
                                            break;
                                        case "man":
                                            break;
                                        default:
                                            decoders.SendPassing(loop, transponder, hits, rawSiglevel, tsFormattedAbs,
                                                null, (transpondingStatus & 1) == 1, false, false);
                                            break;
                                    }

                                    // Rows with a status above 0 take their run colour and set
                                    // _lastRowRaceTime; the grid scrolls to the row even when its
                                    // status is 0.
                                    if (highlightGrid)
                                    {
                                        if (status > 0)
                                        {
                                            dgLaps.BeginInvoke(new Action(() => row.DefaultCellStyle.BackColor = GetRunColour(transponder, status)));
                                            _lastRowRaceTime = tsFormatted;
                                        }

                                        SetTopRow(row.Index);
                                    }

                                    // When the index reaches the last row, control goes to the
                                    // outer 50 ms sleep, and the last row is read on the next
                                    // pass.
                                    if (i >= dgLaps.Rows.Count - 1)
                                        break;
                                    Thread.Yield();
                                }
                            }
                        }
                    }

                    // The sleep sets the polling rate for waiting rows; an interrupt or a cleared
                    // _running ends the run through the finally block.
                    try
                    {
                        Thread.Sleep(TimeSpan.FromMilliseconds(50));
                        if (!_running)
                            return;
                    }
                    catch (ThreadInterruptedException)
                    {
                        return;
                    }
                }
            }
            finally
            {
                // Whatever ends the run (cancellation, the last row or an exception), the
                // photocell is stopped; the run state is reset, on the UI thread, unless a stop
                // (or a new run's start) has already done so.
                StopPhotocell();
                if (!ct.IsCancellationRequested)
                    BeginInvoke(new Action(() => { if (!ct.IsCancellationRequested) StopRace(); }));
            }
        }

        /// <summary>
        /// Only REI2 photocells are stopped when a run ends.
        /// </summary>
        private void StopPhotocell()
        {
            if (_cellType == CellTypes.REI2) 
                _photocell.Stop();
        }

        /// <summary>
        /// A suspended transponder wins over the status; otherwise the status picks the colour, 128
        /// marks notification rows, and any other status gives white.
        /// </summary>
        private Color GetRunColour(int transponderId, byte status)
        {
            if (_suspendedTransponders.TryGetValue(transponderId, out var suspended) && suspended)
                return _suspendedRun;
            switch (status)
            {
                case (byte)PassingStatus.WarmUp:
                    return _formationRun;
                case (byte)PassingStatus.Race:
                    return _raceRun;
                case (byte)PassingStatus.SlowDown:
                    return _slowDownRun;
                case (byte)PassingStatus.RedFlagRollback:
                case (byte)PassingStatus.RedFlagFormation:
                    return _redFlagRun;
                case 128:
                    return _notificationRun;
            }
            return Color.White;
        }

        /// <summary>
        /// Makes the same choice as GetRunColour with the lighter not-run colours.
        /// </summary>
        private Color GetNotRunColour(int transponderId, byte status)
        {
            if (_suspendedTransponders.TryGetValue(transponderId, out var suspended) && suspended)
                return _suspended;
            switch (status)
            {
                case (byte)PassingStatus.WarmUp:
                    return _formation;
                case (byte)PassingStatus.Race:
                    return _race;
                case (byte)PassingStatus.SlowDown:
                    return _slowDown;
                case (byte)PassingStatus.RedFlagRollback:
                case (byte)PassingStatus.RedFlagFormation:
                    return _redFlag;
                case 128:
                    return _notification;
            }
            return Color.White;
        }

        /// <summary>
        /// Marshals itself to the UI thread. It puts the current row five rows below the top (row
        /// 12 gives top row 7, row 3 gives 0) and leaves the grid alone while the mouse pointer is
        /// over it.
        /// </summary>
        private void SetTopRow(int currentRowIndex)
        {
            if (dgLaps.InvokeRequired)
            {
                dgLaps.BeginInvoke(new Action<int>(SetTopRow), currentRowIndex);
            }
            else if (!MouseIsOverControl(dgLaps))
            {
                var topRowIx = Math.Max(0, currentRowIndex - 5);
                dgLaps.FirstDisplayedCell = dgLaps.Rows[topRowIx].Cells[0];
            }
        }

        /// <summary>
        /// The cursor's screen position is converted to the control's client coordinates before the
        /// test.
        /// </summary>
        private bool MouseIsOverControl(Control target)
        {
            return target.ClientRectangle.Contains(target.PointToClient(Cursor.Position));
        }

        private void BtnStopClick(object sender, EventArgs e)
        {
            StopRace();
        }

        /// <summary>
        /// Replaces the whole map; transponders missing from it are sent with their own number.
        /// </summary>
        private void LoadV2TxMap()
        {
            _transponderMap = _dataProvider.GetTransponderMap();
        }

        /// <summary>
        /// Fills the event list for the database chosen on connect.
        /// </summary>
        private void LoadV2Events()
        {
            cbEventsV2.DataSource = _dataProvider.GetEvents();
        }

        /// <summary>
        /// Sets the chosen event on the provider, loads its entrants and races and unlocks the race
        /// list; Run stays off until a race is chosen.
        /// </summary>
        private void SelectV2EventClick(object sender, EventArgs e)
        {
            var ev = cbEventsV2.SelectedItem as DataProviders.Event;
            if (ev == null)
                return;
            _dataProvider.EventId = ev.Id;
            GetEntrants();
            GetRacesFromMsportsDb();
            SetFieldProtection(true);
            btnRun.Enabled = false;
        }

        private void GetRacesFromMsportsDb()
        {
            var dataTable = _dataProvider.GetRaces();
            cbRace.DataSource = dataTable;
            cbRace.DisplayMember = "Name";
            cbRace.ValueMember = "Id";
        }

        /// <summary>
        /// Records the decoder time and holds RunRace on its current row until Run resumes it.
        /// </summary>
        private void BtnPauseClick(object sender, EventArgs e)
        {
            _pauseTimestamp = _decoders.CurrentTime;
            _paused = true;
        }

        /// <summary>
        /// The database name must be set first, because the events and the transponder map are both
        /// read from it.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            _dataProvider.DatabaseName =  (string)databases.SelectedItem;
            LoadV2Events();
            LoadV2TxMap();
        }

        private void cbSkipRollingLaps_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Formats only the display; the bound values stay in milliseconds or TimeSpans, which the
        /// run and the sort read.
        /// </summary>
        private void dgLaps_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            switch (dgLaps.Columns[e.ColumnIndex].Name)
            {
                case "ZRaceTime":
                    e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                    // Example: 3723456 ms shows as 1:02:03.456.
                    if (e.Value != null)
                        e.Value = TimeSpan.FromSeconds((long)e.Value / 1000.0).ToString("h\\:mm\\:ss\\.fff");
                    break;
                case "zlastlap":
                    e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                    // Example: 83456 ms shows as 1:23.456.
                    if (e.Value != null && e.Value != DBNull.Value)
                        e.Value = TimeSpan.FromSeconds((long)e.Value / 1000.0).ToString("m\\:ss\\.fff");
                    break;
                case "SectorTime":
                case "RaceTime":
                    e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                    // The m format leaves hours out, so a time of 1:02:03.456 shows as 2:03.456.
                    if (e.Value != null && e.Value != DBNull.Value)
                        e.Value = ((TimeSpan)e.Value).ToString("m\\:ss\\.fff");
                    break;
                case "firstname":
                    e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                    break;
                default:
                    e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                    break;
            }
        }

        private void ReloadDatabases()
        {
            databases.DataSource = _dataProvider.GetDatabases();
        }

        /// <summary>
        /// Any change, checking or unchecking, enables the timing IP box and its button.
        /// </summary>
        private void chkAutoMode_CheckedChanged(object sender, EventArgs e)
        {
            textTimingIp.Enabled = true;
            btnConnectToTiming.Enabled = true;
        }

        /// <summary>
        /// Replaces any earlier client and its subscriptions with a new connection to the address
        /// in the IP box; failures are shown in a message box.
        /// </summary>
        private async void btnConnectToTiming_Click(object sender, EventArgs e)
        {
            try
            {
                _timingServiceClient?.Dispose();
                _timingSubscriptions.ForEach(d => d.Dispose());
                _timingSubscriptions.Clear();

                _timingServiceClient = new TimingServiceClient(new ObriNo.Core.Infrastructure.Logging.NullLogger(), "Simulator");
                // The IP box turns light green when connected and light pink otherwise, set on the
                // UI thread.
                _timingSubscriptions.Add(_timingServiceClient.ConnectionStateChanged.Subscribe(s => textTimingIp.BeginInvoke(new Action(() => textTimingIp.BackColor = s ? Color.LightGreen : Color.LightPink))));
                if (await _timingServiceClient.ConnectTo(textTimingIp.Text, 15 * 1000))
                {
                    // The subscriptions are in place before Resynchronize is awaited, so any
                    // session or result change it raises reaches the handlers.
                    InitializeTimingSubscriptions();
                    await _timingServiceClient.Resynchronize();
                }
                else
                {
                    MessageBox.Show("Unalbe to connect to timing");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error connecting to timing:" + Environment.NewLine + ex.Message);
            }
           
        }

        /// <summary>
        /// Session changes reload the competitor list; result changes add any competitor not yet
        /// known.
        /// </summary>
        private void InitializeTimingSubscriptions()
        {
            _timingSubscriptions.AddRange(new IDisposable[]
            {
                _timingServiceClient.SessionChanged.Subscribe(async x => await OnSessionChanged(x)),
                _timingServiceClient.SessionResultChanged.Subscribe(x => OnSessionResultChanged(x)),
            });
        }

        /// <summary>
        /// Adds only ids not yet present and leaves existing entries unchanged; OnSessionChanged
        /// replaces the list as a whole.
        /// </summary>
        private void OnSessionResultChanged(SessionResultChanged sessionResultChanged)
        {
            foreach (var competitor in sessionResultChanged.Result.Result)
            {
                if (!_currentSessionCompetitors.ContainsKey(competitor.RaceCompetitorId))
                    _currentSessionCompetitors.Add(competitor.RaceCompetitorId,
                        new SessionCompetitorInfo
                        {
                            RaceCompetitorId = competitor.RaceCompetitorId,
                            Number = competitor.CompetitorNumber,
                            Name = competitor.CompetitorName,
                            ClassCode = competitor.CompetitorClass,
                            IsKart = competitor.IsKartCompetitor,
                            KartNumber = competitor.KartNumber
                        });
            }
        }

        /// <summary>
        /// Stores the new session and rebuilds the competitor list from the service; with no active
        /// session the list stays empty.
        /// </summary>
        private async Task OnSessionChanged(ActiveSessionChanged activeSessionChanged)
        {
            _currentTimingSession = activeSessionChanged.Session;
            _currentSessionCompetitors.Clear();
            if (_currentTimingSession != null && _timingServiceClient != null)
            {
                var resp = await _timingServiceClient.GetSessionCompetitors(_currentTimingSession.SessionId);
                foreach (var competitor in resp.SessionCompetitors)
                    _currentSessionCompetitors[competitor.RaceCompetitorId] = competitor;
            }
        }

        private void SendNotification(string number, DriverNotificationType notificationType)
        {
            // Read once: a session change on the client's thread may clear it meanwhile.
            var session = _currentTimingSession;
            if (_timingServiceClient != null && session != null)
            {
                // Exactly one competitor with this number gets a driver notification. None or
                // several fall back to a session-wide flag, sent only when the type's value is
                // also a NotificationFlagTypeInfo and it is not Message or Incident. Without a
                // timing connection or an active session nothing is sent.
                var drivers = _currentSessionCompetitors.Where(x => x.Value.Number == number).ToList();
                if (drivers.Count == 1)
                {
                    var driver = drivers[0];
                    _timingServiceClient.DriverNotification.AddDriverNotification(session.SessionId, driver.Value.RaceCompetitorId, number, "", notificationType, false);
                }
                else
                {
                    var flagTypes = Enum.GetValues(typeof(NotificationFlagTypeInfo)).Cast<int>();
                    if (flagTypes.Contains((int)notificationType) && notificationType != DriverNotificationType.Message && notificationType != DriverNotificationType.Incident)
                    {
                        _timingServiceClient.DriverNotification.AddNotificationFlag(session.SessionId, notificationType);
                    }
                }
            }
        }

        private void Label3_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each keystroke restarts the debounce, so SortTable runs once, 750 ms after the last
        /// change.
        /// </summary>
        private void TbTxDelay_TextChanged(object sender, EventArgs e)
        {
            _txDelayChangedTimer.Stop();
            _txDelayChangedTimer.Start();
        }

        /// <summary>
        /// Re-sorts with the new order; before a race is loaded there is nothing to sort.
        /// </summary>
        private void SortSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_data != null)
                SortTable(_data);
        }
    }
}
