/*
 * Lists the audio files under one search path in an editable details list view, keeps that list in
 * step with the file system, and reads or writes their tags on background workers. After
 * PreInitialize or Initialize wires up the searcher and the monitor, LoadTracks stops monitoring
 * and tag work, clears the list and runs FileSearcher. Its completion handler fills the list,
 * builds a local player playlist whose entries are bound to the rows, starts reading tags and
 * restarts monitoring. Monitor batches are then applied row by row for deleted, created, renamed
 * and changed files, falling back to a full LoadTracks when a batch is large or marked major.
 * Shared state includes TagsProcessor, whose runtime type (reader or writer) decides what a
 * running job means, the running TotalSize byte sum, LocalPlaylist, and the requested versus
 * applied progress-bar state; user actions arrive through the right-click menu, double-click
 * playback and in-place cell edits.
 */
namespace IxlaNex.Controls
{
    using global::MusicManager;
    using global::MusicManager.BackgroundWorkers;
    using global::MusicManager.Classes;
    using global::MusicManager.Controls;
    using global::MusicManager.Extensions.System.IO;
    using global::MusicManager.Extensions.System.Windows.Forms;
    using global::MusicManager.Extensions.WMP;
    using global::MusicManager.Forms;
    using global::MusicManager.Properties;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// A user control hosted by the main MusicManager object; most members reach back into MM
    /// (player, burner, sound recorder, iPod helpers), so nothing beyond layout works until
    /// PreInitialize has stored it.
    /// </summary>
    public class MusicExplorerCtrl : ExUserControl
    {
        IContainer components = null;
        /// <summary>
        /// Label above the progress bar; its text is switched between a reading and a writing
        /// message by StartReadingTags, StartWritingTags and TagsProcessor_ProgressChanged, and its
        /// size drives where the stop link sits.
        /// </summary>
        private ExLabel lblWriteTagsProgress;
        /// <summary>
        /// Shown only while a tag job runs; UpdateProgressBarState reveals it by shrinking the list
        /// and resets its Value to 0 when hiding it.
        /// </summary>
        private ExProgressBar prgWriteTagsProgress;
        /// <summary>
        /// The list of tracks; each row's Name is the file's full path, which is the key used by
        /// Items[key], ContainsKey, GetItemByName and ReplaceItem throughout this class.
        /// </summary>
        private ExListView lvTracks;
        private ExPanel pnlMain;
        /// <summary>
        /// In-place editor for every editable cell except the year cell; passed to
        /// lvTracks.StartEditing by GetEditControl and hidden until then.
        /// </summary>
        private ExTextBox txtEdit;
        /// <summary>
        /// In-place editor for the year cell only, limited to 1900 through 9999 by
        /// InitializeComponent; tabbing out of it is routed to editCtrl_TabKeyPressed like the text
        /// box.
        /// </summary>
        private ExNumericUpDown numEdit;
        /// <summary>
        /// Stop link shown beside the progress label while a tag job runs; llblStop_Click cancels
        /// the job, asking first only when tags are being written.
        /// </summary>
        private ExLinkLabel llblStop;
        /// <summary>
        /// Host object; stays null until PreInitialize, which is why UpdateProgressBarState returns
        /// early when it is null.
        /// </summary>
        private global::MusicManager.MusicManager MM;
        /// <summary>
        /// Layout state actually applied to the list; defaults to Hidden (0) and changes only
        /// inside UpdateProgressBarState once the list has really been resized.
        /// </summary>
        private ProgressBarState CurrentProgressBarState;
        /// <summary>
        /// Layout state wanted by the tag job: StartTagsProcessing sets Shown and
        /// StopTagsProcessing sets Hidden, and UpdateProgressBarState copies it into
        /// CurrentProgressBarState once applied.
        /// </summary>
        private ProgressBarState NeededProgressBarState;
        /// <summary>
        /// Running sum of the raw byte sizes stored in each row's size sub-item; inserts, removals
        /// and recorder updates adjust it incrementally, while a finished search,
        /// ReCalculateTotalSize and a filter change rebuild it from the rows.
        /// </summary>
        private long TotalSize;
        /// <summary>
        /// Replaced by a fresh instance each time StartMonitoringMusicFolder runs; its
        /// pEnableRaisingEvents is turned off around this control's own renames, deletions and tag
        /// writes so that they do not come back as monitor batches.
        /// </summary>
        private FileSystemMonitor FileMonitor;
        /// <summary>
        /// Starts as a plain ID3Base so the Stop and IsBusy calls have an object before any job
        /// runs; StartTagsProcessing swaps in an ID3TagsReader or ID3TagsWriter, and that instance
        /// stays here after the job ends.
        /// </summary>
        private ID3Base TagsProcessor = new ID3Base();
        /// <summary>
        /// Background file search; its RunWorkerCompleted is wired once in PreInitialize, and
        /// IsBusy is used to refuse a second LoadTracks and to block file-change events.
        /// </summary>
        private FileSearcher FileSearcher = new FileSearcher();
        /// <summary>
        /// Player playlist that mirrors the rows; use pLocalPlaylist instead of this field, because
        /// the property creates it on first use and a finished search replaces it.
        /// </summary>
        private WMPLib.IWMPPlaylist LocalPlaylist;
        /// <summary>
        /// Set only at the end of a PreInitialize that did not throw, so Initialize repeats
        /// PreInitialize if the first attempt failed.
        /// </summary>
        private bool PreInitialized;
        /// <summary>
        /// Backing field for pShowFindDuplicatesMenu; true by default, so the find-duplicates entry
        /// is offered unless the host turns it off.
        /// </summary>
        private bool ShowFindDuplicatesMenu = true;
        /// <summary>
        /// Identity of this control instance, handed to the player when a track is launched so that
        /// pWMPSource can tell whether the player is currently playing from this list.
        /// </summary>
        Guid ControlGuid = Guid.NewGuid();

        /// <summary>
        /// Every file-system event kind is monitored by default; the host can narrow
        /// pMonitoredFileSystemEvents before Initialize, which changes both whether monitoring
        /// starts and how batches are handled.
        /// </summary>
        public MusicExplorerCtrl()
            : base()
        {
            InitializeComponent();
            this.pMonitoredFileSystemEvents = FileSystemEvents.All;
        }

        /// <summary>
        /// Raised from the finally block of FileSearcher_RunWorkerCompleted, so hosts hear about
        /// completion even when filling the list threw.
        /// </summary>
        internal event FileSearchCompletedEventHandler FileSearchCompleted;
        internal delegate void FileSearchCompletedEventHandler(object sender, FileSearcher fs);

        /// <summary>
        /// Raised by SetUpUIForFileSearch before the list is cleared, that is, just before the
        /// background search starts.
        /// </summary>
        internal event FileSearchStartedEventHandler FileSearchStarted;
        internal delegate void FileSearchStartedEventHandler(object sender);

        /// <summary>
        /// Raised only with true, and only after lvTracks.FindDuplicates reported success from the
        /// context menu.
        /// </summary>
        internal event FindDuplicatesStatusChangedEventHandler FindDuplicatesStatusChanged;
        internal delegate void FindDuplicatesStatusChangedEventHandler(object sender, bool duplicatesFound);

        /// <summary>
        /// Raised by UpdateTracksSummary with the current row count and TotalSize, after any change
        /// that alters either of them.
        /// </summary>
        internal event MusicListChangedEventHandler MusicListChanged;
        internal delegate void MusicListChangedEventHandler(object sender, int totalCount, long totalSize);

        /// <summary>
        /// Bit flags starting at 2, so All is 2|4|8|16 = 30; a test such as (x &amp; All) != All is
        /// true as soon as any one kind is missing, for example Changed|Deleted = 18.
        /// </summary>
        [Flags]
        internal enum FileSystemEvents
        {
            None = 0,
            Changed = 2,
            Renamed = 4,
            Created = 8,
            Deleted = 16,
            All = Changed | Renamed | Created | Deleted
        }

        /// <summary>
        /// Requested and applied layout states of the progress area; compared in
        /// UpdateProgressBarState so the list is never shrunk or grown twice in a row.
        /// </summary>
        private enum ProgressBarState
        {
            Hidden = 0,
            Shown = 1
        }

        /// <summary>
        /// Root folder the list represents; set only through SetSearchPath, and used to turn folder
        /// paths into display names and as the searcher's root.
        /// </summary>
        internal string pSearchPath { get; private set; }
        
        /// <summary>
        /// Copied into the searcher at each LoadTracks and into the monitor at each start; the
        /// find-duplicates action refuses to run while it is false.
        /// </summary>
        internal bool pIncludeSubfolders { get; set; }

        /// <summary>
        /// True when no search runs and no tag write runs; a tag read in progress does not block
        /// it, because a reload stops the reader anyway.
        /// </summary>
        internal bool pCanAcceptMajorFileChangeEvent
        {
            get
            {
                return !FileSearcher.IsBusy && !this.pTagsWritingInProgress;
            }
        }

        /// <summary>
        /// Stricter than the major check: any running tag job, read or write, blocks it, as does a
        /// running search.
        /// </summary>
        internal bool pCanAcceptMinorFileChangeEvent
        {
            get
            {
                return !FileSearcher.IsBusy && !TagsProcessor.IsBusy;
            }
        }

        internal FileSearcher pFileSearcher
        {
            get
            {
                return this.FileSearcher;
            }
        }

        internal ExListView pLV
        {
            get
            {
                return this.lvTracks;
            }
        }

        /// <summary>
        /// Text that replaces the search path at the start of each row's folder column, for example
        /// path C:\Music with display name Music shows C:\Music\Rock as Music\Rock.
        /// </summary>
        internal string pSearchPathDisplayName { get; set; }

        /// <summary>
        /// Read when the context menu is built; the find-duplicates entry also stays hidden while
        /// the list already shows a duplicates filter.
        /// </summary>
        internal bool pShowFindDuplicatesMenu
        {
            get
            {
                return this.ShowFindDuplicatesMenu;
            }
            set
            {
                this.ShowFindDuplicatesMenu = value;
            }
        }

        /// <summary>
        /// Compares the guid the player stored at its last launch with this control's guid, so it
        /// is true only when the player was started from this list.
        /// </summary>
        internal bool pWMPSource
        {
            get
            {
                return this.MM.pPlayerCtr.pMusicExplorerCtrGuid == this.ControlGuid;
            }
        }

        /// <summary>
        /// Created lazily the first time it is needed; after that it is the same object until
        /// FileSearcher_RunWorkerCompleted replaces the field with a new playlist.
        /// </summary>
        internal WMPLib.IWMPPlaylist pLocalPlaylist
        {
            get
            {
                if (this.LocalPlaylist == null)
                {
                    this.LocalPlaylist = this.MM.pPlayerCtr.CreatePlayList(AuthorizationHelper.GetLabel(287));
                }
                return this.LocalPlaylist;
            }
        }

        /// <summary>
        /// None means monitoring is not started by Initialize and batches are ignored; a partial
        /// set raises the thresholds in ProcessDeletedItems and suppresses any full reload.
        /// </summary>
        internal FileSystemEvents pMonitoredFileSystemEvents { get; set; }

        internal FileSystemMonitor pFileMonitor
        {
            get
            {
                return this.FileMonitor;
            }
        }

        /// <summary>
        /// True while the list has a cell open for in-place editing.
        /// </summary>
        internal bool pInPlaceEditInProgress
        {
            get
            {
                return this.lvTracks.pEditItem != null;
            }
        }

        /// <summary>
        /// Needs both checks: pReadingTags stays true after a read job ends, because TagsProcessor
        /// keeps its reader instance until another job replaces it.
        /// </summary>
        private bool pTagsReadingInProgress
        {
            get
            {
                return this.pReadingTags && TagsProcessor.IsBusy;
            }
        }

        /// <summary>
        /// Same pairing as the read check: the writer instance survives its job, so IsBusy is what
        /// tells a running write from a finished one.
        /// </summary>
        private bool pTagsWritingInProgress
        {
            get
            {
                return this.pWritingTags && TagsProcessor.IsBusy;
            }
        }

        /// <summary>
        /// If started, TagsProcessor is ID3TagsReader; i.e. tags reading in progress.
        /// </summary>
        private bool pReadingTags
        {
            get
            {
                // A type test only; it says which kind of job was last started, not whether it is
                // still running.
                return this.TagsProcessor is ID3TagsReader;
            }
        }

        /// <summary>
        /// If started, TagsProcessor is ID3TagsWriter; i.e. tags writing in progress.
        /// </summary>
        private bool pWritingTags
        {
            get
            {
                // True from the moment a write job starts until a read job replaces the processor,
                // whether or not the write has finished.
                return this.TagsProcessor is ID3TagsWriter;
            }
        }

