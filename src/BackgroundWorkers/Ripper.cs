/*
 * Wraps a pooled ripping core for one listener: it forwards the core's track, progress and
 * completion events, decides where each finished recording is copied, and keeps an ads database up
 * to date. The constructors get the core from the ripper pool and clone its progress.
 * RunWorkerAsync then subscribes to the core's events and starts the core unless it is already
 * busy. Each finished track goes through UpdateAdsDB, which feeds a sliding window used for
 * flip-flop detection and may queue the track as an ad, and then through CanSaveFile into a copy
 * under the folder computed by SetRipToPath. Exit is only queued by CancelAsync; it saves the last
 * file, settles the final status and raises RunWorkerCompleted, while progress and completion
 * events are marshalled through the core's parent control when needed.
 */
using System;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using MusicManager;
using MusicManager.Delegates;
using MusicManager.Classes;
using MusicManager.Extensions.System;
using MusicManager.Objects;

namespace MusicManager.BackgroundWorkers
{
    internal class Ripper
    {
        #region Private Fields

        /// <summary>
        /// Guards the Cancelled flag: IsActive and IsRipping read it under this lock, and
        /// RunWorkerAsync and CancelAsync check and change it under the same lock, so a start and a
        /// cancel cannot interleave.
        /// </summary>
        private readonly object LockObject = new object(); // for syncing

        // radio stream buffer size for correcting song length
        private long BufferSize = 250000L;
        /// <summary>
        /// Lower and upper bounds, in seconds, that SetBufferSizes clamps the buffer to; BufferSize
        /// in bytes is rewritten to match whenever a bound is applied.
        /// </summary>
        private const int MinBufferSizeInSeconds = 10;
        private const int MaxBufferSizeInSeconds = 35;
        /// <summary>
        /// A track must round to at least this many seconds to be queued as an ad in UpdateAdsDB or
        /// to act as the start or end of a flip-flop.
        /// </summary>
        private const int MinValidAdSizeInSeconds = 7;
        /// <summary>
        /// Caps both the AllTracksQueue window that RunFlipFlopDetection trims to and the highest
        /// index DetectFlipFlop will walk to.
        /// </summary>
        private const int MaxFlipFlopSequence = 7;

        private readonly RipperCore Core;

        /// <summary>
        /// Latches to true the first time pBuffered is seen true inside pCanStartPlaying, and stays
        /// true afterwards even if the buffered amount is later reported lower.
        /// </summary>
        private bool StartedPlaying;

        #region Ads

        /// <summary>
        /// Ad built for the track the core is currently writing; it is replaced on every
        /// OnTrackCreated and reused by UpdateAdsDB only when its RipperFilePath still matches the
        /// finished file.
        /// </summary>
        private Ad CurrentAd;
        /// <summary>
        /// Ad candidates collected during this session; flip-flop detection removes entries from
        /// it, and FlushAds writes what remains to the ads database only when ad-free mode is on.
        /// </summary>
        private readonly List<Ad> AdsQueue = new List<Ad>();
        /// <summary>
        /// Sliding window of recently finished tracks, oldest first, in which RunFlipFlopDetection
        /// looks for a track that repeats around shorter ones.
        /// </summary>
        private readonly List<Ad> AllTracksQueue = new List<Ad>();
        private readonly Dictionary<string, Ad> SavedFlipFlops = new Dictionary<string, Ad>();
        /// <summary>
        /// Flip-flop tracks found so far, keyed by lower-cased original name so each name is stored
        /// once; FlushAds writes all of them to the ads database regardless of the ad-free setting.
        /// </summary>
        private readonly Dictionary<string, Ad> DetectedFlipFlops = new Dictionary<string, Ad>();

        #endregion Ads

        /// <summary>
        /// Reset to false for every new track; while true, UpdateAdsDB does not queue the finished
        /// track as an ad.
        /// </summary>
        private bool TrackWasTruncated;
        /// <summary>
        /// Starts at 1 and is incremented in SaveCurrentFile after UpdateAdsDB runs, so the first
        /// track after start or after a pause still sees 1 and is never queued as an ad, which
        /// needs at least 2.
        /// </summary>
        private int RippedTracksCount = 1;
        private bool Pause;
        private ProgressChangedEventHandler ProgressChangedHandler;
        private RunWorkerCompletedEventHandler RunWorkerCompletedHandler;
        private OnTrackCreatedEventHandler TrackCreatedHandler;

        #endregion Private Fields

        #region Properties

        #region Statuses

        /// <summary>
        /// True until CancelAsync sets Cancelled or the core's background worker has exited,
        /// whichever comes first.
        /// </summary>
        public bool IsActive
        {
            get
            {
                lock (LockObject)
                {
                    return !Cancelled && !Helper.BackgroundWorkerExited(Core);
                }
            }
        }

