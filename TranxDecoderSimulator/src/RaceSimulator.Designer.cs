namespace TranxDecoderSimulator
{
    partial class RaceSimulator
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.DataGridView dgLaps;
        private System.Windows.Forms.ComboBox cbRace;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.DataGridView dgEntrants;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button SelectV2Event;
        private System.Windows.Forms.ComboBox cbEventsV2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox databases;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.CheckBox cbSkipRollingLaps;
        private System.Windows.Forms.Label RaceTime;
        private System.Windows.Forms.Button RunNoDelays;
        private System.Windows.Forms.CheckBox txpOnly;
        private System.Windows.Forms.CheckBox chkAutoMode;
        private System.Windows.Forms.TextBox textTimingIp;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnConnectToTiming;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbTxDelay;
        private System.Windows.Forms.ComboBox SortSelection;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TranxDecoderSimulator.RaceSimulator));
            this.btnRun = new System.Windows.Forms.Button();
            this.dgLaps = new System.Windows.Forms.DataGridView();
            this.cbRace = new System.Windows.Forms.ComboBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.dgEntrants = new System.Windows.Forms.DataGridView();
            this.btnStop = new System.Windows.Forms.Button();
            this.SelectV2Event = new System.Windows.Forms.Button();
            this.cbEventsV2 = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.databases = new System.Windows.Forms.ComboBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.cbSkipRollingLaps = new System.Windows.Forms.CheckBox();
            this.RaceTime = new System.Windows.Forms.Label();
            this.RunNoDelays = new System.Windows.Forms.Button();
            this.txpOnly = new System.Windows.Forms.CheckBox();
            this.chkAutoMode = new System.Windows.Forms.CheckBox();
            this.textTimingIp = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnConnectToTiming = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.tbTxDelay = new System.Windows.Forms.TextBox();
            this.SortSelection = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.dgLaps)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgEntrants)).BeginInit();
            this.SuspendLayout();
            // 
            // btnRun
            // 
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRun.Location = new System.Drawing.Point(658, 87);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(42, 23);
            this.btnRun.TabIndex = 14;
            this.btnRun.Text = "Run";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += new System.EventHandler(this.BtnRunClick);
            // 
            // dgLaps
            // 
            this.dgLaps.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.None;
            this.dgLaps.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgLaps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgLaps.Location = new System.Drawing.Point(3, 3);
            this.dgLaps.Name = "dgLaps";
            this.dgLaps.Size = new System.Drawing.Size(759, 354);
            this.dgLaps.TabIndex = 13;
            this.dgLaps.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgLaps_CellFormatting);
            // 
            // cbRace
            // 
            this.cbRace.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbRace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRace.FormattingEnabled = true;
            this.cbRace.Location = new System.Drawing.Point(9, 87);
            this.cbRace.Name = "cbRace";
            this.cbRace.Size = new System.Drawing.Size(314, 21);
            this.cbRace.TabIndex = 12;
            this.cbRace.SelectedIndexChanged += new System.EventHandler(this.CbRaceSelectedIndexChanged);
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(2, 114);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(773, 386);
            this.tabControl1.TabIndex = 17;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.dgLaps);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(765, 360);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Race Laps";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.dgEntrants);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(765, 360);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Entrants";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // dgEntrants
            // 
            this.dgEntrants.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgEntrants.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgEntrants.Location = new System.Drawing.Point(3, 3);
            this.dgEntrants.Name = "dgEntrants";
            this.dgEntrants.Size = new System.Drawing.Size(759, 354);
            this.dgEntrants.TabIndex = 0;
            // 
            // btnStop
            // 
            this.btnStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnStop.Location = new System.Drawing.Point(706, 87);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(58, 23);
            this.btnStop.TabIndex = 18;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.BtnStopClick);
            // 
            // SelectV2Event
            // 
            this.SelectV2Event.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.SelectV2Event.Location = new System.Drawing.Point(691, 29);
            this.SelectV2Event.Name = "SelectV2Event";
            this.SelectV2Event.Size = new System.Drawing.Size(73, 23);
            this.SelectV2Event.TabIndex = 27;
            this.SelectV2Event.Text = "Go";
            this.SelectV2Event.UseVisualStyleBackColor = true;
            this.SelectV2Event.Click += new System.EventHandler(this.SelectV2EventClick);
            // 
            // cbEventsV2
            // 
            this.cbEventsV2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbEventsV2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbEventsV2.FormattingEnabled = true;
            this.cbEventsV2.Location = new System.Drawing.Point(71, 31);
            this.cbEventsV2.Name = "cbEventsV2";
            this.cbEventsV2.Size = new System.Drawing.Size(614, 21);
            this.cbEventsV2.TabIndex = 26;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 34);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(35, 13);
            this.label4.TabIndex = 25;
            this.label4.Text = "Event";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 29;
            this.label1.Text = "Database:";
            // 
            // databases
            // 
            this.databases.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.databases.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.databases.FormattingEnabled = true;
            this.databases.Location = new System.Drawing.Point(71, 6);
            this.databases.Name = "databases";
            this.databases.Size = new System.Drawing.Size(614, 21);
            this.databases.TabIndex = 30;
            // 
            // btnConnect
            // 
            this.btnConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConnect.Location = new System.Drawing.Point(691, 4);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(73, 23);
            this.btnConnect.TabIndex = 31;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // cbSkipRollingLaps
            // 
            this.cbSkipRollingLaps.AutoSize = true;
            this.cbSkipRollingLaps.Location = new System.Drawing.Point(9, 58);
            this.cbSkipRollingLaps.Name = "cbSkipRollingLaps";
            this.cbSkipRollingLaps.Size = new System.Drawing.Size(108, 17);
            this.cbSkipRollingLaps.TabIndex = 32;
            this.cbSkipRollingLaps.Text = "Skip Rolling Laps";
            this.cbSkipRollingLaps.UseVisualStyleBackColor = true;
            this.cbSkipRollingLaps.CheckedChanged += new System.EventHandler(this.cbSkipRollingLaps_CheckedChanged);
            // 
            // RaceTime
            // 
            this.RaceTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.RaceTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RaceTime.ForeColor = System.Drawing.Color.ForestGreen;
            this.RaceTime.Location = new System.Drawing.Point(664, 61);
            this.RaceTime.Name = "RaceTime";
            this.RaceTime.Size = new System.Drawing.Size(100, 23);
            this.RaceTime.TabIndex = 36;
            this.RaceTime.Text = "00:00:00";
            this.RaceTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // RunNoDelays
            // 
            this.RunNoDelays.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.RunNoDelays.Location = new System.Drawing.Point(559, 87);
            this.RunNoDelays.Name = "RunNoDelays";
            this.RunNoDelays.Size = new System.Drawing.Size(93, 23);
            this.RunNoDelays.TabIndex = 37;
            this.RunNoDelays.Text = "Run (no delays)";
            this.RunNoDelays.UseVisualStyleBackColor = true;
            this.RunNoDelays.Click += new System.EventHandler(this.RunNoDelays_Click);
            // 
            // txpOnly
            // 
            this.txpOnly.AutoSize = true;
            this.txpOnly.Location = new System.Drawing.Point(137, 58);
            this.txpOnly.Name = "txpOnly";
            this.txpOnly.Size = new System.Drawing.Size(152, 17);
            this.txpOnly.TabIndex = 38;
            this.txpOnly.Text = "Transponder passings only";
            this.txpOnly.UseVisualStyleBackColor = true;
            // 
            // chkAutoMode
            // 
            this.chkAutoMode.AutoSize = true;
            this.chkAutoMode.Location = new System.Drawing.Point(333, 58);
            this.chkAutoMode.Name = "chkAutoMode";
            this.chkAutoMode.Size = new System.Drawing.Size(77, 17);
            this.chkAutoMode.TabIndex = 39;
            this.chkAutoMode.Text = "Auto mode";
            this.chkAutoMode.UseVisualStyleBackColor = true;
            this.chkAutoMode.CheckedChanged += new System.EventHandler(this.chkAutoMode_CheckedChanged);
            // 
            // textTimingIp
            // 
            this.textTimingIp.Location = new System.Drawing.Point(473, 56);
            this.textTimingIp.Name = "textTimingIp";
            this.textTimingIp.Size = new System.Drawing.Size(100, 20);
            this.textTimingIp.TabIndex = 40;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(416, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(51, 13);
            this.label2.TabIndex = 41;
            this.label2.Text = "Timing IP";
            // 
            // btnConnectToTiming
            // 
            this.btnConnectToTiming.Location = new System.Drawing.Point(583, 54);
            this.btnConnectToTiming.Name = "btnConnectToTiming";
            this.btnConnectToTiming.Size = new System.Drawing.Size(75, 23);
            this.btnConnectToTiming.TabIndex = 42;
            this.btnConnectToTiming.Text = "Connect";
            this.btnConnectToTiming.UseVisualStyleBackColor = true;
            this.btnConnectToTiming.Click += new System.EventHandler(this.btnConnectToTiming_Click);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(452, 91);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 43;
            this.label3.Text = "Tx delay";
            this.label3.Click += new System.EventHandler(this.Label3_Click);
            // 
            // tbTxDelay
            // 
            this.tbTxDelay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tbTxDelay.Location = new System.Drawing.Point(505, 88);
            this.tbTxDelay.Name = "tbTxDelay";
            this.tbTxDelay.Size = new System.Drawing.Size(48, 20);
            this.tbTxDelay.TabIndex = 44;
            this.tbTxDelay.TextChanged += new System.EventHandler(this.TbTxDelay_TextChanged);
            // 
            // SortSelection
            // 
            this.SortSelection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.SortSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SortSelection.FormattingEnabled = true;
            this.SortSelection.Location = new System.Drawing.Point(343, 87);
            this.SortSelection.Name = "SortSelection";
            this.SortSelection.Size = new System.Drawing.Size(93, 21);
            this.SortSelection.TabIndex = 45;
            this.SortSelection.SelectedIndexChanged += new System.EventHandler(this.SortSelection_SelectedIndexChanged);
            // 
            // RaceSimulator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(777, 502);
            this.Controls.Add(this.SortSelection);
            this.Controls.Add(this.tbTxDelay);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnConnectToTiming);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textTimingIp);
            this.Controls.Add(this.chkAutoMode);
            this.Controls.Add(this.txpOnly);
            this.Controls.Add(this.RunNoDelays);
            this.Controls.Add(this.RaceTime);
            this.Controls.Add(this.cbSkipRollingLaps);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.databases);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.SelectV2Event);
            this.Controls.Add(this.cbEventsV2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.cbRace);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RaceSimulator";
            this.Text = "RaceSimulator";
            ((System.ComponentModel.ISupportInitialize)(this.dgLaps)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgEntrants)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