        /// <summary>
        /// Disposes the component container when one exists, then lets the base class dispose the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls: the list fills the 360 by 214 control, and the progress label
        /// (y 189), stop link (y 188) and progress bar (y 204, height 10) lie over its bottom edge,
        /// hidden until UpdateProgressBarState shrinks the list; both edit controls start hidden,
        /// and numEdit is limited to 1900 through 9999.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblWriteTagsProgress = new ExLabel();
            this.prgWriteTagsProgress = new ExProgressBar();
            this.lvTracks = new ExListView();
            this.pnlMain = new ExPanel();
            this.llblStop = new ExLinkLabel();
            this.numEdit = new ExNumericUpDown();
            this.txtEdit = new ExTextBox();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numEdit)).BeginInit();
            this.SuspendLayout();
            // 
            // lblWriteTagsProgress
            // 
            this.lblWriteTagsProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblWriteTagsProgress.AutoSize = true;
            this.lblWriteTagsProgress.BackColor = System.Drawing.Color.Transparent;
            this.lblWriteTagsProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWriteTagsProgress.Location = new System.Drawing.Point(1, 189);
            this.lblWriteTagsProgress.Name = "lblWriteTagsProgress";
            this.lblWriteTagsProgress.pCustomizable = true;
            this.lblWriteTagsProgress.pID = "97cd6213-aaed-4afc-8e14-b27b5325403a";
            this.lblWriteTagsProgress.pTooltipID = null;
            this.lblWriteTagsProgress.Size = new System.Drawing.Size(140, 13);
            this.lblWriteTagsProgress.TabIndex = 2;
            this.lblWriteTagsProgress.Text = "Loading tags 0% complete...";
            this.lblWriteTagsProgress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblWriteTagsProgress.Visible = false;
            this.lblWriteTagsProgress.SizeChanged += new System.EventHandler(this.lblWriteTagsProgress_SizeChanged);
            // 
            // prgWriteTagsProgress
            // 
            this.prgWriteTagsProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.prgWriteTagsProgress.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            this.prgWriteTagsProgress.Location = new System.Drawing.Point(0, 204);
            this.prgWriteTagsProgress.Name = "prgWriteTagsProgress";
            this.prgWriteTagsProgress.pCanResetSettings = false;
            this.prgWriteTagsProgress.pDefaultValue = "";
            this.prgWriteTagsProgress.pID = "fee34cdf-6410-4e2f-9bf2-36252320a963";
            this.prgWriteTagsProgress.pSaveSettings = false;
            this.prgWriteTagsProgress.pTooltipID = null;
            this.prgWriteTagsProgress.pValue = 0;
            this.prgWriteTagsProgress.Size = new System.Drawing.Size(360, 10);
            this.prgWriteTagsProgress.Step = 1;
            this.prgWriteTagsProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prgWriteTagsProgress.TabIndex = 15;
            this.prgWriteTagsProgress.Visible = false;
            // 
            // lvTracks
            // 
            this.lvTracks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvTracks.Editable = true;
            this.lvTracks.FullRowSelect = true;
            this.lvTracks.HideSelection = false;
            this.lvTracks.Location = new System.Drawing.Point(0, 0);
            this.lvTracks.Name = "lvTracks";
            this.lvTracks.pCustomizable = true;
            this.lvTracks.pID = "02414637-ce3d-47f5-afdb-21c6650f1865";
            this.lvTracks.pTooltipID = null;
            this.lvTracks.ShowItemToolTips = true;
            this.lvTracks.Size = new System.Drawing.Size(360, 214);
            this.lvTracks.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvTracks.TabIndex = 0;
            this.lvTracks.UseCompatibleStateImageBehavior = false;
            this.lvTracks.View = System.Windows.Forms.View.Details;
            this.lvTracks.SubItemClicked += new global::SubItemEventHandler(this.lvTracks_SubItemClicked);
            this.lvTracks.SubItemEndEditing += new global::SubItemEndEditingEventHandler(this.lvTracks_SubItemEndEditing);
            this.lvTracks.VisibleChanged += new System.EventHandler(this.lvTracks_VisibleChanged);
            this.lvTracks.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvTracks_MouseClick);
            this.lvTracks.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvTracks_DoubleClick);
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.llblStop);
            this.pnlMain.Controls.Add(this.numEdit);
            this.pnlMain.Controls.Add(this.txtEdit);
            this.pnlMain.Controls.Add(this.prgWriteTagsProgress);
            this.pnlMain.Controls.Add(this.lblWriteTagsProgress);
            this.pnlMain.Controls.Add(this.lvTracks);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "2b95abdf-1d61-4970-ac9b-ac4bfaae7c02";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(360, 214);
            this.pnlMain.TabIndex = 16;
            // 
            // llblStop
            // 
            this.llblStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.llblStop.AutoSize = true;
            this.llblStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.llblStop.Location = new System.Drawing.Point(140, 188);
            this.llblStop.Name = "llblStop";
            this.llblStop.pCustomizable = true;
            this.llblStop.pID = "4f947654-805e-48ef-aba5-ff683360d922";
            this.llblStop.pTooltipID = "AzestjXUMzautYxbCEmNQ";
            this.llblStop.Size = new System.Drawing.Size(27, 13);
            this.llblStop.TabIndex = 18;
            this.llblStop.Text = "stop";
            this.llblStop.Visible = false;
            this.llblStop.Click += new System.EventHandler(this.llblStop_Click);
            // 
            // numEdit
            // 
            this.numEdit.Location = new System.Drawing.Point(3, 30);
            this.numEdit.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numEdit.Minimum = new decimal(new int[] {
            1900,
            0,
            0,
            0});
            this.numEdit.Name = "numEdit";
            this.numEdit.pCanResetSettings = false;
            this.numEdit.pDefaultValue = "";
            this.numEdit.pID = "d4923fbd-5b24-4666-8e33-fda6d9361e10";
            this.numEdit.pSaveSettings = false;
            this.numEdit.pTooltipID = null;
            this.numEdit.pValue = "1900";
            this.numEdit.Size = new System.Drawing.Size(100, 20);
            this.numEdit.TabIndex = 17;
            this.numEdit.Value = new decimal(new int[] {
            1900,
            0,
            0,
            0});
            this.numEdit.Visible = false;
            this.numEdit.TabKeyPressed += new ExNumericUpDown.OnTabKeyPressedEventHandler(this.editCtrl_TabKeyPressed);
            // 
            // txtEdit
            // 
            this.txtEdit.Location = new System.Drawing.Point(3, 3);
            this.txtEdit.Name = "txtEdit";
            this.txtEdit.pCanResetSettings = false;
            this.txtEdit.pDefaultValue = "";
            this.txtEdit.pID = "d4caa128-743e-468f-a46d-c4a40931e0c7";
            this.txtEdit.pSaveSettings = false;
            this.txtEdit.pTooltipID = null;
            this.txtEdit.pValue = "";
            this.txtEdit.Size = new System.Drawing.Size(100, 20);
            this.txtEdit.TabIndex = 16;
            this.txtEdit.Visible = false;
            this.txtEdit.TabKeyPressed += new ExTextBox.OnTabKeyPressedEventHandler(this.editCtrl_TabKeyPressed);
            // 
            // MusicExplorerCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "MusicExplorerCtrl";
            this.Size = new System.Drawing.Size(360, 214);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numEdit)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Stores the host and prepares the searcher, a first monitor and the list columns; the
        /// flag is set last, so a throw anywhere leaves it false and Initialize will call this
        /// again.
        /// </summary>
        internal void PreInitialize(global::MusicManager.MusicManager mm)
        {
            try
            {
                this.MM = mm;
                // The searcher gets this control before anything can start a search, since
                // LoadTracks relies on it being ready.
                this.FileSearcher.Initialize(this);
                // A monitor exists from here on so that rename, delete and tag-write paths can
                // toggle its events even before monitoring starts; StartMonitoringMusicFolder
                // later replaces it.
                this.FileMonitor = new FileSystemMonitor(this);
                this.InitTracksList();
                // Wired once here, so every search started later by LoadTracks ends in
                // FileSearcher_RunWorkerCompleted.
                this.FileSearcher.RunWorkerCompleted += this.FileSearcher_RunWorkerCompleted;
                this.PreInitialized = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("dd2c3eda-7df7-4b0c-8951-8983f46ca015", ex);
            }
        }

        /// <summary>
        /// Runs PreInitialize if it has not completed yet, then starts monitoring unless every
        /// event kind has been turned off.
        /// </summary>
        internal void Initialize(global::MusicManager.MusicManager mm)
        {
            try
            {
                if (!this.PreInitialized)
                {
                    this.PreInitialize(mm);
                }

                if (this.pMonitoredFileSystemEvents != FileSystemEvents.None)
                {
                    this.StartMonitoringMusicFolder();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("90c9e3b9-91b8-4cde-89ae-74c30e30def2", ex);
            }
        }

        /// <summary>
        /// Returns whether a tag write is running; prompt only decides whether the user is also
        /// told why the action is refused.
        /// </summary>
        internal bool TagWritingInProgress(bool prompt)
        {
            if (prompt && this.pTagsWritingInProgress)
            {
                CustomMessageBox.Show(AuthorizationHelper.GetLabel(392), AuthorizationHelper.GetLabel(399), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            return this.pTagsWritingInProgress;
        }

        /// <summary>
        /// Stops monitoring first so no batch reloads the list while it is torn down, then cancels
        /// any search and any tag job.
        /// </summary>
        internal void CleanUp()
        {
            try
            {
                this.StopMonitoringMusicFolder();
                if (this.FileSearcher != null)
                {
                    this.FileSearcher.CancelAsync();
                }
                this.StopTagsProcessing();
            }
            catch (Exception ex)
            {
                Logger.LogException("f7d20568-7bb6-4f5d-a7c8-6f55e9066684", ex);
            }
        }

        /// <summary>
        /// Performs file search.
        /// </summary>
        /// <param name="promptForTagWriting">If set to true, will prompt user if reading/writing tags is in progress.</param>
        internal void LoadTracks(bool promptForTagWriting)
        {
            // Starts a fresh search of pSearchPath; the rows are cleared immediately and refilled
            // by FileSearcher_RunWorkerCompleted when the worker ends.
            try
            {
                // A request made while a search is still running is dropped, not queued, as is any
                // request when the host reports invalid music paths.
                if (!this.MM.EnsureMusicPathsAreValid() || this.FileSearcher.IsBusy)
                {
                    return;
                }

                // A tag write blocks a reload, since clearing the list would strand the rows it
                // still updates; a tag read is simply stopped below.
                if (this.TagWritingInProgress(promptForTagWriting))
                {
                    return;
                }

                // Order matters: monitoring stops so no batch acts on rows being cleared, tag work
                // stops so no progress event writes into removed rows, and only then is the list
                // emptied.
                this.StopMonitoringMusicFolder();
                this.StopTagsProcessing();
                this.SetUpUIForFileSearch();

                this.FileSearcher.Reset();
                this.FileSearcher.pSearchPath = this.pSearchPath;    // Search whole Music folder
                // Reported as zero right away so the host's summary matches the now-empty list
                // until the search finishes.
                this.TotalSize = 0;    // Search will update this to correct value.
                this.UpdateTracksSummary();

                this.FileSearcher.pIncludeSubfolders = this.pIncludeSubfolders;    // or scope it to list folder only
                // Asynchronous; this method returns at once and the result arrives on the
                // searcher's completion event.
                this.FileSearcher.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("6498c48e-1131-4ffa-8d7d-469bdb276874", ex);
            }
        }

        /// <summary>
        /// Deletes the selected tracks from the list and the file system.
        /// </summary>
        internal void DeleteSelectedTracks(bool permanently)
        {
            // Asks for confirmation and then removes the selected rows and their files, refusing
            // while tags are being written or when any selected file is in use.
            try
            {
                if (this.TagWritingInProgress(true))
                {
                    return;
                }

                string msg = string.Empty;
                int selectedItemCount = this.lvTracks.SelectedItems.Count;
                // Nothing selected means nothing to ask and nothing to delete.
                if (selectedItemCount == 0)
                {
                    return;
                }

                // Every selected file is checked before the question is asked; one file in use by
                // the burner or the sound recorder cancels the whole deletion.
                foreach (ListViewItem lvi in this.lvTracks.SelectedItems)
                {
                    FileInfo fi = new FileInfo(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                    if (this.MM.FileInUseByBurner(fi))
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetMessage(424, fi.Name), AuthorizationHelper.GetLabel(421), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }

                    // The recorder check is told to prompt, so it shows its own message and this
                    // method simply returns.
                    if (this.MM.pSoundRecorderCtr.FileInUseBySoundRecorder(fi.FullName, true))
                    {
                        return;
                    }
                }

                // One row names the file in the question and several rows give the count; each
                // case has a separate message for permanent deletion, so three rows sent to the
                // recycle bin use message 488 with "3".
                if (selectedItemCount == 1)
                {
                    if (permanently)
                    {
                        msg = AuthorizationHelper.GetMessage(171, Path.GetFileName(this.lvTracks.SelectedItems[0].SubItems[AuthorizationHelper.GetLabel(184)].Text));
                    }
                    else
                    {
                        msg = AuthorizationHelper.GetMessage(487, Path.GetFileName(this.lvTracks.SelectedItems[0].SubItems[AuthorizationHelper.GetLabel(184)].Text));
                    }
                }
                else
                {
                    if (permanently)
                    {
                        msg = AuthorizationHelper.GetMessage(210, selectedItemCount.ToString());
                    }
                    else
                    {
                        msg = AuthorizationHelper.GetMessage(488, selectedItemCount.ToString());
                    }
                }

                if (CustomMessageBox.Show(msg, AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                // The selection is copied first because DeleteTracks removes rows from the view,
                // which would change SelectedItems while it was being enumerated.
                System.Collections.Generic.List<ListViewItem> itemsToRemove = new System.Collections.Generic.List<ListViewItem>();
                foreach (ListViewItem lvi in this.lvTracks.SelectedItems)
                {
                    itemsToRemove.Add(lvi);
                }

                this.DeleteTracks(itemsToRemove, permanently);
            }
            catch (Exception ex)
            {
                Logger.LogException("ba6c64cb-924d-4fa2-8236-25bd1cae4ab5", ex);
            }
        }

        internal void UpdateProgressBarState()
        {
            // Applies NeededProgressBarState by showing or hiding the progress area and resizing
            // the list; it does nothing until the host exists, the window is not minimized and the
            // list has height.
            try
            {
                // MM can be null    -> while inside InitializeComponents called from main form
                if (this.MM == null)
                {
                    return;
                }

                // Resizing while minimized would work from the minimized sizes; the state is left
                // unapplied so a later call can apply it.
                if (this.MM.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                {
                    return;
                }

                // !!! important to check height of the control because control seems to be resized to zero to have tab appear selected.
                if (this.lvTracks.Height == 0)
                {
                    return;
                }

                // Already applied: returning here keeps the list from being shrunk or grown a
                // second time.
                if (this.CurrentProgressBarState == this.NeededProgressBarState)
                {
                    return;
                }

                if (this.NeededProgressBarState == ProgressBarState.Shown)
                {
                    this.llblStop.Enabled = true;
                    this.llblStop.Visible = true;
                    this.prgWriteTagsProgress.Width = this.lvTracks.Width;
                    this.prgWriteTagsProgress.Visible = this.lblWriteTagsProgress.Visible = true;
                    // The list gives up bar height plus label height plus 3 pixels: 10 + 13 + 3 =
                    // 26, so a 214 pixel list becomes 188, just above the label at y 189.
                    this.lvTracks.Height -= this.prgWriteTagsProgress.Height + this.lblWriteTagsProgress.Height + 3;
                }
                else
                {
                    this.llblStop.Visible = this.prgWriteTagsProgress.Visible = this.lblWriteTagsProgress.Visible = false;
                    // Gives back exactly the height taken when showing, so the two branches must
                    // stay in step.
                    this.lvTracks.Height += this.prgWriteTagsProgress.Height + this.lblWriteTagsProgress.Height + 3;
                    this.prgWriteTagsProgress.Value = 0;
                }

                // Recorded only after the layout really changed; the early returns above leave
                // CurrentProgressBarState unchanged so a later call can still apply the request.
                this.CurrentProgressBarState = this.NeededProgressBarState;
            }
            catch (Exception ex)
            {
                Logger.LogException("884ec7b8-1968-49bc-8f7d-4519d2a48fad", ex);
            }
        }

        /// <summary>
        /// Also updates the searcher at once; the monitor picks the new root up from the searcher
        /// the next time monitoring starts.
        /// </summary>
        internal void SetSearchPath(string path, string displayName)
        {
            this.pSearchPath = path;
            this.pSearchPathDisplayName = displayName;
            this.FileSearcher.pSearchPath = path;
        }

        /// <summary>
        /// Creates a ListViewItem for a fileInfo.
        /// </summary>
        /// <param name="fi">a fileInfo</param>
        internal ListViewItem CreateLVI(FileInfo fi)
        {
            // Create ListViewItem
            ListViewItem lvi = new ListViewItem(fi.Name);
            // Builds a row whose tag cells are empty and whose loaded flag is False, to be filled
            // later by SetTags; sub-items 1 to 9 line up with the columns made in InitTracksList,
            // while path, raw size, raw seconds and the loaded flag follow as extra sub-items read
            // only by name.
            string pcFileSizeString = Helper.GetFileSizeString(fi.Length);
            string empty = string.Empty;
            // Tag fields show as empty in the tooltip until SetTags rebuilds the whole text, in a
            // different order, once the tags are known.
            lvi.ToolTipText = fi.Name + Environment.NewLine +    // PC file name tip
                AuthorizationHelper.GetLabel(387) + ": " + empty + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_Album") + ": "
                AuthorizationHelper.GetLabel(388) + ": " + empty + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_Artist") + ": "
                AuthorizationHelper.GetLabel(389) + ": " + empty + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_Genre") + ": "
                AuthorizationHelper.GetLabel(390) + ": " + empty + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_Year") + ": "
                AuthorizationHelper.GetLabel(391) + ": " + empty + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_DurationInSeconds") + ": "
                AuthorizationHelper.GetLabel(185) + ": " + pcFileSizeString + Environment.NewLine +    // AuthorizationHelper.GetLabel("Track_FileSize") + ": "
                AuthorizationHelper.GetLabel(294) + ": " + empty + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_Bitrate") + ": "
                AuthorizationHelper.GetLabel(29) + ": " + fi.CreationTime.ToLongDateString() + ", " + fi.CreationTime.ToShortTimeString() + Environment.NewLine +    // AuthorizationHelper.GetLabel("Date_Created") + ": "
                AuthorizationHelper.GetLabel(268) + ": " + fi.DirectoryName;   // AuthorizationHelper.GetLabel("Track_Folder") + ": "
            lvi.Name = lvi.SubItems[0].Name = fi.FullName;    // the path (named in either case: lookups by name ignore case); Mono keeps the first sub item's name apart

            // Set sub item values
            ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(387);    // AuthorizationHelper.GetLabel("ID3Tag_Album")
            lvsi.Text = empty;
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(388);    // AuthorizationHelper.GetLabel("ID3Tag_Artist")
            lvsi.Text = empty;
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(389);    // AuthorizationHelper.GetLabel("ID3Tag_Genre")
            lvsi.Text = empty;
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(390);    // AuthorizationHelper.GetLabel("ID3Tag_Year")
            lvsi.Text = empty;
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            // The readable size string fills the size column, while the raw byte count used for
            // sums is kept in a separate sub-item further on.
            lvsi.Name = AuthorizationHelper.GetLabel(186);    // AuthorizationHelper.GetLabel("Track_FileSizeString")
            lvsi.Text = pcFileSizeString;
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(433);    // AuthorizationHelper.GetLabel("Track_DurationString")
            lvsi.Text = empty;
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(294);    // AuthorizationHelper.GetLabel("ID3Tag_Bitrate")
            lvsi.Text = empty;
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(254);    // AuthorizationHelper.GetLabel("Track_DateCreated")
            // Short date and time joined by a dash; SetTags writes the same format, so the cell
            // looks the same before and after tags load.
            lvsi.Text = fi.CreationTime.ToShortDateString() + "-" + fi.CreationTime.ToShortTimeString();
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(268);    // AuthorizationHelper.GetLabel("Track_Folder")
            // pSearchPath must be set: String.Replace throws on a null or empty old value, and
            // since this method has no handler of its own the caller's catch receives it.
            lvsi.Text = fi.DirectoryName.Replace(this.pSearchPath, this.pSearchPathDisplayName);
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(184);    // AuthorizationHelper.GetLabel("Track_Path")
            // Every other member reads the file location from this sub-item's text, by name,
            // rather than from the row key.
            lvsi.Text = fi.FullName;
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(185);    // AuthorizationHelper.GetLabel("Track_FileSize")
            // Raw byte count as a decimal string; TotalSize, the burn list and the menu's size
            // total parse it back with Convert.
            lvsi.Text = fi.Length.ToString();
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(391);    // AuthorizationHelper.GetLabel("ID3Tag_DurationInSeconds")
            lvsi.Text = empty;
            lvi.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = AuthorizationHelper.GetLabel(471);    // AuthorizationHelper.GetLabel("Track_IsTagsLoaded")
            // Stored as the text False; SetTags writes True, which is how a row whose tags have
            // been filled in can be recognised.
            lvsi.Text = false.ToString();
            lvi.SubItems.Add(lvsi);

            return lvi;
        }

        /// <summary>
        /// Inserts a new item in the list.
        /// </summary>
        /// <param name="path">Full path of the file.</param>
        internal ListViewItem InsertNewTrack(string path)
        {
            // Wraps the path in a created-file record without tags, so the private overload reads
            // the tags from disk itself.
            try
            {
                FileSystemMonitor.CreatedFile createdFile = new FileSystemMonitor.CreatedFile();
                createdFile.FullPath = path;
                return this.InsertNewTrack(createdFile);
            }
            catch (Exception ex)
            {
                Logger.LogException("cfb48080-395c-4471-b37a-029ad9271b3d", ex);
            }

            return null;
        }

        internal void UpdateCurrentlyRecordedTrack(string key)
        {
            // Refreshes a row whose file is still being written by the recorder: size and duration
            // come from the file, while artist, album, genre and year keep their row values.
            try
            {
                // The string indexer of the item collection returns null for an unknown key, so a
                // row that has gone away is simply skipped.
                ListViewItem lvi = this.lvTracks.Items[key];
                if (lvi == null)
                {
                    return;
                }

                string path = lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text;
                if (!System.IO.File.Exists(path))
                {
                    return;
                }

                FileInfo fi = new FileInfo(path);
                // Unreadable tags leave the row untouched, including its size.
                Nullable<ID3Base.ID3Tags> tags = ID3Base.LoadFileTags(fi);
                if (!tags.HasValue)
                {
                    return;
                }

                string artistString = lvi.SubItems[AuthorizationHelper.GetLabel(388)].Text;    // AuthorizationHelper.GetLabel("ID3Tag_Artist")
                string albumString = lvi.SubItems[AuthorizationHelper.GetLabel(387)].Text;    // AuthorizationHelper.GetLabel("ID3Tag_Album")
                string genreString = lvi.SubItems[AuthorizationHelper.GetLabel(389)].Text;    // AuthorizationHelper.GetLabel("ID3Tag_Genre")
                string yearString = lvi.SubItems[AuthorizationHelper.GetLabel(390)].Text;    // AuthorizationHelper.GetLabel("ID3Tag_Year")
                string durationString = Helper.GetTimeStringFromSeconds(tags.Value.Duration);
                string bitrateString = tags.Value.Bitrate.ToString();
                string filesizeString = Helper.GetFileSizeString(fi.Length);

                long itemsize = System.Convert.ToInt64(lvi.SubItems[AuthorizationHelper.GetLabel(185)].Text);    // AuthorizationHelper.GetLabel("Track_FileSize")
                // Swaps the old size for the new one in the total, for example a row stored at
                // 1000 bytes whose file is now 1500 adds 500.
                this.TotalSize -= itemsize;
                this.TotalSize += fi.Length;
                lvi.SubItems[AuthorizationHelper.GetLabel(185)].Text = fi.Length.ToString();
                lvi.SubItems[AuthorizationHelper.GetLabel(186)].Text = filesizeString;
                lvi.SubItems[AuthorizationHelper.GetLabel(391)].Text = tags.Value.Duration.ToString();
                lvi.SubItems[AuthorizationHelper.GetLabel(433)].Text = durationString;

                lvi.ToolTipText = lvi.Text + Environment.NewLine +    // ListView item tip
                    AuthorizationHelper.GetLabel(388) + ": " + artistString + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_Artist") + ": "
                    AuthorizationHelper.GetLabel(387) + ": " + albumString + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_Album") + ": "
                    AuthorizationHelper.GetLabel(294) + ": " + bitrateString + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_Bitrate") + ": "
                    AuthorizationHelper.GetLabel(389) + ": " + genreString + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_Genre") + ": "
                    AuthorizationHelper.GetLabel(390) + ": " + yearString + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_Year") + ": "
                    AuthorizationHelper.GetLabel(391) + ": " + durationString + Environment.NewLine +    // AuthorizationHelper.GetLabel("ID3Tag_DurationInSeconds") + ": "
                    AuthorizationHelper.GetLabel(185) + ": " + filesizeString + Environment.NewLine +    // AuthorizationHelper.GetLabel("Track_FileSize") + ": "
                    AuthorizationHelper.GetLabel(29) + ": " + fi.CreationTime.ToLongDateString() + ", " + fi.CreationTime.ToShortTimeString() + Environment.NewLine +    // AuthorizationHelper.GetLabel("Date_Created") + ": "
                    AuthorizationHelper.GetLabel(268) + ": " + fi.DirectoryName;   // AuthorizationHelper.GetLabel("Track_Folder") + ": "

                this.UpdateTracksSummary();
            }
            catch (Exception ex)
            {
                Logger.LogException("bc6d47e8-bdb7-4b77-b0cd-faf335c67b07", ex);
            }
        }

        internal bool RenameTrackImpl(string lviName, string newItemName)
        {
            // Moves the file to its new name and updates the row and the playlist entry; the outer
            // finally turns monitor events back on for every exit, including a failed lookup or
            // move.
            try
            {
                try
                {
                    ListViewItem lvi = this.lvTracks.Items[lviName];
                    string originalName = lvi.Name;
                    FileInfo fi = new FileInfo(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);

                    // Turned off so the move below is not reported back as a rename batch for a
                    // row that is already updated here.
                    this.FileMonitor.pEnableRaisingEvents = false;

                    // The original extension is added when the new name lacks it, checked without
                    // regard to case: "song" with .mp3 becomes "song.mp3", while "Song.MP3" is
                    // kept as typed.
                    if (!newItemName.EndsWith(fi.Extension, StringComparison.CurrentCultureIgnoreCase))
                    {
                        newItemName = newItemName + fi.Extension;
                    }

                    string newName = fi.FullName.Replace(fi.Name, newItemName);
                    System.IO.File.Move(fi.FullName, newName);
                    FileInfo newfi = new FileInfo(newName);

                    // The playlist entry is renamed too so playback uses the new path; when no
                    // media comes back the row keeps its old media.
                    WMPLib.IWMPMedia media = this.pLocalPlaylist.RenameTrack(this.MM.pPlayerCtr.pWMP, lvi.GetTrackMedia(), newfi.FullName);
                    if (media != null)
                    {
                        lvi.SetTrackMedia(media);
                    }
                    lvi.Text = newfi.Name;
                    // The row key and sub-item 0 name take the new path, and ReplaceItem is given
                    // the old key so the list can find and rekey its entry.
                    lvi.Name = lvi.SubItems[0].Name = newfi.FullName;
                    lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text = newfi.FullName;    // AuthorizationHelper.GetLabel("Track_Path")
                    // Only the file-name part of the tooltip changes; the other tag lines stay as
                    // they were.
                    lvi.ToolTipText = lvi.ToolTipText.Replace(fi.Name, newfi.Name);
                    this.lvTracks.ReplaceItem(lvi, originalName);

                    return true;
                }
                catch (Exception ex)
                {
                    Logger.LogException("cb02596c-960a-4028-a09a-787bc53f090a", ex);
                }
            }
            finally
            {
                this.FileMonitor.pEnableRaisingEvents = true;
            }

            return false;
        }

        internal bool CanRenameTrack(string lviName, string newItemName, bool currentlyRecordedTrack)
        {
            // Runs the checks one at a time and stops at the first that fails, usually after
            // telling the user; a track being recorded skips the recorder and file-access checks.
            try
            {
                // Can rename if file is currently not in use
                ListViewItem lvi = this.lvTracks.Items[lviName];

                // A row whose file has vanished is removed from the list as well as refused.
                if (!System.IO.File.Exists(lvi.Name))
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(667), AuthorizationHelper.GetLabel(37), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.RemoveTracksFromLV(new System.Collections.Generic.List<ListViewItem> { lvi });
                    return false;
                }

                if (this.TagWritingInProgress(true) || (!currentlyRecordedTrack && this.MM.pSoundRecorderCtr.FileInUseBySoundRecorder(lvi.Name, true)))
                {
                    return false;
                }

                FileInfo fi = new FileInfo(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                if (this.MM.FileInUseByBurner(fi))
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(425), AuthorizationHelper.GetLabel(421), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                if (!newItemName.EndsWith(fi.Extension, StringComparison.CurrentCultureIgnoreCase))
                {
                    newItemName = newItemName + fi.Extension;
                }

                // The name is lowercased and stripped of its extension before validation, for
                // example "My Song.MP3" with extension .mp3 is checked as "my song".
                string newCheckName = newItemName.ToLower().Replace(fi.Extension.ToLower(), string.Empty);
                if (!Helper.ValidateNewTrackName(newCheckName))
                {
                    return false;
                }

                string newName = fi.FullName.Replace(fi.Name, newItemName);
                // An existing file at the target path refuses the rename rather than overwriting
                // it.
                if (File.Exists(newName))
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(70, Path.GetFileName(newName)), AuthorizationHelper.GetLabel(71), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                // The player is closed for this file before the access test, so a player that
                // holds the file open does not make the check fail.
                this.MM.pPlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.Local, fi);
                if (!currentlyRecordedTrack && !fi.CanAccess())
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(668), AuthorizationHelper.GetLabel(669), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("ee9d87d7-bb99-4698-be78-bc04016a966d", ex);
            }

            return false;
        }

        /// <summary>
        /// Deletes one row by its path key; an unknown key does nothing.
        /// </summary>
        internal void DeleteTrack(string key, bool permanently)
        {
            try
            {
                if (!this.lvTracks.Items.ContainsKey(key))
                {
                    return;
                }

                System.Collections.Generic.List<ListViewItem> itemsToRemove = new System.Collections.Generic.List<ListViewItem>();
                itemsToRemove.Add(this.lvTracks.Items[key]);
                this.DeleteTracks(itemsToRemove, permanently);
            }
            catch (Exception ex)
            {
                Logger.LogException("3bd87535-f99f-479d-a3f7-6b8dba563d13", ex);
            }
        }

        /// <summary>
        /// Removes the given rows first and then deletes or recycles their files, with monitor
        /// events off so the deletions do not come back as a batch.
        /// </summary>
        internal void DeleteTracks(System.Collections.Generic.List<ListViewItem> items, bool permanently)
        {
            try
            {
                try
                {
                    this.FileMonitor.pEnableRaisingEvents = false;
                    this.lvTracks.PrepareDelete();
                    System.Collections.Generic.List<FileInfo> filesToDelete = new System.Collections.Generic.List<FileInfo>();
                    System.Collections.Generic.List<ListViewItem> itemsToRemove = new System.Collections.Generic.List<ListViewItem>();
                    foreach (ListViewItem lvi in items)
                    {
                        FileInfo fi = new FileInfo(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                        // Closes the player for each file before anything is deleted, so an open
                        // media handle does not block the deletion.
                        this.MM.pPlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.Local, fi);
                        itemsToRemove.Add(lvi);
                        filesToDelete.Add(fi);
                    }

                    // Row removal also drops the playlist entries and subtracts their sizes from
                    // TotalSize before the files go.
                    this.RemoveTracksFromLV(itemsToRemove);
                    foreach (FileInfo fi in filesToDelete)
                    {
                        // The same flag that chose the question's wording picks permanent deletion
                        // or the recycle bin.
                        if (permanently)
                        {
                            fi.DeleteFile();
                        }
                        else
                        {
                            fi.DeleteFileToRecycleBin();
                        }
                    }

                    this.lvTracks.Finish();
                }
                catch (Exception ex)
                {
                    Logger.LogException("46ffa224-b070-4aa3-95a5-168f126a998d", ex);
                }
            }
            finally
            {
                // Events come back on and the list is finished even when a delete threw part way
                // through.
                this.FileMonitor.pEnableRaisingEvents = true;
                this.lvTracks.Finish();
            }
        }

        /// <summary>
        /// Rebuilds TotalSize from the raw size sub-item of every row; a row with non-numeric size
        /// text stops the sum and the error is logged.
        /// </summary>
        internal void ReCalculateTotalSize()
        {
            try
            {
                this.TotalSize = 0;
                foreach (ListViewItem lvi in this.lvTracks.Items)
                {
                    this.TotalSize += System.Convert.ToInt64(lvi.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                }

                this.UpdateTracksSummary();
            }
            catch (Exception ex)
            {
                Logger.LogException("e55197e3-d5c9-41d5-9c90-0e1e52d57705", ex);
            }
        }
        
        /// <summary>
        /// Label, row count, label, readable total size; the count is taken from the list's items
        /// at the moment of the call.
        /// </summary>
        internal string pTracksSummary
        {
            get
            {
                return AuthorizationHelper.GetLabel(371) + this.lvTracks.Items.Count.ToString() + AuthorizationHelper.GetLabel(372) + Helper.GetFileSizeString(this.TotalSize);
            }
        }

        private void InitTracksList()
        {
            // Adds ten columns in the same order as sub-items 0 to 9 made by CreateLVI; the size
            // and duration columns carry the raw-value labels but display the readable strings.
            try
            {
                this.lvTracks.View = View.Details;
                this.lvTracks.LabelEdit = false;
                this.lvTracks.CheckBoxes = false;
                this.lvTracks.FullRowSelect = true;
                this.lvTracks.Sorting = SortOrder.Ascending;
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(253), 253, HorizontalAlignment.Left);
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(387), 100, HorizontalAlignment.Left);   // AuthorizationHelper.GetLabel("ID3Tag_Album")
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(388), 100, HorizontalAlignment.Left);    // AuthorizationHelper.GetLabel("ID3Tag_Artist")
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(389), 70, HorizontalAlignment.Center);    // AuthorizationHelper.GetLabel("ID3Tag_Genre")
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(390), 70, HorizontalAlignment.Center);    // AuthorizationHelper.GetLabel("ID3Tag_Year")
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(185), 70, HorizontalAlignment.Center);    // AuthorizationHelper.GetLabel("Track_FileSize")
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(391), 70, HorizontalAlignment.Center);    // AuthorizationHelper.GetLabel("ID3Tag_DurationInSeconds")
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(294), 60, HorizontalAlignment.Center);    // AuthorizationHelper.GetLabel("ID3Tag_Bitrate")
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(254), 120, HorizontalAlignment.Center);    // AuthorizationHelper.GetLabel("Track_DateCreated")
                this.lvTracks.Columns.Add(AuthorizationHelper.GetLabel(268), 340, HorizontalAlignment.Left);     // AuthorizationHelper.GetLabel("Track_Folder")
                this.lvTracks.SearchStatusChanged += this.lvTracks_SearchStatusChanged;

                // Only the name column and the next three tag columns take part in the list's
                // search filter.
                this.lvTracks.pSearchableColumnsIndexes = new System.Collections.Generic.List<int> { 0, 1, 2, 3 }; 
                this.lvTracks.Initialize();
            }
            catch (Exception ex)
            {
                Logger.LogException("b249e29f-4c91-42bf-af5e-131472fa7ce8", ex);
            }
        }

        private void ProcessContextMenuEvent(System.Object sender)
        {
            // Dispatches a menu click on its text: some entries are compared without case, delete
            // and split exactly, burn by a contained word since its text carries a count and size,
            // and iPod entries by their parent menu's name.
            try
            {
                MenuItem senderItem = (MenuItem)sender;    // Selected menu item
                int selectedItemCount = this.lvTracks.SelectedItems.Count;
                // Only the first selected row feeds locate, play and the single-row properties
                // form.
                ListViewItem lvi = selectedItemCount > 0 ? this.lvTracks.SelectedItems[0] : null;

                FileInfo fi = lvi != null ? new FileInfo(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text) : null;
                string newName = fi != null ? Path.GetFileNameWithoutExtension(fi.FullName) : string.Empty;

                // Locate is only put on the menu when exactly one row is selected, so a file is
                // always present here.
                if (senderItem.Text.ToLower() == AuthorizationHelper.GetLabel(414).ToLower())    // AuthorizationHelper.GetLabel("locate")
                {
                    //[locate]
                    Helper.LocateOnDisk(fi.FullName);
                }
                else if (senderItem.Text.ToLower() == AuthorizationHelper.GetLabel(156).ToLower())    // AuthorizationHelper.GetLabel("play")
                {
                    //[play]
                    if ((object)this.MM.pControlSelectedForEdit == (object)this.lvTracks)
                    {
                        // Plays only when the list was the control last clicked, which
                        // lvTracks_MouseClick records before the menu opens.
                        this.lvTracks_DoubleClick(lvTracks, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                    }
                }
                else if (senderItem.Text.ToLower() == AuthorizationHelper.GetLabel(57).ToLower())    // AuthorizationHelper.GetLabel("find_duplicates")
                {
                    //[find duplicates]
                    if (!this.pIncludeSubfolders)
                    {
                        // Duplicates are looked for across subfolders, so the search is refused
                        // for a single-folder list.
                        CustomMessageBox.Show(AuthorizationHelper.GetLabel(350), AuthorizationHelper.GetLabel(349), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    if (this.lvTracks.FindDuplicates(AuthorizationHelper.GetMessage(96, this.pSearchPath)))
                    {
                        if (this.FindDuplicatesStatusChanged != null)
                        {
                            this.FindDuplicatesStatusChanged(this, true);
                        }
                    }
                }
                else
                {
                    // The remaining actions change the files or hand them on, so any running tag
                    // write or any selected file held by the recorder refuses them all.
                    if (this.TagWritingInProgress(true) || this.SelectedTracksInUseBySoundRecorder(true))
                    {
                        return;
                    }

                    if (senderItem.Text.ToLower() == AuthorizationHelper.GetLabel(172).ToLower())    // AuthorizationHelper.GetLabel("properties")
                    {
                        //[properties]
                        ID3Base.ID3Tags tags = new ID3Base.ID3Tags();
                        PCTrackPropertiesForm tagsForm;
                        // With one row the form also gets the current file name and file, so it
                        // can offer a rename; with several rows it gets neither.
                        if (this.lvTracks.SelectedItems.Count == 1)
                        {
                            tagsForm = new PCTrackPropertiesForm(this.MM, this.lvTracks.SelectedItems.Count, newName);
                            tagsForm.pOriginalFI = fi;
                        }
                        else
                        {
                            tagsForm = new PCTrackPropertiesForm(this.MM, this.lvTracks.SelectedItems.Count, string.Empty);
                        }

                        if (this.lvTracks.SelectedItems.Count == 1)
                        {
                            tags.Artist = lvi.SubItems[AuthorizationHelper.GetLabel(388)].Text;    // AuthorizationHelper.GetLabel("ID3Tag_Artist")
                            tags.Album = lvi.SubItems[AuthorizationHelper.GetLabel(387)].Text;    // AuthorizationHelper.GetLabel("ID3Tag_Album")
                            tags.Genre = lvi.SubItems[AuthorizationHelper.GetLabel(389)].Text;    // AuthorizationHelper.GetLabel("ID3Tag_Genre")
                            string yy = lvi.SubItems[AuthorizationHelper.GetLabel(390)].Text;    // AuthorizationHelper.GetLabel("ID3Tag_Year")
                            if (!string.IsNullOrEmpty(yy))
                            {
                                // The year cell is parsed with Convert.ToInt16; text that is not a
                                // number throws and the outer catch logs it.
                                tags.Year = System.Convert.ToInt16(yy);
                            }

                            tagsForm.pTags = tags;
                        }

                        if (tagsForm.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }

                        // A rename runs before the tags are written; after a rename the tag step
                        // still needs tags from the form.
                        if (!tagsForm.pItemNameChanged)
                        {
                            if (!tagsForm.pTags.HasValue)
                            {
                                return;
                            }
                        }
                        else
                        {
                            //for single item selection scenario we rename also
                            this.RenameTrack(lvi, tagsForm.pNewItemName);
                        }

                        if (!tagsForm.pTags.HasValue)
                        {
                            return;
                        }

                        tags = tagsForm.pTags.Value;

                        // Every selected file gets the same tags from the form, each closed in the
                        // player first.
                        System.Collections.Generic.Dictionary<FileInfo, ID3Base.TagInfo> tagInfos = new System.Collections.Generic.Dictionary<FileInfo, ID3Base.TagInfo>();
                        foreach (ListViewItem lviOut in this.lvTracks.SelectedItems)
                        {
                            FileInfo fiOut = new FileInfo(lviOut.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                            this.MM.pPlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.Local, fiOut);

                            tagInfos[fiOut] = new ID3Base.TagInfo
                            {
                                LVI = lviOut,
                                Tags = tags,
                                FI = fiOut
                            };

                            // Told to skip each file so the monitor ignores the change the writer
                            // is about to make.
                            this.FileMonitor.AddFileToSkip(fiOut.FullName);
                        }

                        this.StartWritingTags(tagInfos);
                    }
                    else if (senderItem.Text == AuthorizationHelper.GetLabel(163))    // AuthorizationHelper.GetLabel("delete")
                    {
                        //[delete]
                        this.DeleteSelectedTracks(false);
                    }
                    else if (senderItem.Text == AuthorizationHelper.GetLabel(151))    // AuthorizationHelper.GetLabel("mp3_split")
                    {
                        //[mp3_split]
                        if (selectedItemCount == 1)
                        {
                            // With one selected row a non-mp3 file is refused at once; with
                            // several, only the mp3 files are passed on below.
                            string filetypeOut = Path.GetExtension(this.lvTracks.SelectedItems[0].Name);
                            if (!filetypeOut.Equals(".mp3", StringComparison.CurrentCultureIgnoreCase))
                            {
                                CustomMessageBox.Show(AuthorizationHelper.GetLabel(101), AuthorizationHelper.GetLabel(154), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                return;
                            }
                        }

                        bool mp3Valid = false;
                        foreach (ListViewItem lviOut in this.lvTracks.SelectedItems)
                        {
                            if (Path.GetExtension(lviOut.Name).Equals(".mp3", StringComparison.CurrentCultureIgnoreCase))
                            {
                                this.MM.pSplitTracksCtrl.AddTrack(this, lviOut);
                                mp3Valid = true;
                            }
                        }

                        // Nothing is sent to the split tab unless at least one mp3 file was added.
                        if (!mp3Valid)
                        {
                            CustomMessageBox.Show(AuthorizationHelper.GetLabel(101), AuthorizationHelper.GetLabel(154), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                        this.MM.DisplaySplitTab(true);
                        this.MM.pMainTab.SelectedTab = this.MM.pTabSplit;
                    }
                    else if (senderItem.Text.ToLower().Contains(AuthorizationHelper.GetLabel(157).ToLower()))    // AuthorizationHelper.GetLabel("burn")
                    {
                        //[burn]
                        if (this.MM.pBurnCtr.pBurnInProgress)
                        {
                            // A burn already running refuses new files.
                            CustomMessageBox.Show(AuthorizationHelper.GetLabel(159), AuthorizationHelper.GetLabel(160), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }

                        System.Collections.Generic.List<BurnCtrl.BurnLVI> burnItemsToAdd = new System.Collections.Generic.List<BurnCtrl.BurnLVI>();
                        System.Collections.Generic.Dictionary<FileInfo, ID3Base.TagInfo> tagInfos = new System.Collections.Generic.Dictionary<FileInfo, ID3Base.TagInfo>();
                        foreach (ListViewItem lviOut in this.lvTracks.SelectedItems)
                        {
                            // While tags are still being read, any selected row not yet loaded
                            // stops the burn with a message.
                            if (this.pTagsReadingInProgress && !lviOut.IsTagsLoaded())
                            {
                                CustomMessageBox.Show(AuthorizationHelper.GetLabel(444), AuthorizationHelper.GetLabel(445), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                return;
                            }

                            // Tag reading has not reached this item.
                            if (!lviOut.IsTagsLoaded())
                            {
                                FileInfo fiOut = new FileInfo(lviOut.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                                tagInfos[fiOut] = new ID3Base.TagInfo
                                    {
                                        LVI = lviOut,
                                        FI = fiOut
                                    };
                            }
                            else
                            {
                                if (tagInfos.Keys.Count == 0)
                                {
                                    BurnCtrl.BurnLVI bLVI = this.ConstructBurnLVI(lviOut);
                                    burnItemsToAdd.Add(bLVI);
                                }
                            }
                        }

                        // When any row lacked tags, nothing is burned: those rows are read now and
                        // the user repeats the action.
                        if (tagInfos.Keys.Count > 0)
                        {
                            CustomMessageBox.Show(AuthorizationHelper.GetLabel(444), AuthorizationHelper.GetLabel(445), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            this.StartReadingTags(tagInfos);
                            return;
                        }

                        // The burner can refuse the files, in which case the burn tab is not
                        // shown.
                        if (!this.MM.pBurnCtr.AddFiles(burnItemsToAdd, true))
                        {
                            return;
                        }

                        this.MM.DisplayBurnTab(true);
                        this.MM.pBurnCtr.AddFilesComplete();
                    }
                    else if (senderItem.Parent.Name.ToLower() == AuthorizationHelper.GetLabel(179).ToLower())    // AuthorizationHelper.GetLabel("add_to_ipod")
                    {
                        //[add_to_ipod]
                        bool releaseIFAUI = false;
                        try
                        {
                            if (!this.MM.IPodWritable(true))
                            {
                                return;
                            }

                            if (IPodHelper.ObtainIPodAccessWithBlockingMessage(IPodHelper.AccessType.IPodUI))
                            {
                                releaseIFAUI = true;
                            }
                            else
                            {
                                return;
                            }

                            // The clicked entry's Name is either a real playlist name or the
                            // create-new label set as its Name when the menu was built.
                            string plistNameOut = senderItem.Name;
                            bool callAddTracksFormOut = false;
                            bool createNewIPodPlaylist = false;

                            // The meaning of plistNameOut here can be either a playlist name or the string "AuthorizationHelper.GetLabel("add_to_ipod_to_new_playlist")" which simply mean tracks to be added directly to iPod without new list.

                            // Check if user wishes to add the the tracks to a new iPod playlist and prompt user.
                            if (plistNameOut.ToLower() == AuthorizationHelper.GetLabel(168).ToLower())   // AuthorizationHelper.GetLabel("add_to_ipod_to_new_playlist")
                            {
                                // The name the user types is read back through MM.NewName once the
                                // prompt returns OK.
                                PromptForm pf = new PromptForm(this.MM, AuthorizationHelper.GetLabel(169), AuthorizationHelper.GetLabel(170), string.Empty, Resources.CreatePlaylist);    // AuthorizationHelper.GetLabel("create_new_playlist"), AuthorizationHelper.GetLabel("PromptFormInfo_NewPlaylist")
                                if (pf.ShowDialog() == DialogResult.OK)
                                {
                                    // Check if user supplied plist name exists
                                    if (IPodHelper.Playlists.ContainsKey(this.MM.NewName))
                                    {
                                        CustomMessageBox.Show(AuthorizationHelper.GetLabel(68), AuthorizationHelper.GetLabel(69), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);    // AuthorizationHelper.GetLabel("operation_denied"), AuthorizationHelper.GetLabel("plistname_occupied")
                                        return;
                                    }

                                    createNewIPodPlaylist = true;

                                    callAddTracksFormOut = true;
                                    plistNameOut = this.MM.NewName;
                                }
                            }
                            else
                            {
                                // An existing playlist needs no prompt, so the tracks go straight
                                // to the add form.
                                callAddTracksFormOut = true;
                            }

                            // Prepair the selected tracks to be sent to AddTrackForm
                            if (callAddTracksFormOut)
                            {
                                bool isInvalidTrackType = false;
                                // Starts true whenever rows are selected and turns false at the
                                // first file that passes the iPod file-type check.
                                bool noValidSelection = (this.lvTracks.SelectedItems.Count > 0);
                                System.Collections.Generic.List<FileInfo> filesOut = new System.Collections.Generic.List<FileInfo>();

                                foreach (ListViewItem lviOut in this.lvTracks.SelectedItems)
                                {
                                    
                                    if (Helper.IsValidIPodFile(lviOut.SubItems[AuthorizationHelper.GetLabel(184)].Text))    // AuthorizationHelper.GetLabel("Track_Path")
                                    {
                                        filesOut.Add(new FileInfo(lviOut.SubItems[AuthorizationHelper.GetLabel(184)].Text));
                                        noValidSelection = false;
                                    }
                                    else
                                    {
                                        isInvalidTrackType = true;
                                    }
                                }

                                // When no selected file is valid, only the message is shown and
                                // nothing is added.
                                if (noValidSelection)
                                {
                                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(181, Helper.IPodFileTypes), AuthorizationHelper.GetLabel(182), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                }
                                else
                                {
                                    if (isInvalidTrackType)
                                    {
                                        // Some files were skipped; the user is told, and the valid
                                        // ones still go ahead.
                                        CustomMessageBox.Show(AuthorizationHelper.GetMessage(183, Helper.IPodFileTypes), AuthorizationHelper.GetLabel(182), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    }

                                    if (createNewIPodPlaylist)
                                    {
                                        // The new playlist is created only here, once at least one
                                        // valid file is known.
                                        this.MM.CreateIPodTLV(this.MM.NewName);
                                    }

                                    // The add form is shown modally, and the control repaints
                                    // after it closes.
                                    AddTracksForm atf = new AddTracksForm(plistNameOut, this.MM);
                                    atf.pFilesToAdd = filesOut;
                                    atf.PromptForFiles();
                                    atf.ShowDialog();
                                    this.Refresh();
                                }
                            }
                        }
                        finally
                        {
                            // Releases the iPod UI access on every exit, including the early
                            // returns above.
                            if (releaseIFAUI)
                            {
                                IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.IPodUI);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("cf9757aa-f4e2-4842-8368-81656c40592d", ex);
            }
        }

        /// <summary>
        /// Tells the host a search is starting, then puts the list into search mode, drops any
        /// filter and empties it.
        /// </summary>
        private void SetUpUIForFileSearch()
        {
            try
            {
                // Notify host control
                if (this.FileSearchStarted != null)
                {
                    this.FileSearchStarted(this);
                }

                this.lvTracks.PrepareSearch();
                this.lvTracks.RemoveFilter();
                this.lvTracks.ClearItems();
            }
            catch (Exception ex)
            {
                Logger.LogException("e1e6cf5b-8481-4dcd-aed1-f17fd7725e16", ex);
            }
        }
        
        /// <summary>
        /// Starts a background thread to load ID3 tags for file.
        /// </summary>
        /// <param name="tagInfos">Track whose tags need to be loaded.</param>
        private void StartReadingTags(System.Collections.Generic.Dictionary<FileInfo, ID3Base.TagInfo> tagInfos)
        {
            // Any running job is stopped first so only one processor ever feeds the list, then a
            // reader starts with the progress label at 0.
            try
            {
                this.StopTagsProcessing();
                this.lblWriteTagsProgress.Text = AuthorizationHelper.GetMessage(398, "0");
                this.StartTagsProcessing(new ID3TagsReader(), tagInfos);
            }
            catch (Exception ex)
            {
                Logger.LogException("98de1eea-3c3a-4f41-8afb-cc26c2089f56", ex);
            }
        }

        private void StartWritingTags(System.Collections.Generic.Dictionary<FileInfo, ID3Base.TagInfo> tagInfos)
        {
            // Stops any read or write first, then starts a writer with the writing message at 0.
            try
            {
                this.StopTagsProcessing();
                this.lblWriteTagsProgress.Text = AuthorizationHelper.GetMessage(396, "0");
                this.StartTagsProcessing(new ID3TagsWriter(), tagInfos);
            }
            catch (Exception ex)
            {
                Logger.LogException("fe8ad830-4114-454f-875a-bbfd1e09fd3c", ex);
            }
        }

        private void StartTagsProcessing(ID3Base tagsProcessor, System.Collections.Generic.Dictionary<FileInfo, ID3Base.TagInfo> tagInfos)    // [Explorer]
        {
            // The new processor replaces the old one before its handlers are attached;
            // StopTagsProcessing detaches them from whichever processor is current.
            try
            {
                this.TagsProcessor = tagsProcessor;
                this.TagsProcessor.SetFiles(tagInfos);
                this.TagsProcessor.ProgressChanged += TagsProcessor_ProgressChanged;
                this.TagsProcessor.RunWorkerCompleted += TagsProcessor_RunWorkerCompleted;
                this.TagsProcessor.RunWorkerAsync();

                // Requests the progress area and applies it now; UpdateProgressBarState may defer
                // that when the window is minimized or the list has no height.
                this.NeededProgressBarState = ProgressBarState.Shown;
                this.UpdateProgressBarState();
            }
            catch (Exception ex)
            {
                Logger.LogException("dbb6f539-61f6-4f0b-b1ca-025c93841f6c", ex);
            }
        }

        private void StopTagsProcessing()    // [Explorer]
        {
            // Handlers are detached before cancelling so a late progress or completion event
            // cannot touch the list; safe to call with no job running, since the processor object
            // always exists.
            try
            {
                this.TagsProcessor.ProgressChanged -= TagsProcessor_ProgressChanged;
                this.TagsProcessor.RunWorkerCompleted -= TagsProcessor_RunWorkerCompleted;
                this.TagsProcessor.CancelAsync();

                this.NeededProgressBarState = ProgressBarState.Hidden;
                this.UpdateProgressBarState();
            }
            catch (Exception ex)
            {
                Logger.LogException("46fffc91-1160-4f12-b55e-5c6e1dcc012b", ex);
            }
        }

        /// <summary>
        /// Sets the ID3 tag properties of the listviewitem; also updates the listview's columns.
        /// </summary>
        /// <param name="lvi">item to set tag information for</param>
        /// <param name="tags">a ID3Base.ID3Tags structure which contains tags loaded in memory</param>
        /// <param name="fi">the related FileInfo</param>
        private void SetTags(System.Windows.Forms.ListViewItem lvi, ID3Base.ID3Tags tags, FileInfo fi)
        {
            // Copies loaded tags and file facts into every named sub-item of the row, marks it
            // loaded and rebuilds its tooltip.
            try
            {
                string artistString = tags.Artist;
                string albumString = tags.Album;
                string genreString = tags.Genre;
                string durationString = Helper.GetTimeStringFromSeconds(tags.Duration);
                string bitrateString = tags.Bitrate.ToString();

                // A missing or zero year shows as an empty cell rather than 0.
                string yearString = string.Empty;
                if (tags.Year != null && tags.Year != 0)
                {
                    yearString = tags.Year.Value.ToString();
                }

                string filesizeString = Helper.GetFileSizeString(fi.Length);

                lvi.SubItems[AuthorizationHelper.GetLabel(254)].Text = fi.CreationTime.ToShortDateString() + "-" + fi.CreationTime.ToShortTimeString();    // AuthorizationHelper.GetLabel("Track_DateCreated")
                // Uses the searcher's copy of the root; SetSearchPath keeps it equal to
                // pSearchPath.
                lvi.SubItems[AuthorizationHelper.GetLabel(268)].Text = fi.DirectoryName.Replace(this.FileSearcher.pSearchPath, this.pSearchPathDisplayName);    // AuthorizationHelper.GetLabel("Track_Folder")
                lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text = fi.FullName;    // AuthorizationHelper.GetLabel("Track_Path")
                lvi.SubItems[AuthorizationHelper.GetLabel(185)].Text = fi.Length.ToString();    // AuthorizationHelper.GetLabel("Track_FileSize")
                lvi.SubItems[AuthorizationHelper.GetLabel(186)].Text = filesizeString;    // AuthorizationHelper.GetLabel("Track_FileSizeString")
                lvi.SubItems[AuthorizationHelper.GetLabel(391)].Text = tags.Duration.ToString();    // AuthorizationHelper.GetLabel("ID3Tag_DurationInSeconds")
                lvi.SubItems[AuthorizationHelper.GetLabel(433)].Text = durationString;    // AuthorizationHelper.GetLabel("Track_DurationString")
                lvi.SubItems[AuthorizationHelper.GetLabel(388)].Text = artistString;    // AuthorizationHelper.GetLabel("ID3Tag_Artist")
                lvi.SubItems[AuthorizationHelper.GetLabel(387)].Text = albumString;    // AuthorizationHelper.GetLabel("ID3Tag_Album")
                lvi.SubItems[AuthorizationHelper.GetLabel(294)].Text = bitrateString;    // AuthorizationHelper.GetLabel("ID3Tag_Bitrate")
                lvi.SubItems[AuthorizationHelper.GetLabel(389)].Text = genreString;    // AuthorizationHelper.GetLabel("ID3Tag_Genre")
                lvi.SubItems[AuthorizationHelper.GetLabel(390)].Text = yearString;    // AuthorizationHelper.GetLabel("ID3Tag_Year")
                lvi.SubItems[AuthorizationHelper.GetLabel(471)].Text = true.ToString();    // AuthorizationHelper.GetLabel("Track_IsTagsLoaded")

                lvi.ToolTipText =
                    fi.Name + Environment.NewLine +
                    AuthorizationHelper.GetLabel(388) + ": " + artistString + Environment.NewLine +
                    AuthorizationHelper.GetLabel(387) + ": " + albumString + Environment.NewLine +
                    AuthorizationHelper.GetLabel(294) + ": " + bitrateString + Environment.NewLine +
                    AuthorizationHelper.GetLabel(389) + ": " + genreString + Environment.NewLine +
                    AuthorizationHelper.GetLabel(390) + ": " + yearString + Environment.NewLine +
                    AuthorizationHelper.GetLabel(391) + ": " + durationString + Environment.NewLine +
                    AuthorizationHelper.GetLabel(185) + ": " + filesizeString + Environment.NewLine +
                    AuthorizationHelper.GetLabel(29) + ": " + fi.CreationTime.ToLongDateString() + ", " + fi.CreationTime.ToShortTimeString() + Environment.NewLine +    // AuthorizationHelper.GetLabel("Date_Created")
                    AuthorizationHelper.GetLabel(268) + ": " + fi.DirectoryName;   // AuthorizationHelper.GetLabel("Track_Folder")
            }
            catch (Exception ex)
            {
                Logger.LogException("9a256b94-e60c-445e-95ec-ef00855073b5", ex);
            }
        }

        private BurnCtrl.BurnLVI ConstructBurnLVI(ListViewItem lvi)
        {
            // Builds the burn entry from the row's path, raw size, size string, tooltip and
            // duration; parse errors are not caught here and reach the menu handler's catch.
            BurnCtrl.BurnLVI retVal = new BurnCtrl.BurnLVI();
            retVal.TrackName = Path.GetFileName(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);                      // AuthorizationHelper.GetLabel("Track_Path")
            retVal.FilePath = lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text;                                         // AuthorizationHelper.GetLabel("Track_Path")
            retVal.FileSize = System.Convert.ToInt64(lvi.SubItems[AuthorizationHelper.GetLabel(185)].Text);                // AuthorizationHelper.GetLabel("Track_FileSize")
            retVal.SizeString = lvi.SubItems[AuthorizationHelper.GetLabel(186)].Text;                                       // AuthorizationHelper.GetLabel("Track_FileSizeString")
            retVal.iPodTrackId = null;
            retVal.ToolTip = lvi.ToolTipText;
            string tempDuration = lvi.SubItems[AuthorizationHelper.GetLabel(391)].Text;                                       // AuthorizationHelper.GetLabel("ID3Tag_DurationInSeconds")
            // A row whose duration is still empty counts as 0 seconds.
            if (string.IsNullOrEmpty(tempDuration))
            {
                retVal.Duration = 0;
            }
            else
            {
                retVal.Duration = System.Convert.ToUInt32(lvi.SubItems[AuthorizationHelper.GetLabel(391)].Text);           // AuthorizationHelper.GetLabel("ID3Tag_DurationInSeconds")
            }

            return retVal;
        }

        /// <summary>
        /// Attempts to remove items (TStatus.Deleted) from the LV without peforming a search.
        /// If performSearch is set to true, a call to Search() must be made.
        /// </summary>
        private void ProcessDeletedItems(System.Collections.Generic.List<string> deletedItems, out bool performSearch)
        {
            // Reports false unless a threshold below trips; an exception also leaves it false
            // after logging.
            performSearch = false;
            try
            {
                // An empty list has nothing to remove.
                if (this.lvTracks.pItemsCount == 0)
                {
                    return;
                }

                // We don't want to delete a ton of items one by one, if that's the case, easier to do a full update
                // which is much faster than foreach -> ListView.Items.ContainKey
                uint allProctedValue = 100;
                // With every event kind monitored the limits are 100 entries and a third of the
                // rows; otherwise 200 entries and half the rows.
                int totalCountProtectedFactor = 3;
                if ((this.pMonitoredFileSystemEvents & FileSystemEvents.All) != FileSystemEvents.All)
                {
                    totalCountProtectedFactor = 2;
                    allProctedValue = allProctedValue * 2;
                }

                // Both limits must be passed: with 900 rows and all kinds monitored, 350 deletions
                // exceed 100 and 300 and ask for a reload, while 250 deletions are removed one by
                // one.
                if (deletedItems.Count > allProctedValue && deletedItems.Count > (this.lvTracks.pItemsCount / totalCountProtectedFactor))
                {
                    performSearch = true;
                    return;
                }

                // Can't modify the ListView collection inside the loop so have to create 
                // a temp list hold the one to be removed.
                System.Collections.Generic.List<ListViewItem> itemsToRemove = new System.Collections.Generic.List<ListViewItem>();

                // track names which need to be searched by their name.
                System.Collections.Generic.List<string> searchNames = new System.Collections.Generic.List<string>();

                // NOTE: Have to use a foreach here, calling Items.ContainsKey(somestring) will crash in .NET 2.0 if the string key
                // isn't exactly the same as what it can compare.  ie: parent "ANOTHER FOLDER" with child "ANOTHER FOLDER\Anotherfolder" if you try to
                // call items.ContainsKey("ANOTHER FOLDER\Anotherfolder")  Crash.
                ListViewItem lvi;
                foreach (string item in deletedItems)
                {
                    // Rows are matched by their lowercased path; a deleted path with no exact row,
                    // such as a folder, is kept for the broader search below.
                    lvi = this.lvTracks.GetItemByName(item.ToLower());
                    if (lvi == null)
                    {
                        searchNames.Add(item.ToLower());
                    }
                    else
                    {
                        // Double check that the file really is deleted
                        if (!System.IO.File.Exists(item))
                        {
                            itemsToRemove.Add(lvi);
                        }
                    }
                }

                // Too many unmatched paths ask for a reload instead of many broad searches.
                if (searchNames.Count > allProctedValue)
                {
                    performSearch = true;
                    return;
                }

                System.Collections.Generic.List<ListViewItem> items;
                foreach (string searchItem in searchNames)
                {
                    // Fetches the rows ExListView matches against that path, so a deleted folder
                    // can reach every track beneath it.
                    items = this.lvTracks.GetItemsByNameLikeSearch(searchItem);
                    foreach (ListViewItem itemOut in items)
                    {
                        // A row matched by more than one path is queued only once.
                        if (!itemsToRemove.Contains(itemOut))
                        {
                            // Double check that the file really is deleted
                            if (!System.IO.File.Exists(itemOut.Name))
                            {
                                itemsToRemove.Add(itemOut);
                            }
                        }
                    }
                }

                // from allCounts to at least 2 times of that
                if (itemsToRemove.Count > allProctedValue && itemsToRemove.Count > (this.lvTracks.pItemsCount / totalCountProtectedFactor))
                {
                    performSearch = true;
                    return;
                }

                this.RemoveTracksFromLV(itemsToRemove);
            }
            catch (Exception ex)
            {
                Logger.LogException("fc4f1de4-e405-4f8e-8a6e-20d5087c7f40", ex);
            }
        }

        /// <summary>
        /// Removes each row from the view and the playlist and subtracts its size; the summary is
        /// sent once at the end and layout resumes in the finally.
        /// </summary>
        private void RemoveTracksFromLV(System.Collections.Generic.List<ListViewItem> itemsToRemove)
        {
            try
            {
                try
                {
                    if (itemsToRemove.Count == 0)
                    {
                        return;
                    }

                    this.lvTracks.SuspendLayout();
                    ApplicationEventProcessor appEventProc = new ApplicationEventProcessor();
                    foreach (ListViewItem lvi in itemsToRemove)
                    {
                        this.lvTracks.RemoveItem(lvi);
                        this.pLocalPlaylist.RemoveTrack(lvi.GetTrackMedia());
                        this.TotalSize -= System.Convert.ToInt64(lvi.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                        // Lets the UI handle pending messages between rows, so a long removal does
                        // not freeze the window.
                        appEventProc.DoEvents(this.MM.pPlayerCtr.pWMP);
                    }
                    this.UpdateTracksSummary();
                }
                catch (Exception ex)
                {
                    Logger.LogException("6f0003ed-09a9-40c3-be01-27d98e8a6fc4", ex);
                }
            }
            finally
            {
                this.lvTracks.ResumeLayout();
            }
        }

        /// <summary>
        /// Updates the list properties for changed files.  This does not do any type of search.
        /// </summary>
        private void ProcessChangedFiles(System.Collections.Generic.List<FileSystemMonitor.ChangedFile> changedFiles)
        {
            // Applies each changed file to its row in arrival order, handling pending UI messages
            // between files.
            try
            {
                ApplicationEventProcessor appEvent = new ApplicationEventProcessor();
                foreach (FileSystemMonitor.ChangedFile file in changedFiles)
                {
                    this.UpdateTrackProperties(file);
                    appEvent.DoEvents(this.MM.pPlayerCtr.pWMP);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("1692d9a6-139a-4f56-8c2f-e7864b6d2a6b", ex);
            }
        }

        /// <summary>
        /// Inserts any new items.  No file search is needed.
        /// </summary>
        private void ProcessCreatedFiles(System.Collections.Generic.List<FileSystemMonitor.CreatedFile> createdFiles)
        {
            // Inserts each created file and then applies customization and sends the summary once,
            // rather than after every insert.
            try
            {
                if (createdFiles.Count == 0)
                {
                    return;
                }

                ApplicationEventProcessor appEvent = new ApplicationEventProcessor();
                foreach (FileSystemMonitor.CreatedFile createdFile in createdFiles)
                {
                    this.InsertNewTrack(createdFile);
                    appEvent.DoEvents(this.MM.pPlayerCtr.pWMP);
                }

                this.lvTracks.ApplyCustomization();
                this.UpdateTracksSummary();
            }
            catch (Exception ex)
            {
                Logger.LogException("3caad425-882e-4e21-bead-db38022b3ddc", ex);
            }
        }
        
        /// <summary>
        /// Updates the list properties for renamed files.  This does not do any type of search.
        /// </summary>
        private void ProcessRenamedFiles(System.Collections.Generic.List<FileSystemMonitor.RenamedFile> renamedFiles)
        {
            // Applies each rename to its row in arrival order, handling pending UI messages
            // between files.
            try
            {
                ApplicationEventProcessor appEvent = new ApplicationEventProcessor();
                foreach (FileSystemMonitor.RenamedFile file in renamedFiles)
                {
                    this.UpdateTrackProperties(file);
                    appEvent.DoEvents(this.MM.pPlayerCtr.pWMP);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("344b376f-66f8-4261-96f6-a66f68cbf302", ex);
            }
        }

        private void UpdateTrackProperties(FileSystemMonitor.ChangedFile changedFile)
        {
            // Refreshes a row from a changed file's tags; a changed file with no row is inserted
            // as new, except in the control whose pID is
            // KeyConstants.RecentlyRecordedTracksCtrlID, where it is ignored.
            try
            {
                string fullpath = changedFile.FullPath.ToLower();

                ListViewItem lvi = this.lvTracks.GetItemByName(fullpath);
                if (lvi == null)
                {
                    if (this.pID == KeyConstants.RecentlyRecordedTracksCtrlID)
                    {
                        return;
                    }

                    FileSystemMonitor.CreatedFile createdFile = new FileSystemMonitor.CreatedFile();
                    createdFile.FullPath = changedFile.FullPath;
                    createdFile.Tags = changedFile.Tags;
                    this.ProcessCreatedFiles(new System.Collections.Generic.List<FileSystemMonitor.CreatedFile> { createdFile });
                    Logger.LogMessage(changedFile.FullPath + this.pUniqueID, "c7a6c4d8-76bc-44c7-ad39-09b542075958");

                    return;
                }

                FileInfo fi = new FileInfo(changedFile.FullPath);
                // A change without tags leaves the row as it was and is only logged.
                if (changedFile.Tags != null)
                {
                    this.SetTags(lvi, changedFile.Tags.Value, fi);
                }
                else
                {
                    Logger.LogMessage(changedFile.FullPath, "ac411f05-5ade-485c-963f-cfc77605d938");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("8432f16b-834a-4582-b038-c1603d165d0d", ex);
            }
        }


        private void UpdateTrackProperties(FileSystemMonitor.RenamedFile renamedFile)
        {
            // Looks the row up by its old path first; when that fails and this is not the
            // recently-recorded list, it tries the new path and logs when the row is found there.
            try
            {
                ListViewItem lvi = this.lvTracks.GetItemByName(renamedFile.OldFullPath.ToLower());
                if (lvi == null)
                {
                    if (this.pID == KeyConstants.RecentlyRecordedTracksCtrlID)
                    {
                        return;
                    }

                    lvi = this.lvTracks.GetItemByName(renamedFile.FullPath.ToLower());
                    if (lvi != null)
                    {
                        Logger.LogMessage(renamedFile.OldFullPath + Environment.NewLine + renamedFile.FullPath, "2c3b2060-6dba-4a59-8fdc-c6536bc379c9");
                    }
                }

                // No row under either path: the renamed file is inserted as a new track.
                if (lvi == null)
                {
                    FileSystemMonitor.CreatedFile createdFile = new FileSystemMonitor.CreatedFile();
                    createdFile.FullPath = renamedFile.FullPath;
                    createdFile.Tags = renamedFile.Tags;
                    this.ProcessCreatedFiles(new System.Collections.Generic.List<FileSystemMonitor.CreatedFile> { createdFile });
                    return;
                }

                FileInfo fi = new FileInfo(renamedFile.FullPath);
                if (renamedFile.Tags != null)
                {
                    this.SetTags(lvi, renamedFile.Tags.Value, fi);
                }
                else
                {
                    Logger.LogMessage(renamedFile.FullPath, "f63bf001-7513-4b5c-ba08-9eb9efe963c3");
                }

                // After tags are applied, the row's text, key and playlist entry move to the new
                // path.
                this.UpdateRenamedLVI(this.lvTracks, lvi, fi);
            }
            catch (Exception ex)
            {
                Logger.LogException("8432f16b-834a-4582-b038-c1603d165d0d", ex);
            }
        }

        private void UpdateRenamedLVI(ExListView lv, ListViewItem lvi, FileInfo fi)
        {
            try
            {
                // The old key is kept because ReplaceItem needs it to find and rekey the row.
                string original = lvi.Name;
                lvi.Text = fi.Name;
                lvi.Name = lvi.SubItems[0].Name = fi.FullName;
                WMPLib.IWMPMedia media = this.pLocalPlaylist.RenameTrack(this.MM.pPlayerCtr.pWMP, lvi.GetTrackMedia(), fi.FullName);
                if (media != null)
                {
                    lvi.SetTrackMedia(media);
                }
                lv.ReplaceItem(lvi, original);
            }
            catch (Exception ex)
            {
                Logger.LogException("9878277d-e8b2-4fe1-a9bd-16de5dc2e6b9", ex);
            }
        }

        /// <summary>
        /// Adds a row for a file unless it is missing or already listed, setting tags from the
        /// record or from disk, and returns the row or null.
        /// </summary>
        private ListViewItem InsertNewTrack(FileSystemMonitor.CreatedFile createdFile)
        {
            try
            {
                if (!File.Exists(createdFile.FullPath))
                {
                    Logger.LogMessage(createdFile.FullPath, "ef8bff82-32a5-4d37-9a91-7907f7e5ce38");
                    return null;
                }

                FileInfo fi = new FileInfo(createdFile.FullPath);
                ListViewItem lvi = this.CreateLVI(fi);
                Nullable<ID3Base.ID3Tags> tags = createdFile.Tags;
                if (tags == null)
                {
                    tags = ID3Base.LoadFileTags(fi);
                }

                // A path already listed is not inserted again; the row already in the list is
                // returned.
                if (this.lvTracks.Items.ContainsKey(lvi.Name))
                {
                    if (tags != null)
                    {
                        this.SetTags(lvi, tags.Value, fi);
                    }
                    return this.lvTracks.Items[lvi.Name];
                }

                if (tags != null)
                {
                    this.SetTags(lvi, tags.Value, fi);
                }

                // The playlist entry goes in at the index the list reports, so row and playlist
                // position stay aligned and the row is bound to that entry.
                int newIndex = this.lvTracks.InsertItem(lvi);

                this.pLocalPlaylist.insertItem(newIndex, this.MM.pPlayerCtr.pWMP.newMedia(fi.FullName));
                lvi.SetTrackMedia(this.pLocalPlaylist[newIndex]);

                // The raw size comes from the sub-item SetTags or CreateLVI just wrote.
                this.TotalSize += System.Convert.ToInt64(lvi.SubItems[AuthorizationHelper.GetLabel(185)].Text);    // AuthorizationHelper.GetLabel("Track_FileSize")
                return lvi;
            }
            catch (Exception ex)
            {
                Logger.LogException("95f72cee-4775-4194-a919-60f869ccf0ce", ex);
            }

            return null;
        }

        private void StartMonitoringMusicFolder()
        {
            // Tears down the old monitor and starts a new one on the searcher's root with the
            // current subfolder setting.
            try
            {
                this.StopMonitoringMusicFolder();
                this.FileMonitor = new FileSystemMonitor(this);
                this.FileMonitor.ProgressChanged += FileMonitor_ProgressChanged;
                this.FileMonitor.StartMonitoring(this.FileSearcher.pSearchPath, this.pIncludeSubfolders);
            }
            catch (Exception ex)
            {
                Logger.LogException("300400ba-c4d6-48ed-9402-ca9dc99956c1", ex);
            }
        }

        private void StopMonitoringMusicFolder()
        {
            try
            {
                // Nothing to stop before PreInitialize has created a monitor.
                if (this.FileMonitor == null)
                {
                    return;
                }

                this.FileMonitor.ProgressChanged -= FileMonitor_ProgressChanged;
                this.FileMonitor.StopMonitoring();
            }
            catch (Exception ex)
            {
                Logger.LogException("fa4241cd-7f74-4fd2-8cd5-3b0e8602a8f2", ex);
            }
        }

        /// <summary>
        /// The single place the host is told about count and total size.
        /// </summary>
        private void UpdateTracksSummary()
        {
            try
            {
                if (this.MusicListChanged != null)
                {
                    this.MusicListChanged(this, this.lvTracks.Items.Count, this.TotalSize);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("508fe826-2d65-4886-b471-873af66bcb28", ex);
            }
        }

        private bool SelectedTracksInUseBySoundRecorder(bool prompt)
        {
            // Stops at the first selected file the recorder holds; prompt is passed through so the
            // recorder decides whether to tell the user.
            try
            {
                foreach (ListViewItem lvi in this.lvTracks.SelectedItems)
                {
                    if (this.MM.pSoundRecorderCtr.FileInUseBySoundRecorder(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text, prompt))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("6237008e-b572-46aa-8c9e-89d0c73d4d27", ex);
            }

            return false;
        }

        private bool RenameTrack(ListViewItem lvi, string newItemName)
        {
            // Runs every check for an ordinary track and renames only if all pass.
            try
            {
                if (!this.CanRenameTrack(lvi.Name, newItemName, false))
                {
                    return false;
                }

                return this.RenameTrackImpl(lvi.Name, newItemName);
            }
            catch (Exception ex)
            {
                Logger.LogException("cb02596c-960a-4028-a09a-787bc53f090a", ex);
            }

            return false;
        }

        private void contextMnuItem_Click(System.Object sender, System.EventArgs e)
        {
            // Repaints first so the menu's remains are cleared before a possibly long action; the
            // clicked control reference is cleared after every click.
            try
            {
                this.Refresh();

                // Customize acts on whatever control was last selected; every other entry goes to
                // ProcessContextMenuEvent.
                if (((MenuItem)sender).Text.ToLower() == AuthorizationHelper.GetLabel(155).ToLower())    // AuthorizationHelper.GetLabel("customize")
                {
                    if (this.MM.pControlSelectedForEdit is ICustomizableControl)
                    {
                        ((ICustomizableControl)this.MM.pControlSelectedForEdit).ShowCustomizationForm();
                    }
                }
                else
                {
                    this.ProcessContextMenuEvent(sender);
                }


                this.MM.pControlSelectedForEdit = null;
            }
            catch (Exception ex)
            {
                Logger.LogException("74122798-b891-4ca0-993f-42c2e7232912", ex);
            }
        }

        private void lvTracks_MouseClick(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Any click marks the list as the selected control, so play and customize work even
            // when the right click lands on empty space.
            try
            {
                // In case there is a right-click event when clicking over the LV, set the reference of the selected control
                // to be the LV, even though mouse right is clicked over empty region on the lv.
                this.MM.pControlSelectedForEdit = this.lvTracks;
                if (e.Button != System.Windows.Forms.MouseButtons.Right)
                {
                    return;
                }

                // The image list is rebuilt on every right click; the indices used below follow
                // this order, 0 play through 9 find duplicates.
                this.MM.pImageList.Images.Clear();
                this.MM.pImageList.Images.Add(Resources.Play);
                this.MM.pImageList.Images.Add(Resources.Burn);
                this.MM.pImageList.Images.Add(Resources.iPodRed);
                this.MM.pImageList.Images.Add(Resources.Delete);
                this.MM.pImageList.Images.Add(Resources.Customize);
                this.MM.pImageList.Images.Add(Resources.Edit);
                this.MM.pImageList.Images.Add(Resources.EditTags);
                this.MM.pImageList.Images.Add(Resources.Locate);
                this.MM.pImageList.Images.Add(Resources.Cut);
                this.MM.pImageList.Images.Add(Resources.FindDuplicates);

                int selectedItemCount = this.lvTracks.SelectedItems.Count;
                ContextMenu mnuContextMenu = new ContextMenu();
                mnuContextMenu.Popup += this.MM.mnuContextMenu_Popup;

                MenuItem mnuItem = new MenuItem();
                // Play is offered only for a single selected row.
                if (selectedItemCount == 1)
                {
                    this.MM.pMenuExtender32x32.SetExtEnable(mnuItem, true);
                    this.MM.pMenuExtender32x32.SetImageIndex(mnuItem, 0);
                    mnuItem.Text = AuthorizationHelper.GetLabel(156);   // AuthorizationHelper.GetLabel("play")
                    mnuItem.Click += this.contextMnuItem_Click;
                    mnuContextMenu.MenuItems.Add(mnuItem);
                    mnuItem = new MenuItem();
                }

                this.MM.pMenuExtender32x32.SetExtEnable(mnuItem, true);
                this.MM.pMenuExtender32x32.SetImageIndex(mnuItem, 1);
                // The burn text carries count and size, for example 3 rows give "3 tracks" and 1
                // row gives "1 track", which is why the handler matches burn by Contains.
                string mesgItemString = selectedItemCount + " track";
                if (this.lvTracks.SelectedItems.Count > 1)
                {
                    mesgItemString += "s";
                }

                double itemSize = 0;
                foreach (ListViewItem sLvi in this.lvTracks.SelectedItems)
                {
                    // Sums the raw byte counts as doubles for the size shown in the burn entry.
                    itemSize += System.Convert.ToDouble(sLvi.SubItems[AuthorizationHelper.GetLabel(185)].Text);    // AuthorizationHelper.GetLabel("Track_FileSize")
                }

                mnuItem.Text = AuthorizationHelper.GetLabel(157) + " " + mesgItemString + " (" + Helper.GetFileSizeString(itemSize) + ")";    // AuthorizationHelper.GetLabel("burn")
                mnuItem.Click += this.contextMnuItem_Click;
                mnuContextMenu.MenuItems.Add(mnuItem);

                mnuItem = new MenuItem();
                this.MM.pMenuExtender32x32.SetExtEnable(mnuItem, true);
                this.MM.pMenuExtender32x32.SetImageIndex(mnuItem, 2);
                mnuItem.Text = AuthorizationHelper.GetLabel(179);    // AuthorizationHelper.GetLabel("add_to_ipod")
                // The lowercased label as Name lets the click handler recognise a submenu click
                // through its Parent.Name.
                mnuItem.Name = AuthorizationHelper.GetLabel(179).ToLower();    // AuthorizationHelper.GetLabel("add_to_ipod")
                mnuItem.Click += this.contextMnuItem_Click;

                // Lists every iPod playlist with the master one marked; Text escapes menu special
                // characters while Name keeps the real playlist name used by the handler.
                if (this.MM.CanDisplayIPodMenu())
                {
                    MenuItem newItem = null;
                    this.MM.pSmallImageList.Images.Clear();
                    this.MM.pSmallImageList.Images.Add(Resources.iPodFolderWhite);    //explicit playlist
                    this.MM.pSmallImageList.Images.Add(Resources.CreatePlaylist);   //create new
                    this.MM.pSmallImageList.Images.Add(Resources.iPodRed);  //master playlist
                    foreach (string pName in IPodHelper.Playlists.Keys)
                    {
                        newItem = new MenuItem();
                        this.MM.pMenuExtender16x16.SetExtEnable(newItem, true);
                        if (IPodHelper.Playlists[pName].Master)
                        {
                            this.MM.pMenuExtender16x16.SetImageIndex(newItem, 2);
                        }
                        else
                        {
                            this.MM.pMenuExtender16x16.SetImageIndex(newItem, 0);
                        }
                        newItem.Text = Helper.EscapeMenuItemSpecialChars(pName);
                        newItem.Name = pName;
                        newItem.Click += this.contextMnuItem_Click;
                        mnuItem.MenuItems.Add(newItem);
                    }

                    // Separator
                    newItem = new MenuItem();
                    this.MM.pMenuExtender16x16.SetExtEnable(newItem, true);
                    this.MM.pMenuExtender16x16.SetImageIndex(newItem, -1);
                    // A menu item whose text is "-" is drawn as a separator line.
                    newItem.Text = "-";
                    mnuItem.MenuItems.Add(newItem);
                    newItem = new MenuItem();
                    this.MM.pMenuExtender16x16.SetExtEnable(newItem, true);
                    this.MM.pMenuExtender16x16.SetImageIndex(newItem, 1);
                    newItem.DefaultItem = true;
                    // The create-new entry's Name is the label the handler checks to decide
                    // whether to prompt for a playlist name.
                    newItem.Name = newItem.Text = AuthorizationHelper.GetLabel(168);    // AuthorizationHelper.GetLabel("create_new_playlist")
                    newItem.Click += this.contextMnuItem_Click;
                    mnuItem.MenuItems.Add(newItem);
                }
                else
                {
                    // Without an iPod the entry stays visible but disabled.
                    mnuItem.Enabled = false;
                }

                mnuContextMenu.MenuItems.Add(mnuItem);

                mnuItem = new MenuItem();
                this.MM.pMenuExtender32x32.SetExtEnable(mnuItem, true);
                this.MM.pMenuExtender32x32.SetImageIndex(mnuItem, 5);
                mnuItem.Text = AuthorizationHelper.GetLabel(180);   // AuthorizationHelper.GetLabel("PCListView_Tags")
                mnuItem.Click += this.contextMnuItem_Click;

                MenuItem tagMenu = new MenuItem();
                this.MM.pMenuExtender32x32.SetExtEnable(tagMenu, true);
                this.MM.pMenuExtender32x32.SetImageIndex(tagMenu, 6);
                tagMenu.Text = AuthorizationHelper.GetLabel(172);   // AuthorizationHelper.GetLabel("properties")
                tagMenu.Click += this.contextMnuItem_Click;
                mnuItem.MenuItems.Add(tagMenu);

                tagMenu = new MenuItem();
                this.MM.pMenuExtender32x32.SetExtEnable(tagMenu, true);
                this.MM.pMenuExtender32x32.SetImageIndex(tagMenu, 3);
                tagMenu.Text = AuthorizationHelper.GetLabel(163);   // AuthorizationHelper.GetLabel("delete")
                tagMenu.Click += this.contextMnuItem_Click;
                mnuItem.MenuItems.Add(tagMenu);

                tagMenu = new MenuItem();
                this.MM.pMenuExtender32x32.SetExtEnable(tagMenu, true);
                this.MM.pMenuExtender32x32.SetImageIndex(tagMenu, 8);
                tagMenu.Text = AuthorizationHelper.GetLabel(151);  // AuthorizationHelper.GetLabel("mp3_split")
                tagMenu.Click += this.contextMnuItem_Click;
                mnuItem.MenuItems.Add(tagMenu);

                mnuContextMenu.MenuItems.Add(mnuItem);

                // Locate is offered only for a single selected row.
                if (selectedItemCount == 1)
                {
                    mnuItem = new MenuItem();
                    this.MM.pMenuExtender32x32.SetExtEnable(mnuItem, true);
                    this.MM.pMenuExtender32x32.SetImageIndex(mnuItem, 7);
                    mnuItem.Text = AuthorizationHelper.GetLabel(414);   // AuthorizationHelper.GetLabel("locate")
                    mnuItem.Click += this.contextMnuItem_Click;

                    mnuContextMenu.MenuItems.Add(mnuItem);
                }

                // Hidden when the host turned it off or when the list already shows a duplicates
                // filter.
                if (this.pShowFindDuplicatesMenu && this.lvTracks.pFilterState != ExListView.FilterState.Duplicates)
                {
                    mnuItem = new MenuItem();
                    this.MM.pMenuExtender32x32.SetExtEnable(mnuItem, true);
                    this.MM.pMenuExtender32x32.SetImageIndex(mnuItem, 9);
                    mnuItem.Text = AuthorizationHelper.GetLabel(57);    // AuthorizationHelper.GetLabel("find_duplicates")
                    mnuItem.Click += this.contextMnuItem_Click;

                    mnuContextMenu.MenuItems.Add(mnuItem);
                }

                if (this.MM.pEnableCustomizationForLists)
                {
                    mnuItem = new MenuItem();
                    this.MM.pMenuExtender32x32.SetExtEnable(mnuItem, true);
                    this.MM.pMenuExtender32x32.SetImageIndex(mnuItem, 4);
                    mnuItem.Text = AuthorizationHelper.GetLabel(155);   // AuthorizationHelper.GetLabel("customize")
                    mnuContextMenu.MenuItems.Add(mnuItem);

                    mnuItem.Click += this.contextMnuItem_Click;
                }

                // Opens at the click point, relative to the control that raised the click.
                mnuContextMenu.Show((Control)sender, e.Location);
            }
            catch (Exception ex)
            {
                Logger.LogException("1366814e-771a-4b00-8f79-7b3dde440478", ex);
            }
        }

        private void lvTracks_DoubleClick(System.Object sender, MouseEventArgs e)
        {
            // Plays the first selected row from the local playlist and passes this control's guid,
            // which pWMPSource later compares.
            try
            {
                if (this.lvTracks.SelectedItems.Count > 0)
                {
                    this.MM.pPlayerCtr.LaunchLocalWMP(this.pLocalPlaylist, this.lvTracks.SelectedItems[0].GetTrackMedia(), this.ControlGuid);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("0f221d36-e145-48a0-b10b-467bf5d2615b", ex);
            }
        }

        private void llblStop_Click(object sender, EventArgs e)
        {
            // If the worker has already exited, only the tidy-up runs; a running write asks for
            // confirmation, while a read is stopped without asking.
            try
            {
                if (Helper.BackgroundWorkerExited(this.TagsProcessor))
                {
                    this.StopTagsProcessing();
                    return;
                }

                if (this.pTagsWritingInProgress && CustomMessageBox.Show(AuthorizationHelper.GetLabel(397), AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)    // AuthorizationHelper.GetLabel("PCListView_TagsUpdateStop"), AuthorizationHelper.GetLabel("confirm")
                {
                    return;
                }

                this.StopTagsProcessing();
            }
            catch (Exception ex)
            {
                Logger.LogException("d34f0d8c-7bce-4a84-b407-bebdbd273f13", ex);
            }
        }

        // [Explorer]
        private void FileSearcher_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Rebuilds the list from the search results, binds each row to a new playlist entry,
            // queues every file for tag reading and restarts monitoring.
            try
            {
                // Total, filter and rows are reset before the results are added, so nothing left
                // over from before the search is counted.
                this.TotalSize = 0;
                this.lvTracks.RemoveFilter();
                this.lvTracks.ClearItems();
                System.Collections.Generic.Dictionary<FileInfo, ID3Base.TagInfo> tagInfos = new System.Collections.Generic.Dictionary<FileInfo, ID3Base.TagInfo>();

                // In case tags were still being read, we want to terminate this.
                this.StopTagsProcessing();

                if (this.FileSearcher.pSearchItems != null)
                {
                    // A new playlist for every search, so entries from the last search cannot stay
                    // behind.
                    this.LocalPlaylist = this.MM.pPlayerCtr.CreatePlayList(AuthorizationHelper.GetLabel(287));

                    int localPlaylistIndex = 0;
                    WMPLib.IWMPMedia newMedia = null;
                    // Each result appends one playlist entry and binds the row to the entry at the
                    // same running index, while its size is added to the total and its file is
                    // queued for reading.
                    foreach (ListViewItem lvi in this.FileSearcher.pSearchItems)
                    {
                        string path = lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text;
                        newMedia = this.MM.pPlayerCtr.pWMP.newMedia(path);
                        this.pLocalPlaylist.appendItem(newMedia);
                        FileInfo fi = new FileInfo(path);

                        tagInfos[fi] = new ID3Base.TagInfo
                        {
                            LVI = lvi,
                            FI = fi
                        };

                        this.TotalSize += System.Convert.ToInt64(lvi.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                        lvi.SetTrackMedia(this.pLocalPlaylist[localPlaylistIndex]);
                        localPlaylistIndex++;
                    }

                    this.lvTracks.SortByColumn(0, SortOrder.Ascending);
                    this.lvTracks.AddRange(this.FileSearcher.pSearchItems);
                    this.lvTracks.ApplyCustomization();
                    this.lvTracks.Finish();
                }

                // Tag reading only starts when the list has rows; monitoring restarts even when
                // the search produced no result list.
                this.UpdateTracksSummary();
                if (this.lvTracks.Items.Count > 0)
                {
                    this.StartReadingTags(tagInfos);
                }

                this.StartMonitoringMusicFolder();
            }
            catch (Exception ex)
            {
                // Any cleanup failure is swallowed so the finally below can still tell the host
                // the search ended.
                try
                {
                    this.StopTagsProcessing();
                    Logger.LogException("560c963e-1818-4597-8c34-abcf5456baa2", ex);
                }
                catch
                {
                }
            }
            finally
            {
                // Raised on success and on failure alike, with the searcher passed so the host can
                // read its results.
                if (this.FileSearchCompleted != null)
                {
                    this.FileSearchCompleted(this, this.FileSearcher);
                }
            }
        }

        /// <summary>
        /// Event for tags reading background worker. Triggered when tags of a file are done being read.
        /// </summary>
        private void TagsProcessor_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Applies one finished file to its row: any event without a TagInfo is ignored, the
            // processor is acknowledged, the row is updated and the bar and label show the
            // percentage.
            try
            {
                ID3Base.TagInfo info = e.UserState as ID3Base.TagInfo;
                if (info == null)
                {
                    return;
                }

                this.TagsProcessor.ConfirmTagProcessing();

                this.SetTags(info.LVI, info.Tags, info.FI);

                this.prgWriteTagsProgress.Value = e.ProgressPercentage;
                // The label wording follows the processor's type, so reads and writes report
                // progress with different messages.
                if (this.pWritingTags)
                {
                    this.lblWriteTagsProgress.Text = AuthorizationHelper.GetMessage(396, e.ProgressPercentage.ToString());
                }
                else if (this.pReadingTags)
                {
                    this.lblWriteTagsProgress.Text = AuthorizationHelper.GetMessage(398, e.ProgressPercentage.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("66a6ed1f-ca7b-45b8-98c6-0a49d726b385", ex);
            }
        }

        private void lblWriteTagsProgress_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the stop link just after the label's text, for example a label 140 pixels wide
            // puts the link at x 140, matching its starting position.
            this.llblStop.Location = new Point(this.lblWriteTagsProgress.PreferredWidth, this.llblStop.Location.Y);
        }

        private void TagsProcessor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Stopping here detaches the handlers and hides the progress area once the job has
                // ended.
                this.StopTagsProcessing();    // Hide status bar and progress bar when done reading tags.
            }
            catch (Exception ex)
            {
                Logger.LogException("4ccf14ed-1881-4c8e-9536-9c36c6c6abc9", ex);
            }
        }

        private void FileMonitor_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reacts to a monitor batch: a major change reloads the list, otherwise deletions are
            // applied first and then creations, renames and changes, each only when its kind is
            // monitored.
            try
            {
                System.Collections.Generic.List<FileSystemMonitor.ChangedFile> changedFiles = this.FileMonitor.pChangedFiles;
                System.Collections.Generic.List<FileSystemMonitor.CreatedFile> createdFiles = this.FileMonitor.pCreatedFiles;
                System.Collections.Generic.List<FileSystemMonitor.RenamedFile> renamedFiles = this.FileMonitor.pRenamedFiles;

                // If everything is ignored, don't do anything.
                if (this.pMonitoredFileSystemEvents == FileSystemEvents.None)
                {
                    return;
                }

                if (this.FileMonitor.pChangeStatus == FileSystemMonitor.FileSystemChangeStatus.MajorChange)
                {
                    // major change afftect tracks

                    // If this event is to be ignored, dont do anything.
                    if ((this.pMonitoredFileSystemEvents & FileSystemEvents.All) != FileSystemEvents.All)
                    {
                        return;
                    }

                    this.MM.pPlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.Local);
                    // No prompt is shown, and LoadTracks still declines while a tag write runs.
                    this.LoadTracks(false);
                    return;
                }

                System.Collections.Generic.List<string> deletedItems = this.FileMonitor.pDeletedItems;
                bool searchPerformed = false;
                // Deletions are handled only when that kind is monitored; otherwise the flag stays
                // false and the other kinds are applied.
                if ((this.pMonitoredFileSystemEvents & FileSystemEvents.Deleted) == FileSystemEvents.Deleted)
                {
                    this.ProcessDeletedItems(deletedItems, out searchPerformed);
                }

                // If search was needed to process the deleted files, just perform the file search and dont bother with
                // informing list of changed, renamed, or created files since they will already be taken care of in the file search.
                if (searchPerformed)
                {
                    // If event is not to be handled, just ignore search
                    if ((this.pMonitoredFileSystemEvents & FileSystemEvents.All) == FileSystemEvents.All)
                    {
                        // Note that LoadTracks will stop Reading Tags which updates toolstip/status
                        // We dont need to request that here.
                        this.MM.pPlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.Local);
                        this.LoadTracks(false);
                    }
                }
                else
                {
                    // Created files go first, so a change reported for a file that was just
                    // created finds its new row instead of being inserted a second time.
                    if ((this.pMonitoredFileSystemEvents & FileSystemEvents.Created) == FileSystemEvents.Created)
                    {
                        this.ProcessCreatedFiles(createdFiles);
                    }

                    if ((this.pMonitoredFileSystemEvents & FileSystemEvents.Renamed) == FileSystemEvents.Renamed)
                    {
                        this.ProcessRenamedFiles(renamedFiles);
                    }

                    if ((this.pMonitoredFileSystemEvents & FileSystemEvents.Changed) == FileSystemEvents.Changed)
                    {
                        this.ProcessChangedFiles(changedFiles);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("cd5c00a0-8857-40a8-adc9-111d6d9f25d5", ex);
            }
        }

        private void lvTracks_SearchStatusChanged(object sender)
        {
            // Sums the raw sizes of the rows the list currently holds and reports them, so after a
            // filter change the host sees totals for the remaining rows.
            try
            {
                this.TotalSize = 0;
                foreach (ListViewItem lvi in this.lvTracks.Items)
                {
                    this.TotalSize += System.Convert.ToInt64(lvi.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                }

                this.UpdateTracksSummary();
            }
            catch (Exception ex)
            {
                Logger.LogException("e3816615-f5e9-4a07-951c-32d0cbed74b8", ex);
            }
        }

        private void lvTracks_VisibleChanged(object sender, EventArgs e)
        {
            // The list takes keyboard focus whenever its visibility changes.
            this.lvTracks.Focus();
        }

        private void lvTracks_SubItemClicked(object sender, SubItemEventArgs e)
        {
            // Opens an editor on the clicked cell when the list is editable and the cell is a tag
            // cell or the name cell.
            try
            {
                if (!this.lvTracks.Editable)
                {
                    return;
                }

                // Cells are recognised by sub-item name, not position: tag cells are named by
                // labels and the name cell by the file's path.
                string subItemName = e.Item.SubItems[e.SubItemIndex].Name;
                if (!this.CanEditItem(subItemName))
                {
                    return;
                }

                this.lvTracks.StartEditing(this.GetEditControl(subItemName), e.Item, e.SubItemIndex);
            }
            catch (Exception ex)
            {
                Logger.LogException("385d88b2-2b36-40ca-9053-cb08f6f14b91", ex);
            }
        }

        private void lvTracks_SubItemEndEditing(object sender, SubItemEndEditingEventArgs e)
        {
            // Commits an edit: a vanished file drops the row, a file held by the recorder goes to
            // the recorder control, and anything else becomes a rename or a single tag write, with
            // e.Cancel set when the change is refused.
            try
            {
                string subItemName = e.Item.SubItems[e.SubItemIndex].Name;
                string enteredValue = e.DisplayText;

                if (!System.IO.File.Exists(e.Item.Name))
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(667), AuthorizationHelper.GetLabel(37), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.RemoveTracksFromLV(new System.Collections.Generic.List<ListViewItem> { e.Item });
                    e.Cancel = true;
                    return;
                }

                if (this.MM.pSoundRecorderCtr.FileInUseBySoundRecorder(e.Item.Name, false))
                {
                    // The recorder control takes the edit over; the edit is cancelled when it
                    // cannot.
                    e.Cancel = !this.MM.pSoundRecorderCtr.StartUpdatingCurrentlyRecordedTrack(e);
                    return;
                }

                // Fills the row's tags from disk if the background reader has not reached it yet,
                // before the edit changes the row.
                this.EnsureTagsAreLoaded(e.Item.Name);

                if (IsRenameItem(subItemName))
                {
                    e.AutoChangeItemText = false;    // the rename writes the file's name into the row itself
                    if (!this.RenameTrack(e.Item, enteredValue))
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    if (!this.SetItemTags(e.Item, subItemName, enteredValue))
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("04879184-c544-4869-85a9-a12b68cb4c93", ex);
            }
        }

        /// <summary>
        /// Tab moves the editor to the next editable cell of the same row, wrapping to the start,
        /// and marks the key as handled.
        /// </summary>
        private void editCtrl_TabKeyPressed(object sender, TabKeyPressedArgs args)
        {
            try
            {
                if (this.lvTracks.pEditItem == null || this.lvTracks.pEditSubitemIndex < 0)
                {
                    return;
                }

                int nextItemIndex = GetNextEditableItemIndex(this.lvTracks.pEditItem, this.lvTracks.pEditSubitemIndex);
                System.Windows.Forms.Control editControlOut = this.GetEditControl(this.lvTracks.pEditItem.SubItems[nextItemIndex].Name);
                this.lvTracks.EditNextItem(lvTracks.pEditItem, editControlOut, nextItemIndex);

                args.pProcessed = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("f359c041-0a18-4203-b916-0e7f6bebf51d", ex);
            }
        }

        private int GetNextEditableItemIndex(ListViewItem lvi, int currentItemIndex)
        {
            // Searches forward from the current cell and then wraps from 0: on a fresh row, Tab
            // from the year cell (4) finds no editable cell after it and wraps to the name cell
            // (0), and Tab from 0 goes to 1.
            try
            {
                // An index past the last cell is returned unchanged rather than searched.
                if (currentItemIndex >= lvi.SubItems.Count)
                {
                    return currentItemIndex;
                }

                for (int i = currentItemIndex + 1; i < lvi.SubItems.Count; i++)
                {
                    if (this.CanEditItem(lvi.SubItems[i].Name))
                    {
                        return i;
                    }
                }

                for (int i = 0; i <= currentItemIndex; i++)
                {
                    if (this.CanEditItem(lvi.SubItems[i].Name))
                    {
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("987856af-d745-4403-a491-6a7e2ce09dab", ex);
            }

            // Returned when nothing editable is found or an error occurs, so the editor stays on
            // its current cell.
            return currentItemIndex;
        }

        private Control GetEditControl(string key)
        {
            // The year cell gets the numeric editor; every other name gets the text box.
            if (key == AuthorizationHelper.GetLabel(390))
            {
                return this.numEdit;
            }

            return this.txtEdit;
        }

        private bool CanEditItem(string key)
        {
            // The four tag cells filled by SetTags are editable, plus any cell whose name
            // IsRenameItem accepts, which is how the name cell named by the file path qualifies.
            return key == AuthorizationHelper.GetLabel(387) ||  // AuthorizationHelper.GetLabel("ID3Tag_Album")
                key == AuthorizationHelper.GetLabel(388) ||  // AuthorizationHelper.GetLabel("ID3Tag_Artist")
                key == AuthorizationHelper.GetLabel(389) ||  // AuthorizationHelper.GetLabel("ID3Tag_Genre")
                key == AuthorizationHelper.GetLabel(390) ||  // AuthorizationHelper.GetLabel("ID3Tag_Year")
                IsRenameItem(key);
        }

        private bool SetItemTags(ListViewItem lvi, string key, string newValue)
        {
            // Writes a single edited field to the file and then reloads the file's tags into the
            // row; the finally turns monitor events back on for every exit, including the returns
            // made before they were turned off.
            try
            {
                FileInfo fi = new FileInfo(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);

                if (this.TagWritingInProgress(true) || this.MM.pSoundRecorderCtr.FileInUseBySoundRecorder(fi.FullName, true))
                {
                    return false;
                }

                // The player is closed for the file before the access test and the write, so an
                // open playback does not make them fail.
                this.MM.pPlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.Local, fi);
                if (!fi.CanAccess())
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(668), AuthorizationHelper.GetLabel(669), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                this.FileMonitor.pEnableRaisingEvents = false;

                ID3Base.ID3Tags tags = new ID3Base.ID3Tags();
                // A fresh tag set holds only the edited field, set from the text by
                // SetTagsFromText.
                SetTagsFromText(ref tags, key, newValue);

                if (!ID3Base.WriteTagsToFile(fi, tags))
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(672), AuthorizationHelper.GetLabel(671), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                // The row shows what the file now holds after the write, not just the text that
                // was typed.
                Nullable<ID3Base.ID3Tags> myTags = ID3Base.LoadFileTags(fi);
                if (myTags != null)
                {
                    this.SetTags(lvi, myTags.Value, fi);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("459f31cd-e31d-489e-986b-694b4e335f20", ex);
            }
            finally
            {
                this.FileMonitor.pEnableRaisingEvents = true;
            }

            return false;
        }

        internal static void SetTagsFromText(ref ID3Base.ID3Tags tags, string key, string newValue)
        {
            // Sets the one field named by key; an unknown key changes nothing.
            if (key == AuthorizationHelper.GetLabel(387))    // ID3Tag_Album
            {
                tags.Album = newValue;
                return;
            }

            if (key == AuthorizationHelper.GetLabel(388))    // AuthorizationHelper.GetLabel("ID3Tag_Artist")
            {
                tags.Artist = newValue;
                return;
            }

            if (key == AuthorizationHelper.GetLabel(389))    // AuthorizationHelper.GetLabel("ID3Tag_Genre")
            {
                tags.Genre = newValue;
                return;
            }

            if (key == AuthorizationHelper.GetLabel(390))    // AuthorizationHelper.GetLabel("ID3Tag_Year")
            {
                // An empty year becomes 0, which SetTags later shows as an empty cell.
                if (string.IsNullOrEmpty(newValue))
                {
                    tags.Year = 0;
                }
                else
                {
                    short result = 1900;
                    // Text that does not parse as a short, such as "abc" or "40000", leaves Year
                    // as it was, while "1999" sets 1999.
                    if (short.TryParse(newValue, out result))
                    {
                        tags.Year = result;
                    }
                }
            }
        }

        internal static bool IsRenameItem(string key)
        {
            // NOTE: Its not definite that ensures this is file name because it could be file extension that's changing.  
            //       This way also validates the directory exists.
            return !string.IsNullOrEmpty(key) &&    // Item should not be empty
                System.IO.Directory.Exists(Path.GetDirectoryName(key));  // Item's directory should exist
        }
        
        /// <summary>
        /// Loads a row's tags from disk unless the row is already marked loaded; a missing key ends
        /// in the catch, and unreadable tags leave the row as it is.
        /// </summary>
        internal void EnsureTagsAreLoaded(string lviKey)
        {
            try
            {
                ListViewItem lvi = this.lvTracks.Items[lviKey];   // must use key, not just the item, since item may have been replaced.
                if (lvi.IsTagsLoaded())
                {
                    return;
                }

                FileInfo fi = new FileInfo(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                Nullable<ID3Base.ID3Tags> tags = ID3Base.LoadFileTags(fi);
                if (tags == null)
                {
                    return;
                }

                this.SetTags(lvi, tags.Value, fi);
            }
            catch (Exception ex)
            {
                Logger.LogException("4a807cd3-0b9b-4027-8e27-249bad2fb96d", ex);
            }
        }

        internal void StartEditingItem(string itemKey, int subitemIndex)
        {
            // Opens an editor on the given cell only when the list is editable and a row with that
            // path key exists.
            try
            {
                if (!this.lvTracks.Editable)
                {
                    return;
                }

                if (!this.lvTracks.Items.ContainsKey(itemKey))
                {
                    return;
                }

                ListViewItem lvi = lvTracks.Items[itemKey];
                this.lvTracks.StartEditing(this.GetEditControl(itemKey), lvi, subitemIndex);
            }
            catch (Exception ex)
            {
                Logger.LogException("8f5f1722-676a-4a9d-8f50-086fb66f374d", ex);
            }
        }
    }
}
