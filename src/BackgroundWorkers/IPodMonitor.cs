using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using SharePodLib;
using MusicManager.Classes;

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Watches for an iPod arriving and leaving, loads the one that arrives into IPodHelper.iPod
    /// and reports each change to the main window through ProgressChanged
    /// (100: an iPod is connected, 0: no iPod). Ejects the iPod when asked to.
    /// </summary>
    internal class IPodMonitor : BackgroundWorker
    {
        #region Enums

        /// <summary>
        /// Loaded: the iPod is locked by this program and in use. Locked: another program holds its
        /// lock. Unsupported: finding or locking it failed for any other reason.
        /// </summary>
        internal enum IPodLoadStatus
        {
            NotConnected,
            Loaded,
            Locked,
            Unsupported
        }

        #endregion

        #region Constants

        private const string IPodControlFolder = "iPod_Control";
        private const int ConnectedCheckInterval = 1000;   // ms
        private const int SearchInterval = 2000;           // ms

        #endregion

        #region Variables

        private volatile bool Connected = false;
        private volatile bool Compatible = false;
        private volatile bool IPhoneITouch = false;
        private volatile bool ProgressChangeRecieved = true;
        private volatile bool ListenForDeviceChanges = true;
        private volatile bool EjectScheduled = false;
        private volatile IPodLoadStatus LoadStatus = IPodLoadStatus.NotConnected;
        private string IPodLockedExceptionText = string.Empty;

        /// <summary>Root of the connected iPod (its drive).</summary>
        private string ConnectedIPodRoot = null;
        /// <summary>Root of the iPod ejected last: it isn't loaded again until it has gone.</summary>
        private string EjectedIPodRoot = null;
        /// <summary>True if the iPod ejected last is an iPhone or iPod touch: it isn't loaded again until it has gone.</summary>
        private volatile bool EjectedIPhoneITouch = false;

        #endregion

        #region Constructor

        internal IPodMonitor()
        {
            try
            {
                WorkerReportsProgress = true;
                WorkerSupportsCancellation = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("9dc60f5f-db6b-48cd-829c-4bacf3a1e68e", ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>True while an iPod is connected (loaded or not).</summary>
        internal bool pConnected
        {
            get { return Connected; }
        }

        /// <summary>True while a connected iPod is loaded and can be used.</summary>
        internal bool pCompatible
        {
            get { return Connected && Compatible; }
        }

        /// <summary>True if the connected device is an iPhone or an iPod touch (no drive of its own).</summary>
        internal bool pIPhoneITouch
        {
            get { return Connected && IPhoneITouch; }
        }

        internal IPodLoadStatus pLoadStatus
        {
            get { return LoadStatus; }
        }

        /// <summary>What the iPod said when it was found locked by another program.</summary>
        internal string pIPodLockedExceptionText
        {
            get { return IPodLockedExceptionText; }
        }

        /// <summary>
        /// Set by the main window once it has handled the last report, so that a report is handled once.
        /// </summary>
        internal bool pProgressChangeRecieved
        {
            get { return ProgressChangeRecieved; }
            set { ProgressChangeRecieved = value; }
        }

        /// <summary>
        /// While false, an iPod arriving or leaving is not looked for (while the iPod is being ejected).
        /// </summary>
        internal bool pListenForDeviceChanges
        {
            get { return ListenForDeviceChanges; }
            set { ListenForDeviceChanges = value; }
        }

        #endregion

        #region Interface

        /// <summary>
        /// Asks the monitor to save the iPod's changes, let it go and report it as gone.
        /// </summary>
        internal void ScheduleEject()
        {
            try
            {
                // Nothing is connected, so there is nothing to eject and the flag stays clear.
                if (!Connected)
                {
                    return;
                }
                EjectScheduled = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("d4b4b726-a6c2-4087-b88a-3260de628393", ex);
            }
        }

        /// <summary>
        /// Stops watching (the program is closing).
        /// </summary>
        internal void StopMonitoring()
        {
            try
            {
                if (IsBusy)
                {
                    CancelAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ecebec79-0093-4edd-a417-5b2a40b9dd58", ex);
            }
        }

        #endregion

        #region Background Handlers

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                while (!Helper.BackgroundWorkerExited(this))
                {
                    // An eject runs even while ListenForDeviceChanges is false, and takes the
                    // place of that pass's search or check.
                    if (EjectScheduled)
                    {
                        Eject();
                    }
                    else if (ListenForDeviceChanges)
                    {
                        // A device without a drive (an iPhone or iPod touch), or one found but not
                        // loaded, has no root to watch. It is searched for again on every pass,
                        // and SearchForIPod tells whether it is still there.
                        if (Connected && ConnectedIPodRoot != null)
                        {
                            CheckIPodStillConnected();
                        }
                        else
                        {
                            SearchForIPod();
                        }
                    }

                    // Join on the current thread waits for the timeout: 1 s between passes while
                    // connected, 2 s while searching.
                    Thread.CurrentThread.Join(Connected ? ConnectedCheckInterval : SearchInterval);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("5be419af-8315-4908-8ee0-23d6c9d8cb8e", ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Looks for a connected iPod and loads it. A device found but not loaded (locked by another
        /// program, or unsupported) is looked for again, so that it is loaded once it can be,
        /// and reported as gone once it has gone.
        /// </summary>
        private void SearchForIPod()
        {
            try
            {
                // An ejected iPod stays ignored while its iPod_Control folder can still be seen.
                // Once the folder is gone the block is cleared, so plugging it back in loads it
                // again.
                if (EjectedIPodRoot != null)
                {
                    if (IsIPodRoot(EjectedIPodRoot))
                    {
                        return; // the ejected iPod is still plugged in
                    }
                    EjectedIPodRoot = null;
                }

                IPod iPod = null;
                try
                {
                    iPod = IPod.GetConnectedIPod();
                    // While the last ejected device had no drive, any driveless iPod found is
                    // taken to be that device. The flag clears only when no iPod is found at all.
                    if (EjectedIPhoneITouch && string.IsNullOrEmpty(iPod.FileSystem.DriveLetter))
                    {
                        return; // the ejected iPhone or iPod touch is still plugged in
                    }
                    // Only a driveless device gets here while loaded; a device with a drive is
                    // checked through its root instead. Without this return it would be loaded and
                    // reported again on every pass.
                    if (Connected && LoadStatus == IPodLoadStatus.Loaded)
                    {
                        return; // still the same device (one without a drive of its own)
                    }
                    iPod.AcquireLock();
                }
                catch (SharePodLib.Exceptions.IPodNotFoundException)
                {
                    iPod = null;
                    EjectedIPhoneITouch = false;
                }
                catch (SharePodLib.Exceptions.IPodLockedException ex)
                {
                    // A device stays Connected with its failed status, so repeated failures are
                    // reported once. Once its lock can be taken, it goes on to load, because it is
                    // not Loaded.
                    if (!Connected || LoadStatus != IPodLoadStatus.Locked)
                    {
                        IPodArrived(null, IPodLoadStatus.Locked, ex.Message);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    if (!Connected || LoadStatus != IPodLoadStatus.Unsupported)
                    {
                        Logger.LogException("4ad2a9c9-31dc-4f05-be6a-bc42d5c40073", ex);
                        IPodArrived(null, IPodLoadStatus.Unsupported, string.Empty);
                    }
                    return;
                }

                // Null only after IPodNotFoundException: a device that had been reported is now
                // reported as gone.
                if (iPod == null)
                {
                    if (Connected)
                    {
                        IPodRemoved();
                    }
                    return;
                }

                IPodArrived(iPod, IPodLoadStatus.Loaded, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogException("c4f46667-efec-4e04-aa0c-3c4f9f73ce84", ex);
            }
        }

        /// <summary>
        /// Reports the iPod as gone when its drive no longer holds it.
        /// </summary>
        private void CheckIPodStillConnected()
        {
            try
            {
                if (ConnectedIPodRoot == null || IsIPodRoot(ConnectedIPodRoot))
                {
                    return;
                }

                IPodRemoved();
            }
            catch (Exception ex)
            {
                Logger.LogException("4f311cea-5bfa-4b16-98a4-8b3cd66ae1ec", ex);
            }
        }

        private void IPodArrived(IPod iPod, IPodLoadStatus loadStatus, string lockedText)
        {
            try
            {
                // Null for a locked or unsupported device, so the rest of the program sees no
                // loaded iPod while Connected is true.
                IPodHelper.iPod = iPod;

                ConnectedIPodRoot = null;
                IPhoneITouch = false;
                if (iPod != null)
                {
                    string root = iPod.FileSystem.DriveLetter;
                    // An empty drive letter marks an iPhone or iPod touch. Its root stays null, so
                    // its removal is found by searching.
                    IPhoneITouch = string.IsNullOrEmpty(root);
                    if (!IPhoneITouch)
                    {
                        ConnectedIPodRoot = root;
                    }
                }

                LoadStatus = loadStatus;
                IPodLockedExceptionText = lockedText ?? string.Empty;
                Compatible = iPod != null;
                // Set last: these are volatile writes, so a thread that sees Connected true also
                // sees the fields set before it.
                Connected = true;

                Report();
            }
            catch (Exception ex)
            {
                Logger.LogException("cad7cba7-02bb-4a26-9ae3-404f39c195d0", ex);
            }
        }

        private void IPodRemoved()
        {
            try
            {
                Connected = false;
                Compatible = false;
                IPhoneITouch = false;
                LoadStatus = IPodLoadStatus.NotConnected;
                IPodLockedExceptionText = string.Empty;
                ConnectedIPodRoot = null;
                IPodHelper.iPod = null;

                Report();
            }
            catch (Exception ex)
            {
                Logger.LogException("1e5e5a43-24b1-40d6-b700-29a52db4b0e2", ex);
            }
        }

        /// <summary>
        /// Saves the iPod's changes, releases it and reports it as gone; it isn't loaded
        /// again until it has been unplugged.
        /// </summary>
        private void Eject()
        {
            try
            {
                // Cleared first, so a failure below cannot make the eject repeat on every pass.
                EjectScheduled = false;
                if (!Connected)
                {
                    return;
                }

                // Changes are saved while the lock is still held.
                IPodHelper.SaveIPodChanges();

                // A failed release is only logged; the iPod is still reported as gone.
                try
                {
                    if (IPodHelper.iPod != null)
                    {
                        IPodHelper.iPod.ReleaseLock();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("0f164ad8-203f-4045-8105-613cfcb16c19", ex);
                }

                // Copied before IPodRemoved clears the connected root and the device kind.
                EjectedIPodRoot = ConnectedIPodRoot;
                EjectedIPhoneITouch = IPhoneITouch;
                IPodRemoved();
            }
            catch (Exception ex)
            {
                Logger.LogException("0ddb7f1e-16d7-4e36-aef3-1e03d50df16a", ex);
            }
        }

        private void Report()
        {
            try
            {
                // Cleared before reporting, so the main window handles this report as a new one.
                // 100 means connected (loaded, locked or unsupported); 0 means none.
                ProgressChangeRecieved = false;
                ReportProgress(Connected ? 100 : 0);
            }
            catch (Exception ex)
            {
                Logger.LogException("12c160d6-4188-4ee8-a071-e531ccc673fd", ex);
            }
        }

        /// <summary>
        /// True if the folder is the root of an iPod (it holds the iPod_Control folder).
        /// </summary>
        private static bool IsIPodRoot(string root)
        {
            try
            {
                if (string.IsNullOrEmpty(root))
                {
                    return false;
                }

                // "E:\" and "E:" both give "E:\iPod_Control": the trim leaves exactly one
                // separator.
                string path = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar + IPodControlFolder;
                return Directory.Exists(path);
            }
            catch (Exception ex)
            {
                Logger.LogException("356af919-e69b-4d9a-9a86-1c74f6031a77", ex);
            }
            // An error also counts as "not an iPod root", so a failing check reports the iPod as
            // gone.
            return false;
        }

        #endregion
    }
}
