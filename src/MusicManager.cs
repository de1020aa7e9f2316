/*
 * The main form's partial class keeps the form's shared state, exposes its controls and helpers
 * through p-prefixed accessors, prepares the temp folder tree, and runs startup. The constructor
 * builds the UI, hides most tabs, loads customization and settings, wires the search, explorer and
 * copier events, then starts two background workers: SharepodValidator and MMLoader. mainTab stays
 * disabled until LoaderFinished runs, reached from MMLoader's progress report of 100 or, failing
 * that, from its completion. When SharepodValidator reports a valid result, device listening and
 * the iPodMonitor worker start. SetTempPaths fills the static temp paths first, then calls
 * ReCreateTempFolders, which depends on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using ErrorLogger;
using Microsoft.Win32;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Forms;
using IxlaNex;
using IxlaNex.Controls;
using IxlaNex.Controls.MiniPlayer;
using SharePodLib;

namespace MusicManager
{
    /// <summary>
    /// The main form for the app.
    /// </summary>
    partial class MusicManager : ExForm
    {

        #region Private and public methods, properties and variables

        /// <summary>
        /// Returns TempPath when that directory exists; otherwise it logs and returns the system
        /// temp path, so callers still get a usable folder. The setter only stores the value and
        /// creates nothing, so the fallback is used until the folder is made.
        /// </summary>
        internal static string pGuaranteedToExistTempPath
        {
            get
            {
                if (Directory.Exists(TempPath))
                    return TempPath;
                else
                {
                    Logger.LogMessage("c9f6445f-b2e7-48c9-80bc-c7f2768a546b");
                    return Path.GetTempPath();
                }
            }
            set
            {
                TempPath = value;
            }
        }

        /// <summary>
        /// Win32 SystemParametersInfo import; the queried value is written back through lpvParam,
        /// and a nonzero return means the call succeeded.
        /// </summary>
        [DllImportAttribute("user32.dll", EntryPoint="SystemParametersInfo", CharSet=CharSet.Auto)]
        internal static extern int SystemParametersInfo(int uAction, int uParam, ref int lpvParam, int fuWinIni);
        /// <summary>
        /// SPI action code that asks whether a screen saver is currently running; the answer comes
        /// back in lpvParam.
        /// </summary>
        private const int SPI_GETSCREENSAVERRUNNING = 114;

        internal string NewName = string.Empty;
        internal string pID { get; set; }

        private bool StoppedListeningForIPodDeviceChanges = false;
        private bool EnableExplorerIntegration = true;
        private bool PromptWhenExiting = true;
        private bool ResizeStarted = false;

        private bool UserTriggeredRadioSearch = false;
        private bool ExitScheduled = false;
        private bool FormLoaded = false;

        /// <summary>
        /// Same title the constructor assigns to Text, so it holds the right caption even before
        /// anything stores one here.
        /// </summary>
        private string FormTextBeforeMinimizeToTaskBar = "IxlaNex Music Manager";

        /// <summary>
        /// Set in the constructor after Size is given the default size and the skin is applied.
        /// </summary>
        private int OriginalWidth = 0;
        private int OriginalHeight = 0;

        private ProgressBarState CurrentIPodTabProgressBarState = ProgressBarState.Hidden;
        private ProgressBarState NeededIPodTabProgressBarState = ProgressBarState.Hidden;

        private Form HelpHostForm = new Form();

        private DropTargetWindowHandler DropHandler = new DropTargetWindowHandler();

        private BackgroundWorkers.IPodHelper iPodHelper;
        private RipToIPodController IPodRipController;
        private RipToCDController CDRipController;
        private AuthorizationHelper AuthorizeHelper = null;
        private IPodMonitor iPodMonitor = new IPodMonitor();
        private IxlaNex.Controls.MiniPlayer.MiniPlayerCtrl MiniPlayerCtr = new IxlaNex.Controls.MiniPlayer.MiniPlayerCtrl();

        private Loader MMLoader = null;
        private SharepodChecker SharepodValidator = new SharepodChecker();

        private IxlaNex.Controls.ExFolderBrowserDialog FolderBrowser = new IxlaNex.Controls.ExFolderBrowserDialog();
        private iPodTrackCopier TrackCopier;
        private global::MusicManager.Controls.BurnCtrl BurnCtr = new global::MusicManager.Controls.BurnCtrl();
        private global::MusicManager.Controls.SplitTracksCtrl SplitTracksCtrl = new global::MusicManager.Controls.SplitTracksCtrl();
        private global::MusicManager.Controls.PlayerCtrl PlayerCtr = null;
        private SettingsCtrl SettingsCtr = new IxlaNex.Controls.SettingsCtrl();
        private IxlaNex.Controls.SoundRecorderCtrl SoundRecorderCtr = new SoundRecorderCtrl();
        /// <summary>
        /// One slot, initially free, so at most one holder can be inside the guarded section at a
        /// time.
        /// </summary>
        private Semaphore ExitAccessSemaphore = new Semaphore(1, 1);
        private System.Windows.Forms.Timer ConnectionTimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer RipDownloadSpeedTimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer ColorCalibrationTimer = new System.Windows.Forms.Timer();
        private NotifyIcon NotifyIcon = null;
        private Control ControlSelectedForEdit = null;

        /// <summary>
        /// Ripper objects keyed by string; pDownloadList hands out this same dictionary, so callers
        /// change the form's own list, not a copy.
        /// </summary>
        private Dictionary<string, Ripper> DownloadList = new Dictionary<string, Ripper>();
        /// <summary>
        /// True only while the active skin type is SkinType.Classic; every other skin disables list
        /// customization.
        /// </summary>
        internal bool pEnableCustomizationForLists
        {
            get
            {
                return SType == SkinType.Classic;
            }
        }
        internal SoundRecorderCtrl pSoundRecorderCtr
        {
            get
            {
                return SoundRecorderCtr;
            }
        }

        internal iPodTrackCopier pTrackCopier
        {
            get
            {
                return this.TrackCopier;
            }
        }

        internal global::MusicManager.Controls.PlayerCtrl pPlayerCtr
        {
            get
            {
                return PlayerCtr;
            }
        }

        internal global::MusicManager.Controls.SplitTracksCtrl pSplitTracksCtrl
        {
            get
            {
                return this.SplitTracksCtrl;
            }
        }

        internal global::MusicManager.Controls.BurnCtrl pBurnCtr
        {
            get
            {
                return this.BurnCtr;
            }
        }

        internal bool pExitScheduled
        {
            get
            {
                return ExitScheduled;
            }
        }

        internal MenuExtender pMenuExtender32x32
        {
            get
            {
                return MenuExtender32x32;
            }
        }

        internal MenuExtender pMenuExtender16x16
        {
            get
            {
                return MenuExtender16x16;
            }
        }

        internal ImageList pImageList
        {
            get
            {
                return imageList;
            }
        }

        internal ImageList pSmallImageList
        {
            get
            {
                return smallImageList;
            }
        }

        internal IxlaNex.Controls.SettingsCtrl pSettingsCtr
        {
            get
            {
                return SettingsCtr;
            }
        }

        internal AuthorizationHelper pAuthorizationHelper
        {
            get
            {
                return AuthorizeHelper;
            }
        }

        internal IxlaNex.Controls.ExSplitContainer pSCIPod
        {
            get
            {
                return scIPod;
            }
        }

        internal TabPage pTabSplit
        {
            get
            {
                return tabSplit;
            }
        }

        internal TabPage pTabIPod
        {
            get
            {
                return tabIPod;
            }
        }

        internal TabPage pTabRecord
        {
            get
            {
                return tabRecorder;
            }
        }

        internal TabControl pMainTab
        {
            get
            {
                return mainTab;
            }
        }

        /// <summary>
        /// Reads the library path live from the settings text box on each call, with no check, so
        /// it can be empty or point to a missing folder.
        /// </summary>
        internal string pLibPath
        {
            get
            {
                return SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text;
            }
        }

        internal Control pControlSelectedForEdit
        {
            get
            {
                return ControlSelectedForEdit;
            }
            set
            {
                ControlSelectedForEdit = value;
            }
        }

        private ListViewItem EditedIPodPlaylist = null;
        internal InsertNewIPodPlaylistDelegate InsertIPodPlaylistDel;
        internal Dictionary<string, Ripper> pDownloadList
        {
            get
            {
                return DownloadList;
            }
        }

        internal IPodMonitor pIPodMonitor
        {
            get
            {
                return iPodMonitor;
            }
        }

        private DirectoryInfo SkinsDirectory = null;

        /// <summary>
        /// These events are static, so handlers attach to the type rather than to one form; the
        /// constructor subscribes this form to CalibrationPart1Completed and CalibrationReset.
        /// </summary>
        internal static event OnCalibrationPart1CompletedHanlder CalibrationPart1Completed;
        internal static event EventHandler CalibrationReset;
        internal static event EventHandler SkinChanged;
        internal static event OnCalibrationPart2CompletedHanlder CalibrationPart2Completed;
        internal static event EventHandler OnSetToolTips;

        /// <summary>
        /// Menu and control fields below are only used by the constructor after InitializeComponent
        /// has run.
        /// </summary>
        private MainMenu mainMenu;
        private MenuItem miOptions;
        private MenuItem miOpen;
        private MenuItem miTaskbar;
        private MenuItem miIPod;
        private MenuItem miEject;
        private MenuItem miRestore;
        private MenuItem miReset;
        private MenuItem miCustomization;
        private MenuItem miMessages;
        private MenuItem miSettings;
        private MenuItem miResetSeparator;
        private MenuItem miResetAll;
        private MenuItem miCredentials;
        private MenuItem miFeedback;
        private MenuItem miSetupOnDisk;
        private MenuItem miSeparator;
        private MenuItem miExit;
        private MenuItem miSkins;
        private MenuItem miHelp;
        private MenuItem miViewHelp;
        private MenuItem miAboutMusicManager;
        private MenuItem miHomepage;
        private MenuItem miMusicManagerSettings;
        private IContainer components;
        private IxlaNex.Controls.ExTabPage tabRadio;
        private IxlaNex.Controls.ExButton btnSearchRadio;
        private IxlaNex.Controls.ExListView listViewRadio;
        private IxlaNex.Controls.ExTabPage tabMusic;
        private IxlaNex.Controls.ExTabControl mainTab;
        private IxlaNex.Controls.ExTabPage tabPlayer;
        private IxlaNex.Controls.ExTabPage tabRip;
        private IxlaNex.Controls.ExListView listViewRip;
        private IxlaNex.Controls.ExButton btnCancelAll;
        private IxlaNex.Controls.ExButton btnCloseRipTab;
        private IxlaNex.Controls.ExLabel lblDLSpeed;
        private IxlaNex.Controls.ExTabPage tabIPod;
        private IxlaNex.Controls.ExSplitContainer scIPod;
        private IxlaNex.Controls.ExListView lvPlaylist;
        private IxlaNex.Controls.ExLabel lblInfo;
        private IxlaNex.Controls.ExLabel lblAvailableSize;
        private IxlaNex.Controls.ExButton btnFinishAll;
        private IxlaNex.Controls.ExButton btnRestartAll;
        private IxlaNex.Controls.ExLabel lblMusicInfo;
        private IxlaNex.Controls.MenuExtender MenuExtender32x32;
        private ImageList imageList;
        private IxlaNex.Controls.ExTabPage tabBurn;
        private ToolTip toolTipPlayer;
        private IxlaNex.Controls.ExLabel lblWriteTagsProgress;
        private IxlaNex.Controls.ExProgressBar prgWriteTagsProgress;
        private IxlaNex.Controls.ExButton btnStop;
        private ToolStripMenuItem tsOptions;
        private ToolStripMenuItem tsmiTopmost;
        private ToolStripMenuItem tsmiTaskbar;
        private ToolStripMenuItem tsmIPod;
        private ToolStripMenuItem tsmiEject;
        private ToolStripMenuItem tsmiRestore;
        private ToolStripMenuItem tsmiReset;
        private ToolStripMenuItem tsmiCustomization;
        private ToolStripMenuItem tsmiMessages;
        private ToolStripMenuItem tsmiSettings;
        private ToolStripMenuItem tsmiAll;
        private ToolStripMenuItem tsmiCredentials;
        private ToolStripMenuItem tsmiFeedback;
        private ToolStripSeparator tsmiSeparator;
        private ToolStripMenuItem tsmiExit;
        private ToolStripMenuItem tsSkins;
        private ToolStripMenuItem tsHelp;
        private ToolStripMenuItem tsmiViewHelp;
        private ToolStripMenuItem tsmiAboutMusicManager;
        private ToolStripMenuItem tsmiHomepage;
        private MenuStrip menuStrip;
        private IxlaNex.Controls.ExCheckBox chbSubfolders;
        private ToolStripMenuItem tsmiOpen;
        private ToolStripMenuItem tsmiSetupOnDisk;
        private IxlaNex.Controls.ExButton btnStopCopyingTracks;
        private IxlaNex.Controls.ExLabel lblCopyingTracks;
        private IxlaNex.Controls.ExProgressBar prgCopyingTracks;
        private IxlaNex.Controls.ExButton btnFindLocalTracks;
        private IxlaNex.Controls.ExButton btnFindIPodTracks;
        private ToolStripSeparator tsmiResetSeparator;
        private IxlaNex.Controls.ExTabPage tabSplit;
        private IxlaNex.Controls.ExButton btnShowMore;
        private IxlaNex.Controls.RadioFilterCtrl RadioFilterCtr;
        private IxlaNex.Controls.ExButton btnSaveIPod;
        private IxlaNex.Controls.ExTabPage tabRecorder;
        private IxlaNex.Controls.MenuExtender MenuExtender16x16;
        private ImageList smallImageList;
        private IxlaNex.Controls.MusicExplorerCtrl MusicExplorerCtr;
        private IxlaNex.Controls.ExTextBox txtIPodEdit;
        private IxlaNex.Controls.ExNumericUpDown numIPodEdit;
        private IxlaNex.Controls.ViewTipsCtrl viewMusicTabsTipsCtrl;
        private IxlaNex.Controls.ViewTipsCtrl viewRipTabTipsCtrl;
        private IxlaNex.Controls.ViewTipsCtrl viewIPodTabTipsCtrl;
        private IxlaNex.Controls.ViewTipsCtrl viewRadioTabTipsCtrl;
        private IxlaNex.Controls.ExLabel lblMusicSource;
        private IxlaNex.Controls.ExComboBox cmbMusicSource;
        private IxlaNex.Controls.ExPanel pnlPanelColor;
        private ToolStripMenuItem tsmiMusicManagerSettings;
        private IxlaNex.Controls.ExSplitContainer scRadio;
        private IxlaNex.Controls.ExListView lvRadioPlaylist;
        private IxlaNex.Controls.ExSplitContainer scRadioPlaylist;
        private IxlaNex.Controls.ExListView lvRadioPlaylistConfiguration;

        /// <summary>
        /// Stored in the shared settings under a fixed key, with true passed as GetValue's second
        /// argument. Convert.ToBoolean turns a stored bool or a "True"/"False" string into a bool.
        /// </summary>
        private bool pUseMiniPlayer
        {
            get
            {
                return Convert.ToBoolean(MusicManager.Settings.GetValue("6d0cd5e7-1b1d-40ec-87fd-c02c38dc419f", true));
            }
            set
            {
                MusicManager.Settings.SetValue("6d0cd5e7-1b1d-40ec-87fd-c02c38dc419f", value);
            }
        }

        /// <summary>
        /// The three search-mode properties below read cmbMusicSource.SelectedIndex: 0 means music
        /// folder, 1 rip folder, 2 record folder. The combo's item order must match. For example,
        /// index 1 makes only pRipToFolderSearch true, and index -1 makes all three false. Setting
        /// false here changes nothing; another mode is chosen through SelectedIndex directly.
        /// </summary>
        private bool pMusicFolderSearch
        {
            get
            {
                return cmbMusicSource.SelectedIndex == 0;
            }
            set
            {
                if (value)
                    cmbMusicSource.SelectedIndex = 0;
            }
        }

        private bool pRipToFolderSearch
        {
            get
            {
                return cmbMusicSource.SelectedIndex == 1;
            }
        }

        private bool pRecordToFolderSearch
        {
            get
            {
                return cmbMusicSource.SelectedIndex == 2;
            }
        }

        private Control pListViewColorCtrl
        {
            get
            {
                return MusicExplorerCtr.pLV;
            }
        }

        private Control pPanelBackColorCtrl
        {
            get
            {
                return pnlPanelColor;
            }
        }

        /// <summary>
        /// Builds TempPath as the system temp folder plus Paths.TempFolder and a trailing
        /// separator. It then takes five entries from GetTempFolders and assigns them in order to
        /// ripper, player, update, CD rip and burn paths. Only the ripper path gets a trailing
        /// separator. If fewer than five entries come back, the index throws, the rest is skipped,
        /// including ReCreateTempFolders, and the exception is logged.
        /// </summary>
        internal static void SetTempPaths()
        {
            try
            {
                TempPath = Path.Combine(Path.GetTempPath(), Paths.TempFolder) + Path.DirectorySeparatorChar;
                List<string> TempFolders = global::MusicManager.Classes.Helper.GetTempFolders(TempPath, 5, 5);
                TempRipperPath = TempFolders[0] + Path.DirectorySeparatorChar;
                TempPlayerPath = TempFolders[1];
                TempUpdatePath = TempFolders[2];
                TempRipCDPath = TempFolders[3];
                TempBurnPath = TempFolders[4];

                ReCreateTempFolders();
            }
            catch (Exception ex)
            {
                Logger.LogException("f856b621-d9f5-4921-8cf7-c06d291fd1e0", ex);
            }
        }

        /// <summary>
        /// Ensures AppData exists, runs ResetDirectory on TempPath, and then ensures the ripper,
        /// player, CD rip and burn subfolders. The subfolder calls come after the reset, so they
        /// exist afterwards whatever the reset did to TempPath. The player folder is locked last,
        /// once it exists. Any exception stops the remaining steps and is logged.
        /// </summary>
        private static void ReCreateTempFolders()
        {
            try
            {
                global::MusicManager.Classes.Helper.EnsureDirectoryExists(Paths.AppData);
                global::MusicManager.Classes.Helper.ResetDirectory(TempPath);
                global::MusicManager.Classes.Helper.EnsureDirectoryExists(new DirectoryInfo(TempRipperPath));
                global::MusicManager.Classes.Helper.EnsureDirectoryExists(new DirectoryInfo(TempPlayerPath));
                global::MusicManager.Classes.Helper.EnsureDirectoryExists(new DirectoryInfo(TempRipCDPath));
                global::MusicManager.Classes.Helper.EnsureDirectoryExists(new DirectoryInfo(TempBurnPath));
                ApplicationStart.LockTempPlayerFolder();
            }
            catch (Exception ex)
            {
                Logger.LogException("23e2027e-8231-46a3-97eb-77f20035ec7f", ex);
            }
        }

        #region MusicManager()
        /// <summary>
        /// Sets up the form without blocking on slow work. Settings and customization load
        /// synchronously here, while the rest of startup runs in MMLoader. The constructor must run
        /// on the UI thread because it records that thread's id and creates control handles.
        /// </summary>
        internal MusicManager(string[] args) : base(null)
        {
            try
            {
                //Skin The LoaderForm before anything else
                MMLoader = new global::MusicManager.BackgroundWorkers.Loader(this);
                // The customization load result is kept on the loader so the startup worker knows
                // whether it succeeded.
                MMLoader.pLoadedCustomization = CustHelper.Load();

                InitializeComponent();

                SettingsCtr.Visible = false;
                // Index 0 selects the music folder source, so pMusicFolderSearch is true when the
                // form first shows.
                cmbMusicSource.SelectedIndex = 0;

                viewMusicTabsTipsCtrl.pTips = Tips.GetMusicTabTips();
                viewRadioTabTipsCtrl.pTips = Tips.GetRadioTabTips();
                viewRipTabTipsCtrl.pTips = Tips.GetRipTabTips();
                viewIPodTabTipsCtrl.pTips = Tips.GetIPodTabTips();

                //Get rid of the tabs for now
                mainTab.TabPages.Remove(tabSplit);
                // The removed pages are still held in their fields, so they can be added back to
                // mainTab later; only the pages not removed here appear at first.
                mainTab.TabPages.Remove(tabIPod);
                mainTab.TabPages.Remove(tabRip);
                mainTab.TabPages.Remove(tabBurn);
                mainTab.TabPages.Remove(tabPlayer);
                mainTab.TabPages.Remove(tabRadio);
                mainTab.TabPages.Remove(tabRecorder);

                this.Text = "IxlaNex Music Manager";

                // Handlers are attached as soon as the copier exists, so no progress or completion
                // report from a later run is lost.
                TrackCopier = new iPodTrackCopier(this);
                TrackCopier.ProgressChanged += new ProgressChangedEventHandler(TrackCopier_ProgressChanged);
                TrackCopier.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TrackCopier_RunWorkerCompleted);

                RipperPool.Instance.Exited += new EventHandler(RipperPool_Exited);
       
                SetupSettingsCtrl();

                MusicExplorerCtr.pFileSearcher.pCommandLineArguments = args;
                // Records the UI thread id, since the constructor runs on the thread that owns the
                // form.
                MainThreadId = Thread.CurrentThread.ManagedThreadId;

                // The key name has to be set before Settings.Load, which is called right after.
                Settings.pEncryptionKeyName = ClassName;
                MMLoader.pLoadedSettings = Settings.Load();                

                // On a failed load, RestoreSysFiles runs and the load is retried once; the second
                // result is stored whatever it is, with no further retries.
                if (!MMLoader.pLoadedSettings)
                {
                    MMLoader.RestoreSysFiles();
                    MMLoader.pLoadedSettings = Settings.Load();
                }

                //Prevent VAC from becoming default device
                AudioDeviceHelper.EnsureVACIsNotDefaultDevice(true);

                // MinimumSize is set before Size, so the default size is applied against the
                // intended limit.
                MinimumSize = ComplexConstants.MinimumMMSize;

                Size = ComplexConstants.DefaultMMSize;                

                // Initialize is called before the event subscriptions that follow.
                ShoutcastSearcher.Initialize();
                ShoutcastSearcher.DocumentCompleted += ShoutcastSearcher_DocumentCompleted;
                ShoutcastSearcher.ShowMoreCompleted += ShoutcastSearcher_ShowMoreCompleted;
                ShoutcastSearcher.SortOrderChanged += ShoutcastSearcher_SortOrderChanged;

                MusicExplorerCtr.FileSearchCompleted += MusicExplorerCtr_FileSearchCompleted;
                MusicExplorerCtr.FileSearchStarted += MusicExplorerCtr_FileSearchStarted;
                MusicExplorerCtr.FindDuplicatesStatusChanged += MusicExplorerCtr_FindDuplicatesStatusChanged;
                MusicExplorerCtr.MusicListChanged += MusicExplorerCtr_MusicListChanged;

                // Subscribed before RunWorkerAsync, so the completion handler is in place when the
                // worker finishes.
                SharepodValidator.RunWorkerCompleted += SharepodValidator_RunWorkerCompleted;
                SharepodValidator.RunWorkerAsync();

                CalibrationPart1Completed += MusicManager_CalibrationPart1Completed;
                CalibrationReset += MusicManager_CalibrationReset;

                // The skin is applied before the explorer's PreInitialize and before OriginalWidth
                // is read.
                SetUpSkin();
                MusicExplorerCtr.PreInitialize(this);

                OriginalWidth = Width;
                BurnCtr.Dock = DockStyle.Fill;
                tabBurn.Controls.Add(BurnCtr);

                SplitTracksCtrl.Dock = DockStyle.Fill;
                tabSplit.Controls.Add(SplitTracksCtrl);

                SoundRecorderCtr.Dock = DockStyle.Fill;
                tabRecorder.Controls.Add(SoundRecorderCtr);

                // Removes the topmost entry from the Options menu.
                tsOptions.DropDownItems.Remove(tsmiTopmost);

                // The combo is emptied before refilling, so the StringConstants.MinTrackSizes list
                // is its only content.
                SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.Items.Clear();

                foreach (String strMinTrackSize in StringConstants.MinTrackSizes)
                    SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.Items.Add(strMinTrackSize);

                global::MusicManager.Classes.Helper.HideSystemFolders(Paths.AppData);
                // Handlers are attached before the loader starts, and mainTab is disabled until
                // LoaderFinished enables it again.
                MMLoader.RunWorkerCompleted += MMLoader_RunWorkerCompleted;
                MMLoader.ProgressChanged += MMLoader_ProgressChanged;
                MMLoader.RunWorkerAsync();
                mainTab.Enabled = false;

                ApplicationStart.RestartRequested += ApplicationStart_RestartRequested;
                // CreateControl gives the new control a window handle on this thread, so work
                // invoked through RipperCore.ParentControl runs on the UI thread.
                RipperCore.ParentControl = new Control();
                RipperCore.ParentControl.CreateControl();
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so the form can still open with the steps
                // after the failing one skipped. For example, a throw from Settings.Load means
                // MMLoader is never started and mainTab is never disabled.
                Logger.LogException("d455ac60-c4a4-4e3a-8ca9-e6c38cf3c4b7", ex);
            }
        }

        #region Event handlers
        /// <summary>
        /// Runs when the validation worker ends. If pSharepodValid is false, it logs and returns,
        /// so neither device listening nor iPodMonitor starts. Otherwise it sets the SharePodLib
        /// licence from labels 139 and 140 and asks for device-change messages on this form's
        /// Handle. Errors from that request are ignored, so iPodMonitor still starts.
        /// </summary>
        void SharepodValidator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (!SharepodValidator.pSharepodValid)
                {
                    Logger.LogMessage("14e48d61-5246-473c-b7f8-4437cd9d376a");
                    return;
                }

                SharePodLib.SharePodLib.SetLicence(AuthorizationHelper.GetLabel(139), AuthorizationHelper.GetLabel(140));
                try
                {
                    SharePodLib.Device.ListenForDeviceChanges(Handle);
                }
                catch { }
                iPodMonitor.ProgressChanged += new ProgressChangedEventHandler(iPodMonitor_ProgressChanged);
                iPodMonitor.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("30e24e6e-9931-4746-ab8d-0318575e359b", ex);
            }           
        }

        /// <summary>
        /// Progress 0 closes the splash screen, and progress 100 finishes startup; all other values
        /// are ignored.
        /// </summary>
        void MMLoader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0)
            {
                ApplicationStart.CloseSplashScreen();
            }
            else if (e.ProgressPercentage == 100)
                LoaderFinished();
        }

        /// <summary>
        /// A disabled mainTab means LoaderFinished has not run, because its finally block enables
        /// the tab. If the loader already reported 100, the tab is enabled and this does nothing,
        /// so startup is not finished twice.
        /// </summary>
        void MMLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //This is just in case it didn't finish yet
            if (!mainTab.Enabled)
                LoaderFinished();
        }

        /// <summary>
        /// If the loader allows launch, this initializes the form, plays the favorite, and fixes
        /// the size through the resize handler; otherwise it closes the form. The finally block
        /// still enables mainTab and the menu items, closes the splash and refreshes, even after
        /// Close or an exception. Errors there, such as those from a closed form, are ignored.
        /// </summary>
        void LoaderFinished()
        {
            #region Try to launch MM
            try
            {
                if (MMLoader.pOKToLaunch)
                {
                    Initialize();
                    PlayFavoriteOnStart();               

                    MusicManager_ResizeEnd(null, null); //Hack to correct the size of MM. That's what happens if you remove MusicManager_ResizeEnd in switches
                }
                else
                    Close(); //Bye bye
            }
            catch (Exception ex)
            {
                Logger.LogException("ca03131c-458c-4a94-b1a4-59d84a77b6b0", ex);
            }
            finally
            {
                try
                {
                    // Enabling the tab also tells MMLoader_RunWorkerCompleted that startup has
                    // already finished.
                    mainTab.Enabled = true;
                    EnableMenuItems();
                    ApplicationStart.CloseSplashScreen();
                    this.Refresh();
                }
                catch
                { }
            }
            #endregion
        }
        #endregion Event handlers
        #endregion MusicManager()
        #endregion Private and public methods, properties and variables
    }
}
