using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Extensions.System;
using MusicManager.Forms;
using WMPLib;

namespace MusicManager.Controls
{
    /// <summary>
    /// The Burn tab: the burn list (tracks from the PC, the iPod and the rippers),
    /// the CD name and format, and the burn itself with its progress.
    /// </summary>
    internal class BurnCtrl : ExUserControl
    {
        #region Overrides

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Structs

        /// <summary>
        /// A track of the burn list.
        /// </summary>
        internal struct BurnLVI
        {
            /// <summary>The name the track gets on the CD (with its extension).</summary>
            internal string TrackName;
            /// <summary>Where the track is now (on the PC or on the iPod).</summary>
            internal string FilePath;
            internal long FileSize;
            internal string SizeString;
            /// <summary>The iPod track id, null for a track of the PC.</summary>
            internal int? iPodTrackId;
            /// <summary>Duration in seconds.</summary>
            internal long Duration;
            internal string ToolTip;
            /// <summary>True for a track ripped from a radio station to be burned.</summary>
            internal bool RipToCD;
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pnlMain = new IxlaNex.Controls.ExPanel();
            this.viewTipsCtrl = new IxlaNex.Controls.ViewTipsCtrl();
            this.lvTracks = new IxlaNex.Controls.ExListView();
            this.prgProgress = new IxlaNex.Controls.ExProgressBar();
            this.lblCDName = new IxlaNex.Controls.ExLabel();
            this.txtCDName = new IxlaNex.Controls.ExTextBox();
            this.rbDataCD = new IxlaNex.Controls.ExRadioButton();
            this.rbAudioCD = new IxlaNex.Controls.ExRadioButton();
            this.lblInfo = new IxlaNex.Controls.ExLabel();
            this.btnBurn = new IxlaNex.Controls.ExButton();
            this.btnRemove = new IxlaNex.Controls.ExButton();
            this.btnClose = new IxlaNex.Controls.ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 30000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 100;
            this.toolTip.ShowAlways = true;
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.viewTipsCtrl);
            this.pnlMain.Controls.Add(this.lvTracks);
            this.pnlMain.Controls.Add(this.prgProgress);
            this.pnlMain.Controls.Add(this.lblCDName);
            this.pnlMain.Controls.Add(this.txtCDName);
            this.pnlMain.Controls.Add(this.rbDataCD);
            this.pnlMain.Controls.Add(this.rbAudioCD);
            this.pnlMain.Controls.Add(this.lblInfo);
            this.pnlMain.Controls.Add(this.btnBurn);
            this.pnlMain.Controls.Add(this.btnRemove);
            this.pnlMain.Controls.Add(this.btnClose);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Margin = new System.Windows.Forms.Padding(0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.BurnCtrl..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(502, 301);
            this.pnlMain.TabIndex = 0;
            // 
            // viewTipsCtrl
            // 
            this.viewTipsCtrl.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.viewTipsCtrl.Location = new System.Drawing.Point(475, 277);
            this.viewTipsCtrl.Name = "viewTipsCtrl";
            this.viewTipsCtrl.Size = new System.Drawing.Size(23, 23);
            this.viewTipsCtrl.TabIndex = 10;
            // 
            // lvTracks
            // 
            this.lvTracks.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lvTracks.Editable = false;
            this.lvTracks.FullRowSelect = true;
            this.lvTracks.HideSelection = false;
            this.lvTracks.Location = new System.Drawing.Point(4, 4);
            this.lvTracks.Margin = new System.Windows.Forms.Padding(0);
            this.lvTracks.Name = "lvTracks";
            this.lvTracks.pCustomizable = true;
            this.lvTracks.pID = "9d1c4f1e-3f61-4b0c-8d0f-7b2a6c3e5a11";
            this.lvTracks.pTooltipID = null;
            this.lvTracks.ShowItemToolTips = true;
            this.lvTracks.Size = new System.Drawing.Size(494, 196);
            this.lvTracks.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvTracks.TabIndex = 0;
            this.lvTracks.UseCompatibleStateImageBehavior = false;
            this.lvTracks.View = System.Windows.Forms.View.Details;
            this.lvTracks.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvTracks_KeyDown);
            this.lvTracks.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvTracks_MouseClick);
            this.lvTracks.SelectedIndexChanged += new System.EventHandler(this.lvTracks_SelectedIndexChanged);
            // 
            // prgProgress
            // 
            this.prgProgress.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.prgProgress.Location = new System.Drawing.Point(4, 204);
            this.prgProgress.Name = "prgProgress";
            this.prgProgress.pCanResetSettings = false;
            this.prgProgress.pDefaultValue = "";
            this.prgProgress.pID = "e0b7f0a8-64c4-4f2e-9d7b-0c6a2b1d9f35";
            this.prgProgress.pSaveSettings = false;
            this.prgProgress.pTooltipID = null;
            this.prgProgress.pValue = 0;
            this.prgProgress.Size = new System.Drawing.Size(494, 10);
            this.prgProgress.Step = 1;
            this.prgProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prgProgress.TabIndex = 1;
            this.prgProgress.Visible = false;
            // 
            // lblCDName
            // 
            this.lblCDName.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblCDName.AutoSize = true;
            this.lblCDName.Location = new System.Drawing.Point(2, 224);
            this.lblCDName.Name = "lblCDName";
            this.lblCDName.pCustomizable = true;
            this.lblCDName.pID = "lblCDName.pnlMain.BurnCtrl..";
            this.lblCDName.pTooltipID = null;
            this.lblCDName.Size = new System.Drawing.Size(56, 13);
            this.lblCDName.TabIndex = 2;
            this.lblCDName.Text = "CD Name:";
            // 
            // txtCDName
            // 
            this.txtCDName.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtCDName.Location = new System.Drawing.Point(64, 221);
            this.txtCDName.MaxLength = 16;
            this.txtCDName.Name = "txtCDName";
            this.txtCDName.pCanResetSettings = false;
            this.txtCDName.pDefaultValue = "";
            this.txtCDName.pID = "2b5e9a3c-7d14-4e8f-a6c2-5f0d3b8e1c47";
            this.txtCDName.pSaveSettings = false;
            this.txtCDName.pTooltipID = null;
            this.txtCDName.pValue = "";
            this.txtCDName.Size = new System.Drawing.Size(150, 20);
            this.txtCDName.TabIndex = 3;
            // 
            // rbDataCD
            // 
            this.rbDataCD.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.rbDataCD.AutoSize = true;
            this.rbDataCD.Checked = true;
            this.rbDataCD.Location = new System.Drawing.Point(228, 222);
            this.rbDataCD.Name = "rbDataCD";
            this.rbDataCD.pCanResetSettings = false;
            this.rbDataCD.pCustomizable = true;
            this.rbDataCD.pDefaultValue = "";
            this.rbDataCD.pID = "rbDataCD.pnlMain.BurnCtrl..";
            this.rbDataCD.pSaveSettings = false;
            this.rbDataCD.pTooltipID = null;
            this.rbDataCD.pValue = true;
            this.rbDataCD.Size = new System.Drawing.Size(66, 17);
            this.rbDataCD.TabIndex = 4;
            this.rbDataCD.TabStop = true;
            this.rbDataCD.Text = "Data CD";
            this.rbDataCD.UseVisualStyleBackColor = true;
            this.rbDataCD.CheckedChanged += new System.EventHandler(this.rbBurnFormat_CheckedChanged);
            // 
            // rbAudioCD
            // 
            this.rbAudioCD.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.rbAudioCD.AutoSize = true;
            this.rbAudioCD.Location = new System.Drawing.Point(304, 222);
            this.rbAudioCD.Name = "rbAudioCD";
            this.rbAudioCD.pCanResetSettings = false;
            this.rbAudioCD.pCustomizable = true;
            this.rbAudioCD.pDefaultValue = "";
            this.rbAudioCD.pID = "rbAudioCD.pnlMain.BurnCtrl..";
            this.rbAudioCD.pSaveSettings = false;
            this.rbAudioCD.pTooltipID = null;
            this.rbAudioCD.pValue = false;
            this.rbAudioCD.Size = new System.Drawing.Size(69, 17);
            this.rbAudioCD.TabIndex = 5;
            this.rbAudioCD.Text = "Audio CD";
            this.rbAudioCD.UseVisualStyleBackColor = true;
            this.rbAudioCD.CheckedChanged += new System.EventHandler(this.rbBurnFormat_CheckedChanged);
            // 
            // lblInfo
            // 
            this.lblInfo.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(2, 252);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.pCustomizable = true;
            this.lblInfo.pID = "lblInfo.pnlMain.BurnCtrl..";
            this.lblInfo.pTooltipID = null;
            this.lblInfo.Size = new System.Drawing.Size(0, 13);
            this.lblInfo.TabIndex = 6;
            // 
            // btnBurn
            // 
            this.btnBurn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnBurn.Enabled = false;
            this.btnBurn.Location = new System.Drawing.Point(4, 277);
            this.btnBurn.Name = "btnBurn";
            this.btnBurn.pCustomizable = true;
            this.btnBurn.pEnableContextMenu = true;
            this.btnBurn.pID = "btnBurn.pnlMain.BurnCtrl..";
            this.btnBurn.pTooltipID = null;
            this.btnBurn.Size = new System.Drawing.Size(95, 23);
            this.btnBurn.TabIndex = 7;
            this.btnBurn.Text = "Burn";
            this.btnBurn.UseVisualStyleBackColor = true;
            this.btnBurn.Click += new System.EventHandler(this.btnBurn_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnRemove.Enabled = false;
            this.btnRemove.Location = new System.Drawing.Point(103, 277);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.pCustomizable = true;
            this.btnRemove.pEnableContextMenu = true;
            this.btnRemove.pID = "btnRemove.pnlMain.BurnCtrl..";
            this.btnRemove.pTooltipID = null;
            this.btnRemove.Size = new System.Drawing.Size(95, 23);
            this.btnRemove.TabIndex = 8;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnClose.Location = new System.Drawing.Point(202, 277);
            this.btnClose.Name = "btnClose";
            this.btnClose.pCustomizable = true;
            this.btnClose.pEnableContextMenu = true;
            this.btnClose.pID = "btnClose.pnlMain.BurnCtrl..";
            this.btnClose.pTooltipID = null;
            this.btnClose.Size = new System.Drawing.Size(95, 23);
            this.btnClose.TabIndex = 9;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // BurnCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "BurnCtrl";
            this.Size = new System.Drawing.Size(502, 301);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Constants

        /// <summary>Settings key of the chosen burn format.</summary>
        private const string BurnFormatSettingKey = "5c0b8e2d-1f47-4a9e-b3d6-8e7a2c4f9b13";

        #endregion

        #region Variables

        private IContainer components;
        private ToolTip toolTip;
        private ExPanel pnlMain;
        private ViewTipsCtrl viewTipsCtrl;
        private ExListView lvTracks;
        private ExProgressBar prgProgress;
        private ExLabel lblCDName;
        private ExTextBox txtCDName;
        private ExRadioButton rbDataCD;
        private ExRadioButton rbAudioCD;
        private ExLabel lblInfo;
        private ExButton btnBurn;
        private ExButton btnRemove;
        private ExButton btnClose;

        private MusicManager MM = null;
        private Burner Burner = null;
        private bool ListInitialized = false;
        private bool SkipFormatChange = false;

        #endregion

        #region Constructor

        internal BurnCtrl()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exc)
            {
                Logger.LogException("4205ac74-7995-4a0e-814b-1aca6c3789b9", exc);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The background worker that burns the CD.
        /// </summary>
        internal Burner pBurner
        {
            get { return Burner; }
        }

        /// <summary>
        /// True while a CD is being burned.
        /// </summary>
        internal bool pBurnInProgress
        {
            get { return Burner != null && Burner.IsBusy; }
        }

        /// <summary>
        /// The size in bytes of all the tracks of the burn list.
        /// </summary>
        internal long pTotalSize
        {
            get
            {
                long size = 0;
                try
                {
                    foreach (BurnLVI burnLVI in GetBurnLVIs())
                    {
                        size += burnLVI.FileSize;
                    }
                }
                catch (Exception exc)
                {
                    Logger.LogException("80894b34-14f3-4dd8-8a4f-2ebd5dd58c91", exc);
                }
                return size;
            }
        }

        /// <summary>
        /// The duration in seconds of all the tracks of the burn list.
        /// </summary>
        internal long pTotalDuration
        {
            get
            {
                long duration = 0;
                try
                {
                    foreach (BurnLVI burnLVI in GetBurnLVIs())
                    {
                        duration += burnLVI.Duration;
                    }
                }
                catch (Exception exc)
                {
                    Logger.LogException("4376b9cb-2e5c-47aa-9a2d-2647d015256c", exc);
                }
                return duration;
            }
        }

        #endregion

        #region Interface

        /// <summary>
        /// Initializes the control.
        /// </summary>
        /// <param name="mm">The main form.</param>
        internal void Initialize(MusicManager mm)
        {
            try
            {
                MM = mm;

                Burner = new Burner();
                Burner.ProgressChanged += new ProgressChangedEventHandler(Burner_ProgressChanged);
                Burner.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Burner_RunWorkerCompleted);

                SkipFormatChange = true;
                if (Convert.ToInt32(MusicManager.Settings.GetValue(BurnFormatSettingKey, (object)(int)WMPBurnFormat.wmpbfDataCD)) == (int)WMPBurnFormat.wmpbfAudioCD)
                {
                    rbAudioCD.Checked = true;
                    Burner.pBurnFormat = WMPBurnFormat.wmpbfAudioCD;
                }
                else
                {
                    rbDataCD.Checked = true;
                    Burner.pBurnFormat = WMPBurnFormat.wmpbfDataCD;
                }
                SkipFormatChange = false;

                txtCDName.Text = DateTime.Now.ToString("yyyy-MM-dd");
                btnBurn.Text = AuthorizationHelper.GetLabel(157);
                btnClose.Text = AuthorizationHelper.GetLabel(323);
                viewTipsCtrl.pTips = Tips.GetBurnTabTips();

                UpdateUI();
            }
            catch (Exception exc)
            {
                Logger.LogException("aecb0528-c0a6-46f9-8458-d14230a25fbd", exc);
            }
        }