        public bool IsRipping
        {
            get
            {
                lock (LockObject)
                {
                    // Reads this wrapper's progress copy, which SyncProgress refreshes from the
                    // core, so the status may lag the core until the next progress event.
                    return !Cancelled && !Helper.BackgroundWorkerExited(Core) && pProgress.Status == Status.Ripping;
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return Core.IsBusy;
            }
        }

        #endregion Statuses

        #region From Core

        public int pBufferSizeInSeconds { get; private set; }
        public string pUrl
        {
            get
            {
                return Core.Url;
            }
        }

        public int pRippedTracksCount
        {
            get
            {
                return RippedTracksCount;
            }
        }

        /// <summary>
        /// Prefers the genre from the favourite station's tags when the core has a favourite with
        /// tags, and falls back to the genre the core reports.
        /// </summary>
        public string pGenre
        {
            get
            {
                if (Core.FRS != null && Core.FRS.Tags.HasValue)
                    return Core.FRS.Tags.Value.Genre;

                return Core.Genre;
            }
        }

        public bool pFailedToConnect
        {
            get
            {
                return Core.FailedToConnect;
            }
        }

        public string OriginalName
        {
            get
            {
                // Maps the core's current temporary file back to the name it was created under,
                // using the core's own mapping.
                return Core.GetOriginalFileName(Core.NewFileName);
            }
        }

        public bool pTrackChanged { get; set; }
        public bool pAdvancedRadioPlayer { get; set; }
        public string pRadioText { get; set; }
        public string pCurrentFileFullPath
        {
            get
            {
                return Core.NewFileName;
            }
        }

        public double pTotalDownloadedSize
        {
            get
            {
                return Core.TotalDownloadedSize;
            }
        }

        /// <summary>
        /// Reports whether playback may begin: once pBuffered has been true, this stays true. In
        /// advanced player mode, if playback never started and more than three tracks have already
        /// been counted, it logs the station and refuses; any exception also yields false.
        /// </summary>
        public bool pCanStartPlaying
        {
            get
            {
                try
                {
                    var buffered = pBuffered;
                    if (buffered)
                        StartedPlaying = true;

                    if (pAdvancedRadioPlayer && !StartedPlaying && RippedTracksCount > 3)
                    {
                        Logger.LogMessage(Core.PlaylistFileId + Environment.NewLine + Core.StationName, "a59b7df7-0a2d-4cbb-92cd-1d6d54c91e78");
                        return false;
                    }
                    return StartedPlaying;
                }
                catch (Exception ex)
                {
                    Logger.LogException("77f61027-c5bb-4959-b1de-d5b520988707", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// The buffer counts as filled only when both the downloaded bytes reach BufferSize and the
        /// same bytes, converted at the core's bit rate, reach pBufferSizeInSeconds. A zero bit
        /// rate makes the seconds conversion overflow, which is logged and reported as false.
        /// </summary>
        public bool pBuffered
        {
            get
            {
                try
                {
                    var currentBufferedSeconds = GetDurationInSeconds(Core.BitRate, Core.Progress.DownloadedSize);
                    return Core.Progress.DownloadedSize >= BufferSize && currentBufferedSeconds >= pBufferSizeInSeconds;
                }
                catch (Exception ex)
                {
                    Logger.LogException("2aea7cab-6b96-41e3-ac62-31e2b9cfc3c2", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Percentage of the target buffer downloaded so far, capped at 100. For example, at 128
        /// kbit/s with a 15 s target the buffer is 245,760 bytes, so 122,880 downloaded bytes give
        /// 50. A zero bit rate gives a zero buffer, the division cannot be converted to an int, and
        /// the result is 0.
        /// </summary>
        public int pBufferPercent
        {
            get
            {
                int result = 0;
                try
                {
                    double buffer = BytesFromBitRate(Core.BitRate, pBufferSizeInSeconds);

                    result = Convert.ToInt32(((double)Core.Progress.DownloadedSize / buffer) * 100d);
                    if (result > 100)
                        result = 100;
                }
                catch (Exception ex)
                {
                    result = 0;
                    Logger.LogException("aa208a3d-6d29-4759-8aba-856bdf005846", ex);
                }
                return result;
            }
        }

        public Status? pRipToIPodCancelStatus { get; set; }

        public long pDownloadSpeedPerSecond
        {
            get
            {
                return Core.DownloadSpeedPerSecond;
            }
        }

        #endregion From Core

        #region From RipperCore, Cloned

        public string pPlaylist { get; set; }

        public bool pRipToIPod { get; set; }
        public bool pRipToCD { get; set; }

        public string pStationName
        {
            get
            {
                return Core.StationName;
            }
        }

        /// <summary>
        /// The getter reports the core's bit rate; the setter only recomputes the buffer sizes from
        /// that core bit rate via SetBufferSizes.
        /// </summary>
        public string pBitRate
        {
            get
            {
                return Core.BitRate.ToString();
            }
            set
            {
                SetBufferSizes();
            }
        }

        public double pMinTrackSize { get; set; }

        public bool pSmartReplace { get; set; }

        public bool pMoveToLib { get; set; }

        public string pLibPath { get; set; }

        public string pTempPath
        {
            get
            {
                return Core.TempPath;
            }
        }

        public string pBaseTempPath
        {
            get
            {
                return Core.BaseTempPath;
            }
        }

        public RipperProgress pProgress { get; set; }

        #endregion From RipperCore, Cloned

        #region Custom

        public bool pFinishCurrentAndStop { get; set; }

        public string pRipToPath { get; private set; }

        public FavoriteRadioStation pFRS
        {
            get
            {
                return Core.FRS;
            }
        }

        /// <summary>
        /// Length in seconds, to three decimals, of what the core has downloaded so far at its
        /// current bit rate.
        /// </summary>
        public double pDuration
        {
            get
            {
                return GetDuration(Core.BitRate, Core.Progress.DownloadedSize);
            }
        }

        public Ad pCurrentAd
        {
            get
            {
                return CurrentAd;
            }
        }

        /// <summary>
        /// Builds ID3 tags for saved files: the favourite station's tags when present, otherwise
        /// empty tags with the core's genre formatted. The year is always the current year and the
        /// bitrate is the core's. Because the favourite's Tags is a nullable struct, Value hands
        /// back a copy, so these edits do not change the favourite itself.
        /// </summary>
        public ID3Base.ID3Tags pTags
        {
            get
            {
                ID3Base.ID3Tags tags;
                if (Core.FRS == null || !Core.FRS.Tags.HasValue)
                {
                    tags = new ID3Base.ID3Tags();
                    tags.Year = (short)DateTime.Now.Year;
                    tags.Genre = Helper.FormatGenre(Core.Genre);
                }
                else
                {
                    tags = Core.FRS.Tags.Value;
                    tags.Year = (short)DateTime.Now.Year;
                }

                tags.Bitrate = (uint)Core.BitRate;
                return tags;
            }
        }

        public AdvancedRadioPlayerAction pRadioPlayerAction { get; set; }

        public Guid pRipperId { get; private set; }

        public string pPlaylistFileId
        {
            get
            {
                return Core.PlaylistFileId;
            }
        }

        /// <summary>
        /// Setting true resets RippedTracksCount to 1; setting false leaves the count as it is.
        /// </summary>
        public bool pPause
        {
            get
            {
                return Pause;
            }
            set
            {
                Pause = value;

                // Prevent saving the first track in current stream if previously paused
                if (Pause)
                    RippedTracksCount = 1;
            }
        }

        /// <summary>
        /// Set once by CancelAsync and never cleared; RunWorkerAsync refuses to start once it is
        /// true.
        /// </summary>
        public bool Cancelled { get; private set; }
        public DateTime CancellationTime { get; private set; }

        #endregion Custom

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Shared defaults for both public constructors; every instance gets a fresh pRipperId,
        /// which Equals and GetHashCode rely on.
        /// </summary>
        private Ripper()
        {
            pRipperId = Guid.NewGuid();
            pRadioPlayerAction = AdvancedRadioPlayerAction.None;
            pRadioText = string.Empty;
            pBufferSizeInSeconds = MinBufferSizeInSeconds;
            pSmartReplace = true;
            pMoveToLib = true;
            pLibPath = string.Empty;
        }

        public Ripper(string baseTempPath, string playlistFileId)
            : this()
        {
            // The pool hands back a core for this playlist and registers this wrapper with it; the
            // core may already be running for another wrapper, which RunWorkerAsync checks through
            // IsBusy.
            Core = global::MusicManager.Classes.RipperPool.Instance.RequestRipper(baseTempPath, playlistFileId, this);
            // This wrapper works on its own clone of the core's progress so Exit can set final
            // statuses without touching the shared core; SyncProgress copies selected fields back
            // in.
            pProgress = Core.Progress.Clone();
        }

        public Ripper(string baseTempPath, FavoriteRadioStation frs)
            : this()
        {
            Core = global::MusicManager.Classes.RipperPool.Instance.RequestRipper(baseTempPath, frs, this);
            pProgress = Core.Progress.Clone();
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Custom accessors keep the handler in a private field that ReportProgress invokes
        /// directly; Synchronized makes each add or remove lock on this instance.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ProgressChangedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ProgressChangedHandler -= value; }
        }

        public event RunWorkerCompletedEventHandler RunWorkerCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { RunWorkerCompletedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { RunWorkerCompletedHandler -= value; }
        }

        public event OnTrackCreatedEventHandler OnTrackCreated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { TrackCreatedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { TrackCreatedHandler -= value; }
        }

        public static byte[] CryptionSalt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        #endregion Events

        #region Event Handlers

        #region From RipperCore

        /// <summary>
        /// When the core's worker completes, this wrapper cancels itself, which unsubscribes from
        /// the core and queues Exit to report completion.
        /// </summary>
        private void Ripper_OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                CancelAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("30f48971-f415-44a4-ac66-377b8c8b373c", ex);
            }
        }

        /// <summary>
        /// Refreshes the local progress copy before forwarding, so subscribers reading pProgress in
        /// the handler see the core's latest status, title and size.
        /// </summary>
        private void Ripper_OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                SyncProgress();
                ReportProgress(0, e.UserState);
            }
            catch (Exception ex)
            {
                Logger.LogException("bfe98870-8582-471e-a990-7090d08f2479", ex);
            }
        }

        /// <summary>
        /// Forwards an updated favourite station to subscribers as the progress event's UserState,
        /// after the same progress refresh.
        /// </summary>
        private void Ripper_OnUpdateFavoriteUrl(object sender, FavoriteRadioStation frs)
        {
            try
            {
                SyncProgress();
                ReportProgress(0, frs);
            }
            catch (Exception ex)
            {
                Logger.LogException("90cf2740-51ac-4c34-9db0-1a721b11416e", ex);
            }
        }

        /// <summary>
        /// Called when the core finishes a track. With finish-current-and-stop set, CancelAsync
        /// ends the session and Exit saves the file; otherwise the finished file is saved on a pool
        /// thread while ripping continues.
        /// </summary>
        private void Ripper_OnTrackSaved(object sender, FileInfo track)
        {
            try
            {
                if (pFinishCurrentAndStop)
                    CancelAsync();
                else
                    SaveCurrentFileAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("69b17d5b-65a9-422d-bff4-05bb92115225", ex);
            }
        }

        /// <summary>
        /// Runs for each new track file: the target folder is recomputed first so the new Ad
        /// records the current pRipToPath, and the truncation flag is cleared before any size
        /// checks on this track.
        /// </summary>
        private void Ripper_OnTrackCreated(object sender, FileInfo track)
        {
            try
            {
                SetRipToPath();
                pTrackChanged = true;
                TrackWasTruncated = false;

                // CreateAd returns null if the file cannot be read; UpdateAdsDB then builds a
                // fresh Ad for the finished file.
                CurrentAd = CreateAd(track.FullName);
                if (TrackCreatedHandler != null)
                    TrackCreatedHandler(this, track);
            }
            catch (Exception ex)
            {
                Logger.LogException("aafda9e5-a821-44ff-ac6a-40aabd66c843", ex);
            }
        }

        #endregion From RipperCore

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Attaches this wrapper to the core and starts it. Each call adds the five handlers that
        /// Unubscribe removes.
        /// </summary>
        public void RunWorkerAsync()
        {
            lock (LockObject)
            {
                // A cancelled ripper cannot be started again
                if (Cancelled)
                    throw new InvalidOperationException("3ffa03c3-0ede-4ed1-869e-bc1c292ad373");

                Core.OnTrackCreated += Ripper_OnTrackCreated;
                Core.OnTrackSaved += Ripper_OnTrackSaved;
                Core.OnUpdateFavoriteUrl += Ripper_OnUpdateFavoriteUrl;
                Core.ProgressChanged += Ripper_OnProgressChanged;
                Core.RunWorkerCompleted += Ripper_OnRunWorkerCompleted;

                // A busy core is already ripping for someone else, so only the target folder is
                // set here; OnTrackCreated will set it again for the next track.
                if (Core.IsBusy)
                    SetRipToPath();
                else
                    Core.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Ends the session at most once: later calls return straight away. The work is done under
        /// the lock, and the file name is captured now, so Exit handles the track that was current
        /// at cancellation even if the core moves on.
        /// </summary>
        public void CancelAsync()
        {
            lock (LockObject)
            {
                // Ignore the call if already cancelled
                if (Cancelled)
                    return;

                Cancelled = true;
                CancellationTime = DateTime.Now;

                SyncProgress();
                // Detaching first stops further progress, track and completion events from
                // reaching this wrapper while Exit runs.
                Unubscribe();

                // Writes detected flip-flops, and queued ads when ad-free mode is on, to the ads
                // database before the session ends.
                FlushAds();

                ThreadPool.QueueUserWorkItem(new WaitCallback(Exit), Core.NewFileName);
            }
        }

        /// <summary>
        /// Copies a file into a given folder on a pool thread; nothing happens if the source does
        /// not exist. The array layout, source first and folder second, is what
        /// MoveExternalFileToLibrary expects.
        /// </summary>
        public void SaveExternalFile(string fileName, string folderPath)
        {
            if (!File.Exists(fileName))
                return;

            var action = new string[] { fileName, folderPath };
            ThreadPool.QueueUserWorkItem(MoveExternalFileToLibrary, action);
        }

        public static byte[] GetCryptionSalt(string input)
        {
            try
            {
                return Helper.Get128Bytes(Helper.WMPFileTypes);
            }
            catch
            {
            }
            return CryptionSalt;
        }

        #region Overriden

        /// <summary>
        /// Two rippers are equal only when they share a pRipperId; since each constructor creates a
        /// new Guid, this amounts to comparing instances.
        /// </summary>
        public override bool Equals(object obj)
        {
            Ripper target = obj as Ripper;
            if (target == null)
                return false;

            return target.pRipperId == this.pRipperId;
        }

        public override int GetHashCode()
        {
            return this.pRipperId.GetHashCode();
        }

        #endregion Overriden

        #region Helpers

        /// <summary>
        /// Computes the folder that finished tracks are copied to: the library path plus a
        /// station-named subfolder with a trailing separator. Because ripToPath starts as pLibPath,
        /// returning early for iPod or CD targets, or failing, still leaves pRipToPath set to the
        /// library path.
        /// </summary>
        private void SetRipToPath()
        {
            string ripToPath = pLibPath; // pRipToPath is set once, whole: a save on another thread reads it
            try
            {
                if (pRipToIPod || pRipToCD)
                    return;

                string subFolder = string.Empty;
                // The favourite station's name wins; otherwise the core's station name is used
                // after its repeated characters are cleaned up. With neither, the subfolder stays
                // empty and Path.Combine returns the library path unchanged.
                if (Core.FRS != null && !string.IsNullOrEmpty(Core.FRS.StationName))
                    subFolder = Core.FRS.StationName;
                else if (!string.IsNullOrEmpty(Core.StationName))
                {
                    subFolder = Core.StationName;
                    subFolder = RipperCore.RemoveDoubleChars(subFolder);
                }
                subFolder = subFolder.RemoveIllegalFileSystemCharacters();
                if (subFolder.Length > 50)
                    subFolder = Helper.TrimToFirstWordOccurenceWithinRange(subFolder, " ", 50, MinBufferSizeInSeconds, MinBufferSizeInSeconds);

                ripToPath = Path.Combine(pLibPath, subFolder);
                // MoveFileToLibrary builds destinations by appending the file name directly to
                // pRipToPath, so the trailing separator is needed.
                ripToPath += Path.DirectorySeparatorChar;

                // Keep path to an acceptable length
                if (ripToPath.Length > 179)
                    ripToPath = pLibPath;
            }
            catch (Exception ex)
            {
                Logger.LogException("a6bbf207-a693-49b6-bef8-96d88782edf2", ex);
            }
            finally
            {
                pRipToPath = ripToPath;
                // The folder is only created when files will be copied into it; an empty path is
                // skipped.
                if (!string.IsNullOrEmpty(pRipToPath) && (pMoveToLib || pFinishCurrentAndStop))
                    Directory.CreateDirectory(pRipToPath);
            }
        }

        // exit routine
        private void Exit(object parameter)
        {
            // Runs on a pool thread after CancelAsync. It settles pProgress.Status, saving the
            // last file first when allowed, and always raises RunWorkerCompleted from the finally
            // block, including after the early returns for an error or a failed connection.
            try
            {
                var fileName = parameter.ToString();
                // An error status copied from the core by SyncProgress is kept as the final
                // status, and the last file is not saved.
                if (pProgress.Status == Status.Error)
                    return;

                if (Core.FailedToConnect)
                {
                    pProgress.Status = Status.FailedToConnect;
                    return;
                }

                // While the last file is saved synchronously, subscribers are shown Saving with a
                // percentage of 1. The previous status is then restored so the checks below start
                // from it.
                if (CanSaveFile(fileName))
                {
                    var previousStatus = pProgress.Status;
                    pProgress.Status = Status.Saving;
                    ReportProgress(1, null);
                    SaveCurrentFile(fileName);
                    pProgress.Status = previousStatus;
                }

                // Final status precedence: an iPod cancellation status set by the caller, then
                // Finished for finish-current-and-stop, otherwise Cancelled.
                if (pRipToIPodCancelStatus != null)
                    pProgress.Status = pRipToIPodCancelStatus.Value;
                else if (pFinishCurrentAndStop)
                    pProgress.Status = Status.Finished;
                else
                    pProgress.Status = Status.Cancelled;
            }
            catch (Exception ex)
            {
                Logger.LogException("2d316efa-2a10-4b71-821d-7c7e0c274db8", ex);
            }
            finally
            {
                ReportRunWorkerComplete();
            }
        }

        /// <summary>
        /// Removes exactly the five handlers RunWorkerAsync adds; any handler added there must also
        /// be removed here.
        /// </summary>
        private void Unubscribe()
        {
            Core.OnTrackCreated -= Ripper_OnTrackCreated;
            Core.OnTrackSaved -= Ripper_OnTrackSaved;
            Core.OnUpdateFavoriteUrl -= Ripper_OnUpdateFavoriteUrl;
            Core.ProgressChanged -= Ripper_OnProgressChanged;
            Core.RunWorkerCompleted -= Ripper_OnRunWorkerCompleted;
        }

        /// <summary>
        /// Copies title, downloaded size, error message and status from the core into the local
        /// progress copy, cloning the core's progress first if the copy is missing.
        /// </summary>
        private void SyncProgress()
        {
            if (pProgress == null)
                pProgress = Core.Progress.Clone();

            pProgress.CurrentTitle = Core.Progress.CurrentTitle;
            pProgress.DownloadedSize = Core.Progress.DownloadedSize;
            pProgress.ErrorMessage = Core.Progress.ErrorMessage;
            pProgress.Status = Core.Progress.Status;
        }

        /// <summary>
        /// Raises ProgressChanged with this wrapper as sender. When the parent control reports
        /// InvokeRequired, the call goes through its Invoke so handlers run on the control's
        /// thread. Exceptions from handlers are logged, not rethrown.
        /// </summary>
        private void ReportProgress(int progressPercentage, object userState)
        {
            try
            {
                if (ProgressChangedHandler == null)
                    return;

                if (RipperCore.ParentControl.InvokeRequired)
                {
                    RipperCore.ParentControl.Invoke(ProgressChangedHandler, new object[] { this, new ProgressChangedEventArgs(progressPercentage, userState) });
                    return;
                }
                ProgressChangedHandler(this, new ProgressChangedEventArgs(progressPercentage, userState));
            }
            catch (Exception ex)
            {
                Logger.LogException("1722baeb-70c2-44a6-976b-5d248016abd4", ex);
            }
        }

        private void ReportRunWorkerComplete()
        {
            try
            {
                if (RunWorkerCompletedHandler == null)
                    return;

                if (RipperCore.ParentControl.InvokeRequired)
                {
                    // The core is passed as the result with no error and the cancelled flag false;
                    // the final outcome is read from pProgress.Status, which Exit sets before
                    // calling this.
                    RipperCore.ParentControl.Invoke(RunWorkerCompletedHandler, new object[] { this, new RunWorkerCompletedEventArgs(Core, null, false) });
                    return;
                }
                RunWorkerCompletedHandler(this, new RunWorkerCompletedEventArgs(Core, null, false));
            }
            catch (Exception ex)
            {
                Logger.LogException("142d1114-2034-4c9d-a0bb-7270c664d2e1", ex);
            }
        }

        /// <summary>
        /// Treats bitRate as kilobits per second and a kilobyte as 1,024 bytes, so seconds = bytes
        /// × 8 / 1024 / bitRate. For example, 1,048,576 bytes at 128 give 64.000. A zero bit rate
        /// gives infinity instead of throwing.
        /// </summary>
        private double GetDuration(int bitRate, long fileSizeInBytes)
        {
            double result = fileSizeInBytes / 1024d;
            result *= 8;
            result /= (double)bitRate;
            result = Math.Round(result, 3);
            return result;
        }

        /// <summary>
        /// Same formula rounded to whole seconds with Math.Round's default to-even rule: 250,000
        /// bytes at 128 give 15.26, so 15. At 128 kbit/s this is bytes / 16384, so a track must
        /// exceed 106,496 bytes (6.5 s, which rounds to 6) to reach 7 seconds. A zero bit rate
        /// makes Convert.ToInt32 throw.
        /// </summary>
        private int GetDurationInSeconds(int bitRate, long fileSizeInBytes)
        {
            double result = fileSizeInBytes / 1024d;
            result *= 8;
            result /= (double)bitRate;
            return Convert.ToInt32(Math.Round(result));
        }

        /// <summary>
        /// Inverse of GetDurationInSeconds using integer arithmetic, so bits / 8 truncates before
        /// the multiply. For example, 320 × 10 = 3,200 bits, 400 bytes per kilobyte, 409,600 bytes;
        /// 100 × 11 = 1,100, which truncates to 137, giving 140,288.
        /// </summary>
        private long BytesFromBitRate(long bitRate, long seconds)
        {
            long bits = bitRate * seconds;
            long bytes = bits / 8;

            return bytes * 1024;
        }

        /// <summary>
        /// Clamps the buffer duration to 10..35 seconds and resizes BufferSize to match only when
        /// clamping happens. The default 250,000 bytes gives 15 s at 128 kbit/s (kept), 6 s at 320
        /// (raised to 10 s, 409,600 bytes) and 61 s at 32 (cut to 35 s, 143,360 bytes).
        /// </summary>
        private void SetBufferSizes()
        {
            pBufferSizeInSeconds = GetDurationInSeconds(Core.BitRate, BufferSize);

            if (pBufferSizeInSeconds < MinBufferSizeInSeconds)
            {
                pBufferSizeInSeconds = MinBufferSizeInSeconds;
                BufferSize = BytesFromBitRate(Core.BitRate, pBufferSizeInSeconds);
            }
            else if (pBufferSizeInSeconds > MaxBufferSizeInSeconds)
            {
                pBufferSizeInSeconds = MaxBufferSizeInSeconds;
                BufferSize = BytesFromBitRate(Core.BitRate, pBufferSizeInSeconds);
            }
        }

        private void SaveCurrentFileAsync()
        {
            // The file name is captured when the work is queued, before the core can switch to a
            // newer file.
            ThreadPool.QueueUserWorkItem(SaveCurrentFile, Core.NewFileName);
        }

        /// <summary>
        /// Decides whether a finished file should go to the library. A missing file or pMoveToLib
        /// turned off always blocks it. Advanced player mode accepts any existing file; otherwise
        /// it must reach pMinTrackSize bytes and not be filtered by the ads database under its
        /// original name.
        /// </summary>
        private bool CanSaveFile(string fileName)
        {
            if (!File.Exists(fileName) || !pMoveToLib)
                return false;

            if (pAdvancedRadioPlayer)
                return true;

            FileInfo track = new FileInfo(fileName);

            // reindentify track with original file name
            // for filtering of advanced radio player
            string originalName = Core.GetOriginalFileName(fileName);

            return track.Length >= pMinTrackSize && !MusicManager.AdsDB.FilteredContent(originalName);
        }

        /// <summary>
        /// Saves one finished track. The ads database is updated before the save check, so tracks
        /// too short to keep are still recorded as ads, and the track count rises even when nothing
        /// is copied.
        /// </summary>
        private void SaveCurrentFile(object parameter)
        {
            try
            {
                var fileName = parameter.ToString();
                if (!File.Exists(fileName))
                    return;

                UpdateAdsDB(fileName);

                RippedTracksCount++;

                if (!CanSaveFile(fileName))
                    return;

                // Advanced player mode copies into pRipToPath with Path.Combine and leaves the
                // temporary file in place; the normal path also hands the temporary file to the
                // memory manager.
                if (pAdvancedRadioPlayer)
                    MoveExternalFileToLibrary(new string[] { fileName, pRipToPath });
                else
                    MoveFileToLibrary(fileName);
            }
            catch (Exception ex)
            {
                Logger.LogException("d205d66e-c592-41c9-b1f4-b0d66194fc08", ex);
            }
        }

        /// <summary>
        /// Copies a finished track into pRipToPath and then writes ID3 tags at the destination. It
        /// repeats the size and filter check because it can be reached without CanSaveFile having
        /// run first.
        /// </summary>
        private void MoveFileToLibrary(string fileName)
        {
            try
            {
                FileInfo track = new FileInfo(fileName);

                // reindentify track with original file name
                // for filtering of advanced radio player
                string originalName = Core.GetOriginalFileName(fileName);

                // A rejected file goes to the memory manager for later removal, and nothing is
                // copied.
                if (track.Length < pMinTrackSize || MusicManager.AdsDB.FilteredContent(originalName))
                {
                    // If by any chance the bgworker has already exited and the file is less than the minimum track saved
                    // Disable uploading to lib and add file to mem manager that will delete it later
                    if (Helper.BackgroundWorkerExited(Core))
                        pMoveToLib = false;

                    MusicManager.MemManager.AddFile(track.FullName);
                    return;
                }

                // Plain concatenation relies on the trailing separator SetRipToPath adds.
                string destination = pRipToPath + track.Name;

                if (Directory.Exists(pRipToPath))
                {
                    if (File.Exists(destination))
                    {
                        // With smart replace, an existing copy is overwritten only by a strictly
                        // larger file. When the new file is not larger, it is handed to the memory
                        // manager and the existing copy stays. Without smart replace, an existing
                        // file is left untouched.
                        if (pSmartReplace)
                        {
                            FileInfo existing = new FileInfo(destination);
                            try
                            {
                                if (track.Length > existing.Length)
                                    track.CopyTo(destination, true);
                                else if (track.Length <= existing.Length)
                                    MusicManager.MemManager.AddFile(track.FullName);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException("c5985a6f-df43-4abf-b2c6-ec969111b684", ex);
                            }
                        }
                    }
                    else
                        track.CopyTo(destination);
                }
                else
                {
                    Helper.EnsureDirectoryExists(new DirectoryInfo(pRipToPath));
                    track.CopyTo(destination);
                }

                // After copying, the temporary ripped file is given to the memory manager.
                if (track.Exists)
                    MusicManager.MemManager.AddFile(track.FullName);

                // Edit Tags
                WriteTags(destination);
            }
            catch (Exception ex)
            {
                Logger.LogException("bef14510-0c31-4d51-a0c4-a455cf9ddb8e", ex);
            }
        }

        /// <summary>
        /// Expects a two-element string array, source file then destination folder; a wrong cast or
        /// a missing file is caught and logged. Existing destinations follow the same
        /// strictly-larger smart replace rule, and tags are written to whatever file is then at the
        /// destination.
        /// </summary>
        private void MoveExternalFileToLibrary(object parameter)
        {
            try
            {
                string[] parameters = (string[])parameter;
                FileInfo track = new FileInfo(parameters[0]);
                string ripToPath = parameters[1];

                string destination = Path.Combine(ripToPath, track.Name);

                if (Directory.Exists(ripToPath))
                {
                    if (File.Exists(destination))
                    {
                        if (pSmartReplace)
                        {
                            FileInfo existing = new FileInfo(destination);
                            try
                            {
                                if (track.Length > existing.Length)
                                    track.CopyTo(destination, true);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException("4f14e1a3-f2a0-4ed4-9595-290c8abcf86e", ex);
                            }
                        }
                    }
                    else
                        track.CopyTo(destination);
                }
                else
                {
                    Helper.EnsureDirectoryExists(new DirectoryInfo(ripToPath));
                    track.CopyTo(destination);
                }

                // Edit Tags
                WriteTags(destination);
            }
            catch (Exception ex)
            {
                Logger.LogException("1cd4cc2c-8d57-4f97-8cc1-e4e9dc07ca70", ex);
            }
        }

        /// <summary>
        /// Writes the tags built by pTags into the file; a missing file is skipped and failures are
        /// only logged.
        /// </summary>
        private void WriteTags(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return;

                FileInfo newFile = new FileInfo(filePath);
                ID3Base.WriteTagsToFile(newFile, pTags);
            }
            catch (Exception ex)
            {
                Logger.LogException("d999ea52-56f9-423c-a7dc-9587567798e6", ex);
            }
        }

        /// <summary>
        /// A run of tracks where StartTrack and EndTrack have the same original name and Flops
        /// holds the differently named tracks between them.
        /// </summary>
        private struct FlipFlop
        {
            public Ad StartTrack;
            public Ad EndTrack;
            public List<Ad> Flops;
        }

        /// <summary>
        /// Scans the window for flip-flops starting at every index, and takes the matching tracks
        /// out of the ad candidates. The window needs at least 3 tracks: a start, one flop and an
        /// end.
        /// </summary>
        private void RunFlipFlopDetection()
        {
            try
            {
                if (AllTracksQueue.Count < 3)
                    return;

                List<FlipFlop> detectedFlipFlops = new List<FlipFlop>();
                for (int i = 0; i < AllTracksQueue.Count; i++)
                {
                    FlipFlop? detectedFlipFlop = DetectFlipFlop(i);
                    if (detectedFlipFlop != null)
                        detectedFlipFlops.Add(detectedFlipFlop.Value);
                }

                foreach (var flipFlop in detectedFlipFlops)
                {
                    // The start track and every flop are removed from AdsQueue; the end track is
                    // not removed here.
                    RemoveFromAdsQueue(flipFlop.StartTrack);
                    for (int i = 0; i < flipFlop.Flops.Count; i++)
                    {
                        Ad flipFlopTrack = flipFlop.Flops[i];

                        // Only the first flop seen with a given lower-cased original name is
                        // marked and stored; later duplicates are still removed from the queue.
                        if (!DetectedFlipFlops.ContainsKey(flipFlopTrack.OriginalName.ToLower()))
                        {
                            flipFlopTrack.FlipFlop = true;
                            DetectedFlipFlops.Add(flipFlopTrack.OriginalName.ToLower(), flipFlopTrack);
                        }

                        RemoveFromAdsQueue(flipFlopTrack);
                    }
                }

                // UpdateAdsDB adds one track per call and this removes at most one, so once the
                // window is full it stays at 7 entries after each pass and reaches 8 only while
                // detection runs.
                if (AllTracksQueue.Count > MaxFlipFlopSequence)
                    AllTracksQueue.RemoveAt(0);
            }
            catch (Exception ex)
            {
                Logger.LogException("0d0a6c02-fcf9-43d0-bd58-a521381c4b78", ex);
            }
        }

        /// <summary>
        /// Walks forward from index, collecting differently named tracks as flops until the start
        /// track's name appears again after at least one flop. For example, A, x, y, A gives flops
        /// x and y ending at the second A, and the result is kept only if ValidFlipFlop accepts it.
        /// An immediate repeat with no flops between is skipped, and returns null when no end is
        /// found or the walk passes index MaxFlipFlopSequence.
        /// </summary>
        private FlipFlop? DetectFlipFlop(int index)
        {
            try
            {
                FlipFlop result = new FlipFlop();
                result.StartTrack = AllTracksQueue[index];
                result.Flops = new List<Ad>();

                for (int i = index; i < AllTracksQueue.Count; i++)
                {
                    if (i > MaxFlipFlopSequence)
                        return null;

                    if (result.StartTrack.OriginalName != AllTracksQueue[i].OriginalName)
                        result.Flops.Add(AllTracksQueue[i]);

                    // Flip flop detection is bounded by the end track
                    else if (result.Flops.Count > 0)
                    {
                        result.EndTrack = AllTracksQueue[i];
                        if (ValidFlipFlop(result))
                            return result;

                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("2c6b1bc7-78dc-4304-a7f4-a9b6e4b15578", ex);
            }
            return null;
        }

        private bool ValidFlipFlop(FlipFlop flipFlop)
        {
            // Start and end tracks must be at least 7 seconds of sound
            if (GetDurationInSeconds(Core.BitRate, flipFlop.StartTrack.Size) < MinValidAdSizeInSeconds ||
                GetDurationInSeconds(Core.BitRate, flipFlop.EndTrack.Size) < MinValidAdSizeInSeconds)
                return false;

            // The flips between the start and end track can be of any sequence with the condition their size is less than the min(startTrack.size, endtrack.size)
            foreach (var flipFlopTrack in flipFlop.Flops)
                if (flipFlopTrack.Size >= flipFlop.StartTrack.Size || flipFlopTrack.Size >= flipFlop.EndTrack.Size)
                    return false;
            // For example, at 128 kbit/s, a 2 MB start and end with flops of 100 KB and 150 KB
            // pass: both ends are well over 7 s and each flop is smaller than both of them.
            return true;
        }

        /// <summary>
        /// Removes the first entry that List.Contains matches, using Ad's own equality.
        /// </summary>
        private void RemoveFromAdsQueue(Ad ad)
        {
            if (AdsQueue.Contains(ad))
                AdsQueue.Remove(ad);
        }

        private bool IsFlipFlop(string trackName)
        {
            try
            {
                foreach (string flipFlop in DetectedFlipFlops.Keys)
                    if (flipFlop.ApproximateCompare(trackName, 4))
                        return true;

                foreach (string flipFlop in SavedFlipFlops.Keys)
                    if (flipFlop.ApproximateCompare(trackName, 4))
                        return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("372795e4-2142-4270-a56d-f76bb9d0283b", ex);
            }
            return false;
        }

        /// <summary>
        /// Runs from CancelAsync under the lock. Detected flip-flops are always written; queued ads
        /// only when ad-free mode is enabled.
        /// </summary>
        private void FlushAds()
        {
            try
            {
                foreach (string key in DetectedFlipFlops.Keys)
                    MusicManager.AdsDB.Update(DetectedFlipFlops[key]);

                if (!MusicManager.AdFreeEnabled)
                    return;

                foreach (Ad ad in AdsQueue)
                    MusicManager.AdsDB.Update(ad);
            }
            catch (Exception ex)
            {
                Logger.LogException("eef19eee-c3cc-4462-b66a-8f84b9b324d4", ex);
            }
        }

        /// <summary>
        /// Queues the copy into the filtered folder and returns its expected relative path straight
        /// away, before the copy has run. If queueing fails, an empty string is returned.
        /// </summary>
        public string SaveFilteredFile(string filePath)
        {
            string result = string.Empty;
            try
            {
                ThreadPool.QueueUserWorkItem(SaveFilteredFileImpl, filePath);
                result = Path.Combine(AdsDatabase.FilteredFolderName, Path.GetFileName(filePath));
            }
            catch (Exception ex)
            {
                Logger.LogException("dcf724fd-11ee-46a9-9c5e-d216f14d0260", ex);
            }
            return result;
        }

        /// <summary>
        /// Copies a filtered file into the filtered folder, creating the folder first. An existing
        /// copy is replaced only by a strictly larger file with smart replace on; otherwise it is
        /// kept.
        /// </summary>
        private void SaveFilteredFileImpl(object parameter)
        {
            try
            {
                string destinationPath = AdsDatabase.FilteredFolderName + Path.DirectorySeparatorChar;
                Helper.EnsureDirectoryExists(destinationPath);

                FileInfo file = new FileInfo(parameter.ToString());
                string destination = destinationPath + file.Name;

                if (Directory.Exists(destinationPath))
                {
                    if (File.Exists(destination))
                    {
                        if (pSmartReplace)
                        {
                            FileInfo existing = new FileInfo(destination);
                            try
                            {
                                if (file.Length > existing.Length)
                                    file.CopyTo(destination, true);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException("b3bc9cef-0d70-4472-8a22-c0fe3cfb79b4", ex);
                            }
                        }
                    }
                    else
                        file.CopyTo(destination);
                }
                else
                {
                    Helper.EnsureDirectoryExists(new DirectoryInfo(destinationPath));
                    file.CopyTo(destination);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("bd7053d4-fe67-4274-8cd2-a546e24ed07b", ex);
            }
        }

        /// <summary>
        /// Records a finished track. It always enters the flip-flop window with its final size, and
        /// is then queued as an ad only when ad-free mode is on, the track was not truncated, the
        /// core is still ripping, no stop was requested and at least one track was already counted.
        /// </summary>
        private void UpdateAdsDB(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                    return;

                FileInfo track = new FileInfo(fileName);
                Ad ad = CurrentAd; // the core may have started the next track already: CurrentAd is then that track's
                if (ad == null || ad.RipperFilePath != track.FullName)
                    ad = CreateAd(fileName);

                // The Ad may have been created when the file was still small, so its size is
                // refreshed to the finished length.
                ad.Size = track.Length;
                AllTracksQueue.Add(ad);

                RunFlipFlopDetection();

                if (!MusicManager.AdFreeEnabled || TrackWasTruncated || Helper.BackgroundWorkerExited(Core) || pFinishCurrentAndStop || Core.Progress.Status != Status.Ripping || RippedTracksCount < 2)
                    return;

                int trackdurationInSeconds = GetDurationInSeconds(Core.BitRate, track.Length);
                // An ad candidate is shorter than a keepable track yet at least 7 seconds long.
                // For example, with pMinTrackSize at 1,000,000 bytes, a 500,000-byte file at 128
                // kbit/s rounds to 31 s and is queued.
                if (track.Length < pMinTrackSize && trackdurationInSeconds >= MinValidAdSizeInSeconds)
                {
                    // The ad's FilePath then points at the copy in the filtered folder, or is
                    // cleared when filtered files are not kept.
                    if (MusicManager.SaveFilteredFiles)
                        ad.FilePath = SaveFilteredFile(fileName);
                    else
                        ad.FilePath = string.Empty;

                    AdsQueue.Add(ad);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("e94c8c78-fbb5-4190-934d-8bd82a967250", ex);
            }
        }

        /// <summary>
        /// Builds an Ad from a track file using its current length, the core's station name and
        /// original file name, and the rip folder at that moment. It returns null for an empty name
        /// or when the file cannot be read.
        /// </summary>
        private Ad CreateAd(string newFileName)
        {
            try
            {
                if (string.IsNullOrEmpty(newFileName))
                    return null;

                FileInfo track = new FileInfo(newFileName);

                Ad ad = new Ad();
                ad.AdName = track.Name;
                ad.Size = track.Length;
                ad.StationName = Core.StationName;
                ad.OriginalName = Core.GetOriginalFileName(newFileName);
                ad.Exclude = false;
                ad.CustomTrack = false;
                // Both paths start as the ripped file; UpdateAdsDB may later point FilePath
                // elsewhere while RipperFilePath keeps identifying the ripped file.
                ad.RipperFilePath = ad.FilePath = track.FullName;
                ad.RipToPath = pRipToPath;

                return ad;
            }
            catch (Exception ex)
            {
                Logger.LogException("7f90d282-b5e0-41f4-9180-921e875c9c45", ex);
            }
            return null;
        }

        #endregion Helpers

        #endregion Methods

        #region Nested Types

        #region Enums

        /// <summary>
        /// Lifecycle states of a ripper, each with the display text given in its Description
        /// attribute.
        /// </summary>
        internal enum Status
        {
            [Description("Pending")]
            Pending,
            [Description("Initialized")]
            Initialized,
            [Description("Connected")]
            Connected,
            [Description("Ripping")]
            Ripping,
            [Description("Cancelled")]
            Cancelled,
            [Description("Saving")]
            Saving,
            [Description("Copying to iPod")]
            CopyingToIPod,
            [Description("Finished")]
            Finished,
            [Description("Finishing")]
            Finishing,
            [Description("iPod full")]
            IPodFull,
            [Description("Error")]
            Error,
            [Description("Failed to connect")]
            FailedToConnect
        }

        #endregion Enums

        #endregion Nested Types
    }
}
