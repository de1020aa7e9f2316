using System;
using System.Collections.Generic;
using System.ComponentModel;
using MusicManager.BackgroundWorkers;
using MusicManager.Objects;

namespace MusicManager.Classes
{
    /// <summary>
    /// The pool of running stream readers (RipperCore), one per station: every Ripper of a station
    /// attaches to the station's running core, so that a station is downloaded only once.
    /// A core stops by itself when no ripper stays attached to it.
    /// </summary>
    internal sealed class RipperPool
    {
        #region Singleton Implementation

        private static volatile RipperPool _instance = null;
        private static readonly object InstanceLockObject = new object();

        internal static RipperPool Instance
        {
            get
            {
                lock (InstanceLockObject)
                {
                    return _instance ?? (_instance = new RipperPool());
                }
            }
        }

        private RipperPool()
        {
        }

        #endregion

        #region Private Fields

        private readonly Dictionary<string, RipperCore> Cores = new Dictionary<string, RipperCore>(StringComparer.CurrentCultureIgnoreCase);
        private readonly object CoresLockObject = new object();
        private bool ExitRequested;

        #endregion

        #region Events

        /// <summary>
        /// Raised once the last core has stopped after Exit was called
        /// </summary>
        internal event EventHandler Exited;

        #endregion

        #region Internal Methods

        internal RipperCore RequestRipper(string baseTempPath, string playlistFileId, Ripper ripper)
        {
            return this.Attach(playlistFileId, () => RipperCore.Create(baseTempPath, playlistFileId), ripper);
        }

        internal RipperCore RequestRipper(string baseTempPath, FavoriteRadioStation frs, Ripper ripper)
        {
            return this.Attach(frs.PlaylistFileId, () => RipperCore.Create(baseTempPath, frs), ripper);
        }

        /// <summary>
        /// Stops every core of the pool; Exited follows once the last one has stopped
        /// </summary>
        internal void Exit()
        {
            try
            {
                lock (this.CoresLockObject)
                {
                    this.ExitRequested = true;

                    foreach (RipperCore core in this.Cores.Values)
                    {
                        lock (core.ExitCheckObject)
                        {
                            if (core.IsBusy)
                                core.CancelAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("8756378d-9302-4519-85c2-d1f55e8664a2", ex);
            }
        }

        /// <summary>
        /// True when no core of the pool is running any more
        /// </summary>
        internal bool HasExited()
        {
            try
            {
                lock (this.CoresLockObject)
                {
                    foreach (RipperCore core in this.Cores.Values)
                    {
                        if (core.IsBusy)
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("c07714ac-0902-4c5e-9154-cfe27c63dd4f", ex);
            }

            return true;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Attaches the ripper to the station's running core, or to a new core made by create
        /// </summary>
        private RipperCore Attach(string playlistFileId, Func<RipperCore> create, Ripper ripper)
        {
            try
            {
                lock (this.CoresLockObject)
                {
                    RipperCore core = this.GetRunningCore(playlistFileId, ripper);
                    if (core != null)
                        return core;

                    return this.AddCore(playlistFileId, create(), ripper);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("1b51f142-aa0e-434d-8756-400414974406", ex);
            }

            return null;
        }

        private RipperCore GetRunningCore(string playlistFileId, Ripper ripper)
        {
            RipperCore core;
            if (string.IsNullOrEmpty(playlistFileId) || !this.Cores.TryGetValue(playlistFileId, out core))
                return null;

            // A core that was asked to stop cannot take another ripper
            lock (core.ExitCheckObject)
            {
                if (core.CancellationPending)
                    return null;

                core.AttachRipper(ripper);
            }

            return core;
        }

        private RipperCore AddCore(string playlistFileId, RipperCore core, Ripper ripper)
        {
            this.ExitRequested = false;

            core.AttachRipper(ripper);
            core.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Core_RunWorkerCompleted);
            this.Cores[playlistFileId ?? string.Empty] = core;

            return core;
        }

        private void Core_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                RipperCore core = (RipperCore)sender;

                bool raiseExited;
                lock (this.CoresLockObject)
                {
                    // A core that was started again keeps its place in the pool
                    if (core.IsBusy)
                        return;

                    core.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.Core_RunWorkerCompleted);

                    RipperCore registered;
                    string key = core.PlaylistFileId ?? string.Empty;
                    if (this.Cores.TryGetValue(key, out registered) && object.ReferenceEquals(registered, core))
                        this.Cores.Remove(key);

                    raiseExited = this.ExitRequested && this.HasExited();
                }

                if (raiseExited && this.Exited != null)
                    this.Exited(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogException("2fdacd1c-3f3e-4bce-a866-325a80d98ec2", ex);
            }
        }

        #endregion
    }
}
