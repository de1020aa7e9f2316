/*
 * Polls, on a background worker thread, the library folders of registered rippers and reports
 * files it has not seen before. Other threads register rippers with AddToMonitorList, which only
 * fills a buffer under a semaphore. The worker moves that buffer into its own map before each
 * scan, so only the worker thread touches that map. New files go out through ReportProgress as a
 * List<FileInfo>. When the worker stops, every monitored ripper is cancelled through the
 * MusicManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using MusicManager.Classes;
using MusicManager.Extensions.Custom;
using MusicManager.Extensions.System.IO;
using Thread = System.Threading.Thread;

namespace MusicManager.BackgroundWorkers
{
    class RipToCDController: BackgroundWorker
    {
        /// <summary>
        /// Pairs a ripper with the files already reported from its library folder, keyed by full
        /// path. Being a struct, a copy read from the map must be stored back for its field changes
        /// to stick.
        /// </summary>
        internal struct MonitoredRipper
        {
            internal Ripper SRipper;
            internal Dictionary<string, FileInfo> ReportedFiles;
        }

        private MusicManager MM;

        /// <summary>
        /// Stations being scanned, keyed by station name; only methods run from OnDoWork read or
        /// write it.
        /// </summary>
        private Dictionary<string, MonitoredRipper> MonitoredRippers = new Dictionary<string, MonitoredRipper>();
        /// <summary>
        /// Registrations waiting to be moved into MonitoredRippers; guarded by AddSemaphore.
        /// </summary>
        private Dictionary<string, MonitoredRipper> BufferToAdd = new Dictionary<string, MonitoredRipper>();
        /// <summary>
        /// With a count of one it works as a lock between callers of AddToMonitorList and the
        /// worker's flush.
        /// </summary>
        private Semaphore AddSemaphore = new Semaphore(1, 1);

        internal RipToCDController(MusicManager mm)
        {
            this.MM = mm;
            
            // Cancellation is what ends the polling loop in OnDoWork, and progress reports carry
            // the new files.
            this.WorkerSupportsCancellation = true;
            this.WorkerReportsProgress = true;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                int monitorTimer = 0;
                while(true)
                {
                    if(Helper.BackgroundWorkerExited(this)) 
                        break;

                    // Joining the current thread with a timeout blocks it for that time. Each pass
                    // therefore waits about a second, a cancel is noticed within about a second,
                    // and a scan runs only on every tenth pass.
                    Thread.CurrentThread.Join(1000); // 1 Sec
                    monitorTimer++;

                    if (monitorTimer == 10) // 10 Secs
                    {
                        monitorTimer = 0;
                        Monitor();
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.LogException("c1043f50-724f-4f6c-9326-999e44bd35e8", exp);
            }
            finally
            {
                // Flushing first means rippers registered after the last scan are cancelled too.
                AddToMonitorListImpl();
                CancelAllRippers();
            }
        }

        internal void AddToMonitorList(string radioStation, Ripper sr)
        {
            AddSemaphore.WaitOne();
            try
            {
                // A second registration for a station already in the buffer is ignored. One for a
                // station already being monitored replaces it on the next flush, starting it over
                // with an empty set of reported files.
                if (BufferToAdd.ContainsKey(radioStation)) return;

                MonitoredRipper radioStationWrapper = new MonitoredRipper();
                radioStationWrapper.SRipper = sr;
                radioStationWrapper.ReportedFiles = new Dictionary<string, FileInfo>();

                BufferToAdd.Add(radioStation, radioStationWrapper);
            }
            catch (Exception exp)
            {
                Logger.LogException("26692a33-3d8c-49a4-8832-5e5fd0853e63", exp);
            }
            finally
            {
                AddSemaphore.Release();
            }
        }

        private void AddToMonitorListImpl()
        {
            AddSemaphore.WaitOne();
            try
            {
                foreach (string radioStation in BufferToAdd.Keys)
                {
                    MonitoredRippers[radioStation] = BufferToAdd[radioStation];
                }
                BufferToAdd.Clear();
            }
            catch (Exception exp)
            {
                Logger.LogException("42f21e62-6213-45ba-86d0-1f58b86be1c3", exp);
            }
            finally
            {
                AddSemaphore.Release();
            }
        }

        private void CancelAllRippers()
        {
            try
            {
                foreach (string radioStation in MonitoredRippers.Keys)
                {
                    MM.CancelRipper(radioStation, false);
                }

                MonitoredRippers.Clear();
            }
            catch (Exception exp)
            {
                Logger.LogException("354c172c-2902-43da-94d9-8e891dbe9583", exp);
            }
        }

        private void Monitor()
        {
            try
            {
                // Flushing before the scan lets stations registered during the last ten seconds be
                // scanned in this pass.
                AddToMonitorListImpl();
                MonitorImpl();
            }
            catch (Exception exp)
            {
                Logger.LogException("a0fa707b-2418-4a9b-b64b-f4421ffc1d1b", exp);
            }
        }

        private void MonitorImpl()
        {
            try
            {
                List<FileInfo> newFiles = new List<FileInfo>();

                // Keys are copied first because the loop writes entries back through the indexer
                // and stations are removed, which could break enumeration of the live key
                // collection.
                List<string> KeysToIterate = new List<string>();
                foreach (string radioStation in this.MonitoredRippers.Keys)
                {
                    KeysToIterate.Add(radioStation);
                }

                List<string> KeysToDelete = new List<string>();
                foreach (string radioStation in KeysToIterate)
                {
                    if (Helper.BackgroundWorkerExited(this)) return;

                    MonitoredRipper MonitoredRipperInfo = this.MonitoredRippers[radioStation];
                    Dictionary<string, FileInfo> reportedFilesInSR = MonitoredRipperInfo.ReportedFiles;

                    DirectoryInfo dir = new DirectoryInfo(MonitoredRipperInfo.SRipper.pLibPath);

                    // A station whose folder does not exist is skipped and stays monitored for
                    // later passes.
                    if (dir.Exists)
                    {
                        foreach (FileInfo file in dir.GetFiles("*.*"))
                        {
                            if (Helper.BackgroundWorkerExited(this)) return;

                            // Files that fail CanAccess are not recorded, so they are tried again
                            // on the next pass. For example, a file not accessible at the 10 s
                            // scan but accessible at the 20 s scan is reported at 20 s.
                            if (file.CanAccess() && !reportedFilesInSR.ContainsKey(file.FullName))
                            {
                                reportedFilesInSR.Add(file.FullName, file);
                                newFiles.Add(file);
                            }
                        }

                        Ripper rip = this.MonitoredRippers[radioStation].SRipper;
                        // A ripper that is no longer active, or no longer moves files to the
                        // library, is dropped after this scan, so the files it left behind are
                        // still reported once.
                        if (!rip.IsActiveExt() || !rip.pMoveToLib)
                        {
                            KeysToDelete.Add(radioStation);
                        }

                        MonitoredRipperInfo.ReportedFiles = reportedFilesInSR;
                        // Stores the struct copy back; the dictionary inside is shared by
                        // reference, so the recorded files were already visible through the map.
                        this.MonitoredRippers[radioStation] = MonitoredRipperInfo;
                    }
                }

                foreach (string radioStation in KeysToDelete)
                {                    
                    MonitoredRippers.Remove(radioStation);
                }

                if (newFiles.Count > 0)
                {
                    if (Helper.BackgroundWorkerExited(this)) return;
                    // Files from all stations in this pass go out in one report as the UserState,
                    // and the percentage is always 0.
                    ReportProgress(0, newFiles);
                }
            }
            catch (Exception exp)
            {
                Logger.LogException("d6d8652b-a0ce-4857-8134-e1c9c57f4d9d", exp);
            }
        }
    }
}
