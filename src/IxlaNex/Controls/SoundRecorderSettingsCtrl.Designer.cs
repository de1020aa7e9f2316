namespace IxlaNex.Controls
{
    partial class SoundRecorderSettingsCtrl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pnlMain = new ExPanel();
            this.tabMain = new ExTabControl();
            this.tabOutput = new ExTabPage();
            this.pnlOutput = new ExPanel();
            this.txtMinTrackSize = new ExSizeTextBox();
            this.lblMB1 = new ExLabel();
            this.chbEnableMinTrackSize = new ExCheckBox();
            this.lblOutputBitrate = new ExLabel();
            this.cmbBitrate = new ExComboBox();
            this.txtOutputFolder = new ExTextBox();
            this.lblOutputFolder = new ExLabel();
            this.btnBrowse = new ExButton();
            this.tabSplitting = new ExTabPage();
            this.pnlSplitting = new ExPanel();
            this.rsSilenceSeconds = new RangeSelectorCtrl();
            this.rsSilenceLevel = new RangeSelectorCtrl();
            this.btnReset = new ExButton();
            this.txtSecondsOfSilence = new ExTextBox();
            this.txtSilenceLevel = new ExTextBox();
            this.lblSilenceTreshold = new ExLabel();
            this.txtMaxTrackSize = new ExSizeTextBox();
            this.lblMB = new ExLabel();
            this.chbEnableMaxTrackSize = new ExCheckBox();
            this.chbAutoSplit = new ExCheckBox();
            this.tabAdvanced = new System.Windows.Forms.TabPage();
            this.pnlMode = new ExPanel();
            this.cmbAudioDevice = new ExComboBox();
            this.rdbAdvancedMode = new ExRadioButton();
            this.lblAudioDevice = new ExLabel();
            this.rdbEasyMode = new ExRadioButton();
            this.btnOpenSoundControlPanel = new ExButton();
            this.pnlMain.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tabOutput.SuspendLayout();
            this.pnlOutput.SuspendLayout();
            this.tabSplitting.SuspendLayout();
            this.pnlSplitting.SuspendLayout();
            this.tabAdvanced.SuspendLayout();
            this.pnlMode.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.tabMain);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.SoundRecorderSettingsCtrl..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(458, 120);
            this.pnlMain.TabIndex = 60;
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tabOutput);
            this.tabMain.Controls.Add(this.tabSplitting);
            this.tabMain.Controls.Add(this.tabAdvanced);
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.Location = new System.Drawing.Point(0, 0);
            this.tabMain.Name = "tabMain";
            this.tabMain.Padding = new System.Drawing.Point(0, 0);
            this.tabMain.pCustomizable = true;
            this.tabMain.pID = "29452617-ae51-4821-adaf-96da030ab129";
            this.tabMain.pTooltipID = null;
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(458, 120);
            this.tabMain.TabIndex = 0;
            // 
            // tabOutput
            // 
            this.tabOutput.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.tabOutput.Controls.Add(this.pnlOutput);
            this.tabOutput.Location = new System.Drawing.Point(4, 22);
            this.tabOutput.Margin = new System.Windows.Forms.Padding(0);
            this.tabOutput.Name = "tabOutput";
            this.tabOutput.pCustomizable = true;
            this.tabOutput.pID = "tabOutput.tabMain.pnlMain.SoundRecorderSettingsCtrl..";
            this.tabOutput.pTooltipID = null;
            this.tabOutput.Size = new System.Drawing.Size(450, 94);
            this.tabOutput.TabIndex = 0;
            this.tabOutput.Text = "   Output   ";
            // 
            // pnlOutput
            // 
            this.pnlOutput.AutoScroll = true;
            this.pnlOutput.Controls.Add(this.txtMinTrackSize);
            this.pnlOutput.Controls.Add(this.lblMB1);
            this.pnlOutput.Controls.Add(this.chbEnableMinTrackSize);
            this.pnlOutput.Controls.Add(this.lblOutputBitrate);
            this.pnlOutput.Controls.Add(this.cmbBitrate);
            this.pnlOutput.Controls.Add(this.txtOutputFolder);
            this.pnlOutput.Controls.Add(this.lblOutputFolder);
            this.pnlOutput.Controls.Add(this.btnBrowse);
            this.pnlOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlOutput.Location = new System.Drawing.Point(0, 0);
            this.pnlOutput.Name = "pnlOutput";
            this.pnlOutput.pCustomizable = true;
            this.pnlOutput.pID = "885965dd-71ad-4dfd-935c-fdf141661c4f";
            this.pnlOutput.pTooltipID = null;
            this.pnlOutput.Size = new System.Drawing.Size(450, 94);
            this.pnlOutput.TabIndex = 11;
            // 
            // txtMinTrackSize
            // 
            this.txtMinTrackSize.Location = new System.Drawing.Point(288, 64);
            this.txtMinTrackSize.Name = "txtMinTrackSize";
            this.txtMinTrackSize.pCanResetSettings = true;
            this.txtMinTrackSize.pDefaultSize = 1D;
            this.txtMinTrackSize.pDefaultValue = "1";
            this.txtMinTrackSize.pID = "7ba5c395-7fad-43d4-8b33-1b2306af0a94";
            this.txtMinTrackSize.pMaximum = 9999D;
            this.txtMinTrackSize.pMinimum = 0D;
            this.txtMinTrackSize.pPrecision = 2;
            this.txtMinTrackSize.pSaveSettings = true;
            this.txtMinTrackSize.pTooltipID = null;
            this.txtMinTrackSize.pValue = "1";
            this.txtMinTrackSize.Size = new System.Drawing.Size(60, 20);
            this.txtMinTrackSize.TabIndex = 6;
            this.txtMinTrackSize.Text = "1";
            this.txtMinTrackSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblMB1
            // 
            this.lblMB1.AutoSize = true;
            this.lblMB1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.lblMB1.Location = new System.Drawing.Point(351, 68);
            this.lblMB1.Name = "lblMB1";
            this.lblMB1.pCustomizable = true;
            this.lblMB1.pID = "d8cf1ba0-f01b-4679-959d-db9df9ee9730";
            this.lblMB1.pTooltipID = null;
            this.lblMB1.Size = new System.Drawing.Size(23, 13);
            this.lblMB1.TabIndex = 7;
            this.lblMB1.Text = "MB";
            this.lblMB1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // chbEnableMinTrackSize
            // 
            this.chbEnableMinTrackSize.AutoSize = true;
            this.chbEnableMinTrackSize.Checked = true;
            this.chbEnableMinTrackSize.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbEnableMinTrackSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.chbEnableMinTrackSize.Location = new System.Drawing.Point(112, 66);
            this.chbEnableMinTrackSize.Name = "chbEnableMinTrackSize";
            this.chbEnableMinTrackSize.pCanResetSettings = true;
            this.chbEnableMinTrackSize.pCustomizable = true;
            this.chbEnableMinTrackSize.pDefaultValue = "True";
            this.chbEnableMinTrackSize.pID = "0d33bd20-0694-4865-b2fb-698e9078b825";
            this.chbEnableMinTrackSize.pSaveSettings = true;
            this.chbEnableMinTrackSize.pTooltipID = null;
            this.chbEnableMinTrackSize.pValue = true;
            this.chbEnableMinTrackSize.Size = new System.Drawing.Size(178, 17);
            this.chbEnableMinTrackSize.TabIndex = 5;
            this.chbEnableMinTrackSize.Text = "Do not Save Tracks Less Than:";
            this.chbEnableMinTrackSize.UseVisualStyleBackColor = true;
            this.chbEnableMinTrackSize.CheckedChanged += new System.EventHandler(this.chbEnableMinTrackSize_CheckedChanged);
            // 
            // lblOutputBitrate
            // 
            this.lblOutputBitrate.AutoSize = true;
            this.lblOutputBitrate.Location = new System.Drawing.Point(5, 46);
            this.lblOutputBitrate.Name = "lblOutputBitrate";
            this.lblOutputBitrate.pCustomizable = true;
            this.lblOutputBitrate.pID = "5584963a-884a-4bbb-9d40-db12b089850d";
            this.lblOutputBitrate.pTooltipID = null;
            this.lblOutputBitrate.Size = new System.Drawing.Size(72, 13);
            this.lblOutputBitrate.TabIndex = 3;
            this.lblOutputBitrate.Text = "Output Bitrate";
            this.lblOutputBitrate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmbBitrate
            // 
            this.cmbBitrate.DropDownHeight = 250;
            this.cmbBitrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBitrate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbBitrate.FormattingEnabled = true;
            this.cmbBitrate.IntegralHeight = false;
            this.cmbBitrate.Location = new System.Drawing.Point(6, 63);
            this.cmbBitrate.Name = "cmbBitrate";
            this.cmbBitrate.pCanResetSettings = true;
            this.cmbBitrate.pCustomizable = true;
            this.cmbBitrate.pDefaultValue = "2";
            this.cmbBitrate.pID = "c77e64b8-e4b7-4f1f-a45c-805a2e517a41";
            this.cmbBitrate.pSaveSettings = true;
            this.cmbBitrate.pTooltipID = null;
            this.cmbBitrate.pValue = -1;
            this.cmbBitrate.Size = new System.Drawing.Size(97, 21);
            this.cmbBitrate.TabIndex = 4;
            this.cmbBitrate.Tag = "";
            // 
            // txtOutputFolder
            // 
            this.txtOutputFolder.AcceptsReturn = true;
            this.txtOutputFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOutputFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.txtOutputFolder.Location = new System.Drawing.Point(6, 21);
            this.txtOutputFolder.Name = "txtOutputFolder";
            this.txtOutputFolder.pCanResetSettings = false;
            this.txtOutputFolder.pDefaultValue = "";
            this.txtOutputFolder.pID = "1866c22e-25cc-48bb-ad39-ab8824df9f85";
            this.txtOutputFolder.pSaveSettings = false;
            this.txtOutputFolder.pTooltipID = null;
            this.txtOutputFolder.pValue = "";
            this.txtOutputFolder.ReadOnly = true;
            this.txtOutputFolder.Size = new System.Drawing.Size(343, 20);
            this.txtOutputFolder.TabIndex = 1;
            // 
            // lblOutputFolder
            // 
            this.lblOutputFolder.AutoSize = true;
            this.lblOutputFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.lblOutputFolder.Location = new System.Drawing.Point(4, 3);
            this.lblOutputFolder.Name = "lblOutputFolder";
            this.lblOutputFolder.pCustomizable = true;
            this.lblOutputFolder.pID = "lblOutputFolder.tabOutput.tabMain.pnlMain.SoundRecorderSettingsCtrl..";
            this.lblOutputFolder.pTooltipID = null;
            this.lblOutputFolder.Size = new System.Drawing.Size(86, 13);
            this.lblOutputFolder.TabIndex = 0;
            this.lblOutputFolder.Text = "Record to Folder";
            this.lblOutputFolder.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.btnBrowse.Location = new System.Drawing.Point(353, 19);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.pCustomizable = true;
            this.btnBrowse.pEnableContextMenu = true;
            this.btnBrowse.pID = "btnBrowse.tabOutput.tabMain.pnlMain.SoundRecorderSettingsCtrl..";
            this.btnBrowse.pTooltipID = null;
            this.btnBrowse.Size = new System.Drawing.Size(95, 23);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // tabSplitting
            // 
            this.tabSplitting.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.tabSplitting.Controls.Add(this.pnlSplitting);
            this.tabSplitting.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.tabSplitting.Location = new System.Drawing.Point(4, 22);
            this.tabSplitting.Margin = new System.Windows.Forms.Padding(0);
            this.tabSplitting.Name = "tabSplitting";
            this.tabSplitting.pCustomizable = true;
            this.tabSplitting.pID = "tabSaving.tabMain.pnlMain.SoundRecorderSettingsCtrl...";
            this.tabSplitting.pTooltipID = null;
            this.tabSplitting.Size = new System.Drawing.Size(450, 94);
            this.tabSplitting.TabIndex = 2;
            this.tabSplitting.Text = "      Split      ";
            // 
            // pnlSplitting
            // 
            this.pnlSplitting.AutoScroll = true;
            this.pnlSplitting.Controls.Add(this.rsSilenceSeconds);
            this.pnlSplitting.Controls.Add(this.rsSilenceLevel);
            this.pnlSplitting.Controls.Add(this.btnReset);
            this.pnlSplitting.Controls.Add(this.txtSecondsOfSilence);
            this.pnlSplitting.Controls.Add(this.txtSilenceLevel);
            this.pnlSplitting.Controls.Add(this.lblSilenceTreshold);
            this.pnlSplitting.Controls.Add(this.txtMaxTrackSize);
            this.pnlSplitting.Controls.Add(this.lblMB);
            this.pnlSplitting.Controls.Add(this.chbEnableMaxTrackSize);
            this.pnlSplitting.Controls.Add(this.chbAutoSplit);
            this.pnlSplitting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSplitting.Location = new System.Drawing.Point(0, 0);
            this.pnlSplitting.Name = "pnlSplitting";
            this.pnlSplitting.pCustomizable = true;
            this.pnlSplitting.pID = "651a7d3e-7ea3-4f64-bebf-be433f81a1a2";
            this.pnlSplitting.pTooltipID = null;
            this.pnlSplitting.Size = new System.Drawing.Size(450, 94);
            this.pnlSplitting.TabIndex = 0;
            // 
            // rsSilenceSeconds
            // 
            this.rsSilenceSeconds.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.rsSilenceSeconds.Location = new System.Drawing.Point(220, 7);
            this.rsSilenceSeconds.Maximum = 99;
            this.rsSilenceSeconds.Minimum = 1;
            this.rsSilenceSeconds.Name = "rsSilenceSeconds";
            this.rsSilenceSeconds.pDefaultValue = "1";
            this.rsSilenceSeconds.pID = "dee208fc-dfc4-45fb-91ea-3f8436ef14d2";
            this.rsSilenceSeconds.pTooltipID = null;
            this.rsSilenceSeconds.pTrackBarTooltipID = "BBUyPUTZkeOdcajlwtGzQ";
            this.rsSilenceSeconds.Size = new System.Drawing.Size(107, 16);
            this.rsSilenceSeconds.TabIndex = 2;
            this.rsSilenceSeconds.Value = 1;
            this.rsSilenceSeconds.ValueChanged += new System.EventHandler(this.rsSilenceSeconds_ValueChanged);
            // 
            // rsSilenceLevel
            // 
            this.rsSilenceLevel.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.rsSilenceLevel.Location = new System.Drawing.Point(220, 29);
            this.rsSilenceLevel.Maximum = 100;
            this.rsSilenceLevel.Minimum = 0;
            this.rsSilenceLevel.Name = "rsSilenceLevel";
            this.rsSilenceLevel.pDefaultValue = "10";
            this.rsSilenceLevel.pID = "4d134218-1085-4b1d-b9bc-9194410c6e77";
            this.rsSilenceLevel.pTooltipID = null;
            this.rsSilenceLevel.pTrackBarTooltipID = "xqNwvqwqOkGTUduLdBcOvg";
            this.rsSilenceLevel.Size = new System.Drawing.Size(107, 16);
            this.rsSilenceLevel.TabIndex = 5;
            this.rsSilenceLevel.Value = 10;
            this.rsSilenceLevel.ValueChanged += new System.EventHandler(this.rsSilenceLevel_ValueChanged);
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(333, 14);
            this.btnReset.Name = "btnReset";
            this.btnReset.pCustomizable = true;
            this.btnReset.pEnableContextMenu = true;
            this.btnReset.pID = "7198750c-ac3d-48e6-b00c-a3bd886a9da0";
            this.btnReset.pTooltipID = null;
            this.btnReset.Size = new System.Drawing.Size(90, 23);
            this.btnReset.TabIndex = 6;
            this.btnReset.Text = "Reset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // txtSecondsOfSilence
            // 
            this.txtSecondsOfSilence.Location = new System.Drawing.Point(170, 5);
            this.txtSecondsOfSilence.Name = "txtSecondsOfSilence";
            this.txtSecondsOfSilence.pCanResetSettings = false;
            this.txtSecondsOfSilence.pDefaultValue = "";
            this.txtSecondsOfSilence.pID = "2bc87013-d2b0-4dcc-b0df-0bd55801f10a";
            this.txtSecondsOfSilence.pSaveSettings = false;
            this.txtSecondsOfSilence.pTooltipID = "BBUyPUTZkeOdcajlwtGzQ";
            this.txtSecondsOfSilence.pValue = "0.1";
            this.txtSecondsOfSilence.ReadOnly = true;
            this.txtSecondsOfSilence.Size = new System.Drawing.Size(46, 20);
            this.txtSecondsOfSilence.TabIndex = 1;
            this.txtSecondsOfSilence.Text = "0.1";
            this.txtSecondsOfSilence.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtSilenceLevel
            // 
            this.txtSilenceLevel.Location = new System.Drawing.Point(170, 27);
            this.txtSilenceLevel.Name = "txtSilenceLevel";
            this.txtSilenceLevel.pCanResetSettings = false;
            this.txtSilenceLevel.pDefaultValue = "";
            this.txtSilenceLevel.pID = "2bc87013-d2b0-4dcc-b0df-0bd55801f10a";
            this.txtSilenceLevel.pSaveSettings = false;
            this.txtSilenceLevel.pTooltipID = "xqNwvqwqOkGTUduLdBcOvg";
            this.txtSilenceLevel.pValue = "10";
            this.txtSilenceLevel.ReadOnly = true;
            this.txtSilenceLevel.Size = new System.Drawing.Size(46, 20);
            this.txtSilenceLevel.TabIndex = 4;
            this.txtSilenceLevel.Text = "10";
            this.txtSilenceLevel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblSilenceTreshold
            // 
            this.lblSilenceTreshold.AutoSize = true;
            this.lblSilenceTreshold.Location = new System.Drawing.Point(95, 30);
            this.lblSilenceTreshold.Name = "lblSilenceTreshold";
            this.lblSilenceTreshold.pCustomizable = true;
            this.lblSilenceTreshold.pID = "ca776907-ccbe-425e-acdb-f734a7a6cbf9";
            this.lblSilenceTreshold.pTooltipID = "xqNwvqwqOkGTUduLdBcOvg";
            this.lblSilenceTreshold.Size = new System.Drawing.Size(74, 13);
            this.lblSilenceTreshold.TabIndex = 3;
            this.lblSilenceTreshold.Text = "Silence Level:";
            this.lblSilenceTreshold.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtMaxTrackSize
            // 
            this.txtMaxTrackSize.Enabled = false;
            this.txtMaxTrackSize.Location = new System.Drawing.Point(147, 56);
            this.txtMaxTrackSize.Name = "txtMaxTrackSize";
            this.txtMaxTrackSize.pCanResetSettings = true;
            this.txtMaxTrackSize.pDefaultSize = 300D;
            this.txtMaxTrackSize.pDefaultValue = "300";
            this.txtMaxTrackSize.pID = "ee28b4ac-3eea-46c0-aa8a-e4cfaea5bbfb";
            this.txtMaxTrackSize.pMaximum = 99999D;
            this.txtMaxTrackSize.pMinimum = 0D;
            this.txtMaxTrackSize.pPrecision = 2;
            this.txtMaxTrackSize.pSaveSettings = true;
            this.txtMaxTrackSize.pTooltipID = null;
            this.txtMaxTrackSize.pValue = "300";
            this.txtMaxTrackSize.Size = new System.Drawing.Size(60, 20);
            this.txtMaxTrackSize.TabIndex = 8;
            this.txtMaxTrackSize.Text = "300";
            this.txtMaxTrackSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblMB
            // 
            this.lblMB.AutoSize = true;
            this.lblMB.Enabled = false;
            this.lblMB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.lblMB.Location = new System.Drawing.Point(210, 60);
            this.lblMB.Name = "lblMB";
            this.lblMB.pCustomizable = true;
            this.lblMB.pID = "d8cf1ba0-f01b-4679-959d-db9df9ee9730";
            this.lblMB.pTooltipID = null;
            this.lblMB.Size = new System.Drawing.Size(23, 13);
            this.lblMB.TabIndex = 9;
            this.lblMB.Text = "MB";
            this.lblMB.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // chbEnableMaxTrackSize
            // 
            this.chbEnableMaxTrackSize.AutoSize = true;
            this.chbEnableMaxTrackSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.chbEnableMaxTrackSize.Location = new System.Drawing.Point(4, 57);
            this.chbEnableMaxTrackSize.Name = "chbEnableMaxTrackSize";
            this.chbEnableMaxTrackSize.pCanResetSettings = true;
            this.chbEnableMaxTrackSize.pCustomizable = true;
            this.chbEnableMaxTrackSize.pDefaultValue = "false";
            this.chbEnableMaxTrackSize.pID = "df99b237-fe9c-4ab3-8d69-6348f98ff0f5";
            this.chbEnableMaxTrackSize.pSaveSettings = true;
            this.chbEnableMaxTrackSize.pTooltipID = null;
            this.chbEnableMaxTrackSize.pValue = false;
            this.chbEnableMaxTrackSize.Size = new System.Drawing.Size(146, 17);
            this.chbEnableMaxTrackSize.TabIndex = 7;
            this.chbEnableMaxTrackSize.Text = "Split Tracks Larger Than:";
            this.chbEnableMaxTrackSize.UseVisualStyleBackColor = true;
            this.chbEnableMaxTrackSize.CheckedChanged += new System.EventHandler(this.chbEnableMaxTrackSize_CheckedChanged);
            // 
            // chbAutoSplit
            // 
            this.chbAutoSplit.AutoSize = true;
            this.chbAutoSplit.Checked = true;
            this.chbAutoSplit.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbAutoSplit.Location = new System.Drawing.Point(4, 6);
            this.chbAutoSplit.Name = "chbAutoSplit";
            this.chbAutoSplit.pCanResetSettings = true;
            this.chbAutoSplit.pCustomizable = true;
            this.chbAutoSplit.pDefaultValue = "True";
            this.chbAutoSplit.pID = "5dadd162-b4fa-44a5-bfd4-4917e9939547";
            this.chbAutoSplit.pSaveSettings = true;
            this.chbAutoSplit.pTooltipID = "BBUyPUTZkeOdcajlwtGzQ";
            this.chbAutoSplit.pValue = true;
            this.chbAutoSplit.Size = new System.Drawing.Size(169, 17);
            this.chbAutoSplit.TabIndex = 0;
            this.chbAutoSplit.Text = "Split After Seconds of Silence:";
            this.chbAutoSplit.UseVisualStyleBackColor = true;
            this.chbAutoSplit.CheckedChanged += new System.EventHandler(this.chbAutoSplit_CheckedChanged);
            // 
            // tabAdvanced
            // 
            this.tabAdvanced.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.tabAdvanced.Controls.Add(this.pnlMode);
            this.tabAdvanced.Location = new System.Drawing.Point(4, 22);
            this.tabAdvanced.Margin = new System.Windows.Forms.Padding(0);
            this.tabAdvanced.Name = "tabAdvanced";
            this.tabAdvanced.Size = new System.Drawing.Size(450, 94);
            this.tabAdvanced.TabIndex = 3;
            this.tabAdvanced.Text = "     Mode     ";
            // 
            // pnlMode
            // 
            this.pnlMode.AutoScroll = true;
            this.pnlMode.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.pnlMode.Controls.Add(this.cmbAudioDevice);
            this.pnlMode.Controls.Add(this.rdbAdvancedMode);
            this.pnlMode.Controls.Add(this.lblAudioDevice);
            this.pnlMode.Controls.Add(this.rdbEasyMode);
            this.pnlMode.Controls.Add(this.btnOpenSoundControlPanel);
            this.pnlMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMode.Location = new System.Drawing.Point(0, 0);
            this.pnlMode.Name = "pnlMode";
            this.pnlMode.pCustomizable = true;
            this.pnlMode.pID = "64750560-d7cd-46e7-a601-88d391fafa84";
            this.pnlMode.pTooltipID = null;
            this.pnlMode.Size = new System.Drawing.Size(450, 94);
            this.pnlMode.TabIndex = 11;
            // 
            // cmbAudioDevice
            // 
            this.cmbAudioDevice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbAudioDevice.DropDownHeight = 250;
            this.cmbAudioDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAudioDevice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbAudioDevice.FormattingEnabled = true;
            this.cmbAudioDevice.IntegralHeight = false;
            this.cmbAudioDevice.Location = new System.Drawing.Point(5, 42);
            this.cmbAudioDevice.Name = "cmbAudioDevice";
            this.cmbAudioDevice.pCanResetSettings = false;
            this.cmbAudioDevice.pCustomizable = true;
            this.cmbAudioDevice.pDefaultValue = "";
            this.cmbAudioDevice.pID = "07e198be-845f-4f22-a891-d2206bf70b14";
            this.cmbAudioDevice.pSaveSettings = false;
            this.cmbAudioDevice.pTooltipID = null;
            this.cmbAudioDevice.pValue = -1;
            this.cmbAudioDevice.Size = new System.Drawing.Size(206, 21);
            this.cmbAudioDevice.TabIndex = 3;
            this.cmbAudioDevice.Tag = "Genre";
            this.cmbAudioDevice.SelectedIndexChanged += new System.EventHandler(this.cmbAudioDevice_SelectedIndexChanged);
            // 
            // rdbAdvancedMode
            // 
            this.rdbAdvancedMode.AutoSize = true;
            this.rdbAdvancedMode.Location = new System.Drawing.Point(87, 4);
            this.rdbAdvancedMode.Name = "rdbAdvancedMode";
            this.rdbAdvancedMode.pCanResetSettings = false;
            this.rdbAdvancedMode.pCustomizable = true;
            this.rdbAdvancedMode.pDefaultValue = "False";
            this.rdbAdvancedMode.pID = "1e940eb2-1db2-483e-a5b6-41a8a1926ba4";
            this.rdbAdvancedMode.pSaveSettings = false;
            this.rdbAdvancedMode.pTooltipID = null;
            this.rdbAdvancedMode.pValue = false;
            this.rdbAdvancedMode.Size = new System.Drawing.Size(104, 17);
            this.rdbAdvancedMode.TabIndex = 1;
            this.rdbAdvancedMode.Text = "Advanced Mode";
            this.rdbAdvancedMode.UseVisualStyleBackColor = true;
            this.rdbAdvancedMode.CheckedChanged += new System.EventHandler(this.rdbAdvancedMode_CheckedChanged);
            // 
            // lblAudioDevice
            // 
            this.lblAudioDevice.AutoSize = true;
            this.lblAudioDevice.Location = new System.Drawing.Point(4, 26);
            this.lblAudioDevice.Name = "lblAudioDevice";
            this.lblAudioDevice.pCustomizable = true;
            this.lblAudioDevice.pID = "1723c60c-ac47-4b16-a2e6-8941dddcc038";
            this.lblAudioDevice.pTooltipID = null;
            this.lblAudioDevice.Size = new System.Drawing.Size(71, 13);
            this.lblAudioDevice.TabIndex = 2;
            this.lblAudioDevice.Text = "Audio Device";
            this.lblAudioDevice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // rdbEasyMode
            // 
            this.rdbEasyMode.AutoSize = true;
            this.rdbEasyMode.Checked = true;
            this.rdbEasyMode.Location = new System.Drawing.Point(5, 4);
            this.rdbEasyMode.Name = "rdbEasyMode";
            this.rdbEasyMode.pCanResetSettings = false;
            this.rdbEasyMode.pCustomizable = true;
            this.rdbEasyMode.pDefaultValue = "True";
            this.rdbEasyMode.pID = "cc52d376-14df-4061-a8aa-85eec72a03f9";
            this.rdbEasyMode.pSaveSettings = false;
            this.rdbEasyMode.pTooltipID = null;
            this.rdbEasyMode.pValue = true;
            this.rdbEasyMode.Size = new System.Drawing.Size(78, 17);
            this.rdbEasyMode.TabIndex = 0;
            this.rdbEasyMode.TabStop = true;
            this.rdbEasyMode.Text = "Easy Mode";
            this.rdbEasyMode.UseVisualStyleBackColor = true;
            this.rdbEasyMode.CheckedChanged += new System.EventHandler(this.rdbEasyMode_CheckedChanged);
            // 
            // btnOpenSoundControlPanel
            // 
            this.btnOpenSoundControlPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenSoundControlPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.btnOpenSoundControlPanel.Location = new System.Drawing.Point(293, 4);
            this.btnOpenSoundControlPanel.Name = "btnOpenSoundControlPanel";
            this.btnOpenSoundControlPanel.pCustomizable = true;
            this.btnOpenSoundControlPanel.pEnableContextMenu = true;
            this.btnOpenSoundControlPanel.pID = "5ec40290-3225-4115-ba48-e91c3bd1763f";
            this.btnOpenSoundControlPanel.pTooltipID = null;
            this.btnOpenSoundControlPanel.Size = new System.Drawing.Size(155, 23);
            this.btnOpenSoundControlPanel.TabIndex = 4;
            this.btnOpenSoundControlPanel.Text = "Open Sound Control Panel";
            this.btnOpenSoundControlPanel.UseVisualStyleBackColor = true;
            this.btnOpenSoundControlPanel.Click += new System.EventHandler(this.btnOpenSoundControlPanel_Click);
            // 
            // SoundRecorderSettingsCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "SoundRecorderSettingsCtrl";
            this.Size = new System.Drawing.Size(458, 120);
            this.pnlMain.ResumeLayout(false);
            this.tabMain.ResumeLayout(false);
            this.tabOutput.ResumeLayout(false);
            this.pnlOutput.ResumeLayout(false);
            this.pnlOutput.PerformLayout();
            this.tabSplitting.ResumeLayout(false);
            this.pnlSplitting.ResumeLayout(false);
            this.pnlSplitting.PerformLayout();
            this.tabAdvanced.ResumeLayout(false);
            this.pnlMode.ResumeLayout(false);
            this.pnlMode.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ExPanel pnlMain;
        private ExTabControl tabMain;
        private ExTabPage tabOutput;
        private ExButton btnBrowse;
        private ExLabel lblOutputFolder;
        private ExTextBox txtOutputFolder;
        private ExTabPage tabSplitting;
        private ExCheckBox chbAutoSplit;
        private System.Windows.Forms.TabPage tabAdvanced;
        private ExLabel lblAudioDevice;
        private ExButton btnOpenSoundControlPanel;
        private ExComboBox cmbAudioDevice;
        private ExRadioButton rdbAdvancedMode;
        private ExRadioButton rdbEasyMode;
        private ExPanel pnlMode;
        private ExPanel pnlOutput;
        private ExPanel pnlSplitting;
        private ExLabel lblOutputBitrate;
        private ExComboBox cmbBitrate;
        private ExCheckBox chbEnableMinTrackSize;
        private ExCheckBox chbEnableMaxTrackSize;
        private ExLabel lblMB;
        private ExSizeTextBox txtMaxTrackSize;
        private ExSizeTextBox txtMinTrackSize;
        private ExLabel lblMB1;
        private ExTextBox txtSilenceLevel;
        private ExLabel lblSilenceTreshold;
        private ExTextBox txtSecondsOfSilence;
        private ExButton btnReset;
        private RangeSelectorCtrl rsSilenceLevel;
        private RangeSelectorCtrl rsSilenceSeconds;
    }
}
