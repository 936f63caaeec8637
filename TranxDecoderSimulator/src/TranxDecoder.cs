/*
 * Drives the decoder simulator's main window: the operator picks a decoder type and presses Go,
 * which builds an IDecoder into _decoders and wires each loop's tick box, status light and log.
 * Manual buttons then push passings or aux signals through that decoder, while the suspend and map
 * panels change how it treats given transponder numbers. Transponder ids and their long numbers
 * come from a database at load, and short ids typed by the operator are turned into long numbers
 * through that table. Loop messages arrive as observable streams; they flash a light and append a
 * timestamped line to the log, switching to the UI thread when needed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.IO.Ports;
using System.Windows.Forms;
using TranxDecoderSimulator.Decoder.Photocells;
using System.Threading;
using System.Drawing;
using TranxDecoderSimulator.Decoder.Tranx3;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;

namespace TranxDecoderSimulator
{
    public partial class TranxDecoder : Form
    {
        /// <summary>
        /// The values double as indexes into imageList1, whose images are keyed OffLight, RedLight
        /// and GreenLight in that order.
        /// </summary>
        enum Lights { off = 0, red = 1, green = 2 };

        /// <summary>
        /// Maps a transponder's database Id to its LongNumber, filled only by LoadTransponders;
        /// numbers with no entry are used as typed.
        /// </summary>
        readonly Dictionary<int, int> _transponderMappings = new Dictionary<int, int>();

        /// <summary>
        /// Null until the first Go, then replaced by a new decoder on each Go.
        /// </summary>
        private Decoder.IDecoder _decoders;

        /// <summary>
        /// The current decoder's log subscriptions, ended when Go makes the next one.
        /// </summary>
        private readonly List<IDisposable> _decoderSubscriptions = new List<IDisposable>();

		/// <summary>
		/// Set only while a race simulator window is open; its closing handler sets it back to
		/// null.
		/// </summary>
		private RaceSimulator _sim;

		public TranxDecoder()
		{
			InitializeComponent();
            // The designer's SelectedValueChanged handler is empty, so the reaction to a new
            // decoder type is attached here.
            DecoderTypes.SelectedIndexChanged += (sender, args) => OnDecoderTypeChanged();
            // Tab stops let the tab-separated fields of decoder messages line up in columns in the
            // log.
            tbMessages.SelectionTabs = new[] { 40, 60, 75, 100, 130, 160, 190, 220, 240, 260, 180, 300, 320, 340, 360, 380, 400, 420, 440, 460, 480, 500, 520, 540, 560 };
            // The list-based hit buttons stay disabled until their loop is ticked on;
            // ToggleDecoderState then enables or disables each one along with its loop.
            this.btnHit.Enabled = false;
            this.btnS1Hit.Enabled = false;
            this.btnS2Hit.Enabled = false;
            this.btnS3Hit.Enabled = false;

            CellType.Items.Clear();
            // Fills the cell type list from every CellTypes value and starts at None, which keeps
            // the cell port list disabled.
            CellType.Items.AddRange(Enum.GetValues(typeof(CellTypes)).Cast<object>().ToArray());
            CellType.SelectedItem = CellTypes.None;
            CellType.SelectedValueChanged += OnCellTypeChanged;
            CellPort.Enabled = false;

            // The version label shows the ProductVersion stamped on the running assembly file.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(GetType().Assembly.Location);
            lbVersion.Text = "V" + versionInfo.ProductVersion;
        }

        private void OnCellTypeChanged(object sender, EventArgs e)
        {
            // The as-cast gives null when the selected item is not a CellTypes value, which falls
            // to the else branch.
            var cellType = CellType.SelectedItem as CellTypes?;
            if (cellType == CellTypes.REI2)
            {
                CellPort.Enabled = true;
                CellPort.Items.Clear();
                CellPort.Items.AddRange(SerialPort.GetPortNames());
                // Selects the first serial port found, or nothing when the machine reports no
                // ports.
                CellPort.SelectedItem = CellPort.Items.Count == 0 ? null : CellPort.Items[0];
            }
            else
            {
                CellPort.SelectedItem = null;
                CellPort.Enabled = false;
            }
        }

        /// <summary>
        /// Turns one loop on or off for the current decoder. On enable, the tuple's first item is
        /// shown as the loop's port text and the light goes green; on disable, the light goes off
        /// and the text is cleared. A null hitButton, as passed for the pit loops, leaves every
        /// button alone.
        /// </summary>
        void ToggleDecoderState(bool enabledState, PictureBox status, Label port,
            Func<Tuple<string, TranxDecoderSimulator.Decoder.Loop>> enable, Action disable, Button hitButton)
        {
            if (enabledState)
            {
                var portInfo = enable();
                SetLight(status, Lights.green);
                port.Text = portInfo.Item1;
            }
            else
            {
                disable();
                SetLight(status, Lights.off);
                port.Text = string.Empty;
            }

            if (hitButton != null)
                hitButton.Enabled = enabledState;
        }

		private void TranxDecoder_Load(object sender, System.EventArgs e)
		{
            // These names must match the strings compared in OnDecoderTypeChanged and
            // SetupDecoders_Click exactly, or Go does nothing.
            DecoderTypes.Items.Add("Tranx2");
            DecoderTypes.Items.Add("Tranx3");
            DecoderTypes.Items.Add("ChronelecV3 UDP");
            DecoderTypes.Items.Add("ChronelecV3 Serial");

            LoadTransponders();
        }

        /// <summary>
        /// Enables Go once a type is picked and offers only the inputs that type reads: serial port
        /// names for the serial Chronelec decoder, and a local and remote UDP port for the UDP one.
        /// </summary>
        void OnDecoderTypeChanged()
        {
            SetupDecoders.Enabled = DecoderTypes.SelectedItem != null;
            if (DecoderTypes.SelectedItem.Equals("ChronelecV3 Serial"))
            {
                ComPorts.Enabled = true;
                localPort.Enabled = false;
                remotePort.Enabled = false;
                ComPorts.Items.Clear();
                ComPorts.Items.AddRange(SerialPort.GetPortNames());
            }
            else if (DecoderTypes.SelectedItem.Equals("ChronelecV3 UDP"))
            {
                ComPorts.Enabled = false;
                localPort.Items.Clear();
                localPort.Items.Add(2008);
                localPort.Items.Add(2009);
                // Defaults to local 2009 and remote 2008; SetupDecoders_Click unboxes these items
                // as int.
                localPort.SelectedIndex = 1;
                localPort.Enabled = true;
                remotePort.Items.Clear();
                remotePort.Items.Add(2008);
                remotePort.Items.Add(2009);
                remotePort.SelectedIndex = 0;
                remotePort.Enabled = true;
            }
            else
            {
                ComPorts.Enabled = false;
                localPort.Enabled = false;
                remotePort.Enabled = false;
            }
        }

        /// <summary>
        /// Reads transponders from the EventsV2 connection string into both the list box and
        /// _transponderMappings. Any exception is caught, so a failed load leaves the list unbound
        /// and the mappings holding only the rows read before the failure.
        /// </summary>
        void LoadTransponders()
        {
            try
            {
                var connStr = ConfigurationManager.ConnectionStrings["EventsV2"].ConnectionString;
                var dt = new DataTable();
                dt.Columns.Add("id", typeof(int));
                dt.Columns.Add("number", typeof(int));
                using (var conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // Only rows with Id below 85 are loaded.
                        cmd.CommandText = "SELECT Id, LongNumber from Transponder where Id < 85";
                        cmd.CommandType = System.Data.CommandType.Text;
                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var id = dr.GetInt32(0);
                                var longNumber = dr.GetInt32(1);
                                dt.Rows.Add(id, longNumber);
                                _transponderMappings.Add(id, longNumber);
                            }
                        }
                    }
                }

                // The list shows each id, but its SelectedValue is the long number, which is what
                // the hit buttons send.
                lbTransponders.DataSource = dt;
                lbTransponders.DisplayMember = "id";
                lbTransponders.ValueMember = "number";
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Flashes a loop's light red for 200 ms while logging the message. The sleep blocks the
        /// thread that delivered the message. If that thread is interrupted during the sleep, the
        /// catch ends the flash with the light still red.
        /// </summary>
        private void OnDecoderMessage(Decoder.Loop loop, PictureBox status, string msg)
        {
            try
            {
                // decoder messages are too fast to discern normal light style
                SetLight(status, Lights.red);
                ShowMessage(loop, msg);
                Thread.Sleep(200);
                SetLight(status, Lights.green);
            }
            catch (ThreadInterruptedException)
            { }
        }

        private void ShowMessage(Decoder.Loop loop, string msg)
        {
            // Trims a trailing Environment.NewLine by two characters, so "ABC\r\n" logs as "ABC"
            // and the appended "\n" adds no blank line.
            string message = msg.EndsWith(Environment.NewLine) ? msg.Substring(0, msg.Length - 2) : msg;
            // The time shows five fractional-second digits, e.g. 14:03:07.12345, followed by the
            // loop name.
            message = $"{DateTime.Now:HH:mm:ss.fffff} {loop} - {message}";
            if (InvokeRequired)
            {
                // BeginInvoke queues the append on the UI thread without waiting, so the calling
                // message thread is not held up by the form.
                this.BeginInvoke(new Action(() => { tbMessages.AppendText(message + "\n"); }));
            }
            else
            {
                tbMessages.AppendText(message + "\n");
            }
        }

        private void SetLight(PictureBox box, Lights col)
        {
            try
            {
                // Any exception while setting the image is swallowed, so a light that cannot be
                // updated keeps its previous image.
                box.Image = GetImage(col);
            }
            catch (Exception) { }
        }

        private System.Drawing.Image GetImage(Lights lightColour)
        {
            return imageList1.Images[(int)lightColour];
        }

        private void btnHit_Click(object sender, System.EventArgs e)
        {
            // SelectedValue is the selected row's long number, not the id shown in the list.
            int number = Convert.ToInt32(lbTransponders.SelectedValue);
            _decoders.SendPassing(Decoder.Loop.SF, number);
        }

        private void btnS1Hit_Click(object sender, System.EventArgs e)
        {
            int number = Convert.ToInt32(lbTransponders.SelectedValue);
            _decoders.SendPassing(Decoder.Loop.S1, number);
        }

        private void btnS2Hit_Click(object sender, System.EventArgs e)
        {
            int number = Convert.ToInt32(lbTransponders.SelectedValue);
            _decoders.SendPassing(Decoder.Loop.S2, number);
        }

        private void btnS3Hit_Click(object sender, System.EventArgs e)
        {
            int number = Convert.ToInt32(lbTransponders.SelectedValue);
            _decoders.SendPassing(Decoder.Loop.S3, number);
        }

        private void btnTxHit_Click(object sender, EventArgs e)
        {
            // The Tx buttons send whatever number is typed, without looking it up in
            // _transponderMappings.
            var txNumber = Convert.ToInt32(tbTxNumber.Text);
            _decoders.SendPassing(Decoder.Loop.SF, txNumber);
        }

        private void btnTxS1Hit_Click(object sender, EventArgs e)
        {
            var txNumber = Convert.ToInt32(tbTxNumber.Text);
            _decoders.SendPassing(Decoder.Loop.S1, txNumber);
        }

        private void btnTxS2Hit_Click(object sender, EventArgs e)
        {
            var txNumber = Convert.ToInt32(tbTxNumber.Text);
            _decoders.SendPassing(Decoder.Loop.S2, txNumber);
        }

        private void btnTxS3Hit_Click(object sender, EventArgs e)
        {
            var txNumber = Convert.ToInt32(tbTxNumber.Text);
            _decoders.SendPassing(Decoder.Loop.S3, txNumber);
        }

        private void btnCell_Click(object sender, EventArgs e)
        {
            // With a simulator open, the photocell goes through its IPhotocell; otherwise a
            // Photocell1 aux signal goes straight to the decoder's start/finish loop.
            if (_sim != null)
                _sim.SendPhotocell();
            else
                _decoders.SendAux(Decoder.Loop.SF, Decoder.AuxChannel.Photocell1);
        }

        private void BtnSync_Click(object sender, EventArgs e)
        {
            // Without a simulator, this sends the same Photocell1 aux signal as the CELL button.
            if (_sim != null)
                _sim.SendSync();
            else
                _decoders.SendAux(Decoder.Loop.SF, Decoder.AuxChannel.Photocell1);
        }

        private void TranxDecoder_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void btnListPorts_Click(object sender, System.EventArgs e)
        {
            var frm = new frmListPorts();
            frm.Show();
        }

        /// <summary>
        /// Keeps a single simulator window. It is built on first use from the current decoder and
        /// cell type, and its photocell's messages are logged under the CELL loop. Closing the
        /// window drops the subscription and photocell and clears _sim, so the next click builds a
        /// fresh one.
        /// </summary>
        private void btnRunRace_Click(object sender, System.EventArgs e)
        {
            if (_sim == null)
            {
                var photocell = CreatePhotocell();
                var subscription = photocell.MessageSent.Subscribe(msg => ShowMessage(Decoder.Loop.CELL, msg));
                _sim = new RaceSimulator(_decoders, photocell,
                    (CellTypes)CellType.SelectedItem);
                _sim.FormClosing += (s, a) => { _sim = null; subscription.Dispose();  photocell.Dispose(); };
            }
            _sim.Show();
        }

        /// <summary>
        /// A REI2 cell talks over the selected serial port, given as an empty string when none is
        /// chosen; every other cell type is simulated through the decoder itself.
        /// </summary>
        IPhotocell CreatePhotocell()
        {
            if (CellType.SelectedItem is CellTypes cellType &&
                cellType == CellTypes.REI2)
            {
                return new MicrogateRei2Photocell(_decoders, (CellPort.SelectedItem ?? "").ToString());
            }
            else
            {
                return new DecoderPhotocell(_decoders);
            }
        }

        private void btnSuspend_Click(object sender, EventArgs e)
        {
            // Blank or non-numeric input is ignored without any message.
            if (string.IsNullOrEmpty(tbSuspendTx.Text) || !int.TryParse(tbSuspendTx.Text, out int oldTx))
                return;

            // If the typed id has a database entry, its long number is suspended; e.g. typing 999
            // with no entry suspends 999 itself.
            if ( !_transponderMappings.TryGetValue(oldTx, out int mapTx))
            {
                mapTx = oldTx;
            }

            // The list shows the typed number, while Tag keeps the translated one, so reinstating
            // uses exactly the number that was suspended.
            lvSuspendedTxps.Items.Add(new ListViewItem(tbSuspendTx.Text) { Tag = mapTx });
            _decoders.Suspend(mapTx);
            tbSuspendTx.Text = String.Empty;
        }

        private void lvSuspendedTxps_DoubleClick(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one item is selected; index 0 is the double-clicked
            // one.
            var item = lvSuspendedTxps.SelectedItems[0];
            lvSuspendedTxps.Items.Remove(item);

            var mappedTx = (int)item.Tag;
            _decoders.Reinstate(mappedTx);
        }

        /// <summary>
        /// Both numbers are translated through _transponderMappings in the same way as for suspend,
        /// and the list item keeps the translated pair in Tag while showing the typed pair.
        /// </summary>
        private void btnMap_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tbOldTx.Text) || !int.TryParse(tbOldTx.Text, out int oldTx) ||
                string.IsNullOrEmpty(tbNewTx.Text) || !int.TryParse(tbNewTx.Text, out int newTx))
                return;

            // Add the mapping
            if (!_transponderMappings.TryGetValue(oldTx, out int oldMapTx))
            {
                oldMapTx = oldTx;
            }

            if (!_transponderMappings.TryGetValue(newTx, out int newMapTx))
            {
                newMapTx = newTx;
            }

            lvMappedTxps.Items.Add(new ListViewItem($"{oldTx} -> {newTx}") { Tag = new[] { oldMapTx, newMapTx } });
            _decoders.AddMapping(oldMapTx, newMapTx);
            tbOldTx.Text = String.Empty;
            tbNewTx.Text = String.Empty;
        }

        private void lvMappedTxps_DoubleClick(object sender, EventArgs e)
        {
            var item = lvMappedTxps.SelectedItems[0];
            lvMappedTxps.Items.Remove(item);

            var mappedTx = (int[])item.Tag;
            // Only the source number of the pair is passed; the target number stored in Tag is not
            // read here.
            _decoders.RemoveMapping(mappedTx[0]);
        }

        private void SyncGPS_CheckedChanged(object sender, EventArgs e)
        {
            // Applies to the decoder built by the last Go; a later Go does not reapply the box's
            // state to the new decoder.
            _decoders.IsGpsSynchronised = SyncGPS.Checked;
        }

        private void btnPitIn_Click(object sender, EventArgs e)
        {
            var txNumber = Convert.ToInt32(tbTxNumber.Text);
            _decoders.SendPassing(Decoder.Loop.PIn, txNumber);
        }

        private void btnPitOut_Click(object sender, EventArgs e)
        {
            var txNumber = Convert.ToInt32(tbTxNumber.Text);
            _decoders.SendPassing(Decoder.Loop.POut, txNumber);
        }

        private void SetupDecoders_Click(object sender, EventArgs e)
        {
            // Unticking turns the current decoder's loops off, so a new one can take their ports.
            foreach (var box in new[] { StartFinishEnabled, PitInEnabled, PitOutEnabled, Split1Enabled, Split2Enabled, Split3Enabled })
                box.Checked = false;
            // The box handlers read _decoders when toggled, so they are attached on the first Go only.
            var firstSetup = _decoders == null;

            // Any type other than the four listed returns before the old subscriptions are ended,
            // though the loop boxes have already been unticked.
            if(DecoderTypes.SelectedItem.ToString() == "Tranx2")
            {
                _decoders = new Decoder.TranxDecoder(RndClocks.Checked);
            }
            else if(DecoderTypes.SelectedItem.ToString() == "Tranx3")
            {
                _decoders = new TranxP3Decoder();
            }
            else if(DecoderTypes.SelectedItem.ToString() == "ChronelecV3 UDP")
            {
                // The ports are the ints added in OnDecoderTypeChanged; the first is the local
                // port and the second the remote port.
                _decoders = new Decoder.ChronelecV3Decoder(new Decoder.ChronelecV3UdpDecoder((int)localPort.SelectedItem, (int)remotePort.SelectedItem));
            }
            else if(DecoderTypes.SelectedItem.ToString() == "ChronelecV3 Serial")
            {
                // An empty string is passed when no serial port is selected.
                string comPort = (ComPorts.SelectedItem??"").ToString();
                _decoders = new Decoder.ChronelecV3Decoder(new Decoder.ChronelecV3SerialDecoder(comPort));
            }
            else
            {
                return;
            }

            // The old decoder's log subscriptions are ended only after the new decoder exists, so
            // its messages stop reaching the lights.
            _decoderSubscriptions.ForEach(d => d.Dispose());
            _decoderSubscriptions.Clear();

            // Set initial light status. Note that PitOut doesn't have a light status
            SetLight(StartFinishStatus, Lights.off);
            SetLight(PitInStatus, Lights.off);
            SetLight(Split1Status, Lights.off);
            SetLight(Split2Status, Lights.off);
            SetLight(Split3Status, Lights.off);

            #region Decoder state subscriptions
            // The handler reads the _decoders field each time it runs rather than capturing the
            // decoder, so after a later Go it drives whichever decoder is current.
            if (firstSetup) StartFinishEnabled.CheckedChanged += (s, args) =>
                ToggleDecoderState(StartFinishEnabled.Checked, StartFinishStatus, StartFinishPort,
                    _decoders.EnableStartFinish, _decoders.DisableStartFinish, btnHit);

            // Each loop takes both sent and received messages, filtered by loop, and routes them
            // to that loop's light and the log.
            _decoderSubscriptions.Add(_decoders.MessageSent
                .Where(x => x.Item1 == Decoder.Loop.SF)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.SF, StartFinishStatus, msg.Item2)));

            _decoderSubscriptions.Add(_decoders.MessageReceived
                .Where(x => x.Item1 == Decoder.Loop.SF)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.SF, StartFinishStatus, msg.Item2)));


            // Pit loops pass no hit button; btnPitIn and btnPitOut stay enabled whatever the
            // loop's state.
            if (firstSetup) PitInEnabled.CheckedChanged += (s, args) =>
                ToggleDecoderState(PitInEnabled.Checked, PitInStatus, PitInPort,
                    _decoders.EnablePitIn, _decoders.DisablePitIn, null);

            _decoderSubscriptions.Add(_decoders.MessageSent
                .Where(x => x.Item1 == Decoder.Loop.PIn)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.PIn, PitInStatus, msg.Item2)));

            _decoderSubscriptions.Add(_decoders.MessageReceived
                .Where(x => x.Item1 == Decoder.Loop.PIn)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.PIn, PitInStatus, msg.Item2)));


            if (firstSetup) PitOutEnabled.CheckedChanged += (s, args) =>
                ToggleDecoderState(PitOutEnabled.Checked, PitOutStatus, PitOutPort,
                    _decoders.EnablePitOut, _decoders.DisablePitOut, null);

            _decoderSubscriptions.Add(_decoders.MessageSent
                .Where(x => x.Item1 == Decoder.Loop.POut)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.POut, PitOutStatus, msg.Item2)));

            _decoderSubscriptions.Add(_decoders.MessageReceived
                .Where(x => x.Item1 == Decoder.Loop.POut)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.POut, PitOutStatus, msg.Item2)));


            if (firstSetup) Split1Enabled.CheckedChanged += (s, args) =>
                ToggleDecoderState(Split1Enabled.Checked, Split1Status, Split1Port,
                    _decoders.EnableS1, _decoders.DisableS1, btnS1Hit);

            _decoderSubscriptions.Add(_decoders.MessageSent
                .Where(x => x.Item1 == Decoder.Loop.S1)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.S1, Split1Status, msg.Item2)));

            _decoderSubscriptions.Add(_decoders.MessageReceived
                .Where(x => x.Item1 == Decoder.Loop.S1)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.S1, Split1Status, msg.Item2)));


            if (firstSetup) Split2Enabled.CheckedChanged += (s, args) =>
                ToggleDecoderState(Split2Enabled.Checked, Split2Status, Split2Port,
                    _decoders.EnableS2, _decoders.DisableS2, btnS2Hit);

            _decoderSubscriptions.Add(_decoders.MessageSent
                .Where(x => x.Item1 == Decoder.Loop.S2)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.S2, Split2Status, msg.Item2)));

            _decoderSubscriptions.Add(_decoders.MessageReceived
                .Where(x => x.Item1 == Decoder.Loop.S2)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.S2, Split2Status, msg.Item2)));


            if (firstSetup) Split3Enabled.CheckedChanged += (s, args) =>
               ToggleDecoderState(Split3Enabled.Checked, Split3Status, Split3Port,
                   _decoders.EnableS3, _decoders.DisableS3, btnS3Hit);

            _decoderSubscriptions.Add(_decoders.MessageSent
                .Where(x => x.Item1 == Decoder.Loop.S3)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.S3, Split3Status, msg.Item2)));

            _decoderSubscriptions.Add(_decoders.MessageReceived
                .Where(x => x.Item1 == Decoder.Loop.S3)
                .Subscribe(msg => OnDecoderMessage(Decoder.Loop.S3, Split3Status, msg.Item2)));
            #endregion

        }

        private void DecoderTypes_SelectedValueChanged(object sender, EventArgs e)
        {
        }
    }
}
