/*
 * Runs a background loop that deletes music files, ad files and folders from disk once the
 * playlist no longer refers to them, and keeps the playlist's own track list trimmed. Other
 * threads hand over paths through the Add methods and the property setters, which only write to
 * staging lists guarded by one semaphore. Every five seconds the worker copies those staged paths
 * into its working lists, lower-cased, and then processes the playlist, then directories, then
 * files, then ads, in that order. Tracks it drops from the playlist are passed back to the caller
 * through ReportProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Threading;
using MusicManager.Extensions.System.IO;

namespace MusicManager.Classes
{
    class MemoryManager : BackgroundWorker
    {
        #region Field Members

        /// <summary>
        /// Lower-cased paths of the playlist's tracks in play order; WMPTrackIndex indexes into
        /// this list.
        /// </summary>
        private List<String> WMPPlaylist = new List<string>();
        /// <summary>
        /// Working lists the worker deletes from disk; they are changed only on the worker thread
        /// and are kept free of duplicates when merged.
        /// </summary>
        private List<String> Directories = new List<string>();
        private List<String> Files = new List<string>();
        private List<String> Ads = new List<string>();
        /// <summary>
        /// Tracks found missing or deleted, waiting to be taken out of WMPPlaylist; entries stay
        /// here until a pass removes them.
        /// </summary>
        private List<String> TracksToRemove = new List<string>();

        /// <summary>
        /// Staging lists that caller threads write to under AddSemaphore; AddAddedVariables empties
        /// them into the working lists.
        /// </summary>
        private List<String> AddTracks = new List<string>();
        private List<String> AddDirectories = new List<string>();
        private List<String> AddFiles = new List<string>();
        private List<String> AddAds = new List<string>();

        /// <summary>
        /// Created with one slot, so only one thread at a time can touch the staging lists or the
        /// ClearPlaylist flag during a merge.
        /// </summary>
        private Semaphore AddSemaphore = new Semaphore(1, 1);

        /// <summary>
        /// Radio disk budget in mebibytes: 3000 gives 1024 * 1024 * 3000 = 3,145,728,000 bytes.
        /// </summary>
        private int PlaylistSize = 3000;
        /// <summary>
        /// Position of the track now playing; tracks more than two places before it are candidates
        /// for deletion.
        /// </summary>
        private int WMPTrackIndex = 0;
        private bool RadioPlaylistEnabled = false;
        private bool ClearPlaylist = false;

        #endregion

        #region Constructors

        internal MemoryManager() 
        {
            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this also throws away any tracks staged before it, so only tracks added after
        /// the clear reach the new playlist.
        /// </summary>
        internal bool pClearPlaylist
        {
            set
            {
                try
                {
                    ClearPlaylist = value;

                    AddSemaphore.WaitOne();

                    AddTracks.Clear();
                }
                catch { }
                AddSemaphore.Release();
            }
        }

        internal int pWMPTrackIndex
        {
            set
            {
                WMPTrackIndex = value;
            }
        }

        internal bool pRadioPlaylistEnabled
        {
            set
            {
                RadioPlaylistEnabled = value;
            }
        }

        #endregion

        #region Background Worker Methods

        /// <summary>
        /// Loops until Helper.BackgroundWorkerExited reports that the worker should stop, so each
        /// pass runs on this worker's thread.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                while (!Helper.BackgroundWorkerExited(this))
                {                                           // Wait 5 sec.
                    // Joining the current thread cannot finish, so this simply waits the full five
                    // seconds before each pass.
                    Thread.CurrentThread.Join(5000);

                    PerformUnitOfWork();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("75a362b8-647e-4d9b-969e-a81307c44b49", ex);
            }
        }

        /// <summary>
        /// The order matters: merging staged input first means a clear request and any new paths
        /// are seen by the cleanup steps in the same pass.
        /// </summary>
        internal void PerformUnitOfWork()
        {
            try
            {
                AddAddedVariables();

                ManageRadioPlaylist();

                ManageDirectories();

                ManageFiles();

                ManageAds();
            }
            catch (Exception ex)
            {
                Logger.LogException("35620dcb-18cb-4166-9589-a09fc4d7a321", ex);
            }
        }

        private void AddAddedVariables()
        {
            // Held for the whole merge so callers cannot add to a staging list while it is read
            // and emptied.
            AddSemaphore.WaitOne();
            try
            {
                try
                {
                    // The clear runs before new tracks are appended, so tracks staged after the
                    // clear request stay in the fresh playlist.
                    if (ClearPlaylist)
                    {
                        HandleClearPlaylist();
                        ClearPlaylist = false;
                    }

                    // Tracks are not de-duplicated, so the same path can appear more than once in
                    // the playlist.
                    foreach (String track in AddTracks)
                    {
                        WMPPlaylist.Add(track.ToLower());
                    }
                    AddTracks.Clear();

                    // Files, directories and ads are de-duplicated against the working lists
                    // because each is deleted at most once.
                    foreach (String file in AddFiles)
                    {
                        if (!Files.Contains(file.ToLower()))
                        {
                            Files.Add(file.ToLower());
                        }
                    }
                    AddFiles.Clear();

                    foreach (String dir in AddDirectories)
                    {
                        if (!Directories.Contains(dir.ToLower()))
                        {
                            Directories.Add(dir.ToLower());
                        }
                    }
                    AddDirectories.Clear();

                    foreach (String ad in AddAds)
                    {
                        if (!Ads.Contains(ad.ToLower()))
                        {
                            Ads.Add(ad.ToLower());
                        }
                    }
                    AddAds.Clear();
                }
                catch (Exception ex)
                {
                    Logger.LogException("ce1cdaaf-ac56-4cb0-85b2-0c031c7a8350", ex);
                }
            }
            finally
            {
                AddSemaphore.Release();
            }
        }

        /// <summary>
        /// Empties the playlist and queues the folder of every playing or pending-removal track in
        /// Directories; with the playlist empty, ManageDirectories then finds none of them in use
        /// and deletes them.
        /// </summary>
        private void HandleClearPlaylist()
        {
            try
            {
                foreach (String track in WMPPlaylist)
                {
                    // A root path has no parent directory, so GetDirectoryName returns null and
                    // ToLower throws; the catch below then logs it and stops the loop early.
                    String dir = Path.GetDirectoryName(track).ToLower();

                    if(!Directories.Contains(dir))
                    {
                        Directories.Add(dir);
                    }
                }
                WMPPlaylist.Clear();

                foreach (String track in TracksToRemove)
                {
                    String dir = Path.GetDirectoryName(track).ToLower();

                    if(!Directories.Contains(dir))
                    {
                        Directories.Add(dir);
                    }
                }
                TracksToRemove.Clear();
            }
            catch (Exception ex)
            {
                Logger.LogException("4b3fc548-4d2e-4ec0-b66c-87a8a397f185", ex);
            }
        }

        /// <summary>
        /// Walks backwards from two tracks before the current one, so the current track and the two
        /// before it are never touched. With WMPTrackIndex = 5 the loop visits 2, 1 and 0; with an
        /// index below 3 it does not run.
        /// </summary>
        private void ManageRadioPlaylist()
        {
            try
            {
                // Skips the pass while a clear is pending, when the list is empty, or when the
                // index is past the end.
                if (ClearPlaylist || WMPPlaylist.Count == 0 || WMPTrackIndex >= WMPPlaylist.Count)
                {
                    return;
                }

                // Multiplied as long so the byte total cannot overflow int.
                long MaxPlaylistSize = 1024L * 1024 * PlaylistSize;
                long CurrentPlaylistSize = 0;
                int i;

                for (i = WMPTrackIndex - 3; i >= 0; i--)
                {
                    String currentFile = WMPPlaylist[i];

                    FileInfo currentFileInfo = new FileInfo(currentFile);
                    // A file already gone from disk is only queued for removal from the playlist.
                    if (!currentFileInfo.Exists)
                    {
                        TracksToRemove.Add(currentFile.ToLower());
                        continue;
                    }

                    // In radio mode the newest played tracks are kept until their sizes add up
                    // past the budget; every older track after that point is deleted. Without
                    // radio mode every track before the current three is deleted.
                    if (RadioPlaylistEnabled)
                    {

                        CurrentPlaylistSize += currentFileInfo.Length;

                        if (CurrentPlaylistSize <= MaxPlaylistSize)
                        {
                            continue;
                        }
                    }

                    // A track that fails to delete is not queued, so it stays in the playlist and
                    // is tried again next pass.
                    try
                    {
                        currentFileInfo.DeleteFile(true);
                        TracksToRemove.Add(currentFile.ToLower());
                    }
                    catch { }
                }

                // The removed paths are copied into a new list so the progress handler gets its
                // own list, not TracksToRemove, which is cleared right after.
                List<String> removedTracks = new List<string>();
                foreach (String track in TracksToRemove)
                {
                    WMPPlaylist.Remove(track.ToLower());
                    removedTracks.Add(track.ToLower());
                }

                if (removedTracks.Count > 0)
                {
                    // The handler receives the lower-cased removed paths through the UserState of
                    // ProgressChanged.
                    ReportProgress(100, removedTracks);
                    TracksToRemove.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("681d20a6-9a2b-4eb1-b2fb-f58ebad2716b", ex);
            }
        }

        /// <summary>
        /// A folder leaves the list once it no longer exists or has been deleted; a folder still
        /// used by a track, or one that failed to delete, stays and is checked again next pass.
        /// </summary>
        private void ManageDirectories()
        {
            try
            {
                List<String> removedDirectories = new List<string>();

                foreach (String dir in Directories)
                {
                    try
                    {
                        if (!System.IO.Directory.Exists(dir))
                        {
                            removedDirectories.Add(dir);
                            continue;
                        }

                        if (!DirectoryInUseByPlaylist(dir))
                        {
                            // Deletes recursively, so all contents go with the folder.
                            Directory.Delete(dir, true);
                            removedDirectories.Add(dir);
                        }
                    }
                    catch { }
                }

                foreach (String dir in removedDirectories)
                {
                    Directories.Remove(dir);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("e00aca2e-7a69-47ba-b53e-bb8b719a1d1d", ex);
            }
        }

        /// <summary>
        /// Every file that exists leaves the list after one pass, whether or not it was deleted; a
        /// file still in the playlist is not deleted and is not tried again.
        /// </summary>
        private void ManageFiles()
        {
            try
            {
                List<String> removedFiles = new List<string>();

                foreach (String file in Files)
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        if (!fileInfo.Exists)
                        {
                            removedFiles.Add(file);
                            continue;
                        }

                        if (!FileInUseByPlaylist(file))
                        {
                            fileInfo.DeleteFile(true);
                        }

                        removedFiles.Add(file);
                    }
                    catch { }
                }

                foreach (String file in removedFiles)
                {
                    Files.Remove(file);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("cb95cd06-adbc-43c2-ae19-ed6cab534a1f", ex);
            }
        }

        /// <summary>
        /// Unlike files, an ad still in the playlist stays in the list and is retried each pass; a
        /// deleted ad leaves the list on the next pass, when it no longer exists.
        /// </summary>
        private void ManageAds()
        {
            try
            {
                List<String> removedFiles = new List<string>();

                foreach (String ad in Ads)
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(ad);
                        if (!fileInfo.Exists)
                        {
                            removedFiles.Add(ad);
                            continue;
                        }

                        if (!FileInUseByPlaylist(ad))
                        {
                            fileInfo.DeleteFile(true);
                        }
                    }
                    catch { }
                }

                foreach (String file in removedFiles)
                {
                    Ads.Remove(file);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("175db8e3-8746-4850-9962-ac9f2065e175", ex);
            }
        }

        /// <summary>
        /// Returns true when any track path begins with the folder path. This is a plain string
        /// prefix test, with both sides lower-cased.
        /// </summary>
        private Boolean DirectoryInUseByPlaylist(String path)
        {
            try
            {
                path = path.ToLower();

                foreach (String track in WMPPlaylist)
                {
                    if (track.ToLower().StartsWith(path))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("42d5ab97-6ba7-4655-b164-d589b5dbf110", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns true when a track equals the path after trailing spaces are trimmed from the
        /// path; the comparison ignores case.
        /// </summary>
        private Boolean FileInUseByPlaylist(String path)
        {
            try
            {
                path = path.TrimEnd(new Char[] { ' ' }).ToLower();

                foreach (String track in WMPPlaylist)
                {
                    if (track.ToLower() == path)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("108e01e0-ed8d-489d-996e-fccb3e41747b", ex);
            }
            return false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Ads are staged without checking that the file exists; ManageAds later drops entries that
        /// do not exist.
        /// </summary>
        internal void AddAd(String path)
        {
            if (String.IsNullOrEmpty(path)) { return; }

            try
            {
                AddSemaphore.WaitOne();

                if (!AddAds.Contains(path.ToLower()))
                {
                    AddAds.Add(path.ToLower());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("6b23c2f9-7426-420b-9e9f-092ca19391ea", ex);
            }
            finally
            {
                AddSemaphore.Release();
            }
        }

        /// <summary>
        /// Files that do not exist when added are ignored, so only existing files are staged.
        /// </summary>
        internal void AddFile(String path)
        {
            if (String.IsNullOrEmpty(path) || !File.Exists(path)) { return; }

            try
            {
                AddSemaphore.WaitOne();

                if (!AddFiles.Contains(path.ToLower()))
                {
                    AddFiles.Add(path.ToLower());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("d7c1794f-21af-4f57-8da0-7fc212b902fb", ex);
            }
            finally
            {
                AddSemaphore.Release();
            }
        }

        /// <summary>
        /// Staged whether or not the folder exists; ManageDirectories later drops folders that are
        /// missing.
        /// </summary>
        internal void AddDirectory(String path)
        {
            if (path == null || path == String.Empty) { return; }

            try
            {
                AddSemaphore.WaitOne();

                if (!AddDirectories.Contains(path.ToLower()))
                {
                    AddDirectories.Add(path.ToLower());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("b6d57c8c-1da7-40be-82e6-88e6a5437d49", ex);
            }
            finally
            {
                AddSemaphore.Release();
            }
        }

        /// <summary>
        /// No duplicate check here, unlike the other Add methods; each call appends one playlist
        /// entry.
        /// </summary>
        internal void AddToPlaylist(String path)
        {
            if (String.IsNullOrEmpty(path)) { return; }

            try
            {
                AddSemaphore.WaitOne();

                AddTracks.Add(path.ToLower());
            }
            catch (Exception ex)
            {
                Logger.LogException("affd690e-71fc-4c03-8214-c1e1dd3d3ef5", ex);
            }
            finally
            {
                AddSemaphore.Release();
            }
        }

        #endregion
    }
}
