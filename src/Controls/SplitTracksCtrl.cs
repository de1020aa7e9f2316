/*
 * Provides a Windows Forms panel for splitting one audio file into two. Tracks are added from
 * music explorers into a numbered list. Selecting exactly one loads it into a Windows Media Player
 * instance for preview, sets the seek trackbar to its duration in tenths of a second, and proposes
 * two output names. A polling background worker (TimerTrackBarSeek) keeps the time box, the
 * trackbar and the held seek buttons in step with the player. The Split button reads the player's
 * current position as the cut point, hands file paths, byte length and durations to a
 * TrackSplitter background worker, and adds the two resulting files to the list when it reports
 * success. The selected file (SelectedTrack), its duration (TrackDuration) and the player are
 * shared by the selection, playback, seek and split paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Extensions.System.IO;

namespace MusicManager.Controls
{
    internal partial class SplitTracksCtrl : ExUserControl
    {
        #region Overrides

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer-owned container is disposed only on an explicit Dispose, not from the
            // finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Enums

        /// <summary>
        /// Maximized means the progress bar is hidden and the track list takes its space; Minimized
        /// shrinks the list so the progress bar shows during a split.
        /// </summary>
        private enum PanelTracksState { Maximized, Minimized }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplitTracksCtrl));
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pnlMain = new IxlaNex.Controls.ExPanel();
            this.volumeCtrl = new IxlaNex.Controls.MiniPlayer.VolumeCtrl();
            this.viewTipsCtrl = new IxlaNex.Controls.ViewTipsCtrl();
            this.trackNamesCtrl = new IxlaNex.Controls.ResizableEqualTextFieldsCtrl();
            this.prgProgress = new IxlaNex.Controls.ExProgressBar();
            this.txtTime = new IxlaNex.Controls.ExTextBox();
            this.btnSeekRight = new IxlaNex.Controls.ExButton();
            this.btnSeekLeft = new IxlaNex.Controls.ExButton();
            this.lblVolume = new IxlaNex.Controls.ExLabel();
            this.lblSeek = new IxlaNex.Controls.ExLabel();
            this.tbSeek = new IxlaNex.Controls.MACTrackBar();
            this.btnClose = new IxlaNex.Controls.ExButton();
            this.lvTracks = new IxlaNex.Controls.ExListView();
            this.btnPlay = new IxlaNex.Controls.ExButton();
            this.btnSplit = new IxlaNex.Controls.ExButton();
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
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            this.pnlMain.Controls.Add(this.volumeCtrl);
            this.pnlMain.Controls.Add(this.viewTipsCtrl);
            this.pnlMain.Controls.Add(this.trackNamesCtrl);
            this.pnlMain.Controls.Add(this.prgProgress);
            this.pnlMain.Controls.Add(this.txtTime);
            this.pnlMain.Controls.Add(this.btnSeekRight);
            this.pnlMain.Controls.Add(this.btnSeekLeft);
            this.pnlMain.Controls.Add(this.lblVolume);
            this.pnlMain.Controls.Add(this.lblSeek);
            this.pnlMain.Controls.Add(this.tbSeek);
            this.pnlMain.Controls.Add(this.btnClose);
            this.pnlMain.Controls.Add(this.lvTracks);
            this.pnlMain.Controls.Add(this.btnPlay);
            this.pnlMain.Controls.Add(this.btnSplit);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Margin = new System.Windows.Forms.Padding(0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.SplitTracksCtrl..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(502, 301);
            this.pnlMain.TabIndex = 3;
            // 
            // volumeCtrl
            // 
            this.volumeCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.volumeCtrl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            this.volumeCtrl.Location = new System.Drawing.Point(401, 254);
            this.volumeCtrl.Name = "volumeCtrl";
            this.volumeCtrl.pCanResetSettings = true;
            this.volumeCtrl.pID = "841064ec-eef5-4f7b-97f1-9005791b0236";
            this.volumeCtrl.pMaximumVolume = 100;
            this.volumeCtrl.pMinimumVolume = 0;
            this.volumeCtrl.pSaveSettings = true;
            this.volumeCtrl.pVolume = 50;
            this.volumeCtrl.Size = new System.Drawing.Size(98, 14);
            this.volumeCtrl.TabIndex = 14;
            this.volumeCtrl.VolumeChanged += new IxlaNex.Controls.MiniPlayer.VolumeCtrl.OnVolumeChangedHandler(this.volumeCtrl_VolumeChanged);
            // 
            // viewTipsCtrl
            // 
            this.viewTipsCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.viewTipsCtrl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            this.viewTipsCtrl.Cursor = System.Windows.Forms.Cursors.Hand;
            this.viewTipsCtrl.DisabledImage = ((System.Drawing.Image)(resources.GetObject("viewTipsCtrl.DisabledImage")));
            this.viewTipsCtrl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            this.viewTipsCtrl.HoverImage = ((System.Drawing.Image)(resources.GetObject("viewTipsCtrl.HoverImage")));
            this.viewTipsCtrl.Location = new System.Drawing.Point(382, 277);
            this.viewTipsCtrl.Name = "viewTipsCtrl";
            this.viewTipsCtrl.NormalImage = ((System.Drawing.Image)(resources.GetObject("viewTipsCtrl.NormalImage")));
            this.viewTipsCtrl.PushedImage = ((System.Drawing.Image)(resources.GetObject("viewTipsCtrl.PushedImage")));
            this.viewTipsCtrl.Size = new System.Drawing.Size(23, 23);
            this.viewTipsCtrl.TabIndex = 12;
            // 
            // trackNamesCtrl
            // 
            this.trackNamesCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackNamesCtrl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            this.trackNamesCtrl.Location = new System.Drawing.Point(3, 193);
            this.trackNamesCtrl.Name = "trackNamesCtrl";
            this.trackNamesCtrl.pID = "33380c82-cadd-46a3-91da-4c3c0a0954ec";
            this.trackNamesCtrl.Size = new System.Drawing.Size(496, 41);
            this.trackNamesCtrl.TabIndex = 2;
            // 
            // prgProgress
            // 
            this.prgProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.prgProgress.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            this.prgProgress.Location = new System.Drawing.Point(4, 180);
            this.prgProgress.Name = "prgProgress";
            this.prgProgress.pCanResetSettings = false;
            this.prgProgress.pDefaultValue = "";
            this.prgProgress.pID = "716818b5-e4ee-4521-8af8-31c5af5228a2";
            this.prgProgress.pSaveSettings = false;
            this.prgProgress.pTooltipID = null;
            this.prgProgress.pValue = 0;
            this.prgProgress.Size = new System.Drawing.Size(494, 10);
            this.prgProgress.Step = 1;
            this.prgProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prgProgress.TabIndex = 1;
            this.prgProgress.Visible = false;
            // 
            // txtTime
            // 
            this.txtTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.txtTime.Location = new System.Drawing.Point(146, 279);
            this.txtTime.Name = "txtTime";
            this.txtTime.pCanResetSettings = false;
            this.txtTime.pDefaultValue = "";
            this.txtTime.pID = "a88a9562-9120-4e12-bd00-d39a550000fb";
            this.txtTime.pSaveSettings = false;
            this.txtTime.pTooltipID = null;
            this.txtTime.pValue = "00:00:00";
            this.txtTime.ReadOnly = true;
            this.txtTime.Size = new System.Drawing.Size(75, 20);
            this.txtTime.TabIndex = 9;
            this.txtTime.Text = "00:00:00";
            this.txtTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnSeekRight
            // 
            this.btnSeekRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSeekRight.BackColor = System.Drawing.Color.Transparent;
            this.btnSeekRight.Location = new System.Drawing.Point(226, 277);
            this.btnSeekRight.Name = "btnSeekRight";
            this.btnSeekRight.pCustomizable = true;
            this.btnSeekRight.pEnableContextMenu = true;
            this.btnSeekRight.pID = "btnSeekRight.pnlMain.SplitTracksCtrl..";
            this.btnSeekRight.pTooltipID = null;
            this.btnSeekRight.Size = new System.Drawing.Size(54, 23);
            this.btnSeekRight.TabIndex = 10;
            this.btnSeekRight.Text = ">>";
            this.btnSeekRight.UseVisualStyleBackColor = false;
            this.btnSeekRight.Click += new System.EventHandler(this.btnSeekRight_Click);
            this.btnSeekRight.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnSeekRight_MouseDown);
            this.btnSeekRight.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnSeekRight_MouseUp);
            // 
            // btnSeekLeft
            // 
            this.btnSeekLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSeekLeft.BackColor = System.Drawing.Color.Transparent;
            this.btnSeekLeft.Location = new System.Drawing.Point(88, 277);
            this.btnSeekLeft.Name = "btnSeekLeft";
            this.btnSeekLeft.pCustomizable = true;
            this.btnSeekLeft.pEnableContextMenu = true;
            this.btnSeekLeft.pID = "btnSeekLeft.pnlMain.SplitTracksCtrl..";
            this.btnSeekLeft.pTooltipID = null;
            this.btnSeekLeft.Size = new System.Drawing.Size(54, 23);
            this.btnSeekLeft.TabIndex = 8;
            this.btnSeekLeft.Text = "<<";
            this.btnSeekLeft.UseVisualStyleBackColor = false;
            this.btnSeekLeft.Click += new System.EventHandler(this.btnSeekLeft_Click);
            this.btnSeekLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnSeekLeft_MouseDown);
            this.btnSeekLeft.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnSeekLeft_MouseUp);
            // 
            // lblVolume
            // 
            this.lblVolume.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblVolume.AutoSize = true;
            this.lblVolume.Location = new System.Drawing.Point(402, 236);
            this.lblVolume.Name = "lblVolume";
            this.lblVolume.pCustomizable = true;
            this.lblVolume.pID = "lblVolume.pnlMain.SplitTracksCtrl..";
            this.lblVolume.pTooltipID = null;
            this.lblVolume.Size = new System.Drawing.Size(42, 13);
            this.lblVolume.TabIndex = 5;
            this.lblVolume.Text = "Volume";
            this.lblVolume.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblSeek
            // 
            this.lblSeek.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblSeek.AutoSize = true;
            this.lblSeek.Location = new System.Drawing.Point(2, 236);
            this.lblSeek.Margin = new System.Windows.Forms.Padding(0);
            this.lblSeek.Name = "lblSeek";
            this.lblSeek.pCustomizable = true;
            this.lblSeek.pID = "lblSeek.pnlMain.SplitTracksCtrl..";
            this.lblSeek.pTooltipID = null;
            this.lblSeek.Size = new System.Drawing.Size(67, 13);
            this.lblSeek.TabIndex = 3;
            this.lblSeek.Text = "Split Position";
            this.lblSeek.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // tbSeek
            // 
            this.tbSeek.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbSeek.BackColor = System.Drawing.Color.Transparent;
            this.tbSeek.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.tbSeek.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tbSeek.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbSeek.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(123)))), ((int)(((byte)(125)))), ((int)(((byte)(123)))));
            this.tbSeek.IndentHeight = 1;
            this.tbSeek.IndentWidth = 1;
            this.tbSeek.Location = new System.Drawing.Point(5, 250);
            this.tbSeek.Maximum = 100;
            this.tbSeek.Minimum = 0;
            this.tbSeek.Name = "tbSeek";
            this.tbSeek.pCanResetSettings = false;
            this.tbSeek.pDefaultValue = "";
            this.tbSeek.pID = "f8603ae6-6f15-4201-bb56-e95a6ef98fc0";
            this.tbSeek.pSaveSettings = false;
            this.tbSeek.pTooltipID = null;
            this.tbSeek.pValue = 0;
            this.tbSeek.Size = new System.Drawing.Size(394, 22);
            this.tbSeek.TabIndex = 4;
            this.tbSeek.TextTickStyle = System.Windows.Forms.TickStyle.None;
            this.tbSeek.TickColor = System.Drawing.Color.FromArgb(((int)(((byte)(148)))), ((int)(((byte)(146)))), ((int)(((byte)(148)))));
            this.tbSeek.TickHeight = 4;
            this.tbSeek.TickStyle = System.Windows.Forms.TickStyle.None;
            this.tbSeek.TrackerColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(49)))), ((int)(((byte)(174)))));
            this.tbSeek.TrackerSize = new System.Drawing.Size(10, 20);
            this.tbSeek.TrackLineAfterHeight = 3;
            this.tbSeek.TrackLineAfterTrackerColor = System.Drawing.Color.Black;
            this.tbSeek.TrackLineBeforeTrackerColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(49)))), ((int)(((byte)(174)))));
            this.tbSeek.TrackLineBeforeTrackerHeight = 9;
            this.tbSeek.Value = 0;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.Location = new System.Drawing.Point(406, 277);
            this.btnClose.Name = "btnClose";
            this.btnClose.pCustomizable = true;
            this.btnClose.pEnableContextMenu = true;
            this.btnClose.pID = "btnClose.pnlMain.SplitTracksCtrl..";
            this.btnClose.pTooltipID = null;
            this.btnClose.Size = new System.Drawing.Size(95, 23);
            this.btnClose.TabIndex = 13;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lvTracks
            // 
            this.lvTracks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvTracks.Editable = false;
            this.lvTracks.FullRowSelect = true;
            this.lvTracks.HideSelection = false;
            this.lvTracks.Location = new System.Drawing.Point(4, 4);
            this.lvTracks.Margin = new System.Windows.Forms.Padding(0);
            this.lvTracks.Name = "lvTracks";
            this.lvTracks.pCustomizable = true;
            this.lvTracks.pID = "df2869db-7d08-4c55-95e1-1df4ed1a34d7";
            this.lvTracks.pTooltipID = null;
            this.lvTracks.ShowItemToolTips = true;
            this.lvTracks.Size = new System.Drawing.Size(494, 185);
            this.lvTracks.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvTracks.TabIndex = 0;
            this.lvTracks.UseCompatibleStateImageBehavior = false;
            this.lvTracks.View = System.Windows.Forms.View.Details;
            this.lvTracks.SelectedIndexChanged += new System.EventHandler(this.lvTracks_SelectedIndexChanged);
            // 
            // btnPlay
            // 
            this.btnPlay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnPlay.BackColor = System.Drawing.Color.Transparent;
            this.btnPlay.Location = new System.Drawing.Point(4, 277);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.pCustomizable = true;
            this.btnPlay.pEnableContextMenu = true;
            this.btnPlay.pID = "btnPlay.pnlMain.SplitTracksCtrl..";
            this.btnPlay.pTooltipID = null;
            this.btnPlay.Size = new System.Drawing.Size(80, 23);
            this.btnPlay.TabIndex = 7;
            this.btnPlay.Text = "Play";
            this.btnPlay.UseVisualStyleBackColor = false;
            this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
            // 
            // btnSplit
            // 
            this.btnSplit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSplit.BackColor = System.Drawing.Color.Transparent;
            this.btnSplit.Enabled = false;
            this.btnSplit.Location = new System.Drawing.Point(284, 277);
            this.btnSplit.Name = "btnSplit";
            this.btnSplit.pCustomizable = true;
            this.btnSplit.pEnableContextMenu = true;
            this.btnSplit.pID = "btnSplit.pnlMain.SplitTracksCtrl..";
            this.btnSplit.pTooltipID = null;
            this.btnSplit.Size = new System.Drawing.Size(95, 23);
            this.btnSplit.TabIndex = 11;
            this.btnSplit.Text = "Split";
            this.btnSplit.UseVisualStyleBackColor = false;
            this.btnSplit.Click += new System.EventHandler(this.btnSplit_Click);
            // 
            // SplitTracksCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "SplitTracksCtrl";
            this.Size = new System.Drawing.Size(502, 301);
            this.VisibleChanged += new System.EventHandler(this.SplitTracksCtrl_VisibleChanged);
            this.Resize += new System.EventHandler(this.SplitTracksCtrl_Resize);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #region Constants

        /// <summary>
        /// Trackbar units per second of audio: a 245.3 s track gives a trackbar Maximum of 2453,
        /// and trackbar value 1234 means 123.4 s.
        /// </summary>
        const int ProgressBarMultiplier = 10;
        /// <summary>
        /// How long a seek button must be held, counted in the units of
        /// TimerTrackBarSeek.pInterval, before the timer starts repeating 3-second jumps.
        /// </summary>
        const int WaitTimeBeforeUpdatingTrackPosition = 500;

        #endregion

        #region Variables

        private IContainer components;
        private ExPanel pnlMain;
        private ExButton btnSplit;
        private ExButton btnPlay;
        private ExListView lvTracks;
        private ExButton btnClose;
        private ExLabel lblVolume;
        private ExLabel lblSeek;
        private MACTrackBar tbSeek;
        private ExTextBox txtTime;
        private ExButton btnSeekRight;
        private ExButton btnSeekLeft;
        private ExProgressBar prgProgress;
        private ToolTip toolTip;
        private ResizableEqualTextFieldsCtrl trackNamesCtrl;
        private ViewTipsCtrl viewTipsCtrl;
        private IxlaNex.Controls.MiniPlayer.VolumeCtrl volumeCtrl;

        /// <summary>
        /// Main form, used for the burner-in-use check, the main player, the shared context-menu
        /// images and tab visibility.
        /// </summary>
        private MusicManager MM = null;
        /// <summary>
        /// Preview player for the selected track; its currentPosition is the split point used by
        /// btnSplit_Click.
        /// </summary>
        private WMPLib.WindowsMediaPlayer WMP = null;
        /// <summary>
        /// Background worker that writes the two halves; its properties are filled in just before
        /// RunWorkerAsync and read back in TrackSplitter_RunWorkerCompleted.
        /// </summary>
        private TrackSplitter TrackSplitter = null;
        /// <summary>
        /// File of the single selected item, or null when zero or several items are selected; it
        /// supplies the folder, extension and byte length for a split.
        /// </summary>
        private System.IO.FileInfo SelectedTrack = null;
        /// <summary>
        /// Every explorer that has supplied a track, kept so TagWritingInProgress can ask each of
        /// them before files are deleted.
        /// </summary>
        private List<MusicExplorerCtrl> MusicExplorers = null;

        /// <summary>
        /// Set by tbSeek_ValueChanged only while the user holds the trackbar, so tbSeek_MouseUp
        /// seeks the player only after a user drag and not after timer updates.
        /// </summary>
        private bool ChangePosition = false;
        /// <summary>
        /// While true, the timer stops writing the playback position into the trackbar, so a drag
        /// is not overwritten.
        /// </summary>
        private bool PositionChangeInProgress = false;
        /// <summary>
        /// Whole seconds shown in the time box during playback; advanced by timer ticks and
        /// resynced from the player after seeks.
        /// </summary>
        private long TrackTimeSeconds = 0;
        /// <summary>
        /// Duration in seconds of the selected track, taken from the list item or the file's tags;
        /// zero makes the trackbar disable Split.
        /// </summary>
        private double TrackDuration = 0;
        /// <summary>
        /// Timer tick counter during playback; every ProgressBarMultiplier ticks adds one second to
        /// TrackTimeSeconds.
        /// </summary>
        private int TimerCount = 0;

        private CustomTimer TimerTrackBarSeek = null;
        /// <summary>
        /// The layout actually applied; compared with NeededPanelTracksState so each resize is
        /// applied once only.
        /// </summary>
        private PanelTracksState CurrentPanelTracksState = PanelTracksState.Maximized;
        /// <summary>
        /// The layout requested; it stays pending when the window is minimized until a later Resize
        /// applies it.
        /// </summary>
        private PanelTracksState NeededPanelTracksState = PanelTracksState.Maximized;
        /// <summary>
        /// True while the left seek button is held; the timer reads it to repeat backward jumps.
        /// </summary>
        private bool DecrementCurrentTrackPosition = false;
        private bool IncrementCurrentTrackPosition = false;
        /// <summary>
        /// Time a seek button has been held, in timer interval units, capped at
        /// WaitTimeBeforeUpdatingTrackPosition once repeating starts.
        /// </summary>
        private int CurrentWaitTime = 0;
        /// <summary>
        /// Index of the last single selection, or -1 after a multi-selection; EnforceTrackSelection
        /// uses it to restore a selection.
        /// </summary>
        private int SelectedIndex = 0;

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
                // Stored before anything else because the context menu, the delete path and Close
                // all reach the main form through MM.
                MM = mm;

                this.lvTracks.CheckBoxes = false;
                this.lvTracks.View = View.Details;
                // Right click builds the context menu and double click starts preview playback;
                // both are wired here rather than in the designer.
                this.lvTracks.MouseClick += new MouseEventHandler(lvTracks_MouseClick);
                this.lvTracks.MouseDoubleClick += new MouseEventHandler(lvTracks_MouseDoubleClick);
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(253), 300, HorizontalAlignment.Left);
                // The second column header uses the same label that later keys each item's seconds
                // subitem.
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(391), 70, HorizontalAlignment.Center);
                // Column 0 (the track name) is the one that stretches when the list resizes.
                this.lvTracks.pAutoResizeColumnIndex = 0;
                this.lvTracks.Initialize();
                this.lvTracks.pListViewItemSorter.pListHasItemNumbering = true;

                // Field 0 holds the left-side output name and field 1 the right-side name;
                // GetLeftSideTrackPath and GetRightSideTrackPath read them by these indexes.
                this.trackNamesCtrl.Initialize(new List<string>() 
                {
                    AuthorizationHelper.GetLabel(467), 
                    AuthorizationHelper.GetLabel(468) 
                });
                // The field texts become file names, so characters not valid in a path are removed
                // as they are typed.
                this.trackNamesCtrl.pRemoveInvalidPathCharacters = true;

                InitHelpTooltips();
            }
            catch (Exception exc)
            {
                Logger.LogException("15681e9b-91ed-4204-b1d7-532e4f53bc86", exc);
            }
        }

        /// <summary>
        /// Adds a new track.
        /// </summary>
        /// <param name="musicExplorer">The music explorer from which the track was added.</param>
        /// <param name="musicLVI">The music list view item corresponding to the track.</param>
        internal void AddTrack(MusicExplorerCtrl musicExplorer, ListViewItem musicLVI)
        {
            try
            {
                // Items are keyed by the file path, so adding the same file twice is ignored.
                if (this.lvTracks.Items.ContainsKey(musicLVI.Name))
                {
                    return;
                }

                // The explorer is remembered once so its tag writing can be checked before
                // deletes.
                if (!this.MusicExplorers.Contains(musicExplorer))
                {
                    this.MusicExplorers.Add(musicExplorer);
                }
                
                this.lvTracks.Items.Add(ConstructLVI(musicLVI));

                // The polling worker drives selection enforcement and the seek display, so it
                // starts with the first track if it is not already running.
                if (!this.TimerTrackBarSeek.IsBusy)
                {
                    this.TimerTrackBarSeek.RunWorkerAsync();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("81616252-3c88-41b9-9084-fc4bf3a8451d", exc);
            }
        }

        /// <summary>
        /// Called when the main form is closing or 
        /// when an explicit save has been selected.
        /// </summary>
        internal void Exit()
        {
            try
            {
                // Stops the polling worker and releases the preview player's file when the form
                // closes or the tab is closed.
                this.TimerTrackBarSeek.CancelAsync();
                CloseWMP();
            }
            catch (Exception exc)
            {
                Logger.LogException("7e008d52-daf6-4ff0-8878-4033c323ce5d", exc);
            }
        }

        /// <summary>
        /// Invoked when a delete command is issued.
        /// </summary>
        internal void DeleteSelectedItem(bool permanently)
        {
            try
            {
                // Acts only when the list itself has focus, so a delete command aimed at another
                // control does not remove tracks here; it also waits while any contributing
                // explorer is writing tags.
                if (!this.lvTracks.Focused || this.lvTracks.SelectedItems.Count == 0 || TagWritingInProgress(true))
                {
                    return;
                }

                string message = string.Empty;
                int selectedItemsCount = this.lvTracks.SelectedItems.Count;
                if (selectedItemsCount == 0)
                {
                    return;
                }
                
                // If any selected file is in use by the burner, the whole delete is refused after
                // naming the first such file.
                foreach (ListViewItem lvi in this.lvTracks.SelectedItems)
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(lvi.Name);
                    if (MM.FileInUseByBurner(fileInfo))
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetMessage(424, fileInfo.Name), AuthorizationHelper.GetLabel(421),
                                              MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }

                // The confirmation text depends on count and mode: one item shows its file name,
                // several show the count, and permanent and recycle-bin deletes use different
                // messages.
                if (selectedItemsCount == 1)
                {
                    ListViewItem lvi = this.lvTracks.SelectedItems[0];
                    if (permanently)
                    {
                        message = AuthorizationHelper.GetMessage(171, GetTrackFileName(lvi));
                    }
                    else
                    {
                        message = AuthorizationHelper.GetMessage(487, GetTrackFileName(lvi));
                    }
                }
                else
                {
                    if (permanently)
                    {
                        message = AuthorizationHelper.GetMessage(210, selectedItemsCount.ToString());
                    }
                    else
                    {
                        message = AuthorizationHelper.GetMessage(488, selectedItemsCount.ToString());
                    }
                }

                if (CustomMessageBox.Show(message, AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                // PrepareDelete and Finish bracket the removal loop.
                this.lvTracks.PrepareDelete();

                // Releases the preview player's hold on its file before any file is deleted.
                CloseWMP();

                // The selection is copied first because removing items from the list changes
                // SelectedItems while it is being enumerated.
                List<ListViewItem> itemsToDelete = new List<ListViewItem>();
                foreach (ListViewItem item in this.lvTracks.SelectedItems)
                {
                    itemsToDelete.Add(item);
                }

                foreach (ListViewItem item in itemsToDelete)
                {
                    // The main player is also told to close this file so it does not keep it open
                    // during deletion.
                    MM.pPlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.Local, new System.IO.FileInfo(item.Name));
                    if (permanently)
                    {
                        Helper.DeleteFile(item.Name);
                    }
                    else
                    {
                        new System.IO.FileInfo(item.Name).DeleteFileToRecycleBin();
                    }

                    this.lvTracks.Items.Remove(item);
                }

                this.lvTracks.Finish();

                // Renumbers the remaining items so the prefixes stay 1..n, then reselects an item
                // so the split controls have a track.
                UpdateItemNumbers();
                EnforceTrackSelection();
            }
            catch (Exception exc)
            {
                Logger.LogException("da18e376-cda5-4e8b-a539-4f136f439026", exc);
            }
        }

        /// <summary>
        /// Provides focus to the controls required for 
        /// switching between playlist tracks.
        /// </summary>
        internal void FocusControls()
        {
            try
            {
                // Giving the list focus lets the arrow keys move between tracks and lets
                // DeleteSelectedItem pass its focus check.
                this.lvTracks.Focus();
            }
            catch (Exception exc)
            {
                Logger.LogException("e23413ba-e274-445a-90a6-e9f384fdc06e", exc);
            }
        }

        #endregion

        #region Private Methods

        private void InitHelpTooltips()
        {
            try
            {
                // The trackbar and its label share one tooltip text.
                this.toolTip.SetToolTip(this.tbSeek, AuthorizationHelper.GetLabel(632));
                this.toolTip.SetToolTip(this.lblSeek, AuthorizationHelper.GetLabel(632));
                this.toolTip.SetToolTip(this.btnPlay, AuthorizationHelper.GetLabel(633));
                this.toolTip.SetToolTip(this.btnSeekLeft, AuthorizationHelper.GetLabel(634));
                this.toolTip.SetToolTip(this.btnSeekRight, AuthorizationHelper.GetLabel(635));
                this.toolTip.SetToolTip(this.btnSplit, AuthorizationHelper.GetLabel(636));
                this.toolTip.SetToolTip(this.btnClose, AuthorizationHelper.GetLabel(637));

                // Both name fields share one tooltip text.
                this.trackNamesCtrl.SetToolTip(0, AuthorizationHelper.GetLabel(638));
                this.trackNamesCtrl.SetToolTip(1, AuthorizationHelper.GetLabel(638));
            }
            catch (Exception exc)
            {
                Logger.LogException("264cfcf4-bb95-447f-9cab-f7c7d6991974", exc);
            }
        }

        /// <summary>
        /// Builds this list's item from an explorer item: Name is the path, Text is "n.  title",
        /// and three subitems hold the display time, the seconds value and the path, keyed by their
        /// labels.
        /// </summary>
        private ListViewItem ConstructLVI(ListViewItem musicLVI)
        {
            try
            {
                ListViewItem lvi = new ListViewItem();

                string duration = musicLVI.SubItems[AuthorizationHelper.GetLabel(391)].Text;
                string time = musicLVI.SubItems[AuthorizationHelper.GetLabel(433)].Text;
                // When the explorer item lacks either duration text, both are rebuilt from
                // GetItemDuration, which reads the file tags and writes the seconds back into the
                // explorer item; with no tags both become zero.
                if (string.IsNullOrEmpty(duration) || string.IsNullOrEmpty(time))
                {
                    uint musicDuration = GetItemDuration(musicLVI);
                    duration = musicDuration.ToString();
                    time = Helper.GetTimeStringFromSeconds(musicDuration);
                }

                lvi.ToolTipText = musicLVI.Text + Environment.NewLine + AuthorizationHelper.GetLabel(391) + ": " + time;
                lvi.Name = musicLVI.SubItems[AuthorizationHelper.GetLabel(184)].Text;    // the track's path as on disk
                // The number is the current item count plus one, so a track added to a list of 4
                // becomes "5.  title".
                lvi.Text = Convert.ToString(lvTracks.Items.Count + 1) + ".  " + musicLVI.Text;

                ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(433);
                lvsi.Text = time;
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(391);
                lvsi.Text = duration;
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(184);
                lvsi.Text = musicLVI.SubItems[AuthorizationHelper.GetLabel(184)].Text;
                lvi.SubItems.Add(lvsi);

                return lvi;
            }
            catch (Exception exc)
            {
                Logger.LogException("fbe829b4-59d3-4e98-901a-b29a19814ec5", exc);
            }
            return null;
        }

        /// <summary>
        /// Builds an item for a split output from its path and rounded duration, using the same
        /// Name, Text and subitem layout as the explorer-based overload, so both kinds of item work
        /// with GetItemDuration and GetTrackFileName.
        /// </summary>
        private ListViewItem ConstructLVI(string path, uint duration)
        {
            try
            {
                ListViewItem lvi = new ListViewItem();
                lvi.Name = path;
                lvi.Text = Convert.ToString(lvTracks.Items.Count + 1) + ".  " + System.IO.Path.GetFileName(path);

                string time = Helper.GetTimeStringFromSeconds((long)duration);
                lvi.ToolTipText = System.IO.Path.GetFileName(path) + Environment.NewLine + AuthorizationHelper.GetLabel(391) + ": " + time;

                ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(433);
                lvsi.Text = Helper.GetTimeStringFromSeconds((long)duration);
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(391);
                lvsi.Text = duration.ToString();
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Name = AuthorizationHelper.GetLabel(184);
                lvsi.Text = path;
                lvi.SubItems.Add(lvsi);

                return lvi;
            }
            catch (Exception exc)
            {
                Logger.LogException("cc3be22d-f924-4b9e-b071-643890df1b42", exc);
            }
            return null;
        }

        /// <summary>
        /// Drops items whose files no longer exist on disk; removals are collected first so
        /// removing does not shift the indexes of the loop.
        /// </summary>
        private void RemoveDeletedTracks()
        {
            try
            {
                List<ListViewItem> itemsToRemove = new List<ListViewItem>();

                for (int count = 0; count < this.lvTracks.Items.Count; count++)
                {
                    if (!System.IO.File.Exists(this.lvTracks.Items[count].Name))
                    {
                        itemsToRemove.Add(this.lvTracks.Items[count]);
                    }
                }

                foreach (ListViewItem item in itemsToRemove)
                {
                    this.lvTracks.Items.Remove(item);
                }

                EnforceTrackSelection();
            }
            catch (Exception exc)
            {
                Logger.LogException("b77a6605-b6bd-4a7b-afbf-060044d3d833", exc);
            }
        }

        /// <summary>
        /// Returns true when the item's file is missing and the item was removed, telling the
        /// caller to stop; showMessage controls whether the user is told.
        /// </summary>
        private bool RemoveDeletedTrack(ListViewItem lvi, bool showMessage)
        {
            try
            {
                if (!System.IO.File.Exists(lvi.Name))
                {
                    if (showMessage)
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetLabel(626), AuthorizationHelper.GetLabel(627),
                                              MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    this.lvTracks.Items.Remove(lvi);
                    // Removing the selected item leaves no selection, so another item is selected
                    // right away.
                    EnforceTrackSelection();
                    return true;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("5124c717-3cdc-4c3c-a4af-e9109f7076e4", exc);
            }
            return false;
        }

        /// <summary>
        /// Keeps one item selected whenever the list has any: the last single-selected index is
        /// reused when still in range, otherwise the first item is used, for example after a
        /// multi-selection set SelectedIndex to -1 or a removal left only 2 items for index 4.
        /// </summary>
        private void EnforceTrackSelection()
        {
            try
            {
                // An existing selection is left alone, including a multi-selection.
                if (this.lvTracks.Items.Count == 0 || this.lvTracks.SelectedItems.Count > 0)
                {
                    return;
                }

                if (SelectedIndex < 0 || this.lvTracks.Items.Count <= SelectedIndex)
                {
                    this.lvTracks.Items[0].Selected = true;
                    SelectedIndex = 0;
                }
                else
                {
                    this.lvTracks.Items[SelectedIndex].Selected = true;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("8eab6bdb-7940-4ee5-99f0-6f5029dae238", exc);
            }
        }

        /// <summary>
        /// Starts preview playback of an item unless the player is already playing.
        /// </summary>
        private void PlayItem(ListViewItem lvi)
        {
            try
            {
                if (WMP.playState == WMPLib.WMPPlayState.wmppsPlaying)
                {
                    return;
                }

                // Play stays disabled until WMP_PlayStateChange sees the playing state and enables
                // it again, which stops repeated clicks while media loads.
                btnPlay.Enabled = false;

                if (!TimerTrackBarSeek.IsBusy)
                {
                    this.TimerTrackBarSeek.RunWorkerAsync();
                }

                // The URL is assigned only when it differs, because assigning the same URL again
                // would reload the file and lose a paused position.
                if (WMP.URL != lvi.Name)
                {
                    WMP.URL = lvi.Name;
                }

                WMP.controls.play();
            }
            catch (Exception exc)
            {
                Logger.LogException("c7b61911-5659-4a73-8d9c-396c28c034fb", exc);
            }
        }

        /// <summary>
        /// Returns the item's duration in whole seconds: the cached seconds subitem when it has
        /// text, otherwise the tag duration, which is also written back into the subitem; a missing
        /// tag set or unparsable text yields 0.
        /// </summary>
        private uint GetItemDuration(ListViewItem lvi)
        {
            uint duration = 0;
            try
            {
                if (!string.IsNullOrEmpty(lvi.SubItems[AuthorizationHelper.GetLabel(391)].Text))
                {
                    return Convert.ToUInt32(lvi.SubItems[AuthorizationHelper.GetLabel(391)].Text);
                }
                ID3Base.ID3Tags? tags = ID3Base.LoadFileTags(new System.IO.FileInfo(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text));
                if (tags.HasValue)
                {                 
                    lvi.SubItems[AuthorizationHelper.GetLabel(391)].Text = tags.Value.Duration.ToString();
                    return tags.Value.Duration;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("0f15d30c-dafd-45da-859a-a79c9b10e649", exc);
            }
            return duration;
        }

        private void SelectionChanged()
        {
            try
            {
                // Despite its name, passing true enables the seek and naming controls, so they are
                // usable only with exactly one selected item.
                DisableControlsForProcessing(this.lvTracks.SelectedItems.Count == 1);

                txtTime.Text = Helper.GetTimeStringFromSeconds(0);
                // With no selection or several selected, nothing can be split, so playback stops
                // and the names and the selected file are cleared.
                if (this.lvTracks.SelectedItems.Count == 0 ||
                    this.lvTracks.SelectedItems.Count > 1)
                {
                    StopWMP();
                    this.trackNamesCtrl.ClearText();
                    SelectedTrack = null;
                    btnPlay.Text = AuthorizationHelper.GetLabel(156);
                }
                else
                {
                    ListViewItem lvi = this.lvTracks.SelectedItems[0];

                    // A file that vanished is removed silently and the handler stops, because the
                    // removal triggers a new selection.
                    if (RemoveDeletedTrack(lvi, false))
                    {
                        return;
                    }

                    SelectedTrack = new System.IO.FileInfo(lvi.Name);
                    RecalculateTrackNames();

                    TrackDuration = GetItemDuration(lvi);
                    // The trackbar range is the duration in tenths of a second; 245.3 s gives 2453
                    // and 0 s gives 0.
                    tbSeek.Maximum = Convert.ToInt32(Math.Round(TrackDuration * ProgressBarMultiplier));
                    // Loading the URL here lets Play and the seek buttons work on this track
                    // straight away.
                    WMP.URL = lvi.Name;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("67bddb64-cd6b-4dcb-bfef-64a87ced42bc", exc);
            }
        }

        /// <summary>
        /// Estimates the byte size of the left half by assuming bytes are spread evenly over time:
        /// at 60 s of a 240 s track, an 8,000,000-byte file gives 0.25 * 8,000,000 = 2,000,000
        /// bytes.
        /// </summary>
        private long CalculateLeftSideTrackLenght()
        {
            double ratio = WMP.controls.currentPosition / TrackDuration;
            double result = SelectedTrack.Length * ratio;

            return Convert.ToInt64(Math.Round(result));
        }

        /// <summary>
        /// The parameter is the enabled state to apply: false locks the seek and naming controls
        /// during a split, and true restores them.
        /// </summary>
        private void DisableControlsForProcessing(bool enable)
        {
            try
            {
                tbSeek.Enabled = btnSeekLeft.Enabled = btnPlay.Enabled =
                    btnSeekRight.Enabled = lblSeek.Enabled = trackNamesCtrl.Enabled = enable;
            }
            catch (Exception exc)
            {
                Logger.LogException("931d015b-f774-4875-a3a1-43663b96bcc8", exc);
            }
        }

        /// <summary>
        /// Closes the current media, releasing its file, and resets the position, the time counter
        /// and the trackbar to zero.
        /// </summary>
        private void CloseWMP()
        {
            try
            {
                this.TrackTimeSeconds = 0;
                WMP.close();
                // The chained assignment sets the trackbar to 0 and uses that 0 as the player
                // position.
                WMP.controls.currentPosition = (double)(tbSeek.Value = 0);
            }
            catch (Exception exc)
            {
                Logger.LogException("104e4cb6-34a3-40ab-a447-9e05b92f8066", exc);
            }
        }

        /// <summary>
        /// Stops playback but keeps the media loaded, then resets position, time counter and
        /// trackbar the same way as CloseWMP.
        /// </summary>
        private void StopWMP()
        {
            try
            {
                this.TrackTimeSeconds = 0;
                WMP.controls.stop();
                WMP.controls.currentPosition = (double)(tbSeek.Value = 0);
            }
            catch (Exception exc)
            {
                Logger.LogException("5d399308-d4ea-4b8b-a9db-95490d04dde7", exc);
            }
        }

        /// <summary>
        /// Applies NeededPanelTracksState by moving the list's bottom edge by the progress bar
        /// height plus 3 pixels: with the 10-pixel bar the list shrinks or grows by 13 pixels.
        /// </summary>
        private void UpdatePanelTracksSize()
        {
            try
            {
                // Nothing is resized before the list has columns, while it has no height or while
                // the form is minimized; the request stays pending and the Resize handler tries
                // again.
                if (this.lvTracks.Columns.Count <= 0 || this.lvTracks.Height == 0 ||
                    this.ParentForm.WindowState == FormWindowState.Minimized)
                {
                    return;
                }

                // Without this check repeated calls would keep shrinking or growing the list.
                if (CurrentPanelTracksState == NeededPanelTracksState)
                {
                    return;
                }

                if (NeededPanelTracksState == PanelTracksState.Maximized)
                {
                    this.lvTracks.Height += this.prgProgress.Height + 3;
                    this.prgProgress.Visible = false;
                }
                else
                {
                    this.lvTracks.Height -= this.prgProgress.Height + 3;
                    this.prgProgress.Visible = true;
                }

                CurrentPanelTracksState = NeededPanelTracksState;
            }
            catch (Exception exc)
            {
                Logger.LogException("e5d19e4c-488c-4e04-9f44-9499a8f6a1df", exc);
            }
        }

        /// <summary>
        /// Rewrites each prefix from the item's position: "3.  Song" becomes "  Song" after the
        /// first dot and then "2.  Song" when it is now second; only the first dot is cut, so dots
        /// inside the title survive.
        /// </summary>
        private void UpdateItemNumbers()
        {
            try
            {
                for (int count = 0; count < this.lvTracks.Items.Count; count++)
                {
                    string text = this.lvTracks.Items[count].Text;
                    text = text.Substring(text.IndexOf(".") + 1);
                    this.lvTracks.Items[count].Text = Convert.ToString(count + 1) + "." + text;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("209c7abe-8c1d-430e-bef7-eae5289c73cc", exc);
            }
        }

        /// <summary>
        /// Takes the file name from the path subitem, not from the numbered display text.
        /// </summary>
        private string GetTrackFileName(ListViewItem lvi)
        {
            return System.IO.Path.GetFileName(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);
        }

        /// <summary>
        /// Builds the left output path in the source file's folder with the source extension; a
        /// typed extension is removed first, so "Part 1.mp3" does not become "Part 1.mp3.mp3".
        /// </summary>
        private string GetLeftSideTrackPath()
        {
            string path = this.trackNamesCtrl.GetField(0).Text;
            if (path.EndsWith(SelectedTrack.Extension))
            {
                path = path.Replace(SelectedTrack.Extension, string.Empty);
            }
            return System.IO.Path.Combine(SelectedTrack.DirectoryName, path + SelectedTrack.Extension);
        }

        /// <summary>
        /// Builds the right output path from field 1 in the same way as GetLeftSideTrackPath.
        /// </summary>
        private string GetRightSideTrackPath()
        {
            string path = this.trackNamesCtrl.GetField(1).Text;
            if (path.EndsWith(SelectedTrack.Extension))
            {
                path = path.Replace(SelectedTrack.Extension, string.Empty);
            }
            return System.IO.Path.Combine(SelectedTrack.DirectoryName, path + SelectedTrack.Extension);
        }

        /// <summary>
        /// Proposes the two output names from the selected file's name through
        /// Helper.IncrementTrackNumber, leaving the fields untouched unless exactly one item is
        /// selected.
        /// </summary>
        private void RecalculateTrackNames()
        {
            try
            {
                if (this.lvTracks.SelectedItems.Count != 1)
                {
                    return;
                }

                ListViewItem lvi = this.lvTracks.SelectedItems[0];

                string directory = System.IO.Path.GetDirectoryName(lvi.Name);

                string leftSidePath = System.IO.Path.Combine(directory, GetTrackFileName(lvi));
                int trackNumber = 1;
                // trackNumber is passed by ref, so the right side starts from one past whatever
                // value the left call left in it.
                leftSidePath = Helper.IncrementTrackNumber(leftSidePath, ref trackNumber);

                string rightSidePath = System.IO.Path.Combine(directory, GetTrackFileName(lvi));
                trackNumber = trackNumber + 1;
                rightSidePath = Helper.IncrementTrackNumber(rightSidePath, ref trackNumber);

                // Only the names without extension are shown; the extension is added back by the
                // path getters.
                this.trackNamesCtrl.GetField(0).Text = System.IO.Path.GetFileNameWithoutExtension(leftSidePath);
                this.trackNamesCtrl.GetField(1).Text = System.IO.Path.GetFileNameWithoutExtension(rightSidePath);
            }
            catch (Exception exc)
            {
                Logger.LogException("c103c6ac-4c95-4de2-a78d-95aaa8ef5391", exc);
            }
        }

        /// <summary>
        /// Returns false, after warning and focusing field 0, when the left output file already
        /// exists or both names match ignoring case.
        /// </summary>
        private bool ValidateLeftSideTrackName()
        {
            try
            {
                string path = GetLeftSideTrackPath();
                if (System.IO.File.Exists(path))
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(70, System.IO.Path.GetFileName(path)),
                                          AuthorizationHelper.GetLabel(71), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.trackNamesCtrl.GetField(0).Focus();
                    this.trackNamesCtrl.GetField(0).SelectAll();
                    return false;
                }
                if (this.trackNamesCtrl.GetField(0).Text.ToLower() == this.trackNamesCtrl.GetField(1).Text.ToLower())
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(418), AuthorizationHelper.GetLabel(230), 
                                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.trackNamesCtrl.GetField(0).Focus();
                    this.trackNamesCtrl.GetField(0).SelectAll();
                    return false;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("c621e64d-7f5c-474e-b098-a0f24d9ec4b8", exc);
            }
            return true;
        }

        /// <summary>
        /// Returns false, after warning and focusing field 1, when the right output file already
        /// exists or both names match ignoring case.
        /// </summary>
        private bool ValidateRightSideTrackName()
        {
            try
            {
                string path = GetRightSideTrackPath();
                if (System.IO.File.Exists(path))
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(70, System.IO.Path.GetFileName(path)),
                                          AuthorizationHelper.GetLabel(71), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.trackNamesCtrl.GetField(1).Focus();
                    this.trackNamesCtrl.GetField(1).SelectAll();
                    return false;
                }
                if (this.trackNamesCtrl.GetField(0).Text.ToLower() == this.trackNamesCtrl.GetField(1).Text.ToLower())
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(418), AuthorizationHelper.GetLabel(230), 
                                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.trackNamesCtrl.GetField(1).Focus();
                    this.trackNamesCtrl.GetField(1).SelectAll();
                    return false;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("b620e416-ad7b-4c39-afcb-f5035720fe46", exc);
            }
            return true;
        }

        /// <summary>
        /// Moves the preview by a number of seconds and resyncs the time box and trackbar: 42.6 s
        /// plus 3 gives 45.6 s, shown as 46 seconds with trackbar value 456.
        /// </summary>
        private void UpdateCurrentTrackPosition(int adder)
        {
            try
            {
                // Playback is paused first so the new position stays put as a split point.
                if (WMP.playState == WMPLib.WMPPlayState.wmppsPlaying)
                {
                    WMP.controls.pause();
                }

                WMP.controls.currentPosition += adder;
                TrackTimeSeconds = Convert.ToInt64(Math.Round(WMP.controls.currentPosition));
                txtTime.Text = Helper.GetTimeStringFromSeconds(TrackTimeSeconds);
                tbSeek.Value = Convert.ToInt32(Math.Round(WMP.controls.currentPosition * ProgressBarMultiplier));
            }
            catch (Exception exc)
            {
                Logger.LogException("7b8cbf31-6fbb-4e04-95dd-a2eefdf3b153", exc);
            }
        }

        /// <summary>
        /// Returns true as soon as any contributing explorer reports tag writing; the prompt flag
        /// is passed on to each explorer.
        /// </summary>
        private bool TagWritingInProgress(bool prompt)
        {
            foreach (MusicExplorerCtrl musicExplorer in MusicExplorers)
            {
                if (musicExplorer.TagWritingInProgress(prompt))
                    return true;
            }
            return false;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Double clicking plays the first selected item.
        /// </summary>
        private void lvTracks_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.lvTracks.SelectedItems.Count == 0)
                {
                    return;
                }

                ListViewItem lvi = this.lvTracks.SelectedItems[0];
                PlayItem(lvi);
            }
            catch (Exception exc)
            {
                Logger.LogException("bc38c5bd-36cc-4efd-8ada-1b6c4d3c861a", exc);
            }
        }

        /// <summary>
        /// Builds the context menu on right click; image indexes 0 to 4 follow the order the images
        /// are added here: Play, Remove, Locate, Customize, Delete.
        /// </summary>
        private void lvTracks_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Right)
                {
                    return;
                }

                MM.pImageList.Images.Clear();
                MM.pImageList.Images.Add(global::MusicManager.Properties.Resources.Play);
                MM.pImageList.Images.Add(global::MusicManager.Properties.Resources.Remove);
                MM.pImageList.Images.Add(global::MusicManager.Properties.Resources.Locate);
                MM.pImageList.Images.Add(global::MusicManager.Properties.Resources.Customize);
                MM.pImageList.Images.Add(global::MusicManager.Properties.Resources.Delete);

                ContextMenu contextMenu = new ContextMenu();
                contextMenu.Popup += new EventHandler(MM.mnuContextMenu_Popup);

                MenuItem mi = new MenuItem();
                // Play and Locate need a single target, so they appear only when exactly one item
                // is selected.
                if (this.lvTracks.SelectedItems.Count == 1)
                {
                    MM.pMenuExtender32x32.SetExtEnable(mi, true);
                    MM.pMenuExtender32x32.SetImageIndex(mi, 0);           // Play Track
                    mi.Text = AuthorizationHelper.GetLabel(156);
                    mi.Click += new EventHandler(mnuItem_Click);
                    contextMenu.MenuItems.Add(mi);
                }
                mi = new MenuItem();
                MM.pMenuExtender32x32.SetExtEnable(mi, true);
                MM.pMenuExtender32x32.SetImageIndex(mi, 1);               // Remove Selected Tracks From List
                mi.Text = AuthorizationHelper.GetLabel(161);
                mi.Click += new EventHandler(mnuItem_Click);
                contextMenu.MenuItems.Add(mi);
                mi = new MenuItem();
                MM.pMenuExtender32x32.SetExtEnable(mi, true);
                MM.pMenuExtender32x32.SetImageIndex(mi, 4);               // Delete Selected Tracks
                mi.Text = AuthorizationHelper.GetLabel(163);
                mi.Click += new EventHandler(mnuItem_Click);
                contextMenu.MenuItems.Add(mi);
                if (this.lvTracks.SelectedItems.Count == 1)
                {
                    mi = new MenuItem();
                    MM.pMenuExtender32x32.SetExtEnable(mi, true);
                    MM.pMenuExtender32x32.SetImageIndex(mi, 2);             // Locate on Disk
                    mi.Text = AuthorizationHelper.GetLabel(414);
                    mi.Click += new EventHandler(mnuItem_Click);
                    contextMenu.MenuItems.Add(mi);
                }
                if (MM.pEnableCustomizationForLists)
                {
                    mi = new MenuItem();
                    MM.pMenuExtender32x32.SetExtEnable(mi, true);
                    MM.pMenuExtender32x32.SetImageIndex(mi, 3);             // Show Customization Form
                    mi.Text = AuthorizationHelper.GetLabel(155);
                    mi.Click += new EventHandler(mnuItem_Click);
                    contextMenu.MenuItems.Add(mi);
                }

                contextMenu.Show(sender as Control, e.Location);
            }
            catch (Exception exc)
            {
                Logger.LogException("481a2c43-1d71-463d-b377-adff3f41a658", exc);
            }
        }

        /// <summary>
        /// Dispatches a context menu command by comparing its text with the label each item was
        /// built from; Play and Locate act on the first selected item.
        /// </summary>
        private void mnuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.lvTracks.SelectedItems.Count == 0)
                {
                    return;
                }

                MenuItem mi = sender as MenuItem;
                ListViewItem item = this.lvTracks.SelectedItems[0];

                if (mi.Text == AuthorizationHelper.GetLabel(156))                       // Play Track
                {
                    PlayItem(item);
                }
                else if (mi.Text == AuthorizationHelper.GetLabel(414))                  // Locate on Disk
                {
                    Helper.LocateOnDisk(item.Name);
                }
                else if (mi.Text == AuthorizationHelper.GetLabel(161))                  // Remove
                {
                    // Remove only takes items off this list and leaves the files on disk, unlike
                    // Delete.
                    this.lvTracks.PrepareDelete();

                    List<ListViewItem> itemsToDelete = new List<ListViewItem>();
                    foreach (ListViewItem item2 in this.lvTracks.SelectedItems)
                    {
                        itemsToDelete.Add(item2);
                    }

                    foreach (ListViewItem item2 in itemsToDelete)
                    {
                        this.lvTracks.Items.Remove(item2);
                    }

                    this.lvTracks.Finish();

                    UpdateItemNumbers();
                    EnforceTrackSelection();
                }
                else if (mi.Text == AuthorizationHelper.GetLabel(163))                  // Delete
                {
                    // Delete from the menu moves files to the recycle bin rather than deleting
                    // them permanently.
                    DeleteSelectedItem(false);
                }
                else if (mi.Text == AuthorizationHelper.GetLabel(155))                  // Customize
                {
                    this.lvTracks.ShowCustomizationForm();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("9ef221f1-969c-4818-a3c3-204efa42645a", exc);
            }
        }

        private void lvTracks_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A momentary empty selection, which happens while the selection moves, is ignored
                // so playback is not stopped.
                if (this.lvTracks.SelectedIndices.Count == 0)
                {
                    return;
                }

                if (this.lvTracks.SelectedIndices.Count == 1)
                {
                    SelectedIndex = this.lvTracks.SelectedIndices[0];
                }
                else
                {
                    SelectedIndex = -1;
                }

                if (this.lvTracks.SelectedIndices.Count == 1 && SelectedTrack != null)
                {
                    // Reselecting the file already loaded is skipped so its playback position and
                    // names are kept; paths are compared ignoring case.
                    if (this.lvTracks.Items[SelectedIndex].Name.Equals(SelectedTrack.FullName,
                                                                       StringComparison.CurrentCultureIgnoreCase))
                    {
                        return;
                    }
                }

                // The trackbar is reset before its Maximum changes for the new track.
                tbSeek.Value = 0;
                SelectionChanged();
            }
            catch (Exception exc)
            {
                Logger.LogException("b8b88402-02c6-44ff-9111-00ce5785d01c", exc);
            }
        }

        /// <summary>
        /// Play works as a toggle: it pauses while playing, resumes while paused, and otherwise
        /// starts the selected item from its loaded position.
        /// </summary>
        private void btnPlay_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.lvTracks.SelectedItems.Count == 0)
                {
                    return;
                }

                if (WMP.playState == WMPLib.WMPPlayState.wmppsPlaying)
                {
                    WMP.controls.pause();
                }
                else if (WMP.playState == WMPLib.WMPPlayState.wmppsPaused)
                {
                    // Disabled until the playing state arrives, matching PlayItem.
                    btnPlay.Enabled = false;
                    WMP.controls.play();
                }
                else
                {
                    ListViewItem lvi = this.lvTracks.SelectedItems[0];
                    PlayItem(lvi);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("1d2ea303-b513-49b4-9188-9279c7dd25cf", exc);
            }
        }

        /// <summary>
        /// A plain click moves one second back; holding the button adds the repeated jumps driven
        /// by the timer.
        /// </summary>
        private void btnSeekLeft_Click(object sender, EventArgs e)
        {
            UpdateCurrentTrackPosition(-1);
        }

        private void btnSeekRight_Click(object sender, EventArgs e)
        {
            UpdateCurrentTrackPosition(1);
        }

        /// <summary>
        /// Pauses and flags the hold; the timer then starts 3-second backward jumps once the hold
        /// reaches WaitTimeBeforeUpdatingTrackPosition.
        /// </summary>
        private void btnSeekLeft_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (WMP.playState == WMPLib.WMPPlayState.wmppsPlaying)
                {
                    WMP.controls.pause();
                }
                DecrementCurrentTrackPosition = true;
            }
            catch (Exception exc)
            {
                Logger.LogException("8491410e-e703-4e46-a578-f9f4dd5174b2", exc);
            }
        }

        private void btnSeekLeft_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                DecrementCurrentTrackPosition = false;
                // Resetting the wait makes the next hold wait the full delay again before
                // repeating.
                CurrentWaitTime = 0;
            }
            catch (Exception exc)
            {
                Logger.LogException("aca53ed5-e0ad-44ba-8924-3bba584905cc", exc);
            }
        }

        private void btnSeekRight_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (WMP.playState == WMPLib.WMPPlayState.wmppsPlaying)
                {
                    WMP.controls.pause();
                }
                // Flags a forward hold; see btnSeekLeft_MouseDown.
                IncrementCurrentTrackPosition = true;
            }
            catch (Exception exc)
            {
                Logger.LogException("7dd7931b-6368-4459-9ae7-d8a606cc274a", exc);
            }
        }

        private void btnSeekRight_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                IncrementCurrentTrackPosition = false;
                CurrentWaitTime = 0;
            }
            catch (Exception exc)
            {
                Logger.LogException("1491e185-72e0-4b9e-a7b7-c9a10b3afb04", exc);
            }
        }

        private void tbSeek_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Hand;
            }
            catch (Exception exc)
            {
                Logger.LogException("f79e1c8b-1053-4eee-8fbb-c2bba8a0b0f0", exc);
            }
        }

        private void tbSeek_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Default;
            }
            catch (Exception exc)
            {
                Logger.LogException("a7112eeb-8e8b-4134-a55a-da542d4661ed", exc);
            }
        }

        private void volumeCtrl_VolumeChanged(object sender, int newValue)
        {
            try
            {
                // The player volume follows the control's stored value rather than the event
                // argument.
                WMP.settings.volume = volumeCtrl.pVolume;
            }
            catch (Exception exc)
            {
                Logger.LogException("f24c01e0-25a2-4341-9fa1-753723767b13", exc);
            }
        }

        /// <summary>
        /// Keeps the time box and the Split button in step with the trackbar, whether the user or
        /// the timer moved it.
        /// </summary>
        private void tbSeek_ValueChanged(object sender, decimal value)
        {
            try
            {
                // With no media loaded or a zero duration there is nothing to split.
                if ((WMP.controls.currentItem == null) || (this.TrackDuration <= 0))
                {
                    this.btnSplit.Enabled = false;
                    return;
                }
                // Capture is held only while the user drags, so a timer update does not mark a
                // seek.
                if (tbSeek.Capture)
                {
                    ChangePosition = true;
                }

                txtTime.Text = Helper.GetTimeStringFromSeconds((long)Math.Round(Convert.ToDouble(tbSeek.Value) / ProgressBarMultiplier));

                // A cut at either end would leave one side empty, so Split is enabled only
                // strictly inside the range: with Maximum 2453, values 0 and 2453 disable it and 1
                // to 2452 enable it.
                if (tbSeek.Value == tbSeek.Minimum || tbSeek.Value == tbSeek.Maximum)
                {
                    this.btnSplit.Enabled = false;
                }
                else
                {
                    this.btnSplit.Enabled = true;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("0acfe4a4-0648-4ae0-9583-678ad9973f0d", exc);
            }
        }

        /// <summary>
        /// Applies a user drag to the player once the mouse is released: value 1234 seeks to 123.4
        /// s and shows 123 seconds.
        /// </summary>
        private void tbSeek_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (!ChangePosition)
                {
                    return;
                }

                WMP.controls.currentPosition = Convert.ToDouble(tbSeek.Value) / ProgressBarMultiplier;
                this.TrackTimeSeconds = (long)Math.Round(WMP.controls.currentPosition);
                txtTime.Text = Helper.GetTimeStringFromSeconds(this.TrackTimeSeconds);

                ChangePosition = false;
                PositionChangeInProgress = false;
            }
            catch (Exception exc)
            {
                Logger.LogException("b149e07e-0928-459b-a40d-8444bba08598", exc);
            }
        }

        /// <summary>
        /// Stops the timer from moving the thumb under the user's pointer while it is held.
        /// </summary>
        private void tbSeek_MouseDown(object sender, MouseEventArgs e)
        {
            PositionChangeInProgress = true;
        }

        /// <summary>
        /// Runs on each timer report: it keeps a selection, repeats held seek jumps and updates the
        /// playback display.
        /// </summary>
        private void TimerTrackBarSeek_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            try
            {
                if (Helper.BackgroundWorkerExited(this.TimerTrackBarSeek))
                {
                    return;
                }

                EnforceTrackSelection();

                // The hold time grows by one interval per tick; if pInterval were 100, the fifth
                // tick reaches 500 and the first 3-second jump happens.
                if (this.DecrementCurrentTrackPosition || this.IncrementCurrentTrackPosition)
                {
                    this.CurrentWaitTime += this.TimerTrackBarSeek.pInterval;
                }
                if (this.DecrementCurrentTrackPosition && (this.CurrentWaitTime >= WaitTimeBeforeUpdatingTrackPosition))
                {
                    UpdateCurrentTrackPosition(-3);
                    // Capping the wait at the threshold makes every later tick of the same hold
                    // jump again.
                    this.CurrentWaitTime = WaitTimeBeforeUpdatingTrackPosition;
                }
                else if (this.IncrementCurrentTrackPosition && (this.CurrentWaitTime >= WaitTimeBeforeUpdatingTrackPosition))
                {
                    UpdateCurrentTrackPosition(3);
                    this.CurrentWaitTime = WaitTimeBeforeUpdatingTrackPosition;
                }

                // With nothing loaded, the display is reset to zero.
                if (WMP.playState == WMPLib.WMPPlayState.wmppsUndefined)
                {
                    this.TrackTimeSeconds = 0;
                    txtTime.Text = Helper.GetTimeStringFromSeconds(this.TrackTimeSeconds);
                    tbSeek.Value = 0;
                }
                else if (WMP.playState == WMPLib.WMPPlayState.wmppsPlaying)
                {
                    // Every tenth tick adds one second; the count is reset at 1000, and the next
                    // TimerCount++ makes it 1, so the nonzero check skips no second and the
                    // counter stays bounded.
                    if (this.TimerCount != 0 && this.TimerCount % ProgressBarMultiplier == 0)
                    {
                        this.TrackTimeSeconds++;
                        txtTime.Text = Helper.GetTimeStringFromSeconds(this.TrackTimeSeconds);
                        if (this.TimerCount >= 1000)
                        {
                            this.TimerCount = 0;
                        }
                    }

                    this.TimerCount++;

                    if (this.PositionChangeInProgress)
                    {
                        return;
                    }
                    // The trackbar follows the player's real position, in tenths of a second,
                    // unless a drag is in progress.
                    tbSeek.Value = Convert.ToInt32(Math.Round(WMP.controls.currentPosition * ProgressBarMultiplier));
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("81199c87-dff2-4ca4-be34-12918927b319", exc);
            }
        }

        /// <summary>
        /// Reads the player's current state instead of NewState; entering the playing state
        /// relabels and re-enables Play, and a stop resets the time display.
        /// </summary>
        private void WMP_PlayStateChange(int NewState)
        {
            try
            {
                if (WMP.playState == WMPLib.WMPPlayState.wmppsPlaying)
                {
                    btnPlay.Text = AuthorizationHelper.GetLabel(544);
                    btnPlay.Enabled = true;
                }
                else
                {
                    btnPlay.Text = AuthorizationHelper.GetLabel(156);
                }

                if (WMP.playState == WMPLib.WMPPlayState.wmppsStopped)
                {
                    this.TrackTimeSeconds = 0;
                    txtTime.Text = Helper.GetTimeStringFromSeconds(this.TrackTimeSeconds);
                    tbSeek.Value = 0;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("ecf62039-b032-4245-89b4-47aad27e9e25", exc);
            }
        }

        private void btnSplit_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.lvTracks.SelectedItems.Count == 0)
                {
                    // With no selection the controls are refreshed into the disabled state instead
                    // of splitting.
                    SelectionChanged();
                    return;
                }

                if (RemoveDeletedTrack(this.lvTracks.SelectedItems[0], true))
                {
                    return;
                }

                // The right name is checked only after the left one passes, so at most one warning
                // is shown.
                if (!ValidateLeftSideTrackName() || !ValidateRightSideTrackName())
                {
                    return;
                }

                // The list shrinks to show the progress bar, which starts from zero.
                this.NeededPanelTracksState = PanelTracksState.Minimized;
                this.prgProgress.Value = 0;
                UpdatePanelTracksSize();

                btnSplit.Text = AuthorizationHelper.GetLabel(297);
                // While the splitter runs, btnClose_Click cancels the split instead of closing,
                // and the button's new text reflects that.
                btnClose.Text = AuthorizationHelper.GetLabel(400);
                btnSplit.Enabled = false;

                DisableControlsForProcessing(false);

                this.TrackSplitter.pSourceFile = SelectedTrack;
                this.TrackSplitter.pLeftSideFilePath = GetLeftSideTrackPath();
                this.TrackSplitter.pRightSideFilePath = GetRightSideTrackPath();
                this.TrackSplitter.pOutputFolder = new System.IO.DirectoryInfo(SelectedTrack.DirectoryName);
                // The split parameters come from the current player position: at 100 s of a 245.3
                // s track the left duration is 100 and the right is 145.3.
                this.TrackSplitter.pLeftSideFileLenght = CalculateLeftSideTrackLenght();
                this.TrackSplitter.pLeftSideTrackDuration = WMP.controls.currentPosition;
                this.TrackSplitter.pRightSideTrackDuration = TrackDuration - WMP.controls.currentPosition;

                // Pausing stops the preview while the file is being split.
                if (WMP.playState == WMPLib.WMPPlayState.wmppsPlaying)
                {
                    WMP.controls.pause();
                }

                TrackSplitter.RunWorkerAsync();
            }
            catch (Exception exc)
            {
                // If setup throws, the UI goes back to its idle state, and Split is enabled again
                // only when the trackbar is inside its range.
                DisableControlsForProcessing(true);
                btnSplit.RestoreCustomText(AuthorizationHelper.GetLabel(625));
                btnClose.RestoreCustomText(AuthorizationHelper.GetLabel(323));
                this.NeededPanelTracksState = PanelTracksState.Maximized;
                this.prgProgress.Value = 0;
                UpdatePanelTracksSize();
                this.btnSplit.Enabled = !(tbSeek.Value == tbSeek.Minimum || tbSeek.Value == tbSeek.Maximum);
                Logger.LogException("f3cfe141-8112-4632-956f-a77ba2ce7ef6", exc);
            }
        }

        /// <summary>
        /// Cancels a running split; otherwise hides the split tab, empties the list, and stops the
        /// timer and player through Exit.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                if (TrackSplitter.IsBusy)
                {
                    TrackSplitter.CancelAsync();
                }
                else
                {
                    MM.DisplaySplitTab(false);
                    this.lvTracks.ClearItems();
                    Exit();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("33cdc4b5-b488-4964-a7b1-08830765281e", exc);
            }
        }

        private void SplitTracksCtrl_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                // Files may have been removed elsewhere while the tab was hidden, so the list is
                // pruned when it is shown.
                if (this.Visible)
                {
                    RemoveDeletedTracks();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("c916d44f-4edd-43df-9e74-37d65de0fd20", exc);
            }
        }

        /// <summary>
        /// Reapplies any pending list resize, including one deferred while the form was minimized.
        /// </summary>
        private void SplitTracksCtrl_Resize(object sender, EventArgs e)
        {
            try
            {
                UpdatePanelTracksSize();
            }
            catch (Exception exc)
            {
                Logger.LogException("16dbebbe-1f98-4a95-80a4-34b0d978454b", exc);
            }
        }

        private void MusicManager_CalibrationPart1Completed(object sender, Classes.ColorCalibrationHelper calibrator)
        {
            try
            {
                // The trackbar background follows the panel color the calibrator provides.
                tbSeek.BackColor = calibrator.pPanelColor;
            }
            catch (Exception exc)
            {
                Logger.LogException("c948eb05-d00b-4563-9149-cbd2fbdfa997", exc);
            }
        }

        /// <summary>
        /// Restores the idle UI with the progress bar full, then adds both new files to the list on
        /// success or warns on error; any other status only restores the UI.
        /// </summary>
        private void TrackSplitter_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.btnSplit.Enabled = !(tbSeek.Value == tbSeek.Minimum || tbSeek.Value == tbSeek.Maximum);
                prgProgress.Value = prgProgress.Maximum;

                DisableControlsForProcessing(true);
                btnSplit.RestoreCustomText(AuthorizationHelper.GetLabel(625));
                btnClose.RestoreCustomText(AuthorizationHelper.GetLabel(323));
                NeededPanelTracksState = PanelTracksState.Maximized;
                UpdatePanelTracksSize();

                if (TrackSplitter.pStatus == TrackSplitter.SplitStatus.Success)
                {
                    // Durations are rounded to whole seconds for the list: 145.3 s becomes 145.
                    ListViewItem leftTrack = ConstructLVI(TrackSplitter.pLeftSideFilePath, Convert.ToUInt32(Math.Round(TrackSplitter.pLeftSideTrackDuration)));
                    this.lvTracks.Items.Add(leftTrack);
                    ListViewItem rightTrack = ConstructLVI(TrackSplitter.pRightSideFilePath, Convert.ToUInt32(Math.Round(TrackSplitter.pRightSideTrackDuration)));
                    this.lvTracks.Items.Add(rightTrack);
                    this.lvTracks.AdjustAutosizableColumn();

                    // New names are proposed from the still-selected source so a further split
                    // does not reuse names that now exist.
                    RecalculateTrackNames();
                }
                else if (TrackSplitter.pStatus == TrackSplitter.SplitStatus.Error)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(189), AuthorizationHelper.GetLabel(37), 
                                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("f2936037-43d7-47f0-a25a-dc3920a42e50", exc);
            }
        }

        private void TrackSplitter_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            try
            {
                // The splitter reports a percentage, which fills the progress bar directly.
                prgProgress.Value = e.ProgressPercentage;
            }
            catch (Exception exc)
            {
                Logger.LogException("96ce5805-4fa8-4f35-9647-efdfd28a5a5d", exc);
            }
        }

        #endregion
    }
}