        /// <summary>
        /// Sets up the columns of the burn list; called the first time the Burn tab is shown.
        /// Tracks already in the list stay.
        /// </summary>
        internal void InitTrackListView()
        {
            try
            {
                if (ListInitialized)
                {
                    return;
                }
                ListInitialized = true;

                this.lvTracks.CheckBoxes = false;
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(253), 300, HorizontalAlignment.Left);
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(185), 80, HorizontalAlignment.Center);
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(391), 70, HorizontalAlignment.Center);
                this.lvTracks.pAutoResizeColumnIndex = 0;
                this.lvTracks.Initialize();
                this.lvTracks.pListViewItemSorter.pListHasItemNumbering = true;
            }
            catch (Exception exc)
            {
                Logger.LogException("5d150308-2824-4043-88f2-17e8153781fa", exc);
            }
        }

        /// <summary>
        /// Adds tracks to the burn list when they fit on the CD together with those already there.
        /// Tracks already in the list are skipped.
        /// </summary>
        /// <param name="burnLVIs">The tracks to add.</param>
        /// <param name="showMessage">Tells the user why tracks can't be added.</param>
        /// <returns>False when the tracks can't be added.</returns>
        internal bool AddFiles(List<BurnLVI> burnLVIs, bool showMessage)
        {
            try
            {
                if (pBurnInProgress)
                {
                    if (showMessage)
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetLabel(159), AuthorizationHelper.GetLabel(160), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return false;
                }

                if (burnLVIs == null || burnLVIs.Count == 0)
                {
                    return true;
                }

                List<BurnLVI> toAdd = new List<BurnLVI>();
                List<string> keys = new List<string>();
                long addedSize = 0;
                long addedDuration = 0;
                foreach (BurnLVI burnLVI in burnLVIs)
                {
                    string key = GetKey(burnLVI);
                    if (this.lvTracks.Items.ContainsKey(key) || keys.Contains(key))
                    {
                        continue;
                    }

                    keys.Add(key);
                    toAdd.Add(burnLVI);
                    addedSize += burnLVI.FileSize;
                    addedDuration += burnLVI.Duration;
                }

                if (toAdd.Count == 0)
                {
                    return true;
                }

                if (!CanBurn(pTotalSize + addedSize, pTotalDuration + addedDuration, showMessage))
                {
                    return false;
                }

                foreach (BurnLVI burnLVI in toAdd)
                {
                    this.lvTracks.Items.Add(ConstructLVI(burnLVI));
                }

                return true;
            }
            catch (Exception exc)
            {
                Logger.LogException("ebf94dda-95cb-47cb-a748-de14fddc4a64", exc);
            }
            return false;
        }

        /// <summary>
        /// Called once tracks have been added: numbers the list and updates the tab.
        /// </summary>
        internal void AddFilesComplete()
        {
            try
            {
                UpdateItemNumbers();
                UpdateUI();

                if (this.lvTracks.Items.Count > 0)
                {
                    this.lvTracks.Items[this.lvTracks.Items.Count - 1].EnsureVisible();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("151af0ff-2459-4a65-80f0-f74025d68706", exc);
            }
        }

        /// <summary>
        /// Burns the tracks of the burn list once they fit on the CD of the chosen drive.
        /// </summary>
        internal void StartBurn()
        {
            try
            {
                if (pBurnInProgress || this.lvTracks.Items.Count == 0)
                {
                    return;
                }

                if (!SelectBurner())
                {
                    return;
                }

                if (!CanBurn(pTotalSize, pTotalDuration, true))
                {
                    return;
                }

                List<string> files = PrepareFilesToBurn();
                if (files.Count == 0)
                {
                    return;
                }

                string cdLabel = txtCDName.Text.Trim();
                if (string.IsNullOrEmpty(cdLabel))
                {
                    cdLabel = DateTime.Now.ToString("yyyy-MM-dd");
                    txtCDName.Text = cdLabel;
                }

                Burner.pFilesToBurn = files;
                Burner.pCDLabel = cdLabel;

                prgProgress.Value = 0;
                prgProgress.Visible = true;
                Burner.RunWorkerAsync();

                UpdateUI();
            }
            catch (Exception exc)
            {
                Logger.LogException("88001740-ee6b-42a3-8f0a-c25cdcfef997", exc);
            }
        }

        /// <summary>
        /// Cancels the burn in progress.
        /// </summary>
        internal void Cancel()
        {
            try
            {
                if (!pBurnInProgress)
                {
                    return;
                }

                Burner.CancelAsync();
                btnBurn.Enabled = false;
                btnBurn.Text = AuthorizationHelper.GetLabel(84);
            }
            catch (Exception exc)
            {
                Logger.LogException("c9de3ac2-a498-4d10-a83d-364627ee43fa", exc);
            }
        }

        /// <summary>
        /// True if the file of the PC is in the burn list.
        /// </summary>
        internal bool FileInUse(FileInfo fi)
        {
            try
            {
                if (fi == null)
                {
                    return false;
                }

                foreach (BurnLVI burnLVI in GetBurnLVIs())
                {
                    if (burnLVI.iPodTrackId == null && string.Equals(burnLVI.FilePath, fi.FullName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("c3aa27ec-2b75-4fd9-95fb-53e6c69ac93b", exc);
            }
            return false;
        }

        /// <summary>
        /// True if the iPod track is in the burn list.
        /// </summary>
        internal bool FileInUse(int trackId)
        {
            try
            {
                foreach (BurnLVI burnLVI in GetBurnLVIs())
                {
                    if (burnLVI.iPodTrackId != null && burnLVI.iPodTrackId.Value == trackId)
                    {
                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("5a6f95d5-c835-43b4-a248-d0a5d4dab0fb", exc);
            }
            return false;
        }

        /// <summary>
        /// Removes the iPod tracks from the burn list (the iPod has gone).
        /// A burn in progress keeps them: they were copied to the PC before it started.
        /// </summary>
        internal void RemoveIPodTracks()
        {
            try
            {
                if (pBurnInProgress)
                {
                    return;
                }

                List<ListViewItem> itemsToRemove = new List<ListViewItem>();
                foreach (ListViewItem lvi in this.lvTracks.Items)
                {
                    if (GetBurnLVI(lvi).iPodTrackId != null)
                    {
                        itemsToRemove.Add(lvi);
                    }
                }

                if (itemsToRemove.Count == 0)
                {
                    return;
                }

                foreach (ListViewItem lvi in itemsToRemove)
                {
                    this.lvTracks.Items.Remove(lvi);
                }

                UpdateItemNumbers();
                UpdateUI();
            }
            catch (Exception exc)
            {
                Logger.LogException("96ff3e8b-7381-4389-8ad3-301c752fa09a", exc);
            }
        }

        /// <summary>
        /// Provides focus to the burn list.
        /// </summary>
        internal void FocusControls()
        {
            try
            {
                this.lvTracks.Focus();
            }
            catch (Exception exc)
            {
                Logger.LogException("243c20eb-8b55-42eb-b748-6cdf0b62cc44", exc);
            }
        }

        #endregion

        #region Private Methods

        private static string GetKey(BurnLVI burnLVI)
        {
            return (burnLVI.FilePath ?? string.Empty).ToLower();
        }

        private static BurnLVI GetBurnLVI(ListViewItem lvi)
        {
            if (lvi.Tag is BurnLVI)
            {
                return (BurnLVI)lvi.Tag;
            }
            return new BurnLVI();
        }

        private List<BurnLVI> GetBurnLVIs()
        {
            List<BurnLVI> burnLVIs = new List<BurnLVI>();
            try
            {
                foreach (ListViewItem lvi in this.lvTracks.Items)
                {
                    burnLVIs.Add(GetBurnLVI(lvi));
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("b45e73f7-b9b4-4d86-a67a-29cc6a31ac48", exc);
            }
            return burnLVIs;
        }

        /// <summary>
        /// True if the size (data CD) or the duration (audio CD) fits on the CD.
        /// </summary>
        private bool CanBurn(long totalSize, long totalDuration, bool showMessage)
        {
            try
            {
                if (Burner.pBurnFormat == WMPBurnFormat.wmpbfAudioCD)
                {
                    return Burner.CanBurnTime(totalDuration, showMessage);
                }
                return Burner.CanBurnSize(totalSize, showMessage);
            }
            catch (Exception exc)
            {
                Logger.LogException("d760ebf9-4f09-47cb-af0b-dac6738b2f06", exc);
            }
            return false;
        }

        private ListViewItem ConstructLVI(BurnLVI burnLVI)
        {
            ListViewItem lvi = new ListViewItem();
            try
            {
                lvi.Name = GetKey(burnLVI);
                lvi.Text = burnLVI.TrackName;
                lvi.ToolTipText = burnLVI.ToolTip;
                lvi.Tag = burnLVI;

                ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(186);
                lvsi.Text = burnLVI.SizeString;
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(433);
                lvsi.Text = Helper.GetTimeStringFromSeconds(burnLVI.Duration);
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(185);
                lvsi.Text = burnLVI.FileSize.ToString();
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(391);
                lvsi.Text = burnLVI.Duration.ToString();
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(184);
                lvsi.Text = burnLVI.FilePath;
                lvi.SubItems.Add(lvsi);
            }
            catch (Exception exc)
            {
                Logger.LogException("514f09e8-38f7-4111-9bc3-cfef26ecb69b", exc);
            }
            return lvi;
        }

        private void UpdateItemNumbers()
        {
            try
            {
                int number = 1;
                foreach (ListViewItem lvi in this.lvTracks.Items)
                {
                    lvi.Text = number + AuthorizationHelper.GetLabel(498) + GetBurnLVI(lvi).TrackName;
                    number++;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("d5c01878-22af-4d8a-bd99-23a4f53f5ee0", exc);
            }
        }

        /// <summary>
        /// Shows the summary of the list and enables the controls that can be used now.
        /// </summary>
        private void UpdateUI()
        {
            try
            {
                bool burning = pBurnInProgress;

                string summary = AuthorizationHelper.GetLabel(371) + this.lvTracks.Items.Count;
                summary += "  " + AuthorizationHelper.GetLabel(391) + ": " + Helper.GetTimeStringFromSeconds(pTotalDuration);
                summary += AuthorizationHelper.GetLabel(372) + Helper.GetFileSizeString(pTotalSize);
                if (burning)
                {
                    summary += "   " + Burner.pStatus.ToString() + " " + prgProgress.Value + "%";
                }
                lblInfo.Text = summary;

                btnBurn.Enabled = burning || this.lvTracks.Items.Count > 0;
                btnRemove.Enabled = !burning && this.lvTracks.SelectedItems.Count > 0;
                btnClose.Enabled = !burning;
                txtCDName.Enabled = !burning;
                rbDataCD.Enabled = rbAudioCD.Enabled = !burning;
                this.lvTracks.pDisableColumnSortOnClick = burning;
            }
            catch (Exception exc)
            {
                Logger.LogException("40332abb-9187-4ac1-8850-cec218e1f093", exc);
            }
        }

        /// <summary>
        /// Lets the user choose the drive when several can burn the CD.
        /// </summary>
        private bool SelectBurner()
        {
            try
            {
                WindowsMediaPlayer wmp = new WindowsMediaPlayer();
                List<IWMPCdrom> burners = new List<IWMPCdrom>();
                for (int i = 0; i < wmp.cdromCollection.count; i++)
                {
                    IWMPCdrom cdrom = wmp.cdromCollection.Item(i);
                    IWMPCdromBurn cdBurner = (IWMPCdromBurn)cdrom;
                    if (cdBurner.isAvailable(AuthorizationHelper.GetLabel(91)) && cdBurner.isAvailable(AuthorizationHelper.GetLabel(157)))
                    {
                        burners.Add(cdrom);
                    }
                }

                if (burners.Count <= 1)
                {
                    return true;
                }

                SelectDiskPromptForm selectDiskForm = new SelectDiskPromptForm(MM, burners);
                if (selectDiskForm.ShowDialog() != DialogResult.OK || selectDiskForm.pSelectedDisk == null)
                {
                    return false;
                }

                string selectedDrive = selectDiskForm.pSelectedDisk.Name;
                foreach (IWMPCdrom cdrom in burners)
                {
                    if (string.Equals(new DriveInfo(cdrom.driveSpecifier).Name, selectedDrive, StringComparison.OrdinalIgnoreCase))
                    {
                        Burner.pCDBurner = (IWMPCdromBurn)cdrom;
                        break;
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                Logger.LogException("e9acd99e-cf57-43ee-ae2c-5cebf5fd22c6", exc);
            }
            return true;
        }

        /// <summary>
        /// The files to burn: tracks of the PC as they are, tracks of the iPod copied
        /// to the burn folder under their track names.
        /// </summary>
        private List<string> PrepareFilesToBurn()
        {
            List<string> files = new List<string>();
            try
            {
                Helper.ResetDirectory(MusicManager.TempBurnPath);

                foreach (BurnLVI burnLVI in GetBurnLVIs())
                {
                    if (!File.Exists(burnLVI.FilePath))
                    {
                        Logger.LogMessage(burnLVI.FilePath, "4339c3ea-81f8-476b-82eb-c57235f57fec");
                        continue;
                    }

                    if (burnLVI.iPodTrackId == null)
                    {
                        files.Add(burnLVI.FilePath);
                        continue;
                    }

                    string name = Path.GetFileNameWithoutExtension(burnLVI.TrackName).RemoveIllegalFileSystemCharacters();
                    string extension = Path.GetExtension(burnLVI.FilePath);
                    string destination = Path.Combine(MusicManager.TempBurnPath, name + extension);
                    int copyNumber = 1;
                    while (File.Exists(destination))
                    {
                        destination = Path.Combine(MusicManager.TempBurnPath, name + " (" + copyNumber + ")" + extension);
                        copyNumber++;
                    }

                    File.Copy(burnLVI.FilePath, destination);
                    files.Add(destination);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("6d349956-8a63-4f05-97a3-cd30033cf205", exc);
                files.Clear();
            }
            return files;
        }

        private void RemoveSelectedItems()
        {
            try
            {
                if (pBurnInProgress || this.lvTracks.SelectedItems.Count == 0)
                {
                    return;
                }

                List<ListViewItem> itemsToRemove = new List<ListViewItem>();
                foreach (ListViewItem lvi in this.lvTracks.SelectedItems)
                {
                    itemsToRemove.Add(lvi);
                }

                foreach (ListViewItem lvi in itemsToRemove)
                {
                    this.lvTracks.Items.Remove(lvi);
                }

                UpdateItemNumbers();
                UpdateUI();
            }
            catch (Exception exc)
            {
                Logger.LogException("bc89cdb7-378a-448d-bfde-fa7a74034a5d", exc);
            }
        }

        #endregion

        #region Event Handlers

        private void Burner_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                int progress = e.ProgressPercentage;
                if (progress < prgProgress.Minimum) progress = prgProgress.Minimum;
                if (progress > prgProgress.Maximum) progress = prgProgress.Maximum;
                prgProgress.Value = progress;

                UpdateUI();
            }
            catch (Exception exc)
            {
                Logger.LogException("31082655-97d0-4d97-8a43-2c583e0ea644", exc);
            }
        }

        private void Burner_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                prgProgress.Visible = false;
                btnBurn.RestoreCustomText(AuthorizationHelper.GetLabel(157));
                Helper.ResetDirectory(MusicManager.TempBurnPath);

                UpdateUI();
                lblInfo.Text += "   " + Burner.pStatus.ToString();
            }
            catch (Exception exc)
            {
                Logger.LogException("7bf57b77-c132-4c9b-82b9-f246c43420e4", exc);
            }
        }

        private void btnBurn_Click(object sender, EventArgs e)
        {
            try
            {
                if (pBurnInProgress)
                {
                    Cancel();
                    return;
                }

                StartBurn();
                if (pBurnInProgress)
                {
                    btnBurn.Text = AuthorizationHelper.GetLabel(400);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("f1b0cd4b-4523-45b9-8e0d-74f0dd0f8cce", exc);
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            RemoveSelectedItems();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                if (pBurnInProgress)
                {
                    return;
                }

                if (MM.HaveRipToCDRippers())
                {
                    MM.CancelRipToCD();
                }

                MM.DisplayBurnTab(false);
                this.lvTracks.Items.Clear();
                UpdateUI();
            }
            catch (Exception exc)
            {
                Logger.LogException("ec4e22f5-23e0-4c62-87e9-f744c59baaf3", exc);
            }
        }

        private void rbBurnFormat_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (SkipFormatChange || Burner == null || !((RadioButton)sender).Checked)
                {
                    return;
                }

                Burner.pBurnFormat = rbAudioCD.Checked ? WMPBurnFormat.wmpbfAudioCD : WMPBurnFormat.wmpbfDataCD;
                MusicManager.Settings.SetValue(BurnFormatSettingKey, (int)Burner.pBurnFormat);
                UpdateUI();
            }
            catch (Exception exc)
            {
                Logger.LogException("bf41b149-46d9-4254-b868-02e92eef8ded", exc);
            }
        }

        private void lvTracks_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void lvTracks_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Delete)
                {
                    RemoveSelectedItems();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("e73215cb-7ece-4b30-a620-9ef5aa1fe10c", exc);
            }
        }

        private void lvTracks_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Right || pBurnInProgress)
                {
                    return;
                }

                ImageList imageList = new ImageList();
                imageList.ColorDepth = ColorDepth.Depth32Bit;
                imageList.ImageSize = new System.Drawing.Size(32, 32);
                imageList.Images.Add(Properties.Resources.Remove);
                imageList.Images.Add(Properties.Resources.Customize);

                MenuExtender menuExtender = new MenuExtender();
                menuExtender.ImageList = imageList;

                ContextMenu contextMenu = new ContextMenu();
                MenuItem menuItem;
                if (this.lvTracks.SelectedItems.Count > 0)
                {
                    menuItem = new MenuItem();
                    menuExtender.SetExtEnable(menuItem, true);
                    menuExtender.SetImageIndex(menuItem, 0);
                    menuItem.Text = AuthorizationHelper.GetLabel(161);
                    menuItem.Click += new EventHandler(mnuItem_Click);
                    contextMenu.MenuItems.Add(menuItem);
                }

                if (MM.pEnableCustomizationForLists)
                {
                    menuItem = new MenuItem();
                    menuExtender.SetExtEnable(menuItem, true);
                    menuExtender.SetImageIndex(menuItem, 1);
                    menuItem.Text = AuthorizationHelper.GetLabel(155);
                    menuItem.Click += new EventHandler(mnuItem_Click);
                    contextMenu.MenuItems.Add(menuItem);
                }

                if (contextMenu.MenuItems.Count > 0)
                {
                    contextMenu.Show((Control)sender, e.Location);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("b786a299-d01f-4d33-b1f8-14292bdcff3a", exc);
            }
        }

        private void mnuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string itemText = ((MenuItem)sender).Text.ToLower();
                if (itemText == AuthorizationHelper.GetLabel(161).ToLower())
                {
                    RemoveSelectedItems();
                }
                else if (itemText == AuthorizationHelper.GetLabel(155).ToLower())
                {
                    this.lvTracks.ShowCustomizationForm();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("5ffd10a4-9551-43c8-a767-9e3e3171856d", exc);
            }
        }

        #endregion
    }
}
