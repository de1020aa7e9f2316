/*
 * Burns a list of files to a writable CD through the Windows Media Player burn interface, on a
 * background thread. CanBurn, CanBurnSize and CanBurnTime find a usable drive and read its free
 * space and time. The caller then sets the file list and label and starts the worker. OnDoWork
 * applies burn settings, builds a playlist from the files, starts the burn, and polls the drive
 * once a second to update Status and report progress until the burn stops or the worker is
 * stopped. Reset runs after every run and clears the files, label and playlist, so they must be
 * set again before each burn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using MusicManager.Classes;

using WMPLib;

namespace MusicManager.BackgroundWorkers
{
    class Burner : BackgroundWorker
    {
        private const long SevenHundredMBConst = 734003200; //bytes
        private const long EightyMinutesConst = 4797; //seconds

        #region Properties

        /// <summary>
        /// Both start at the fallback constants, and each CanBurn call that reaches the drive
        /// overwrites them with the values the drive reports.
        /// </summary>
        long AvailableSpace = SevenHundredMBConst;
        long AvailableTime = EightyMinutesConst;

        /// <summary>
        /// Copied onto the drive in StartBurning, so a change through pBurnFormat takes effect at
        /// the next burn.
        /// </summary>
        WMPBurnFormat BurnFormat = WMPBurnFormat.wmpbfDataCD;

        /// <summary>
        /// One player instance per Burner; it is used to enumerate drives and to create the
        /// playlist and its media items.
        /// </summary>
        WindowsMediaPlayer WMP = new WindowsMediaPlayer();

        BurnStatus Status = BurnStatus.None;
        int CurrentProgress;
        /// <summary>
        /// Set once by SetUpBurner or pCDBurner and kept afterwards; Reset leaves it alone, so
        /// later checks and burns use the same drive.
        /// </summary>
        IWMPCdromBurn CDBurner;
        IWMPPlaylist BurnPlaylist;

        List<string> FilesToBurn;
        string CDLabel;

        internal long pAvailableSpace { get { return AvailableSpace; } }
        internal long pAvailableTime { get { return AvailableTime; } }

        internal BurnStatus pStatus { get { return Status; } }

        /// <summary>
        /// These inputs are write-only and are cleared by Reset after each run, whether it succeeds
        /// or fails.
        /// </summary>
        internal List<string> pFilesToBurn { set { FilesToBurn = value; } }
        internal IWMPPlaylist pBurnPlaylist { set { BurnPlaylist = value; } }
        internal IWMPCdromBurn pCDBurner { set { CDBurner = value; } }
        internal string pCDLabel { set { CDLabel = value; } }
        internal WMPBurnFormat pBurnFormat { get { return BurnFormat; } set { BurnFormat = value; } }

        #endregion

        /// <summary>
        /// Progress reporting and cancellation must be on here, because OnDoWork calls
        /// ReportProgress and checks for exit on every poll.
        /// </summary>
        internal Burner()
        {
            try
            {
                WorkerReportsProgress = true;
                WorkerSupportsCancellation = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("4c2e5903-1521-437b-ab6b-926645670673", ex);
            }
        }
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                Status = BurnStatus.None;

                // Both inputs are required. Returning here still passes through the finally block,
                // so Reset and RestoreBurnSettings run anyway.
                if (FilesToBurn == null || CDLabel == null)
                {
                    Logger.LogMessage(string.Empty, "d1b9825c-8c28-43ca-8b2e-cc2b26d5deb2");
                    return;
                }

                MusicManager.WMPConfigurator.SetBurnSettings();

                SetUpPlaylist();

                // StartBurning has already set Status to Error when it returns false.
                if (!StartBurning())
                { return; }

                // Each pass maps the drive's burn state onto Status. Any other drive state leaves
                // Status unchanged and just reports progress.
                while (!HasBeenCancelled())
                {
                    if (CDBurner.burnState == WMPBurnState.wmpbsPreparingToBurn) Status = BurnStatus.Preparing;
                    else if (CDBurner.burnState == WMPBurnState.wmpbsBurning) Status = BurnStatus.Burning;
                    else if (CDBurner.burnState == WMPBurnState.wmpbsStopped)
                    {
                        CurrentProgress = 100;
                        Status = BurnStatus.Finished;

                        ReportProgress();

                        // The drive status is refreshed once more after the burn stops, before the
                        // loop exits.
                        CDBurner.refreshStatus();

                        break;
                    }
                    ReportProgress();

                    // Joining the current thread with a timeout cannot succeed, so this waits the
                    // full 1000 ms and gives a one-second poll.
                    System.Threading.Thread.CurrentThread.Join(1000);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the run ends it with Status Error; Reset still runs in the
                // finally block.
                Status = BurnStatus.Error;

                Logger.LogException("856963cf-5d33-4f5c-a58d-3e3c62528425", ex);
            }
            finally
            {
                Reset();
            }
        }

        /// <summary>
        /// Calls CanBurn to refresh AvailableSpace from the drive, then compares. For example, a
        /// 600 MB size against 700 MB free returns true; 800 MB shows the message and returns
        /// false.
        /// </summary>
        internal bool CanBurnSize(long size, bool showMessage)
        {
            try
            {
                if (!CanBurn(showMessage))
                { return false; }

                if (AvailableSpace >= size)
                { return true; }

                if (showMessage)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(98, Helper.GetFileSizeString(AvailableSpace), Helper.GetFileSizeString(size)),
                        AuthorizationHelper.GetLabel(99), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("7f30ed09-132f-4bef-b28a-bfac0c11f9bb", ex);
            }

            return false;
        }
        /// <summary>
        /// Calls CanBurn to refresh AvailableTime, then compares seconds. For example, 3600 s
        /// against 4797 s available returns true; 5000 s returns false.
        /// </summary>
        internal bool CanBurnTime(long timeInSeconds, bool showMessage)
        {
            try
            {
                if (!CanBurn(showMessage))
                { return false; }

                if (AvailableTime >= timeInSeconds)
                { return true; }

                if (showMessage)
                {
                    string available = Helper.GetLongTimeStringFromSeconds(AvailableTime);
                    string size = Helper.GetLongTimeStringFromSeconds(timeInSeconds);

                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(98, available, size), AuthorizationHelper.GetLabel(99), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("9313564e-4a61-4d3e-a987-5282baef552d", ex);
            }

            return false;
        }
        /// <summary>
        /// Returns false while a burn is running or when no drive is usable. Otherwise it re-reads
        /// the drive's free time and space and requires both to be above zero.
        /// </summary>
        internal bool CanBurn(bool showMessage)
        {
            try
            {
                if (IsBusy)
                { return false; }

                SetUpBurner();

                if (CDBurner == null)
                {
                    if (showMessage)
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetLabel(89), AuthorizationHelper.GetLabel(90), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    return false;
                }

                // If either reading fails, that value falls back to its constant, so one bad
                // reading does not block the check.
                try
                { AvailableTime = Convert.ToUInt32(CDBurner.getItemInfo(AuthorizationHelper.GetLabel(380))); }
                catch (Exception ex) { Logger.LogException("b55673a7-c526-4407-8271-d923ec86e1aa", ex); AvailableTime = EightyMinutesConst; }
                try
                { AvailableSpace = Convert.ToInt64(CDBurner.getItemInfo(AuthorizationHelper.GetLabel(97))); }
                catch (Exception ex) { Logger.LogException("f86c5aa9-fe87-489e-94ce-15519b83d94e", ex); AvailableSpace = SevenHundredMBConst; }

                if (AvailableTime <= 0 || AvailableSpace <= 0)
                {
                    if (showMessage)
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetLabel(92), AuthorizationHelper.GetLabel(93), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("e984b74e-fc81-4bc4-aec5-7fd5d910e4ea", ex);
            }

            return false;
        }

        /// <summary>
        /// The playlist gets a new GUID as its name. Each file is inserted at the next index, which
        /// keeps the order of FilesToBurn.
        /// </summary>
        private void SetUpPlaylist()
        {
            try
            {
                if (FilesToBurn == null)
                { return; }

                BurnPlaylist = WMP.newPlaylist(Guid.NewGuid().ToString(), string.Empty);

                int pos = 0;
                foreach (string file in FilesToBurn)
                {
                    IWMPMedia media = WMP.newMedia(file);
                    BurnPlaylist.insertItem(pos, media);
                    pos++;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("57c1276e-94aa-487e-9d1f-ac5347620e5e", ex);
            }
        }
        /// <summary>
        /// Returns at once once a drive has been found. Otherwise it takes the first drive in the
        /// collection that passes both availability checks.
        /// </summary>
        private void SetUpBurner()
        {
            try
            {
                if (CDBurner != null) { return; }

                for (int i = 0; i < WMP.cdromCollection.count; i++)
                {
                    IWMPCdrom Burner = WMP.cdromCollection.Item(i);

                    CDBurner = (IWMPCdromBurn)Burner;

                    if (CDBurner.isAvailable(AuthorizationHelper.GetLabel(91)) && CDBurner.isAvailable(AuthorizationHelper.GetLabel(157)))
                    {
                        break;
                    }
                    else
                    {
                        // A drive that fails either check is dropped. If none passes, CDBurner
                        // stays null and CanBurn reports that no drive is usable.
                        CDBurner = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("232000b0-ebac-4d91-96f2-00ed464fa2f5", ex);
            }
        }

        /// <summary>
        /// A drive and a playlist with at least one item are required. Format, playlist, status
        /// refresh and label are all set before startBurn.
        /// </summary>
        private bool StartBurning()
        {
            try
            {
                if (CDBurner == null || BurnPlaylist == null || BurnPlaylist.count <= 0)
                {
                    Status = BurnStatus.Error;
                    return false;
                }

                CDBurner.burnFormat = BurnFormat;

                CDBurner.burnPlaylist = BurnPlaylist;
                CDBurner.refreshStatus();

                CDBurner.label = CDLabel;
                CDBurner.startBurn();

                return true;
            }
            catch (Exception ex)
            {
                Status = BurnStatus.Error;

                Logger.LogException("c0123c39-4ede-4917-b4eb-06e9779a8b56", ex);
            }
            return false;
        }
        /// <summary>
        /// CDBurner and BurnFormat are kept across runs; only the per-burn inputs are cleared here.
        /// </summary>
        private void Reset()
        {
            try
            {
                CurrentProgress = 0;
                FilesToBurn = null;
                CDLabel = null;
                BurnPlaylist = null;

                MusicManager.WMPConfigurator.RestoreBurnSettings();
            }
            catch (Exception ex)
            {
                Logger.LogException("cf1397d9-17bb-49ae-a28c-b8e52b6bc6a1", ex);
            }
        }

        /// <summary>
        /// Reads the drive's current percentage and passes it to the base ReportProgress(int),
        /// which raises ProgressChanged.
        /// </summary>
        private void ReportProgress()
        {
            try
            {
                if (CDBurner == null)
                { return; }

                CurrentProgress = CDBurner.burnProgress;
                this.ReportProgress(CurrentProgress);
            }
            catch (Exception ex) { Logger.LogException("7301bf5e-152a-4685-8458-de918beb9a6c", ex); }
        }
        /// <summary>
        /// Returns false only while Helper.BackgroundWorkerExited says the worker should keep
        /// going. Otherwise it marks the burn Cancelled and stops the drive. An exception also
        /// returns true, which ends the poll loop.
        /// </summary>
        private bool HasBeenCancelled()
        {
            try
            {
                if (!Helper.BackgroundWorkerExited(this)) { return false; }

                Status = BurnStatus.Cancelled;

                if (CDBurner != null) { CDBurner.stopBurn(); }
            }
            catch (Exception ex)
            {
                Logger.LogException("401a825e-844f-438a-82f0-fc55ace8b6f1", ex);
            }

            return true;
        }

        internal enum BurnSource { PC, iPod, None }
        /// <summary>
        /// Status is set back to None at the start of each run.
        /// </summary>
        internal enum BurnStatus { Preparing, Burning, Finished, Cancelled, Error, None }
    }
}
