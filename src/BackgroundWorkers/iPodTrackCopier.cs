/*
 * Runs iPod track copying on a background worker in one of two directions: files from the PC onto
 * the iPod into a playlist, or iPod tracks into a PC folder. Callers queue a batch with
 * CopyTracksToIPod or CopyTracksFromIPod. Each call gets iPod access, checks free space, adds the
 * batch to a pending list under AccessSemaphore and starts the worker if it is idle. OnDoWork then
 * repeats PerformUnitOfWork, which moves pending batches into the working lists, reports progress
 * and copies one batch per pass. The loop ends when the list for the current mode is empty, the
 * iPod disconnects or the worker is cancelled. On exit the queues and remaining totals are
 * cleared, iPod access is released and iPod changes are saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.Extensions.System.IO;
using SharePodLib.Export;
using SharePodLib.Parsers.iTunesDB;
using static MusicManager.BackgroundWorkers.ID3Base;
using ErrorLogger;

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Progress is reported as a percentage of tracks done out of all tracks queued since the
    /// worker last started, so batches added mid-run lower the percentage.
    /// </summary>
    class iPodTrackCopier : BackgroundWorker
    {
        #region Member Variables

        /// <summary>
        /// Only one mode holds at a time. Each queuing call overwrites CopyMode, and
        /// PerformUnitOfWork drains only the working list that matches it, so a batch of the other
        /// kind waits until the mode points back to it or PostCleanUp clears it.
        /// </summary>
        internal enum Mode
        {
            CopyFromIPod,
            CopyToIPod
        }

        private Mode CopyMode;
        /// <summary>
        /// Tracks not yet finished and all tracks queued since the worker started; together they
        /// drive the progress percentage in UpdateProgress.
        /// </summary>
        private int RemainingTracksToCopyCount;
        private int TotalTracksCount;
        /// <summary>
        /// Bytes queued but not yet copied. Both queuing calls add it to a new batch's size when
        /// checking free space, so batches already queued keep their room reserved.
        /// </summary>
        private long RemainingSizeToCopy;
        /// <summary>
        /// Bytes of tracks that copied successfully only; failed and skipped tracks add nothing.
        /// </summary>
        private long TotalCopiedSize;
        /// <summary>
        /// Result counters exposed through the p-properties. They are not guarded by a semaphore,
        /// build up across batches, and are reset by PreCleanUp only when a call arrives while the
        /// worker is idle.
        /// </summary>
        private int SkippedUnsupportedTracksCount;
        private int SkippedDuplicatedTracksCount;
        private int FailedToCopyTracksCount;
        private int SuccessfullyCopiedTracksCount;
        /// <summary>
        /// Working lists, used only from the worker thread, alongside pending lists that callers
        /// fill under AccessSemaphore; AddAddedItems moves pending batches into the working lists
        /// at the start of each pass.
        /// </summary>
        private List<CopyToIPodItem> CopyToIPodItems = new List<CopyToIPodItem>();
        private List<CopyFromIPodItem> CopyFromIPodItems = new List<CopyFromIPodItem>();
        private List<CopyToIPodItem> AddCopyToIPodItems = new List<CopyToIPodItem>();
        private List<CopyFromIPodItem> AddCopyFromIPodItems = new List<CopyFromIPodItem>();
        /// <summary>
        /// Replaced for every from-iPod batch by ReCreateExporter; its events feed the counters and
        /// the remaining totals.
        /// </summary>
        private IPodFileExporter IPodExporter;
        private MusicManager MM;
        /// <summary>
        /// AccessSemaphore guards the pending lists, the queuing calls and ItemCopied, while
        /// CountAccessSemaphore guards the remaining and total counts. Semaphore is not reentrant,
        /// so the count properties use a separate one and can be read while AccessSemaphore is
        /// held.
        /// </summary>
        private Semaphore AccessSemaphore = new Semaphore(1, 1);
        private Semaphore CountAccessSemaphore = new Semaphore(1, 1);
        /// <summary>
        /// True while this object holds iPod access of that kind. Once the worker is running,
        /// access is kept until OnDoWork's finally block releases it.
        /// </summary>
        private bool ObtainedCopyFromIPodAccess;
        private bool ObtainedCopyToIPodAccess;
        /// <summary>
        /// Set only by CopyTracksToIPod when it gets null or finds no supported file;
        /// CopyTracksFromIPod never sets it.
        /// </summary>
        private bool NothingToCopy;
        private System.Threading.Thread MainThread;
        /// <summary>
        /// One-second timer whose handler stops the exporter after the worker is cancelled;
        /// RestartTimer replaces it each time work starts.
        /// </summary>
        private CustomTimer CustTimer = new CustomTimer(1000);

        #endregion Member Variables

        #region Constructor

        /// <summary>
        /// Enables progress reports and cancellation. The timer subscribed here is unhooked and
        /// replaced by RestartTimer once OnDoWork runs.
        /// </summary>
        internal iPodTrackCopier(MusicManager mm)
        {
            try
            {
                this.WorkerReportsProgress = true;
                this.WorkerSupportsCancellation = true;
                this.MM = mm;
                this.CustTimer.ProgressChanged += new ProgressChangedEventHandler(CustTimer_ProgressChanged);
            }
            catch (Exception ex)
            {
                Logger.LogException("a4a7ebe4-1bee-4404-b047-b263381c5d12", ex);
            }
        }

        #endregion Constructor

        #region Properties

        internal bool pNothingToCopy
        {
            get
            {
                return NothingToCopy;
            }
        }

        internal iPodTrackCopier.Mode pCopyMode
        {
            get
            {
                return this.CopyMode;
            }
        }

        internal int pSuccessfullyCopiedTracksCount
        {
            get
            {
                return SuccessfullyCopiedTracksCount;
            }
        }

        internal int pSkippedUnsupportedTracksCount
        {
            get
            {
                return SkippedUnsupportedTracksCount;
            }
        }

        internal int pSkippedDuplicateTracksCount
        {
            get
            {
                return SkippedDuplicatedTracksCount;
            }
        }

        internal int pFailedToCopyTracksCount
        {
            get
            {
                return FailedToCopyTracksCount;
            }
        }

        internal long pTotalCopiedSize
        {
            get
            {
                return TotalCopiedSize;
            }
        }

        /// <summary>
        /// Each count property takes CountAccessSemaphore for a single read or write. A compound
        /// update such as += is therefore a locked read followed by a separate locked write, not
        /// one atomic step.
        /// </summary>
        private int pRemainingTracksToCopyCount
        {
            get
            {
                try
                {
                    this.CountAccessSemaphore.WaitOne();

                    return this.RemainingTracksToCopyCount;
                }
                finally
                {
                    this.CountAccessSemaphore.Release();
                }
            }

            set
            {
                try
                {
                    this.CountAccessSemaphore.WaitOne();

                    this.RemainingTracksToCopyCount = value;
                }
                finally
                {
                    this.CountAccessSemaphore.Release();
                }
            }
        }

        private int pTotalTracksCount
        {
            get
            {
                try
                {
                    this.CountAccessSemaphore.WaitOne();

                    return this.TotalTracksCount;
                }
                finally
                {
                    this.CountAccessSemaphore.Release();
                }
            }

            set
            {
                try
                {
                    this.CountAccessSemaphore.WaitOne();

                    this.TotalTracksCount = value;
                }
                finally
                {
                    this.CountAccessSemaphore.Release();
                }
            }
        }

        private long pRemainingSizeToCopy
        {
            get
            {
                try
                {
                    this.CountAccessSemaphore.WaitOne();

                    return this.RemainingSizeToCopy;
                }
                finally
                {
                    this.CountAccessSemaphore.Release();
                }
            }

            set
            {
                try
                {
                    this.CountAccessSemaphore.WaitOne();

                    this.RemainingSizeToCopy = value;
                }
                finally
                {
                    this.CountAccessSemaphore.Release();
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs on the worker thread. A pass returning false, from an empty list, a disconnect or
        /// an exception, ends the loop just as cancellation does.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                this.MainThread = Thread.CurrentThread;
                this.RestartTimer();

                while (!Helper.BackgroundWorkerExited(this) && this.PerformUnitOfWork() && this.MM.pIPodMonitor.pConnected)
                {
                    // A thread can never join itself, so this always waits the full second between
                    // passes.
                    Thread.CurrentThread.Join(1000); //give ui a chance to process pending user actions
                }
            }
            catch (ThreadAbortException) //Smart closing, don't bother
            {
                // Without ResetAbort the abort would be raised again at the end of the catch
                // block; resetting it lets the finally cleanup finish normally.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                Logger.LogException("a6ebd591-2bd7-4e42-ba19-ee0e98cbb981", ex);
            }
            finally
            {
                // Cleanup runs first so the queues are emptied before access is released. Errors
                // while releasing access or saving are swallowed so that disposal of the worker is
                // not disturbed.
                this.PostCleanUp();

                try
                {
                    if (ObtainedCopyToIPodAccess)
                    {
                        IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.CopyToIPod);
                        this.ObtainedCopyToIPodAccess = false;
                    }

                    if (ObtainedCopyFromIPodAccess)
                    {
                        IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.CopyFromIPod);
                        this.ObtainedCopyFromIPodAccess = false;
                    }

                    // Saves after either direction, including when the loop ended through an
                    // exception or a disconnect.
                    IPodHelper.SaveIPodChanges();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Fires about once a second. It does nothing unless the mode is copying from the iPod and
        /// the worker has been cancelled; it then stops the timer and asks the current exporter to
        /// stop copying.
        /// </summary>
        private void CustTimer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if ((this.CopyMode != Mode.CopyFromIPod) || !Helper.BackgroundWorkerExited(this))
                    return;

                //Stop timer
                CustTimer.CancelAsync();

                if (IPodExporter != null)
                {
                    this.IPodExporter.StopCopying();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("fabd922b-985f-4671-b3c0-7b11f149a47e", ex);
            }
        }

        /// <summary>
        /// Called by the exporter once per finished track. A track found in Result.TracksCopied
        /// counts as a success; any other track counts as a skipped duplicate, which matches the
        /// Skip collision behaviour passed to PerformCopy.
        /// </summary>
        private void IPodExporter_ProgressEvent(SharePodLib.Parsers.iTunesDB.Track track)
        {
            try
            {
                if (Helper.BackgroundWorkerExited(this))
                {
                    // The exporter is stopped, but this track is still counted and passed to
                    // ItemCopied below.
                    this.StopExporting();
                }

                // Subtraction happens only while the total is positive, so it can drop below zero
                // by at most one track. For example, 3 MB remaining minus a 5 MB track leaves -2
                // MB, after which nothing more is subtracted.
                if (pRemainingSizeToCopy > 0)
                {
                    pRemainingSizeToCopy -= track.FileSize.ByteCount;
                }

                if (IPodExporter.Result.TracksCopied.ContainsKey(track))
                {
                    ++SuccessfullyCopiedTracksCount;
                    this.TotalCopiedSize += track.FileSize.ByteCount;

                    try
                    {
                        // Copies album, artist, genre and year from the iPod database onto the
                        // written file. Year is set only when positive and is narrowed to short. A
                        // tagging failure is logged, but the track stays counted as copied.
                        ID3Tags tags = new ID3Tags();
                        tags.Album = track.Album;
                        tags.Artist = track.Artist;
                        tags.Genre = track.Genre;

                        if (track.Year > 0)
                        {
                            tags.Year = (short)track.Year;
                        }

                        String DestinationFile = IPodExporter.Result.TracksCopied[track];
                        ID3Base.WriteTagsToFile(new FileInfo(DestinationFile), tags);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("a3371c7c-fbaf-4fa3-be23-b2c4ecafd8ff", ex);
                    }
                }
                else
                {
                    ++SkippedDuplicatedTracksCount;
                }

                this.ItemCopied();
            }
            catch (Exception ex)
            {
                Logger.LogException("3bd96665-1381-4d34-b7dc-e8c2ab88f441", ex);
            }
        }

        /// <summary>
        /// A failed track counts as failed, reduces the remaining size and advances progress just
        /// like a finished one.
        /// </summary>
        private void IPodExporter_ProgressErrorEvent(SharePodLib.Parsers.iTunesDB.Track track, string errorMessage)
        {
            try
            {
                if (Helper.BackgroundWorkerExited(this))
                {
                    this.StopExporting();
                }

                ++this.FailedToCopyTracksCount;

                if (pRemainingSizeToCopy > 0)
                {
                    pRemainingSizeToCopy -= track.FileSize.ByteCount;
                }

                this.ItemCopied();
            }
            catch (Exception ex)
            {
                Logger.LogException("019a5adc-d0a7-4e3e-b000-068b3a057818", ex);
            }
        }

        /// <summary>
        /// Entry point for copying to the iPod. Each element must be a path string. Folders are
        /// expanded recursively, system files are dropped silently and unsupported files are
        /// counted. The surviving files are then queued through the private overload as a single
        /// batch.
        /// </summary>
        internal void CopyTracksToIPod(Array files, Playlist destinationPlaylist)
        {
            try
            {
                // Cleared on every call, so the flag only describes the latest request.
                this.NothingToCopy = false;

                if (files == null)
                {
                    this.NothingToCopy = true;
                    return;
                }

                // The counters are reset only when no run is active; while busy, the new skips add
                // to the current run's totals.
                if (!this.IsBusy)
                {
                    this.PreCleanUp();
                }

                List<FileInfo> fileInfoList = new List<FileInfo>();

                //Determine right away whether the user has selected a folder or a group of music files
                foreach (string file in files)
                {
                    //First case with folders
                    if (Directory.Exists(file))
                    {
                        DirectoryInfo selectedFolder = new DirectoryInfo(file);

                        foreach (FileInfo trackFile in selectedFolder.GetFilesRecursive("*.*"))
                        {
                            if (!Helper.SystemFile(trackFile))
                            {
                                if (Helper.IsValidIPodFile(trackFile.FullName))
                                {
                                    fileInfoList.Add(trackFile);
                                }
                                else
                                {
                                    ++this.SkippedUnsupportedTracksCount;
                                }
                            }
                        }
                    }
                    else if (File.Exists(file) && Helper.IsValidIPodFile(file))  //Second case with tracks
                    {
                        fileInfoList.Add(new FileInfo(file));
                    }
                    else
                    {
                        ++this.SkippedUnsupportedTracksCount;
                    }
                }

                if (fileInfoList.Count == 0)
                {
                    this.NothingToCopy = true;
                    return;
                }

                this.CopyTracksToIPod(fileInfoList, destinationPlaylist);
            }
            catch (Exception ex)
            {
                Logger.LogException("022ac42d-e9df-4b3c-ac46-ab99c1604425", ex);
            }
        }

        /// <summary>
        /// Queues iPod tracks for copying into a folder. The steps are: wait on AccessSemaphore,
        /// get iPod access (which may block behind a message), check space on the destination
        /// drive, create the folder, switch the mode, queue the batch, add to the totals and start
        /// the worker if it is idle.
        /// </summary>
        internal void CopyTracksFromIPod(List<Track> tracks, DirectoryInfo destinationFolder)
        {
            try
            {
                this.AccessSemaphore.WaitOne();

                if (!this.IsBusy)
                {
                    this.PreCleanUp();
                }

                if (!ObtainedCopyFromIPodAccess)
                {
                    this.ObtainedCopyFromIPodAccess = IPodHelper.ObtainIPodAccessWithBlockingMessage(IPodHelper.AccessType.CopyFromIPod);
                }

                if (!this.ObtainedCopyFromIPodAccess)
                {
                    return;
                }

                long filesSizesSum = 0;

                foreach (Track track in tracks)
                {
                    filesSizesSum += track.FileSize.ByteCount;
                }

                // DriveInfo needs a drive root, so UNC paths starting with a double backslash get
                // no free-space check at all.
                DriveInfo destinationDriveInfo = destinationFolder.Root.FullName.StartsWith(@"\\") ? null : new DriveInfo(destinationFolder.Root.FullName);

                // The new batch must fit together with everything still queued. For example, 2 GB
                // free with 1.5 GB remaining and an 800 MB batch needs 2.3 GB, so the message is
                // shown and nothing is queued.
                if (destinationDriveInfo != null && destinationDriveInfo.AvailableFreeSpace < filesSizesSum + this.pRemainingSizeToCopy)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(583, Helper.GetFileSizeString(destinationDriveInfo.AvailableFreeSpace),
                         Helper.GetFileSizeString(this.pRemainingSizeToCopy + filesSizesSum)),
                         AuthorizationHelper.GetLabel(99),
                         MessageBoxButtons.OK, MessageBoxIcon.Information);

                    return;
                }

                destinationFolder.EnsureDirectoryExists();

                this.CopyMode = Mode.CopyFromIPod;

                // Every field is assigned, which lets the struct local be used without new.
                CopyFromIPodItem item;
                item.Tracks = tracks;
                item.DestinationFolder = destinationFolder;
                this.AddCopyFromIPodItems.Add(item);

                this.pRemainingTracksToCopyCount += tracks.Count;
                this.pTotalTracksCount += tracks.Count;
                this.pRemainingSizeToCopy += filesSizesSum;

                if (!this.IsBusy)
                {
                    this.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("dae86e1b-fe00-43f9-a4a3-e10b06a2b2aa", ex);
            }
            finally
            {
                // When the worker is not running, for example after an early return or a failed
                // start, access is released here. When it is running, IsBusy is true and
                // OnDoWork's finally block releases it instead.
                if (this.ObtainedCopyFromIPodAccess && !this.IsBusy)
                {
                    IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.CopyFromIPod);
                    this.ObtainedCopyFromIPodAccess = false;
                }

                this.AccessSemaphore.Release();
            }
        }

        /// <summary>
        /// Mirrors CopyTracksFromIPod for the iPod side. Free space is checked on the iPod's file
        /// system, and the player is closed in IPod playback mode before the batch is queued.
        /// Unlike the other entry point, the counters are not reset here; the Array overload has
        /// already done that.
        /// </summary>
        private void CopyTracksToIPod(List<FileInfo> tracks, Playlist destinaionPlaylist)
        {
            try
            {
                this.AccessSemaphore.WaitOne();

                if (!this.ObtainedCopyToIPodAccess)
                {
                    this.ObtainedCopyToIPodAccess = IPodHelper.ObtainIPodAccessWithBlockingMessage(IPodHelper.AccessType.CopyToIPod);
                }

                if (!this.ObtainedCopyToIPodAccess)
                {
                    return;
                }

                long filesSizesSum = 0;

                foreach (FileInfo track in tracks)
                {
                    filesSizesSum += track.Length;
                }

                if (IPodHelper.iPod.FileSystem.AvailableFreeSpace < this.pRemainingSizeToCopy + filesSizesSum)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(116, Helper.GetFileSizeString(IPodHelper.iPod.FileSystem.AvailableFreeSpace),
                         Helper.GetFileSizeString(this.pRemainingSizeToCopy + filesSizesSum)),
                         AuthorizationHelper.GetLabel(99),
                         MessageBoxButtons.OK, MessageBoxIcon.Information);

                    return;
                }

                MM.pPlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.IPod);

                this.CopyMode = Mode.CopyToIPod;
                CopyToIPodItem item;
                item.Tracks = tracks;
                item.DestinationPlaylist = destinaionPlaylist;
                this.AddCopyToIPodItems.Add(item);
                this.pRemainingSizeToCopy += filesSizesSum;
                this.pRemainingTracksToCopyCount += tracks.Count;
                this.pTotalTracksCount += tracks.Count;
                                       
                if (!this.IsBusy)
                {
                    this.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("fb27d6aa-af84-4e0b-9d79-39da24fb05bb", ex);
            }
            finally
            {
                if (this.ObtainedCopyToIPodAccess && !this.IsBusy)
                {
                    IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.CopyToIPod);
                    this.ObtainedCopyToIPodAccess = false;
                }

                this.AccessSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns true to keep OnDoWork looping. Pending batches are merged before the empty
        /// check, so a batch queued during the previous pass keeps the loop alive. Progress is
        /// reported before copying, so a new batch's tracks show up at once.
        /// </summary>
        private bool PerformUnitOfWork()
        {
            try
            {
                this.AddAddedItems();

                this.UpdateProgress();

                if (!MM.pIPodMonitor.pConnected)
                {
                    return false;
                }

                if (this.CopyMode == Mode.CopyFromIPod)
                {
                    if (CopyFromIPodItems.Count == 0)
                        return false;

                    this.CopyToPC();
                }
                else if (this.CopyMode == Mode.CopyToIPod)
                {
                    if (this.CopyToIPodItems.Count == 0)
                        return false;

                    this.CopyToIPod();
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("1cceb752-9e94-4612-96aa-5e4f23ad4eb4", ex);
            }

            return false;
        }

        /// <summary>
        /// Holding AccessSemaphore ensures a caller cannot add to a pending list while it is being
        /// copied and cleared.
        /// </summary>
        private void AddAddedItems()
        {
            this.AccessSemaphore.WaitOne();

            try
            {
                foreach (CopyFromIPodItem item in this.AddCopyFromIPodItems)
                {
                    this.CopyFromIPodItems.Add(item);
                }

                this.AddCopyFromIPodItems.Clear();

                foreach (CopyToIPodItem item in this.AddCopyToIPodItems)
                {
                    this.CopyToIPodItems.Add(item);
                }

                this.AddCopyToIPodItems.Clear();
            }
            catch (Exception ex)
            {
                Logger.LogException("372d8bd8-191e-4e69-9386-4e924f74d08f", ex);
            }
            finally
            {
                this.AccessSemaphore.Release();
            }
        }

        /// <summary>
        /// Percent = 100 minus remaining/total × 100, truncated. For example, 3 remaining of 8
        /// gives 37.5, truncated to 37, so 63 is reported. When either count is zero the result is
        /// 100, and nothing is reported once the worker has been cancelled.
        /// </summary>
        private void UpdateProgress()
        {
            try
            {
                if (Helper.BackgroundWorkerExited(this))
                {
                    return;
                }

                if (this.pRemainingTracksToCopyCount == 0 || this.pTotalTracksCount == 0)
                {
                    ReportProgress(100);
                    return;
                }

                int progress = 100 - (int)(((double)pRemainingTracksToCopyCount / (double)pTotalTracksCount) * 100.0);
                ReportProgress(progress);
            }
            catch (Exception ex)
            {
                Logger.LogException("56eb9292-7258-4869-b0c7-d593b5e10b17", ex);
            }
        }

        private void CopyToIPod()
        {
            try
            {
                if (this.CopyToIPodItems.Count == 0)
                {
                    return;
                }

                IPodHelper iPodHelper = new IPodHelper(MM);
                List<FileInfo> tracks = this.CopyToIPodItems[0].Tracks;
                Playlist destinationPlaylist = this.CopyToIPodItems[0].DestinationPlaylist;
                // The batch is removed before any copying, so a stop partway through drops the
                // rest of the batch rather than retrying it.
                this.CopyToIPodItems.RemoveAt(0);
                                
                foreach (FileInfo track in tracks)
                {
                   IPodHelper.LoadRippedTrackStatus status = iPodHelper.LoadRippedTrackToIPod(destinationPlaylist, track, false);

                   // An iPodFull status matches none of these counters, so that track is not
                   // counted as failed or skipped.
                   if (status == IPodHelper.LoadRippedTrackStatus.Success)
                   {
                       this.TotalCopiedSize += track.Length;
                       ++this.SuccessfullyCopiedTracksCount;
                   }
                   else if (status == IPodHelper.LoadRippedTrackStatus.Error)
                   {
                       ++this.FailedToCopyTracksCount;
                   }
                   else if (status == IPodHelper.LoadRippedTrackStatus.TrackExists)
                   {
                       ++this.SkippedDuplicatedTracksCount;
                   }

                   if (pRemainingSizeToCopy > 0)
                   {
                       pRemainingSizeToCopy -= track.Length;
                   }

                   // Returning here skips ItemCopied, so the track just handled stays in the
                   // remaining count and the rest of the batch is abandoned.
                   if (Helper.BackgroundWorkerExited(this) || status == IPodHelper.LoadRippedTrackStatus.iPodFull || !this.MM.pIPodMonitor.pConnected)
                   {
                       return;
                   }

                   this.ItemCopied();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("b35430c6-7f5a-43a7-a702-a39c6e3b527c", ex);
            }
        }

        /// <summary>
        /// Handles one from-iPod batch per pass. Files are named by the title pattern, name
        /// collisions are skipped, and all counting happens in the exporter's event handlers.
        /// </summary>
        private void CopyToPC()
        {
            try
            {
                if (this.CopyFromIPodItems.Count == 0)
                {
                    return;
                }

                var tracks = this.CopyFromIPodItems[0].Tracks;
                var destinationFolder = this.CopyFromIPodItems[0].DestinationFolder;
                this.CopyFromIPodItems.RemoveAt(0);

                this.ReCreateExporter();

                this.IPodExporter.SetTracksToCopy(tracks);
                this.IPodExporter.PerformCopy(destinationFolder.FullName, "[Title]", null, IPodFileExporter.FilenameCollisionBehavior.Skip);
            }
            catch (ThreadAbortException) //Smart closing, don't bother
            {
                Thread.ResetAbort(); // Smart closing
            }
            catch (Exception ex)
            {
                Logger.LogException("d516616a-8df1-4233-bb0b-64d5f94000a4", ex);
            }
        }

        /// <summary>
        /// Unhooks and stops the previous exporter before building the next one, so only the new
        /// exporter reports into the counters.
        /// </summary>
        private void ReCreateExporter()
        {
            try
            {
                if (this.IPodExporter != null)
                {
                    this.IPodExporter.ProgressErrorEvent -= new IPodFileExporter.ProgressErrorEventHandler(IPodExporter_ProgressErrorEvent);
                    this.IPodExporter.ProgressEvent -= new IPodFileExporter.ProgressEventHandler(IPodExporter_ProgressEvent);
                    this.IPodExporter.StopCopying();
                }

                this.IPodExporter = new IPodFileExporter(IPodHelper.iPod);
                this.IPodExporter.ProgressErrorEvent += new IPodFileExporter.ProgressErrorEventHandler(IPodExporter_ProgressErrorEvent);
                this.IPodExporter.ProgressEvent += new IPodFileExporter.ProgressEventHandler(IPodExporter_ProgressEvent);
            }
            catch (Exception ex)
            {
                Logger.LogException("7aae81c2c-9061-4f25-b9e9-af33650644e6", ex);
            }
        }

        /// <summary>
        /// Detaches the old timer before creating a new one, so its handler cannot fire twice per
        /// tick.
        /// </summary>
        private void RestartTimer()
        {
            try
            {
                if (this.CustTimer != null)
                {
                    //Stop and destroy timer
                    this.CustTimer.CancelAsync();
                    this.CustTimer.ProgressChanged -= new ProgressChangedEventHandler(CustTimer_ProgressChanged);
                }

                //Create and start new timer
                CustTimer = new CustomTimer(1000);
                this.CustTimer.ProgressChanged += new ProgressChangedEventHandler(CustTimer_ProgressChanged);
                CustTimer.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("66dc3116-e009-4290-b574-f49009d804b1", ex);
            }
        }

        /// <summary>
        /// Lowers the remaining count, never below zero, then reports progress. It is called per
        /// track from the exporter events and from CopyToIPod, and it blocks while a caller holds
        /// AccessSemaphore to queue a batch.
        /// </summary>
        private void ItemCopied()
        {               
            try
            {
                this.AccessSemaphore.WaitOne();

                if (this.pRemainingTracksToCopyCount > 0)
                {
                    --this.pRemainingTracksToCopyCount;
                }

                this.UpdateProgress();
            }
            catch (Exception ex)
            {
                Logger.LogException("68c9cbde-1f25-457a-9d58-107875ba2875", ex);
            }
            finally
            {
                this.AccessSemaphore.Release();
            }
        }

        /// <summary>
        /// Resets only the result counters. The remaining and total counts are left alone because
        /// PostCleanUp zeroed them when the last run ended.
        /// </summary>
        private void PreCleanUp()
        {
            try
            {
                this.TotalCopiedSize = 0;
                this.SuccessfullyCopiedTracksCount = this.SkippedUnsupportedTracksCount = this.SkippedDuplicatedTracksCount = this.FailedToCopyTracksCount = 0;
            }
            catch (Exception ex)
            {
                Logger.LogException("69d045e9-aa34-412d-8f69-cef5f131395f", ex);
            }
        }

        /// <summary>
        /// Runs when the worker exits. It empties both working and pending lists and zeroes the
        /// remaining and total fields directly, without CountAccessSemaphore, so a later run starts
        /// from zero.
        /// </summary>
        private void PostCleanUp()
        {
            try
            {
                this.AccessSemaphore.WaitOne();
                this.CustTimer.CancelAsync();
                this.NothingToCopy = false;
                this.CopyToIPodItems.Clear();
                this.AddCopyToIPodItems.Clear();
                this.CopyFromIPodItems.Clear();
                this.AddCopyFromIPodItems.Clear();
                this.RemainingTracksToCopyCount = this.TotalTracksCount = 0;
                this.RemainingSizeToCopy = 0;
                this.StopExporting();
            }
            catch (Exception ex)
            {
                Logger.LogException("8f5dd012-952b-4ebb-a08f-bc9721c65363", ex);
            }
            finally
            {
                this.AccessSemaphore.Release();
            }
        }

        /// <summary>
        /// Unhooks the handlers before stopping, so tracks finishing during the stop no longer
        /// touch the counters. The exporter object is kept, and unhooking it again in
        /// ReCreateExporter does nothing harmful.
        /// </summary>
        private void StopExporting()
        {
            try
            {
                if (this.IPodExporter != null)
                {
                    this.IPodExporter.ProgressErrorEvent -= new IPodFileExporter.ProgressErrorEventHandler(IPodExporter_ProgressErrorEvent);
                    this.IPodExporter.ProgressEvent -= new IPodFileExporter.ProgressEventHandler(IPodExporter_ProgressEvent);
                    this.IPodExporter.StopCopying();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("c1479b55-2ce8-4d3a-af2f-55a191522cca", ex);
            }
        }

        #endregion

        #region Structures

        /// <summary>
        /// One queued batch: the files to load and the playlist they go into.
        /// </summary>
        private struct CopyToIPodItem
        {
            internal List<System.IO.FileInfo> Tracks;
            internal Playlist DestinationPlaylist;
        }

        /// <summary>
        /// One queued batch: the iPod tracks to copy and the folder to write them to.
        /// </summary>
        private struct CopyFromIPodItem
        {
            internal List<Track> Tracks;
            internal DirectoryInfo DestinationFolder;
        }

        #endregion Structures
    }
}
