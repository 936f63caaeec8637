namespace TranxDecoderSimulator
{
	partial class TranxDecoder
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TranxDecoder));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.RndClocks = new System.Windows.Forms.CheckBox();
            this.CellPort = new System.Windows.Forms.ComboBox();
            this.CellType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.remotePort = new System.Windows.Forms.ComboBox();
            this.localPort = new System.Windows.Forms.ComboBox();
            this.ComPorts = new System.Windows.Forms.ComboBox();
            this.SetupDecoders = new System.Windows.Forms.Button();
            this.DecoderTypes = new System.Windows.Forms.ComboBox();
            this.PitOutPort = new System.Windows.Forms.Label();
            this.PitOutEnabled = new System.Windows.Forms.CheckBox();
            this.PitOutStatus = new System.Windows.Forms.PictureBox();
            this.SyncGPS = new System.Windows.Forms.CheckBox();
            this.Split3Port = new System.Windows.Forms.Label();
            this.Split2Port = new System.Windows.Forms.Label();
            this.Split1Port = new System.Windows.Forms.Label();
            this.PitInPort = new System.Windows.Forms.Label();
            this.StartFinishPort = new System.Windows.Forms.Label();
            this.Split3Enabled = new System.Windows.Forms.CheckBox();
            this.Split3Status = new System.Windows.Forms.PictureBox();
            this.Split2Enabled = new System.Windows.Forms.CheckBox();
            this.Split2Status = new System.Windows.Forms.PictureBox();
            this.Split1Enabled = new System.Windows.Forms.CheckBox();
            this.Split1Status = new System.Windows.Forms.PictureBox();
            this.PitInEnabled = new System.Windows.Forms.CheckBox();
            this.PitInStatus = new System.Windows.Forms.PictureBox();
            this.StartFinishEnabled = new System.Windows.Forms.CheckBox();
            this.StartFinishStatus = new System.Windows.Forms.PictureBox();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tbMessages = new System.Windows.Forms.RichTextBox();
            this.btnHit = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnSync = new System.Windows.Forms.Button();
            this.btnCell = new System.Windows.Forms.Button();
            this.btnPitOut = new System.Windows.Forms.Button();
            this.btnPitIn = new System.Windows.Forms.Button();
            this.btnTxS3Hit = new System.Windows.Forms.Button();
            this.btnTxS2Hit = new System.Windows.Forms.Button();
            this.btnTxS1Hit = new System.Windows.Forms.Button();
            this.btnS3Hit = new System.Windows.Forms.Button();
            this.btnS2Hit = new System.Windows.Forms.Button();
            this.btnS1Hit = new System.Windows.Forms.Button();
            this.btnTxHit = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbTxNumber = new System.Windows.Forms.TextBox();
            this.lbTransponders = new System.Windows.Forms.ListBox();
            this.btnListPorts = new System.Windows.Forms.Button();
            this.btnRunRace = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lvSuspendedTxps = new System.Windows.Forms.ListView();
            this.btnSuspend = new System.Windows.Forms.Button();
            this.tbSuspendTx = new System.Windows.Forms.TextBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.btnMap = new System.Windows.Forms.Button();
            this.tbNewTx = new System.Windows.Forms.TextBox();
            this.tbOldTx = new System.Windows.Forms.TextBox();
            this.lvMappedTxps = new System.Windows.Forms.ListView();
            this.lbVersion = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PitOutStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Split3Status)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Split2Status)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Split1Status)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PitInStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StartFinishStatus)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.RndClocks);
            this.groupBox1.Controls.Add(this.lbVersion);
            this.groupBox1.Controls.Add(this.CellPort);
            this.groupBox1.Controls.Add(this.CellType);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.remotePort);
            this.groupBox1.Controls.Add(this.localPort);
            this.groupBox1.Controls.Add(this.ComPorts);
            this.groupBox1.Controls.Add(this.SetupDecoders);
            this.groupBox1.Controls.Add(this.DecoderTypes);
            this.groupBox1.Controls.Add(this.PitOutPort);
            this.groupBox1.Controls.Add(this.PitOutEnabled);
            this.groupBox1.Controls.Add(this.PitOutStatus);
            this.groupBox1.Controls.Add(this.SyncGPS);
            this.groupBox1.Controls.Add(this.Split3Port);
            this.groupBox1.Controls.Add(this.Split2Port);
            this.groupBox1.Controls.Add(this.Split1Port);
            this.groupBox1.Controls.Add(this.PitInPort);
            this.groupBox1.Controls.Add(this.StartFinishPort);
            this.groupBox1.Controls.Add(this.Split3Enabled);
            this.groupBox1.Controls.Add(this.Split3Status);
            this.groupBox1.Controls.Add(this.Split2Enabled);
            this.groupBox1.Controls.Add(this.Split2Status);
            this.groupBox1.Controls.Add(this.Split1Enabled);
            this.groupBox1.Controls.Add(this.Split1Status);
            this.groupBox1.Controls.Add(this.PitInEnabled);
            this.groupBox1.Controls.Add(this.PitInStatus);
            this.groupBox1.Controls.Add(this.StartFinishEnabled);
            this.groupBox1.Controls.Add(this.StartFinishStatus);
            this.groupBox1.Location = new System.Drawing.Point(3, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(639, 145);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Decoders";
            // 
            // RndClocks
            // 
            this.RndClocks.AutoSize = true;
            this.RndClocks.Location = new System.Drawing.Point(171, 79);
            this.RndClocks.Name = "RndClocks";
            this.RndClocks.Size = new System.Drawing.Size(113, 17);
            this.RndClocks.TabIndex = 39;
            this.RndClocks.Text = "Randomize clocks";
            this.RndClocks.UseVisualStyleBackColor = true;
            // 
            // CellPort
            // 
            this.CellPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CellPort.FormattingEnabled = true;
            this.CellPort.Location = new System.Drawing.Point(171, 116);
            this.CellPort.Name = "CellPort";
            this.CellPort.Size = new System.Drawing.Size(70, 21);
            this.CellPort.TabIndex = 38;
            // 
            // CellType
            // 
            this.CellType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CellType.FormattingEnabled = true;
            this.CellType.Location = new System.Drawing.Point(93, 116);
            this.CellType.Name = "CellType";
            this.CellType.Size = new System.Drawing.Size(66, 21);
            this.CellType.TabIndex = 37;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 119);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 13);
            this.label2.TabIndex = 36;
            this.label2.Text = "CELL Type";
            // 
            // remotePort
            // 
            this.remotePort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.remotePort.FormattingEnabled = true;
            this.remotePort.Location = new System.Drawing.Point(384, 20);
            this.remotePort.Name = "remotePort";
            this.remotePort.Size = new System.Drawing.Size(57, 21);
            this.remotePort.TabIndex = 35;
            // 
            // localPort
            // 
            this.localPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.localPort.FormattingEnabled = true;
            this.localPort.Location = new System.Drawing.Point(322, 20);
            this.localPort.Name = "localPort";
            this.localPort.Size = new System.Drawing.Size(56, 21);
            this.localPort.TabIndex = 34;
            // 
            // ComPorts
            // 
            this.ComPorts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComPorts.FormattingEnabled = true;
            this.ComPorts.Location = new System.Drawing.Point(247, 20);
            this.ComPorts.Name = "ComPorts";
            this.ComPorts.Size = new System.Drawing.Size(69, 21);
            this.ComPorts.TabIndex = 33;
            // 
            // SetupDecoders
            // 
            this.SetupDecoders.Location = new System.Drawing.Point(447, 18);
            this.SetupDecoders.Name = "SetupDecoders";
            this.SetupDecoders.Size = new System.Drawing.Size(75, 23);
            this.SetupDecoders.TabIndex = 32;
            this.SetupDecoders.Text = "Go";
            this.SetupDecoders.UseVisualStyleBackColor = true;
            this.SetupDecoders.Click += new System.EventHandler(this.SetupDecoders_Click);
            // 
            // DecoderTypes
            // 
            this.DecoderTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DecoderTypes.FormattingEnabled = true;
            this.DecoderTypes.Location = new System.Drawing.Point(8, 20);
            this.DecoderTypes.Name = "DecoderTypes";
            this.DecoderTypes.Size = new System.Drawing.Size(233, 21);
            this.DecoderTypes.TabIndex = 31;
            this.DecoderTypes.SelectedValueChanged += new System.EventHandler(this.DecoderTypes_SelectedValueChanged);
            // 
            // PitOutPort
            // 
            this.PitOutPort.Location = new System.Drawing.Point(117, 94);
            this.PitOutPort.Name = "PitOutPort";
            this.PitOutPort.Size = new System.Drawing.Size(80, 13);
            this.PitOutPort.TabIndex = 30;
            // 
            // PitOutEnabled
            // 
            this.PitOutEnabled.AutoSize = true;
            this.PitOutEnabled.Location = new System.Drawing.Point(7, 93);
            this.PitOutEnabled.Name = "PitOutEnabled";
            this.PitOutEnabled.Size = new System.Drawing.Size(58, 17);
            this.PitOutEnabled.TabIndex = 29;
            this.PitOutEnabled.Text = "Pit Out";
            this.PitOutEnabled.UseVisualStyleBackColor = true;
            // 
            // PitOutStatus
            // 
            this.PitOutStatus.Location = new System.Drawing.Point(93, 94);
            this.PitOutStatus.Name = "PitOutStatus";
            this.PitOutStatus.Size = new System.Drawing.Size(16, 16);
            this.PitOutStatus.TabIndex = 28;
            this.PitOutStatus.TabStop = false;
            // 
            // SyncGPS
            // 
            this.SyncGPS.AutoSize = true;
            this.SyncGPS.Location = new System.Drawing.Point(171, 55);
            this.SyncGPS.Name = "SyncGPS";
            this.SyncGPS.Size = new System.Drawing.Size(83, 17);
            this.SyncGPS.TabIndex = 27;
            this.SyncGPS.Text = "GPS Sync\'d";
            this.SyncGPS.UseVisualStyleBackColor = true;
            this.SyncGPS.CheckedChanged += new System.EventHandler(this.SyncGPS_CheckedChanged);
            // 
            // Split3Port
            // 
            this.Split3Port.Location = new System.Drawing.Point(404, 94);
            this.Split3Port.Name = "Split3Port";
            this.Split3Port.Size = new System.Drawing.Size(80, 13);
            this.Split3Port.TabIndex = 26;
            // 
            // Split2Port
            // 
            this.Split2Port.Location = new System.Drawing.Point(404, 75);
            this.Split2Port.Name = "Split2Port";
            this.Split2Port.Size = new System.Drawing.Size(80, 13);
            this.Split2Port.TabIndex = 25;
            // 
            // Split1Port
            // 
            this.Split1Port.Location = new System.Drawing.Point(404, 57);
            this.Split1Port.Name = "Split1Port";
            this.Split1Port.Size = new System.Drawing.Size(80, 13);
            this.Split1Port.TabIndex = 24;
            // 
            // PitInPort
            // 
            this.PitInPort.Location = new System.Drawing.Point(115, 75);
            this.PitInPort.Name = "PitInPort";
            this.PitInPort.Size = new System.Drawing.Size(80, 13);
            this.PitInPort.TabIndex = 23;
            // 
            // StartFinishPort
            // 
            this.StartFinishPort.Location = new System.Drawing.Point(117, 56);
            this.StartFinishPort.Name = "StartFinishPort";
            this.StartFinishPort.Size = new System.Drawing.Size(80, 13);
            this.StartFinishPort.TabIndex = 22;
            // 
            // Split3Enabled
            // 
            this.Split3Enabled.AutoSize = true;
            this.Split3Enabled.Location = new System.Drawing.Point(321, 93);
            this.Split3Enabled.Name = "Split3Enabled";
            this.Split3Enabled.Size = new System.Drawing.Size(55, 17);
            this.Split3Enabled.TabIndex = 21;
            this.Split3Enabled.Text = "Split 3";
            this.Split3Enabled.UseVisualStyleBackColor = true;
            // 
            // Split3Status
            // 
            this.Split3Status.Location = new System.Drawing.Point(382, 94);
            this.Split3Status.Name = "Split3Status";
            this.Split3Status.Size = new System.Drawing.Size(16, 16);
            this.Split3Status.TabIndex = 20;
            this.Split3Status.TabStop = false;
            // 
            // Split2Enabled
            // 
            this.Split2Enabled.AutoSize = true;
            this.Split2Enabled.Location = new System.Drawing.Point(321, 74);
            this.Split2Enabled.Name = "Split2Enabled";
            this.Split2Enabled.Size = new System.Drawing.Size(55, 17);
            this.Split2Enabled.TabIndex = 18;
            this.Split2Enabled.Text = "Split 2";
            this.Split2Enabled.UseVisualStyleBackColor = true;
            // 
            // Split2Status
            // 
            this.Split2Status.Location = new System.Drawing.Point(382, 75);
            this.Split2Status.Name = "Split2Status";
            this.Split2Status.Size = new System.Drawing.Size(16, 16);
            this.Split2Status.TabIndex = 17;
            this.Split2Status.TabStop = false;
            // 
            // Split1Enabled
            // 
            this.Split1Enabled.AutoSize = true;
            this.Split1Enabled.Location = new System.Drawing.Point(321, 56);
            this.Split1Enabled.Name = "Split1Enabled";
            this.Split1Enabled.Size = new System.Drawing.Size(55, 17);
            this.Split1Enabled.TabIndex = 15;
            this.Split1Enabled.Text = "Split 1";
            this.Split1Enabled.UseVisualStyleBackColor = true;
            // 
            // Split1Status
            // 
            this.Split1Status.Location = new System.Drawing.Point(382, 57);
            this.Split1Status.Name = "Split1Status";
            this.Split1Status.Size = new System.Drawing.Size(16, 16);
            this.Split1Status.TabIndex = 14;
            this.Split1Status.TabStop = false;
            // 
            // PitInEnabled
            // 
            this.PitInEnabled.AutoSize = true;
            this.PitInEnabled.Location = new System.Drawing.Point(7, 74);
            this.PitInEnabled.Name = "PitInEnabled";
            this.PitInEnabled.Size = new System.Drawing.Size(50, 17);
            this.PitInEnabled.TabIndex = 12;
            this.PitInEnabled.Text = "Pit In";
            this.PitInEnabled.UseVisualStyleBackColor = true;
            // 
            // PitInStatus
            // 
            this.PitInStatus.Location = new System.Drawing.Point(93, 75);
            this.PitInStatus.Name = "PitInStatus";
            this.PitInStatus.Size = new System.Drawing.Size(16, 16);
            this.PitInStatus.TabIndex = 11;
            this.PitInStatus.TabStop = false;
            // 
            // StartFinishEnabled
            // 
            this.StartFinishEnabled.AutoSize = true;
            this.StartFinishEnabled.Location = new System.Drawing.Point(7, 56);
            this.StartFinishEnabled.Name = "StartFinishEnabled";
            this.StartFinishEnabled.Size = new System.Drawing.Size(80, 17);
            this.StartFinishEnabled.TabIndex = 9;
            this.StartFinishEnabled.Text = "Start/Finish";
            this.StartFinishEnabled.UseVisualStyleBackColor = true;
            // 
            // StartFinishStatus
            // 
            this.StartFinishStatus.Location = new System.Drawing.Point(93, 57);
            this.StartFinishStatus.Name = "StartFinishStatus";
            this.StartFinishStatus.Size = new System.Drawing.Size(16, 16);
            this.StartFinishStatus.TabIndex = 8;
            this.StartFinishStatus.TabStop = false;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "OffLight.bmp");
            this.imageList1.Images.SetKeyName(1, "RedLight.bmp");
            this.imageList1.Images.SetKeyName(2, "GreenLight.bmp");
            // 
            // tbMessages
            // 
            this.tbMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbMessages.HideSelection = false;
            this.tbMessages.Location = new System.Drawing.Point(366, 163);
            this.tbMessages.Name = "tbMessages";
            this.tbMessages.ReadOnly = true;
            this.tbMessages.Size = new System.Drawing.Size(276, 399);
            this.tbMessages.TabIndex = 4;
            this.tbMessages.Text = "";
            this.tbMessages.WordWrap = false;
            // 
            // btnHit
            // 
            this.btnHit.Location = new System.Drawing.Point(189, 56);
            this.btnHit.Name = "btnHit";
            this.btnHit.Size = new System.Drawing.Size(75, 23);
            this.btnHit.TabIndex = 1;
            this.btnHit.Text = "Hit";
            this.btnHit.UseVisualStyleBackColor = true;
            this.btnHit.Click += new System.EventHandler(this.btnHit_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox2.Controls.Add(this.btnSync);
            this.groupBox2.Controls.Add(this.btnCell);
            this.groupBox2.Controls.Add(this.btnPitOut);
            this.groupBox2.Controls.Add(this.btnPitIn);
            this.groupBox2.Controls.Add(this.btnTxS3Hit);
            this.groupBox2.Controls.Add(this.btnTxS2Hit);
            this.groupBox2.Controls.Add(this.btnTxS1Hit);
            this.groupBox2.Controls.Add(this.btnS3Hit);
            this.groupBox2.Controls.Add(this.btnS2Hit);
            this.groupBox2.Controls.Add(this.btnS1Hit);
            this.groupBox2.Controls.Add(this.btnTxHit);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.tbTxNumber);
            this.groupBox2.Controls.Add(this.lbTransponders);
            this.groupBox2.Controls.Add(this.btnHit);
            this.groupBox2.Location = new System.Drawing.Point(3, 307);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(350, 255);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Manual Hit";
            // 
            // btnSync
            // 
            this.btnSync.Location = new System.Drawing.Point(189, 196);
            this.btnSync.Name = "btnSync";
            this.btnSync.Size = new System.Drawing.Size(75, 23);
            this.btnSync.TabIndex = 14;
            this.btnSync.Text = "SYNC";
            this.btnSync.UseVisualStyleBackColor = true;
            this.btnSync.Click += new System.EventHandler(this.BtnSync_Click);
            // 
            // btnCell
            // 
            this.btnCell.Location = new System.Drawing.Point(189, 169);
            this.btnCell.Name = "btnCell";
            this.btnCell.Size = new System.Drawing.Size(75, 23);
            this.btnCell.TabIndex = 13;
            this.btnCell.Text = "CELL";
            this.btnCell.UseVisualStyleBackColor = true;
            this.btnCell.Click += new System.EventHandler(this.btnCell_Click);
            // 
            // btnPitOut
            // 
            this.btnPitOut.Location = new System.Drawing.Point(270, 196);
            this.btnPitOut.Name = "btnPitOut";
            this.btnPitOut.Size = new System.Drawing.Size(75, 23);
            this.btnPitOut.TabIndex = 12;
            this.btnPitOut.Text = "Pit Out";
            this.btnPitOut.UseVisualStyleBackColor = true;
            this.btnPitOut.Click += new System.EventHandler(this.btnPitOut_Click);
            // 
            // btnPitIn
            // 
            this.btnPitIn.Location = new System.Drawing.Point(270, 169);
            this.btnPitIn.Name = "btnPitIn";
            this.btnPitIn.Size = new System.Drawing.Size(75, 23);
            this.btnPitIn.TabIndex = 11;
            this.btnPitIn.Text = "Pit In";
            this.btnPitIn.UseVisualStyleBackColor = true;
            this.btnPitIn.Click += new System.EventHandler(this.btnPitIn_Click);
            // 
            // btnTxS3Hit
            // 
            this.btnTxS3Hit.Location = new System.Drawing.Point(269, 143);
            this.btnTxS3Hit.Name = "btnTxS3Hit";
            this.btnTxS3Hit.Size = new System.Drawing.Size(75, 23);
            this.btnTxS3Hit.TabIndex = 10;
            this.btnTxS3Hit.Text = "S3";
            this.btnTxS3Hit.UseVisualStyleBackColor = true;
            this.btnTxS3Hit.Click += new System.EventHandler(this.btnTxS3Hit_Click);
            // 
            // btnTxS2Hit
            // 
            this.btnTxS2Hit.Location = new System.Drawing.Point(269, 114);
            this.btnTxS2Hit.Name = "btnTxS2Hit";
            this.btnTxS2Hit.Size = new System.Drawing.Size(75, 23);
            this.btnTxS2Hit.TabIndex = 9;
            this.btnTxS2Hit.Text = "S2";
            this.btnTxS2Hit.UseVisualStyleBackColor = true;
            this.btnTxS2Hit.Click += new System.EventHandler(this.btnTxS2Hit_Click);
            // 
            // btnTxS1Hit
            // 
            this.btnTxS1Hit.Location = new System.Drawing.Point(269, 85);
            this.btnTxS1Hit.Name = "btnTxS1Hit";
            this.btnTxS1Hit.Size = new System.Drawing.Size(75, 23);
            this.btnTxS1Hit.TabIndex = 8;
            this.btnTxS1Hit.Text = "S1";
            this.btnTxS1Hit.UseVisualStyleBackColor = true;
            this.btnTxS1Hit.Click += new System.EventHandler(this.btnTxS1Hit_Click);
            // 
            // btnS3Hit
            // 
            this.btnS3Hit.Location = new System.Drawing.Point(189, 143);
            this.btnS3Hit.Name = "btnS3Hit";
            this.btnS3Hit.Size = new System.Drawing.Size(75, 23);
            this.btnS3Hit.TabIndex = 7;
            this.btnS3Hit.Text = "S3";
            this.btnS3Hit.UseVisualStyleBackColor = true;
            this.btnS3Hit.Click += new System.EventHandler(this.btnS3Hit_Click);
            // 
            // btnS2Hit
            // 
            this.btnS2Hit.Location = new System.Drawing.Point(189, 114);
            this.btnS2Hit.Name = "btnS2Hit";
            this.btnS2Hit.Size = new System.Drawing.Size(75, 23);
            this.btnS2Hit.TabIndex = 6;
            this.btnS2Hit.Text = "S2";
            this.btnS2Hit.UseVisualStyleBackColor = true;
            this.btnS2Hit.Click += new System.EventHandler(this.btnS2Hit_Click);
            // 
            // btnS1Hit
            // 
            this.btnS1Hit.Location = new System.Drawing.Point(189, 85);
            this.btnS1Hit.Name = "btnS1Hit";
            this.btnS1Hit.Size = new System.Drawing.Size(75, 23);
            this.btnS1Hit.TabIndex = 5;
            this.btnS1Hit.Text = "S1";
            this.btnS1Hit.UseVisualStyleBackColor = true;
            this.btnS1Hit.Click += new System.EventHandler(this.btnS1Hit_Click);
            // 
            // btnTxHit
            // 
            this.btnTxHit.Location = new System.Drawing.Point(269, 56);
            this.btnTxHit.Name = "btnTxHit";
            this.btnTxHit.Size = new System.Drawing.Size(75, 23);
            this.btnTxHit.TabIndex = 4;
            this.btnTxHit.Text = "Hit";
            this.btnTxHit.UseVisualStyleBackColor = true;
            this.btnTxHit.Click += new System.EventHandler(this.btnTxHit_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(272, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Tx Number";
            // 
            // tbTxNumber
            // 
            this.tbTxNumber.Location = new System.Drawing.Point(270, 32);
            this.tbTxNumber.Name = "tbTxNumber";
            this.tbTxNumber.Size = new System.Drawing.Size(75, 20);
            this.tbTxNumber.TabIndex = 2;
            // 
            // lbTransponders
            // 
            this.lbTransponders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTransponders.FormattingEnabled = true;
            this.lbTransponders.Location = new System.Drawing.Point(9, 19);
            this.lbTransponders.Name = "lbTransponders";
            this.lbTransponders.Size = new System.Drawing.Size(174, 212);
            this.lbTransponders.TabIndex = 0;
            // 
            // btnListPorts
            // 
            this.btnListPorts.Location = new System.Drawing.Point(183, 163);
            this.btnListPorts.Name = "btnListPorts";
            this.btnListPorts.Size = new System.Drawing.Size(75, 23);
            this.btnListPorts.TabIndex = 2;
            this.btnListPorts.Text = "List Ports";
            this.btnListPorts.UseVisualStyleBackColor = true;
            this.btnListPorts.Click += new System.EventHandler(this.btnListPorts_Click);
            // 
            // btnRunRace
            // 
            this.btnRunRace.Location = new System.Drawing.Point(63, 163);
            this.btnRunRace.Name = "btnRunRace";
            this.btnRunRace.Size = new System.Drawing.Size(114, 23);
            this.btnRunRace.TabIndex = 1;
            this.btnRunRace.Text = "Race Simulator";
            this.btnRunRace.UseVisualStyleBackColor = true;
            this.btnRunRace.Click += new System.EventHandler(this.btnRunRace_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lvSuspendedTxps);
            this.groupBox3.Controls.Add(this.btnSuspend);
            this.groupBox3.Controls.Add(this.tbSuspendTx);
            this.groupBox3.Location = new System.Drawing.Point(208, 192);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(145, 109);
            this.groupBox3.TabIndex = 5;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Suspended Tx";
            // 
            // lvSuspendedTxps
            // 
            this.lvSuspendedTxps.HideSelection = false;
            this.lvSuspendedTxps.Location = new System.Drawing.Point(6, 45);
            this.lvSuspendedTxps.MultiSelect = false;
            this.lvSuspendedTxps.Name = "lvSuspendedTxps";
            this.lvSuspendedTxps.Size = new System.Drawing.Size(133, 55);
            this.lvSuspendedTxps.TabIndex = 2;
            this.lvSuspendedTxps.UseCompatibleStateImageBehavior = false;
            this.lvSuspendedTxps.View = System.Windows.Forms.View.List;
            this.lvSuspendedTxps.DoubleClick += new System.EventHandler(this.lvSuspendedTxps_DoubleClick);
            // 
            // btnSuspend
            // 
            this.btnSuspend.Location = new System.Drawing.Point(80, 19);
            this.btnSuspend.Name = "btnSuspend";
            this.btnSuspend.Size = new System.Drawing.Size(59, 23);
            this.btnSuspend.TabIndex = 1;
            this.btnSuspend.Text = "Suspend";
            this.btnSuspend.UseVisualStyleBackColor = true;
            this.btnSuspend.Click += new System.EventHandler(this.btnSuspend_Click);
            // 
            // tbSuspendTx
            // 
            this.tbSuspendTx.Location = new System.Drawing.Point(6, 19);
            this.tbSuspendTx.Name = "tbSuspendTx";
            this.tbSuspendTx.Size = new System.Drawing.Size(68, 20);
            this.tbSuspendTx.TabIndex = 0;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.btnMap);
            this.groupBox4.Controls.Add(this.tbNewTx);
            this.groupBox4.Controls.Add(this.tbOldTx);
            this.groupBox4.Controls.Add(this.lvMappedTxps);
            this.groupBox4.Location = new System.Drawing.Point(3, 195);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(199, 106);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Mapped Tx";
            // 
            // btnMap
            // 
            this.btnMap.Location = new System.Drawing.Point(136, 68);
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(57, 23);
            this.btnMap.TabIndex = 3;
            this.btnMap.Text = "Map";
            this.btnMap.UseVisualStyleBackColor = true;
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // tbNewTx
            // 
            this.tbNewTx.Location = new System.Drawing.Point(136, 42);
            this.tbNewTx.Name = "tbNewTx";
            this.tbNewTx.Size = new System.Drawing.Size(57, 20);
            this.tbNewTx.TabIndex = 2;
            // 
            // tbOldTx
            // 
            this.tbOldTx.Location = new System.Drawing.Point(136, 16);
            this.tbOldTx.Name = "tbOldTx";
            this.tbOldTx.Size = new System.Drawing.Size(57, 20);
            this.tbOldTx.TabIndex = 1;
            // 
            // lvMappedTxps
            // 
            this.lvMappedTxps.HideSelection = false;
            this.lvMappedTxps.Location = new System.Drawing.Point(9, 16);
            this.lvMappedTxps.MultiSelect = false;
            this.lvMappedTxps.Name = "lvMappedTxps";
            this.lvMappedTxps.Size = new System.Drawing.Size(121, 78);
            this.lvMappedTxps.TabIndex = 0;
            this.lvMappedTxps.UseCompatibleStateImageBehavior = false;
            this.lvMappedTxps.View = System.Windows.Forms.View.List;
            this.lvMappedTxps.DoubleClick += new System.EventHandler(this.lvMappedTxps_DoubleClick);
            // 
            // lbVersion
            // 
            this.lbVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lbVersion.Location = new System.Drawing.Point(511, 119);
            this.lbVersion.Name = "lbVersion";
            this.lbVersion.Size = new System.Drawing.Size(122, 23);
            this.lbVersion.TabIndex = 39;
            this.lbVersion.Text = "label3";
            this.lbVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // TranxDecoder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(654, 570);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.btnRunRace);
            this.Controls.Add(this.btnListPorts);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.tbMessages);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TranxDecoder";
            this.Text = "Tranx Decoder";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TranxDecoder_FormClosing);
            this.Load += new System.EventHandler(this.TranxDecoder_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PitOutStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Split3Status)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Split2Status)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Split1Status)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PitInStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.StartFinishStatus)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.PictureBox StartFinishStatus;
		private System.Windows.Forms.RichTextBox tbMessages;
		private System.Windows.Forms.Button btnHit;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnRunRace;
        private System.Windows.Forms.Button btnListPorts;
        private System.Windows.Forms.ListBox lbTransponders;
        private System.Windows.Forms.Button btnTxHit;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbTxNumber;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ListView lvSuspendedTxps;
        private System.Windows.Forms.Button btnSuspend;
        private System.Windows.Forms.TextBox tbSuspendTx;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button btnMap;
        private System.Windows.Forms.TextBox tbNewTx;
        private System.Windows.Forms.TextBox tbOldTx;
        private System.Windows.Forms.ListView lvMappedTxps;
        private System.Windows.Forms.CheckBox StartFinishEnabled;
        private System.Windows.Forms.Label Split3Port;
        private System.Windows.Forms.Label Split2Port;
        private System.Windows.Forms.Label Split1Port;
        private System.Windows.Forms.Label PitInPort;
        private System.Windows.Forms.Label StartFinishPort;
        private System.Windows.Forms.CheckBox Split3Enabled;
        private System.Windows.Forms.PictureBox Split3Status;
        private System.Windows.Forms.CheckBox Split2Enabled;
        private System.Windows.Forms.PictureBox Split2Status;
        private System.Windows.Forms.CheckBox Split1Enabled;
        private System.Windows.Forms.PictureBox Split1Status;
        private System.Windows.Forms.CheckBox PitInEnabled;
        private System.Windows.Forms.PictureBox PitInStatus;
        private System.Windows.Forms.Button btnS3Hit;
        private System.Windows.Forms.Button btnS2Hit;
        private System.Windows.Forms.Button btnS1Hit;
        private System.Windows.Forms.Button btnTxS3Hit;
        private System.Windows.Forms.Button btnTxS2Hit;
        private System.Windows.Forms.Button btnTxS1Hit;
        private System.Windows.Forms.CheckBox SyncGPS;
        private System.Windows.Forms.Button btnPitOut;
        private System.Windows.Forms.Button btnPitIn;
        private System.Windows.Forms.CheckBox PitOutEnabled;
        private System.Windows.Forms.PictureBox PitOutStatus;
        private System.Windows.Forms.Label PitOutPort;
        private System.Windows.Forms.Button SetupDecoders;
        private System.Windows.Forms.ComboBox DecoderTypes;
        private System.Windows.Forms.ComboBox ComPorts;
        private System.Windows.Forms.Button btnCell;
        private System.Windows.Forms.ComboBox remotePort;
        private System.Windows.Forms.ComboBox localPort;
        private System.Windows.Forms.ComboBox CellType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox CellPort;
        private System.Windows.Forms.CheckBox RndClocks;
        private System.Windows.Forms.Button btnSync;
        private System.Windows.Forms.Label lbVersion;
    }
}
