/*
 * A background worker that, about every 20 seconds, scans each monitored ripper's folder and loads
 * the files it finds onto the iPod under that ripper's playlist. Other threads register or drop
 * stations through AddToMonitorList and RemoveFromMonitorList, which only fill buffers under a
 * semaphore. Monitor merges these buffers into MonitoredRippers on the worker thread before each
 * pass. When the iPod runs out of space or a load fails, the affected ripper, or every rip-to-iPod
 * ripper, is cancelled through MusicManager, and the loop ends once the iPod is full. On exit, one
 * last pass runs and changes are saved if needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using MusicManager.BackgroundWorkers;
using MusicManager.Extensions.System.IO;
using MusicManager.Classes;

namespace MusicManager
{
    internal class RipToIPodController : BackgroundWorker
    {
        #region Variables

        /// <summary>
        /// Settings for one monitored ripper, stored by value and keyed by its radio station.
        /// </summary>
        internal struct MonitoredRipper
        {
            internal string Playlist;
            internal string Path;
            internal string RadioStation;
        }

        /// <summary>
        /// Set by any successful load and cleared at the start of each Monitor pass, so it only
        /// covers the latest pass.
        /// </summary>
        private bool SaveNeeded = false;
        /// <summary>
        /// Set when a load reports a full iPod or a file won't fit; no code here clears it, and it
        /// stops the work loop.
        /// </summary>
        private bool IPodFull = false;

        internal bool pIPodFull
        {
            get { return IPodFull; }
        }

        /// <summary>
        /// Read and changed only on the worker thread inside Monitor, so it needs no lock.
        /// </summary>
        private Dictionary<string, MonitoredRipper> MonitoredRippers = new Dictionary<string, MonitoredRipper>();

        /// <summary>
        /// Registrations waiting for the next pass; when one station is added twice before a pass,
        /// only the first request is kept.
        /// </summary>
        private Dictionary<string, MonitoredRipper> BufferToAdd = new Dictionary<string, MonitoredRipper>();
        private List<string> BufferToRemove = new List<string>();

        /// <summary>
        /// A count of 1 lets one thread at a time touch BufferToAdd or BufferToRemove.
        /// </summary>
        private Semaphore AddSemaphore = new Semaphore(1, 1);

        private IPodHelper iPodHelper;

        private MusicManager MM;
        #endregion

        #region Initialization

        internal RipToIPodController(MusicManager mm)
        {
            MM = mm;
            iPodHelper = new IPodHelper(MM);
            // Both flags are set because cancellation ends the loop and ReportProgress is used to
            // announce each processed ripper.
            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;
        }

        #endregion
        #region Loop and Processing

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                // Each wait lasts about 1000 ms, so with the reset at 20, Monitor runs roughly
                // every 20 seconds; the loop also ends as soon as IPodFull is true.
                uint counter = 0;
                do
                {
                    if (!Helper.BackgroundWorkerExited(this))
                    {
                        // Joining the current thread with a timeout can't complete, so this simply
                        // blocks for about a second.
                        Thread.CurrentThread.Join(1000);
                        counter++;
                        if (counter == 20)
                        {
                            counter = 0;
                            Monitor();
                        }
                    }
                    else
                    {
                        // Copied before the final Monitor, which resets SaveNeeded; a save then
                        // happens if either the previous pass or this last one loaded something.
                        bool save = SaveNeeded;
                        Monitor(); // Run one more time
                        if (MM.pIPodMonitor.pConnected && (save || SaveNeeded))
                        {
                            IPodHelper.SaveIPodChanges();
                        }
                        break;
                    }
                }
                while (!IPodFull);
            }
            catch (Exception ex)
            {
                Logger.LogException("d711f608-a74e-4308-9895-72ac213a28b0", ex);
            }
        }

        internal void AddToMonitorList(string radioStation, string playlist, string path)
        {
            // The wait sits outside the try block and the release follows the catch, so the
            // semaphore is freed even when an exception is logged.
            AddSemaphore.WaitOne();
            try
            {
                if (!BufferToAdd.ContainsKey(radioStation))
                {
                    MonitoredRipper ripper = new MonitoredRipper();
                    ripper.Playlist = playlist;
                    ripper.Path = path;
                    ripper.RadioStation = radioStation;
                    BufferToAdd.Add(radioStation, ripper);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("5dc0f287-f58b-40d9-a427-a831c4049362", ex);
            }
            AddSemaphore.Release();
        }

        /// <summary>
        /// Runs on the worker thread; a station that is already monitored gets its playlist and
        /// path replaced by the buffered entry.
        /// </summary>
        private void AddToMonitorListImpl()
        {
            AddSemaphore.WaitOne();
            try
            {
                foreach (string radioStation in BufferToAdd.Keys)
                {
                    if (!MonitoredRippers.ContainsKey(radioStation))
                    {
                        MonitoredRippers.Add(radioStation, BufferToAdd[radioStation]);
                    }
                    else
                    {
                        MonitoredRippers[radioStation] = BufferToAdd[radioStation];
                    }
                }
                BufferToAdd.Clear();
            }
            catch (Exception ex)
            {
                Logger.LogException("04947047-1e20-4be4-adab-0f4f950a7f9e", ex);
            }
            AddSemaphore.Release();
        }

        /// <summary>
        /// Only queues the station, so it is safe to call while Monitor is enumerating
        /// MonitoredRippers, as CancelRipper does.
        /// </summary>
        internal void RemoveFromMonitorList(string radioStation)
        {
            try
            {
                AddSemaphore.WaitOne();
                if (!BufferToRemove.Contains(radioStation))
                {
                    BufferToRemove.Add(radioStation);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("30c6c20a-7fbf-4b10-8736-00f86fb9895c", ex);
            }
            finally
            {
                AddSemaphore.Release();
            }
        }

        private void RemoveFromMonitorListImpl()
        {
            try
            {
                AddSemaphore.WaitOne();
                foreach (string removeCache in BufferToRemove)
                {
                    if (MonitoredRippers.ContainsKey(removeCache))
                    {
                        MonitoredRippers.Remove(removeCache);
                    }
                }
                BufferToRemove.Clear();
            }
            catch (Exception ex)
            {
                Logger.LogException("48bc9c0d-8e79-413f-af3b-e68874f28898", ex);
            }
            finally
            {
                AddSemaphore.Release();
            }
        }

        private void Monitor()
        {
            try
            {
                SaveNeeded = false;
                // Removals are applied before additions, so a station that is dropped and then
                // added again in the same interval ends up monitored.
                RemoveFromMonitorListImpl();
                AddToMonitorListImpl();

                // check on all ripper directories for new files
                // check if more space available on ipod and cancel ripper if full

                foreach (string rippercache in MonitoredRippers.Keys)
                {
                    ProcessMonitoredRipper(MonitoredRippers[rippercache]);
                    // A full iPod stops the pass at once; rippers after this one are not processed
                    // and get no progress report.
                    if (IPodFull)
                    {
                        CancelAllRippers();
                        break;
                    }
                    else
                    {
                       // The ripper is passed as the user state, so progress handlers know which
                       // station was just processed.
                       ReportProgress(100, MonitoredRippers[rippercache]);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("4cb148c6-0774-4f36-aa94-49aab529559b", ex);
            }
        }

        private void ProcessMonitoredRipper(MonitoredRipper ripper)
        {
            // Set only after access is obtained, so the finally block releases access only when it
            // was taken.
            bool haveAccess = false;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(ripper.Path);
                if (!dir.Exists)
                {
                    // Returning here still runs the finally block, but there is nothing to
                    // release.
                    return;// Continue to next bg ripper to monitor
                }
                IPodHelper.LoadRippedTrackStatus returnStatus;
                bool cancelRipper;
                bool cancelledRipper = false;

                FileInfo[] files = dir.GetFiles("*.*");

                // Access to the iPod is taken only when there are files. The folder is listed
                // again afterwards so the loop works on its contents at that moment.
                if (files.Length > 0)
                {
                    IPodHelper.ObtainIPodAccess(IPodHelper.AccessType.RipToIPod);
                    haveAccess = true;
                    dir = new DirectoryInfo(ripper.Path);
                    files = dir.GetFiles("*.*");
                }
                
                foreach (FileInfo info in files)
                {
                    if (!info.CanAccess())
                    {
                        continue;
                    }
                    cancelRipper = false;
                    // The read-only flag is cleared before the file is handed to the iPod loader.
                    info.IsReadOnly = false;
                    if (CanCopy(info.Length))
                    {
                        returnStatus = iPodHelper.LoadRippedTrackToIPod(ripper.Playlist, info, MM.GetSmartReplaceStatus(ripper.RadioStation));
                        // Any status not listed here leaves the flags unchanged.
                        switch (returnStatus)
                        {
                            case IPodHelper.LoadRippedTrackStatus.iPodFull:
                                IPodFull = true;
                                cancelRipper = true;
                                break;
                            case IPodHelper.LoadRippedTrackStatus.Error:
                                cancelRipper = true;
                                break;
                            case IPodHelper.LoadRippedTrackStatus.Success:
                                SaveNeeded = true;
                                break;
                        }
                        // Runs for every file whose load was attempted, whatever status came back.
                        MusicManager.MemManager.AddFile(info.FullName);
                    }
                    else
                    {
                        // Too little free space counts as a full iPod.
                        returnStatus = IPodHelper.LoadRippedTrackStatus.iPodFull;
                        cancelRipper = true;
                        IPodFull = true;
                    }
                    // A full iPod ends this folder; Monitor then cancels every ripper, so the
                    // single-ripper cancel below is skipped.
                    if (IPodFull)
                    {
                        break;
                    }
                    // The flag limits cancellation to once per folder scan; files after an error
                    // are still loaded.
                    if (cancelRipper && !cancelledRipper)
                    {
                        cancelledRipper = true;
                        CancelRipper(ripper.RadioStation, returnStatus);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f9537686-7a4f-41fe-bca8-29386fe71e43", ex);
            }
            finally
            {
                if (haveAccess)
                {
                    IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.RipToIPod);
                }
            }
        }

        /// <summary>
        /// The comparison is strict: with 5,000,000 bytes free, a 5,000,000-byte file gives 0 and
        /// is rejected.
        /// </summary>
        private bool CanCopy(long size)
        {
            return ((IPodHelper.iPod.FileSystem.AvailableFreeSpace - size) > 0);
        }

        /// <summary>
        /// Tags the ripper with IPodFull or Error before cancelling it, but only if it is still in
        /// the download list; the station is queued for removal either way.
        /// </summary>
        private void CancelRipper(string radioStation, IPodHelper.LoadRippedTrackStatus status)
        {
            try
            {
                if (MM.pDownloadList.ContainsKey(radioStation))
                {
                    Ripper ripper = MM.pDownloadList[radioStation];
                    if (status == IPodHelper.LoadRippedTrackStatus.iPodFull)
                    {
                        ripper.pRipToIPodCancelStatus = Ripper.Status.IPodFull;
                    }
                    else
                    {
                        ripper.pRipToIPodCancelStatus = Ripper.Status.Error;
                    }
                    MM.CancelRipper(radioStation, false);
                }
                RemoveFromMonitorList(radioStation);
            }
            catch (Exception ex)
            {
                Logger.LogException("9221afc7-356e-4e2f-b4f9-245cfacb49f6", ex);
            }
        }

        /// <summary>
        /// Keys are collected first and cancelled in a second loop, so the download list is not
        /// enumerated while MusicManager.CancelRipper runs on it. Afterwards every monitored ripper
        /// gets a final progress report, and the thread waits about 2 seconds.
        /// </summary>
        private void CancelAllRippers()
        {
            try
            {
                List<string> caches = new List<string>();
                foreach (string key in MM.pDownloadList.Keys)
                {
                    if (MM.pDownloadList[key].pRipToIPod)
                    {
                        caches.Add(key);
                    }
                }
                foreach (string cache in caches)
                {
                    try
                    {
                        Ripper ripper = MM.pDownloadList[cache];
                        ripper.pRipToIPodCancelStatus = Ripper.Status.IPodFull;
                        MM.pDownloadList[cache] = ripper;
                        MM.CancelRipper(cache, false);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("825923cc-b255-49f1-8047-14acb9c3dce5", ex);
                    }
                }

                foreach (string cache in MonitoredRippers.Keys)
                {
                    ReportProgress(100, MonitoredRippers[cache]);
                }

                Thread.CurrentThread.Join(2000); // hacky fix to ensure currently downloading songs are handled
            }
            catch (Exception ex)
            {
                Logger.LogException("4cfe431f-689b-4950-8ab0-8d3e95c7eac4", ex);
            }
        }
        #endregion
    }
}
