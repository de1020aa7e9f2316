/*
 * Runs one iPod operation per background run: load the device and its playlists, copy files to or
 * from it, create or remove playlists, remove or delete tracks, and rename or retag tracks and
 * playlists. Callers set pAction and the matching inputs (pCopyToIPodFiles with
 * pDestinationPlaylist, pCopyToPCFiles, pTrackProperties) before starting the worker; OnDoWork
 * reads them and dispatches on Action. Progress goes out through ReportProgress, where the
 * percentage carries each file's outcome and the user state carries a running count or the list
 * view index. The device, the playlist-name-to-view map and two semaphores are static, so every
 * instance shares them. ObtainIPodAccess and ReleaseIPodAccess must be called in pairs with the
 * same AccessType. Ripped tracks are added through LoadRippedTrackToIPod, which hands list view
 * updates to the UI thread with BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using SharePodLib;
using SharePodLib.Export;
using IxlaNex.Controls;
using MusicManager.Classes;
using SharePodLib.Parsers.iTunesDB;
using MusicManager.Extensions.Sharepod;
using MusicManager.Extensions.System.Windows.Forms;
using MusicManager.Extensions.System;
using ErrorLogger;

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Each run executes the single action held in Action; tracked items are cleared at the start
    /// of every run. The static iPod, Playlists and semaphore state is common to all instances, so
    /// one worker's changes are seen by every other worker and by the UI.
    /// </summary>
    internal class IPodHelper : System.ComponentModel.BackgroundWorker
    {
        #region Enums

        /// <summary>
        /// Selects the branch OnDoWork takes. Burn and None have no branch there, so a run with
        /// either only clears the tracked items.
        /// </summary>
        internal enum iPodAction
        {
            LoadIPod,
            CopyToIPod,
            CopyToPC,
            Burn,

            CreatePlaylist,
            DeletePlaylist,
            RemovePlaylist,
            RemoveTracks,
            DeleteTracks,
            
            UpdateTracksProperties,
            UpdatePlaylistProperties,

            None
        }

        /// <summary>
        /// Identifies who currently holds the device in iPodAccessHolder; NotInUse marks it free.
        /// ObtainIPodAccessWithBlockingMessage picks its warning text from the holder's value.
        /// </summary>
        internal enum AccessType
        {
            RipToIPod,
            SaveChanges,
            IPodUI,

            CopyToIPod,
            CopyFromIPod,

            NotInUse
        }

        /// <summary>
        /// Result of LoadRippedTrackToIPod. TrackExists covers a duplicate thrown by the library, a
        /// declined smart replace and an ambiguous title match; iPodFull comes from
        /// OutOfDiskSpaceException; Error from any other exception.
        /// </summary>
        internal enum LoadRippedTrackStatus
        {
            Success,
            TrackExists,
            iPodFull,
            Error
        }

        #endregion

        #region Structs

        /// <summary>
        /// Value type stored in Playlists. Because it is a struct, a change to a local copy (such
        /// as clearing WMPPlaylist) only takes effect after writing it back with Playlists[name] =
        /// tlv.
        /// </summary>
        internal struct TrackListView
        {
            /// <summary>
            /// False for playlists loaded from the device or created through CreateTLV; true for a
            /// playlist created on demand while loading a ripped track.
            /// </summary>
            internal bool ReadOnly;
            internal ExListView LV;
            /// <summary>
            /// Null means the player playlist still has to be built; InitializeIPodPlaylist fills
            /// it, while Sync and InsertIntoListView reset it to null when the rows change.
            /// </summary>
            internal WMPLib.IWMPPlaylist WMPPlaylist;
            /// <summary>
            /// Copied from Playlist.IsMaster when the view is built.
            /// </summary>
            internal bool Master;
            internal bool Initialized;
        }

        /// <summary>
        /// Edits applied by UpdateTracksProperties and UpdatePlaylistProperties. With
        /// ChangeArtworkImage set, a null ArtworkImage removes artwork and a non-null one replaces
        /// it; a null ID3Tags leaves the tags unchanged.
        /// </summary>
        internal struct IPodTrackProperties
        {
            internal bool ChangeItemName;
            internal bool ChangeArtworkImage;

            /// <summary>
            /// Applied only when ChangeItemName is set and the text is non-empty; for tracks, only
            /// when exactly one id is given.
            /// </summary>
            internal string NewItemName;
            internal System.Drawing.Image ArtworkImage;
            internal ID3Base.ID3Tags? ID3Tags;
        }

        /// <summary>
        /// One entry of CopyToPCFiles, keyed by track id. Entries with Copy false are skipped;
        /// ListViewItemIndex is what pCopiedFileIndex reports while that file is processed.
        /// </summary>
        internal struct CopyToPCFile
        {
            internal bool Copy;
            internal string DestinationPath;
            internal int ListViewItemIndex;
        }

        /// <summary>
        /// Records the current holder of the device and how many requests of that same type share
        /// it. Its fields are read and changed under AccessRegulationSemaphore.
        /// </summary>
        private struct AccessHolder
        {
            /// <summary>
            /// Number of outstanding obtains of the current type; the device is freed when it drops
            /// to zero.
            /// </summary>
            internal int WaitCount;
            internal AccessType Action;

            /// <summary>
            /// Starts with no sharers, so the first obtain sets the count to 1 itself.
            /// </summary>
            internal AccessHolder(AccessType initAction)
            {
                Action = initAction;
                WaitCount = 0;
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Replaced before every export by ReCreateExporter; its ProgressEvent and
        /// ProgressErrorEvent drive all CopyToPC reporting for copied and failed files.
        /// </summary>
        private SharePodLib.Export.IPodFileExporter IPodExporter;

        /// <summary>
        /// Maps playlist name to its list view wrapper. Smart playlists are never added, and each
        /// list view's Name must equal its key because InsertIntoListView looks the entry up by
        /// listView.Name.
        /// </summary>
        internal static Dictionary<string, TrackListView> Playlists = new Dictionary<string, TrackListView>();
        /// <summary>
        /// Has to be assigned before a LoadIPod run, since InitIPod returns at once when it is
        /// null. InitIPod and LoadPlaylists set it back to null when they fail.
        /// </summary>
        internal static IPod iPod = null;

        /// <summary>
        /// Running count of files handled by CopyToPC, passed as the user state of each progress
        /// report; it counts skipped, copied and failed files alike.
        /// </summary>
        private int CopyToPCProgress;
        private bool AccessObtained;
        private MusicManager MM;
        /// <summary>
        /// List view index of the file being reported, read by progress handlers through
        /// pCopiedFileIndex.
        /// </summary>
        private int CopiedFileIndex;
        /// <summary>
        /// Must be non-null for a CopyToIPod run to start; when it is the master playlist, new
        /// tracks are only added to the library.
        /// </summary>
        private Playlist DestinationPlaylist;

        // save changes
        private Dictionary<string, List<int>> ItemsToRemove = new Dictionary<string, List<int>>();
        /// <summary>
        /// Playlist name to ids of tracks whose rows need refreshing after renames or tag edits;
        /// ItemsToRemove holds the same shape for removals. pItemsToUpdate chooses between them by
        /// Action.
        /// </summary>
        private Dictionary<string, List<int>> ItemsToRename = new Dictionary<string, List<int>>();

        // copy to / from
        private Dictionary<int, string> CopyToIPodFiles = new Dictionary<int, string>();
        private Dictionary<int, CopyToPCFile> CopyToPCFiles = new Dictionary<int, CopyToPCFile>();

        /// <summary>
        /// None until a caller sets pAction; Reset puts it back to None.
        /// </summary>
        private iPodAction Action = iPodAction.None;
        private IPodTrackProperties TrackProperties = new IPodTrackProperties();

        /// <summary>
        /// One-slot lock held by the current AccessType from its first obtain until its WaitCount
        /// returns to zero.
        /// </summary>
        private static Semaphore IPodAccessSemaphore = new Semaphore(1, 1);
        /// <summary>
        /// Guards reads and writes of iPodAccessHolder; it is taken only briefly and never while
        /// waiting for the device.
        /// </summary>
        private static Semaphore AccessRegulationSemaphore = new Semaphore(1, 1);
        private static AccessHolder iPodAccessHolder = new AccessHolder(AccessType.NotInUse);

        #endregion

        internal IPodHelper(MusicManager mm) : base()
        {
            MM = mm;

            // needed for custom functionality
            WorkerSupportsCancellation = true;
            // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is
            // true, and every action in this class reports progress.
            WorkerReportsProgress = true;
        }

        #region Background Handlers

        /// <summary>
        /// Runs on the worker thread. Exceptions from any branch are logged and swallowed here, so
        /// a failed run ends like a normal one as far as the completed event is concerned.
        /// </summary>
        protected override void OnDoWork(System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // reset tracked items
                ItemsToRename.Clear();
                // Clearing first makes pItemsToUpdate describe only this run's changes.
                ItemsToRemove.Clear();

                if (this.Action == iPodAction.LoadIPod)
                {
                    InitIPod();
                    // Playlists load only if InitIPod left the device set; a failure there skips
                    // the load.
                    if (iPod != null) LoadPlaylists();
                }
                else if (this.Action == iPodAction.CopyToIPod && this.CopyToIPodFiles.Count > 0 && DestinationPlaylist != null) CopyToIPod();
                else if (this.Action == iPodAction.CopyToPC && this.CopyToPCFiles.Count > 0) CopyToPC();
                else if (this.Action == iPodAction.CreatePlaylist) CreatePlaylist(e.Argument.ToString());
                else if (this.Action == iPodAction.DeletePlaylist) RemovePlaylist(e.Argument.ToString(), true);
                else if (this.Action == iPodAction.RemovePlaylist) RemovePlaylist(e.Argument.ToString(), false);
                else if (this.Action == iPodAction.RemoveTracks)
                {
                    // The argument has the form "playlist@#%#@ids", for example "Road@#%#@12,40,"
                    // gives playlist "Road" and ids 12 and 40. Without the separator IndexOf
                    // returns -1, Substring throws and the outer catch logs it.
                    string s = e.Argument.ToString();
                    string playlist = s.Substring(0, s.IndexOf("@#%#@"));
                    s = s.Substring(s.IndexOf("@#%#@") + "@#%#@".Length);
                    List<int> trackIds = ExtractIds(s);
                    RemoveTracks(playlist, trackIds);
                }
                else if (this.Action == iPodAction.DeleteTracks)
                {
                    // The argument is a comma-separated id list, parsed by ExtractIds.
                    List<int> trackIds = ExtractIds(e.Argument.ToString());
                    DeleteTracks(trackIds);
                }
                else if (this.Action == iPodAction.UpdateTracksProperties)
                {
                    List<int> trackIds = ExtractIds(e.Argument.ToString());
                    // A rename applies only when exactly one track is selected; with two ids the
                    // new name is ignored but artwork and tags still apply to both.
                    if (trackIds.Count == 1 && this.TrackProperties.ChangeItemName && !string.IsNullOrEmpty(this.TrackProperties.NewItemName))
                        RenameTrack(trackIds[0], this.TrackProperties.NewItemName);

                    foreach (int trackId in trackIds)
                    {
                        // Ids not found on the device are skipped without error.
                        Track tr = iPod.Tracks.FindById(trackId);
                        if (tr != null)
                        {
                            if (this.TrackProperties.ChangeArtworkImage)
                            {
                                if (this.TrackProperties.ArtworkImage == null) 
                                    tr.RemoveArtwork();
                                else tr.SetArtwork(this.TrackProperties.ArtworkImage);
                            }

                            if(this.TrackProperties.ID3Tags != null)
                                SetTags(tr, this.TrackProperties.ID3Tags.Value);
                        }
                    }
                }
                else if (this.Action == iPodAction.UpdatePlaylistProperties)
                {
                    // A name not on the device gives a null playlist, and the following pl.Name
                    // throws into the outer catch.
                    Playlist pl = iPod.GetPlaylistByName(e.Argument.ToString());
                    // Renaming happens before the track loop; RenamePlaylist does nothing if the
                    // new name is already taken.
                    if (this.TrackProperties.ChangeItemName && !string.IsNullOrEmpty(this.TrackProperties.NewItemName))
                        RenamePlaylist(pl.Name, this.TrackProperties.NewItemName);

                    // When only the name changed there is nothing to do per track, so the loop is
                    // skipped.
                    if (!this.TrackProperties.ChangeArtworkImage && this.TrackProperties.ID3Tags == null)
                        return;

                    foreach (Track tr in pl.Tracks)
                    {
                        if (this.TrackProperties.ChangeArtworkImage)
                        {
                            if (this.TrackProperties.ArtworkImage == null) 
                                tr.RemoveArtwork();
                            else tr.SetArtwork(this.TrackProperties.ArtworkImage);
                        }

                        if (this.TrackProperties.ID3Tags != null)
                            SetTags(tr, this.TrackProperties.ID3Tags.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("cc764490-71e7-400d-98b2-4887c412d0ac", ex);
            }
        }

        /// <summary>
        /// Raised by the exporter once per successfully copied track. It counts the file, records
        /// its list view index, writes album, artist, genre and year into the copied file, then
        /// reports 100.
        /// </summary>
        private void IPodExporter_ProgressEvent(Track track)
        {
            try
            {
                this.CopyToPCProgress++;
                // The exporter reports tracks by id, so each exported track must have an entry in
                // CopyToPCFiles; a missing one throws KeyNotFoundException and no progress is
                // reported for it.
                this.CopiedFileIndex = CopyToPCFiles[track.Id].ListViewItemIndex;
                try
                {
                    ID3Base.ID3Tags tags = new ID3Base.ID3Tags();
                    tags.Album = track.Album;
                    tags.Artist = track.Artist;
                    tags.Genre = track.Genre;
                    // A year of 0 is treated as unset and left out of the file's tags.
                    if (track.Year > 0)
                        tags.Year = (short)track.Year;

                    // Tag writing has its own catch so a failure there still lets progress be
                    // reported for the copied file.
                    ID3Base.WriteTagsToFile(new FileInfo(CopyToPCFiles[track.Id].DestinationPath), tags);
                }
                catch (Exception ex)
                {
                    Logger.LogException("954b6872-c1ee-4a23-8cad-79dfb9100c36", ex);
                }

                // 100 marks a copied file; the user state is the running count.
                this.ReportProgress(100, this.CopyToPCProgress);

                // When the worker has exited the exporter is told to stop; otherwise the worker
                // thread pauses 500 ms before the next file.
                if (Helper.BackgroundWorkerExited(this)) 
                    IPodExporter.StopCopying();
                else Thread.CurrentThread.Join(500);
            }
            catch (Exception ex)
            {
                Logger.LogException("a5f227b3-887d-40c3-8b37-b17e0ab568de", ex);
            }

        }

        /// <summary>
        /// Raised for a track the exporter failed to copy. The destination path is handed to
        /// MusicManager.MemManager, the file is counted and reported with 0, and its entry is
        /// dropped from CopyToPCFiles.
        /// </summary>
        private void IPodExporter_ProgressErrorEvent(Track track, string errorMessage)
        {
            try
            {
                MusicManager.MemManager.AddFile(CopyToPCFiles[track.Id].DestinationPath);
                this.CopyToPCProgress++;
                this.CopiedFileIndex = CopyToPCFiles[track.Id].ListViewItemIndex;
                // Removed only after its index was read; a second event for the same id would then
                // throw KeyNotFoundException.
                CopyToPCFiles.Remove(track.Id);

                // 0 marks a failed file.
                this.ReportProgress(0, this.CopyToPCProgress);
                Thread.CurrentThread.Join(500);
                if (Helper.BackgroundWorkerExited(this)) 
                    IPodExporter.StopCopying();
            }
            catch (Exception ex)
            {
                Logger.LogException("531697a7-37fd-40c7-816e-18a48ab984a3", ex);
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// Empty when no device is loaded. CreateNewTrackListViewItem prefixes it to the track's
        /// device path to build the full local path.
        /// </summary>
        internal static string pDriveLetter 
        { 
            get
            {
                if (iPod == null) return string.Empty;
                return iPod.FileSystem.DriveLetter;
            }
        }

        /// <summary>
        /// Update actions return the rename set; every other action, such as DeletePlaylist or
        /// DeleteTracks, returns the removal set.
        /// </summary>
        internal Dictionary<string, List<int>> pItemsToUpdate
        {
            get
            {
                if (Action == iPodAction.UpdatePlaylistProperties || Action == iPodAction.UpdateTracksProperties)
                    return ItemsToRename;

                return ItemsToRemove;
            }
        }

        internal IPodTrackProperties pTrackProperties
        {
            get { return TrackProperties; }
            set { TrackProperties = value; }
        }

        internal bool pAccessObtained
        {
            get { return AccessObtained; }
            set { AccessObtained = value; }
        }

        /// <summary>
        /// Read-only: only the copy code and exporter handlers set it.
        /// </summary>
        internal int pCopiedFileIndex
        {
            get { return CopiedFileIndex; }
        }

        internal Playlist pDestinationPlaylist
        {
            get { return DestinationPlaylist; }
            set { DestinationPlaylist = value; }
        }

        internal Dictionary<int, string> pCopyToIPodFiles
        {
            get { return CopyToIPodFiles; }
            set { CopyToIPodFiles = value; }
        }

        internal Dictionary<int, CopyToPCFile> pCopyToPCFiles
        {
            get { return CopyToPCFiles; }
            set { CopyToPCFiles = value; }
        }

        /// <summary>
        /// Must be set before starting the worker, since OnDoWork reads it on the worker thread.
        /// </summary>
        internal iPodAction pAction
        {
            get { return Action; }
            set { Action = value; }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Splits on commas, skips empty pieces and silently drops pieces that do not convert.
        /// Example: "5,,x,7," gives [5, 7].
        /// </summary>
        private List<int> ExtractIds(string input)
        {
            List<int> ids = new List<int>();
            string[] strIds = input.Split(',');

            foreach (string strId in strIds)
            {
                if (strId != string.Empty)
                {
                    try
                    {
                        ids.Add(Convert.ToInt32(strId));
                    }
                    catch { }
                }
            }

            return ids;
        }
        
        #endregion

        #region Actions
        
        /// <summary>
        /// Locks the device and points SharePodLib's backups at a folder under
        /// Paths.AppDataIPodBackups named after the master playlist. Any failure clears iPod, which
        /// makes OnDoWork skip LoadPlaylists.
        /// </summary>
        private void InitIPod()
        {
            try
            {
                if (iPod == null) return;

                iPod.AcquireLock();

                // init backup dir
                string trimmedName = iPod.GetMasterPlaylist().Name;
                // The playlist name becomes a folder name, so characters a file system rejects are
                // removed first.
                trimmedName = trimmedName.RemoveIllegalFileSystemCharacters();
                DirectoryInfo diBackup = new DirectoryInfo(Path.Combine(Paths.AppDataIPodBackups, trimmedName));
                Classes.Helper.EnsureDirectoryExists(diBackup);

                SharePodLib.IPodBackup.BackupsFolder = diBackup.FullName;
                SharePodLib.IPodBackup.EnableBackups = true;

                // The setting under label 381 defaults to 5; a value that does not convert throws
                // here and, like any other failure in this method, sets iPod to null.
                SharePodLib.IPodBackup.NumberBackupsToKeep = Convert.ToInt32(MusicManager.Settings.GetValue(AuthorizationHelper.GetLabel(381), (object)5));
            }
            catch (Exception e)
            {
                iPod = null;
                Logger.LogException("6f0a27f9-5d08-4595-adb7-e18e1bbf5172", e);
            }
        }

        /// <summary>
        /// Adds each queued file in turn, stopping when the worker exits. Files the device already
        /// holds are reported with 50 and a 1 s pause; added files are reported with 100 and a 500
        /// ms pause. fileNumber counts from 1 and goes out as the user state.
        /// </summary>
        private void CopyToIPod()
        {
            try
            {
                int fileNumber = 1;
                foreach (int lvIndex in this.CopyToIPodFiles.Keys)
                {
                    if (Helper.BackgroundWorkerExited(this)) break;

                    this.CopiedFileIndex = lvIndex;
                    // CopiedFileIndex is set before each report so handlers know which row the
                    // report refers to.
                    if (iPod.ContainsTrack(this.CopyToIPodFiles[lvIndex], true))
                    {
                        this.ReportProgress(50, fileNumber);
                        Thread.CurrentThread.Join(1000);
                        fileNumber++;
                        continue;
                    }

                    NewTrack nt = new NewTrack();
                    InitNewTrack(ref nt, this.CopyToIPodFiles[lvIndex]);
                    try
                    {
                        // Tracks.Add returns the new Track, which a non-master destination then
                        // receives; the master playlist needs only the library add.
                        if (DestinationPlaylist.IsMaster) iPod.Tracks.Add(nt);
                        else DestinationPlaylist.AddTrack(iPod.Tracks.Add(nt));

                        this.ReportProgress(100, fileNumber);
                        Thread.CurrentThread.Join(500);
                    }
                    catch (SharePodLib.Exceptions.TrackAlreadyExistsException)
                    {
                        this.ReportProgress(50, fileNumber);
                        Thread.CurrentThread.Join(1000);
                    }
                    fileNumber++;
                }
            }
            catch (Exception ex)
            {
                // An unexpected failure reports 0 with no user state and ends the whole batch.
                ReportProgress(0);
                Logger.LogException("c6893751-cf23-4b35-899c-2106b5c279a5", ex);
            }
        }

        /// <summary>
        /// Works in two passes. The first reports files whose destination already exists with 50
        /// and counts them, and gathers the rest; the second exports the gathered tracks in one
        /// call, with per-file progress coming from the exporter events.
        /// </summary>
        private void CopyToPC()
        {
            try
            {
                this.CopyToPCProgress = 0;

                List<Track> tracksToCopy = new List<Track>();
                string destinationPath = string.Empty;

                foreach (int trackId in CopyToPCFiles.Keys)
                {
                    // Leaves before any export if the worker has already exited.
                    if (Helper.BackgroundWorkerExited(this)) return;
                    if (CopyToPCFiles[trackId].Copy)
                    {
                        if (File.Exists(CopyToPCFiles[trackId].DestinationPath))
                        {
                            this.CopiedFileIndex = CopyToPCFiles[trackId].ListViewItemIndex;

                            this.ReportProgress(50, this.CopyToPCProgress);
                            Thread.CurrentThread.Join(1000);
                            this.CopyToPCProgress++;
                        }
                        else
                        {
                            // Only the first missing file's folder is used, so every gathered
                            // track is exported into that one directory.
                            if (string.IsNullOrEmpty(destinationPath))
                                destinationPath = Path.GetDirectoryName(CopyToPCFiles[trackId].DestinationPath);

                            // The id is the CopyToPCFiles key, which the exporter events use again
                            // to find the entry.
                            tracksToCopy.Add(iPod.GetTrackById(null, trackId));
                        }
                    }
                }

                if (tracksToCopy.Count > 0)
                {
                    // A fresh exporter detaches the previous one's handlers, so each event reaches
                    // this worker once.
                    ReCreateExporter();
                    IPodExporter.SetTracksToCopy(tracksToCopy);
                    // Files are named from the track title; a name collision counts as an error
                    // and goes through IPodExporter_ProgressErrorEvent.
                    IPodExporter.PerformCopy(destinationPath, "[Title]", null, IPodFileExporter.FilenameCollisionBehavior.Error);
                }
            }
            catch (Exception ex)
            {
                ReportProgress(0);
                Logger.LogException("0003357f-4cc9-4768-9d7a-147746968aeb", ex);
            }
        }

        /// <summary>
        /// Rebuilds the shared map from the device. Two playlists with the same name make Add
        /// throw, which is logged and also clears iPod.
        /// </summary>
        private void LoadPlaylists()
        {
            try
            {
                Playlists.Clear();
                TrackListView tlv;
                foreach (Playlist pl in iPod.Playlists)
                {
                    if (pl.IsSmartPlaylist) continue; // not supported for the moment

                    tlv = LoadTrackListView(pl);
                    Playlists.Add(pl.Name, tlv);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("b806d3ec-ef30-41d6-966d-d0061212c3d5", ex);
                iPod = null;
            }
        }

        /// <summary>
        /// Builds a visible, editable view named after the playlist and filled with its sorted
        /// rows; WMPPlaylist stays null until InitializeIPodPlaylist runs.
        /// </summary>
        private TrackListView LoadTrackListView(Playlist pl)
        {
            ExListView lv = InitTrackListView();
            TrackListView tlv = new TrackListView();
            tlv.ReadOnly = false;
            lv.Name = pl.Name;

            ListViewItem[] items = CreateItemsRange(pl);
            lv.AddRange(items);

            tlv.Master = pl.IsMaster;
            tlv.LV = lv;
            return tlv;
        }

        /// <summary>
        /// One row per track, sorted by ExListView.SortListOfItems. On any exception it logs and
        /// returns null instead of a partial array.
        /// </summary>
        private ListViewItem[] CreateItemsRange(Playlist pl)
        {
            List<ListViewItem> itms = new List<ListViewItem>();
            ListViewItem lvi;
            try
            {
                foreach (Track tr in pl.Tracks)
                {
                    lvi = CreateNewTrackListViewItem(tr);
                    itms.Add(lvi);
                }

                ExListView.SortListOfItems(ref itms);

                ListViewItem[] items = new ListViewItem[itms.Count];
                for (int c = 0; c < itms.Count; c++)
                    items[c] = itms[c];

                return items;
            }
            catch (Exception ex)
            {
                Logger.LogException("6a8bfef1-e14e-4fe8-afb8-a75a8170ba8a", ex);
            }
            return null;
        }

        /// <summary>
        /// A name already present shows a warning box and creates nothing; otherwise CreateTLV adds
        /// the playlist on the device and in the map.
        /// </summary>
        private void CreatePlaylist(string newPlaylistName)
        {
            try
            {
                if (Playlists.ContainsKey(newPlaylistName))
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerPlaylistAlreadyExistsText), AuthorizationHelper.GetLabel(69), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                else CreateTLV(newPlaylistName);
            }
            catch (Exception ex)
            {
                Logger.LogException("2e80516d-1447-4e48-ba8a-eab27930efc2", ex);
            }
        }

        /// <summary>
        /// Drops the view entry first, then the device playlist. With deleteTracks set, each
        /// track's other playlists are recorded in ItemsToRemove so their rows can be removed too;
        /// this playlist is skipped because its view is already gone.
        /// </summary>
        private void RemovePlaylist(string playlist, bool deleteTracks)
        {
            try
            {
                // Names not in the map are ignored, so smart playlists cannot be removed here.
                if (!Playlists.ContainsKey(playlist)) return;

                Playlists.Remove(playlist);

                Playlist pl = iPod.GetPlaylistByName(playlist);
                if (pl == null) return;

                if (deleteTracks)
                {
                    // Recorded before the Remove call, while the playlist still lists its tracks.
                    foreach (Track tr in pl.Tracks)
                        AddItemToUpdate(tr, ref ItemsToRemove, pl);
                }

                iPod.Playlists.Remove(pl, deleteTracks);
            }
            catch (Exception ex)
            {
                Logger.LogException("26a09b83-efa5-48bc-af4b-6f7c302df94b", ex);
            }
        }

        /// <summary>
        /// Removes only membership in the named playlist; the tracks stay in the library. Unknown
        /// ids and an unknown playlist are ignored.
        /// </summary>
        private void RemoveTracks(string playlist, List<int> trackIds)
        {
            try
            {
                Playlist pl = iPod.GetPlaylistByName(playlist);
                if (pl == null) return;

                Track tr;
                foreach (int trId in trackIds)
                {
                    tr = iPod.Tracks.FindById(trId);
                    if (tr != null) pl.RemoveTrack(tr);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("af6c5d60-65fa-4bcf-9ceb-9733701027a1", ex);
            }
        }

        /// <summary>
        /// Records every non-smart playlist holding each track before removing the track from the
        /// library; unknown ids are skipped.
        /// </summary>
        private void DeleteTracks(List<int> trackIds)
        {
            try
            {
                Track tr;
                foreach (int trId in trackIds)
                {
                    tr = iPod.Tracks.FindById(trId);
                    if (tr != null)
                    {
                        AddItemToUpdate(tr, ref ItemsToRemove, null);
                        iPod.Tracks.Remove(tr);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("e29596d7-8246-4f12-9ba1-382a12f8fc4b", ex);
            }
        }

        /// <summary>
        /// An unknown id or an unchanged title records nothing, so no rows are refreshed.
        /// </summary>
        private void RenameTrack(int trackId, string newName)
        {
            try
            {
                Track tr = iPod.Tracks.FindById(trackId);
                if (tr == null) return;
                if (tr.Title == newName) return;

                tr.Title = newName;
                AddItemToUpdate(tr, ref ItemsToRename, null);
            }
            catch (Exception ex)
            {
                Logger.LogException("a900c370-f0d1-43df-8ab0-6a42403d6a80", ex);
            }
        }

        /// <summary>
        /// Adds tr.Id under the name of each non-smart playlist containing it, except the one to
        /// skip (compared by name), without repeating an id. Example: track 7 in "A" and "B" with
        /// "A" skipped gives {"B": [7]}.
        /// </summary>
        private void AddItemToUpdate(Track tr, ref Dictionary<string, List<int>> itemsToUpdate, Playlist playlistToSkip)
        {
            try
            {
                foreach (Playlist pl in iPod.Playlists)
                {
                    if (pl.IsSmartPlaylist) continue; // they're built in
                    if (playlistToSkip != null && pl.Name == playlistToSkip.Name) continue;

                    if (pl.ContainsTrack(tr))
                    {
                        if (!itemsToUpdate.ContainsKey(pl.Name))
                            itemsToUpdate.Add(pl.Name, new List<int> { tr.Id });
                        else
                            if (!itemsToUpdate[pl.Name].Contains(tr.Id))
                                itemsToUpdate[pl.Name].Add(tr.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("d7964cec-bfc9-48d9-8afd-8a3e163c0c0e", ex);
            }
        }

        /// <summary>
        /// Runs on the list view's thread through the UpdateListView delegate. Sorting by the first
        /// column before inserting keeps the returned index valid for the player playlist. A
        /// replaced track's old row is removed by its id key first.
        /// </summary>
        private void InsertIntoListView(ExListView listView, ListViewItem item, WMPLib.IWMPMedia media, int smartReplaceTrackId)
        {

            try
            {
                listView.SortByColumn(0, SortOrder.Ascending);
                if (smartReplaceTrackId >= 0)
                    listView.RemoveItem(smartReplaceTrackId.ToString());

                int index = listView.InsertItem(item);
                // The entry is looked up by the view's Name, which therefore has to match its key
                // in Playlists.
                if(Playlists[listView.Name].WMPPlaylist != null)
                {
                    // A plain insert with media puts it at the same index in the player playlist.
                    // A replacement, or a null media, instead clears WMPPlaylist so it is rebuilt
                    // whole.
                    if (smartReplaceTrackId == -1 && media != null)
                    {
                        Playlists[listView.Name].WMPPlaylist.insertItem(index, media);
                        item.SetTrackMedia(Playlists[listView.Name].WMPPlaylist[index]);
                    }
                    else
                    {
                        // The struct is copied out, changed and stored back; changing
                        // Playlists[...] in place would not compile for a struct held in a
                        // dictionary.
                        TrackListView tlv = Playlists[listView.Name];
                        tlv.WMPPlaylist = null; // set to null to notify that it needs to be populated
                        Playlists[listView.Name] = tlv;
                    }
                }

                MM.UpdateIPodUI(listView.Name);
                MM.UpdatePlaylistTooltip(listView.Name);

            }
            catch (Exception ex)
            {
                Logger.LogException("8459bd40-f926-4ee9-9b49-5462e3f61b88", ex);
            }
        }
        
        /// <summary>
        /// Starts from the file name (title) and file extension (IsVideo), then lets readable tags
        /// override album, artist, bitrate, length, genre, video flag and year. Failures are
        /// logged, and the fields already set are kept.
        /// </summary>
        private void InitNewTrack(ref NewTrack newTrack, string filePath)
        {
            try
            {
                newTrack.IsVideo = Helper.IsVideoIPodFile(filePath);
                newTrack.Title = Path.GetFileNameWithoutExtension(filePath);
                newTrack.FilePath = filePath;

                ID3Base.ID3Tags? tags = ID3Base.LoadFileTags(new FileInfo(filePath));
                
                if (tags != null)
                {
                    newTrack.Album = tags.Value.Album;
                    newTrack.Artist = tags.Value.Artist;
                    newTrack.Bitrate = tags.Value.Bitrate;
                    // Tag duration is in seconds and the track length in milliseconds: 215 s
                    // becomes 215000.
                    newTrack.Length = tags.Value.Duration * 1000;
                    newTrack.Genre = tags.Value.Genre;
                    newTrack.IsVideo = tags.Value.IsVideo;
                    if(tags.Value.Year != null)
                        newTrack.Year = (uint)tags.Value.Year.Value;
                }
            }
            catch(Exception ex)
            {
                Logger.LogException("908e7d53-e89c-4b72-82ba-2e4a745094bb", ex);
            }
        }

        /// <summary>
        /// Records the track's playlists for refresh before changing anything, even if no field
        /// ends up changing. Only non-null tag fields overwrite the track's values.
        /// </summary>
        private void SetTags(Track track, ID3Base.ID3Tags tags)
        {
            try
            {
                AddItemToUpdate(track, ref ItemsToRename, null);

                if (tags.Album != null) track.Album = tags.Album;
                if (tags.Artist != null) track.Artist = tags.Artist;
                if (tags.Genre != null) track.Genre = tags.Genre;
                if (tags.Year != null) track.Year = (uint)tags.Year.Value;
            }
            catch (Exception ex)
            {
                Logger.LogException("e6e85331-9de9-4164-ad6b-c2d16dd0455f", ex);
            }
        }

        /// <summary>
        /// Looks the track up by id and ignores an unknown id.
        /// </summary>
        private void SetTags(int trackId, ID3Base.ID3Tags tags)
        {
            Track tr = iPod.Tracks.FindById(trackId);
            if (tr == null) return;
            SetTags(tr, tags);
        }

        /// <summary>
        /// The old exporter is detached and stopped before being replaced, so it can no longer
        /// raise events into this worker.
        /// </summary>
        private void ReCreateExporter()
        {
            try
            {
                if (IPodExporter != null)
                {
                    IPodExporter.ProgressErrorEvent -= new IPodFileExporter.ProgressErrorEventHandler(IPodExporter_ProgressErrorEvent);
                    IPodExporter.ProgressEvent -= new IPodFileExporter.ProgressEventHandler(IPodExporter_ProgressEvent);
                    IPodExporter.StopCopying();
                }
                IPodExporter = new IPodFileExporter(iPod);
                IPodExporter.ProgressErrorEvent += new IPodFileExporter.ProgressErrorEventHandler(IPodExporter_ProgressErrorEvent);
                IPodExporter.ProgressEvent += new IPodFileExporter.ProgressEventHandler(IPodExporter_ProgressEvent);
            }
            catch (Exception ex)
            {
                Logger.LogException("31ecb02f-bb5b-4f82-9a5a-95e0c771026f", ex);
            }
        }

        /// <summary>
        /// True only when the file's tags can be read, the track title matches the file name
        /// without extension, and the track's formatted album and artist match the tags, all
        /// compared with EqualsExt. Any exception gives false.
        /// </summary>
        private static bool CanPerformSmartReplace(Track tr, FileInfo fi)
        {
            try
            {
                ID3Base.ID3Tags? tags = ID3Base.LoadFileTags(fi);
                if (tags == null) return false;
                return tr.Title.EqualsExt(Path.GetFileNameWithoutExtension(fi.Name)) &&
                       tr.GetFormattedAlbum().EqualsExt(tags.Value.Album) &&
                       tr.GetFormattedArtist().EqualsExt(tags.Value.Artist);
            }
            catch (Exception ex)
            {
                Logger.LogException("5d2096304-b2f2-4a37-8900-1912e3dabbc0", ex);
            }
            return false;
        }

        /// <summary>
        /// Replaces all rows of the playlist's view with fresh rows from the device and marks its
        /// player playlist for rebuilding. A null playlist does nothing; a name not in the map
        /// throws and is logged.
        /// </summary>
        private void Sync(Playlist pl)
        {
            try
            {
                if (pl != null)
                {
                    TrackListView tlv = Playlists[pl.Name];
                    tlv.LV.ClearItems();
                    tlv.LV.AddRange(CreateItemsRange(pl));

                    tlv.WMPPlaylist = null; // set to null to notify that it needs to be populated
                    Playlists[pl.Name] = tlv;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("14deef58-a447-468b-9956-2b4fa818e2a2", ex);
            }
        }

        #endregion

        #region iPod functions


        /// <summary>
        /// Builds the detail view used for every playlist: nine visible columns, full-row
        /// selection, ascending sort and drag and drop. Initialize is called last, after every
        /// property has been set.
        /// </summary>
        private ExListView InitTrackListView()
        {
            ExListView lv = new ExListView();
            try
            {
                lv.pID = KeyConstants.IPodListViewID;
                lv.View = System.Windows.Forms.View.Details;
                lv.Editable = true;
                lv.LabelEdit = false;
                lv.HideSelection = false;
                lv.CheckBoxes = false;
                lv.FullRowSelect = true;
                lv.Sorting = System.Windows.Forms.SortOrder.Ascending;
                lv.ShowItemToolTips = true;
                lv.BackgroundImageTiled = true;
                lv.Columns.Add(AuthorizationHelper.GetLabel(253), 236, HorizontalAlignment.Left);
                lv.Columns.Add(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerAlbumColumn), 100, HorizontalAlignment.Left);
                lv.Columns.Add(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerArtistColumn), 100, HorizontalAlignment.Left);
                lv.Columns.Add(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerGenreColumn), 70, HorizontalAlignment.Center);
                lv.Columns.Add(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerYearColumn), 70, HorizontalAlignment.Center);
                lv.Columns.Add(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerSizeColumnRealValue), 70, HorizontalAlignment.Center);
                lv.Columns.Add(AuthorizationHelper.GetLabel(391), 70, HorizontalAlignment.Center);
                lv.Columns.Add(AuthorizationHelper.GetLabel(294), 60, HorizontalAlignment.Center);
                lv.Columns.Add(AuthorizationHelper.GetLabel(347), 65, HorizontalAlignment.Center);
                lv.pSearchControlParent = MM.pTabIPod;
                lv.pControlToShrinkOnSearch = MM.pSCIPod;
                // Search covers the first four columns: name, album, artist and genre.
                lv.pSearchableColumnsIndexes = new List<int> { 0, 1, 2, 3 };

                lv.Dock = DockStyle.Fill;
                lv.TabIndex = 0;
                lv.UseCompatibleStateImageBehavior = false;
                lv.AllowDrop = true;

                lv.Initialize();
            }
            catch (Exception ex)
            {
                Logger.LogException("86466665-2cad-4cf3-98d5-201be5db9c29", ex);
            }
            return lv;
        }

        /// <summary>
        /// The master playlist is refreshed first when asked, then the named one; a name not on the
        /// device does nothing.
        /// </summary>
        internal void SyncListView(string playlist, bool syncMaster)
        {
            try
            {
                if (syncMaster) Sync(iPod.GetMasterPlaylist());
                Sync(iPod.GetPlaylistByName(playlist));
            }
            catch (Exception ex)
            {
                Logger.LogException("739d8f7f-bbe9-4871-9f1e-ac5ab0981b3b", ex);
            }
        }

        /// <summary>
        /// The item text is the track name with extension, and the key is the track id. Twelve more
        /// sub-items follow, each named after a label so other code can find them by name. Sub-item
        /// 10 (named by label 184) holds the local file path that player media is built from.
        /// </summary>
        internal ListViewItem CreateNewTrackListViewItem(SharePodLib.Parsers.iTunesDB.Track tr)
        {
            string trackName = tr.GetTrackNameWithExtension();
            ListViewItem lvi = new ListViewItem(trackName, 0);
            try
            {
                string strYear = string.Empty;
                // A year of 0 shows as blank, both in the tooltip and in the column.
                if (tr.Year > 0) strYear = tr.Year.ToString();

                lvi.ToolTipText = trackName + System.Environment.NewLine +
                                  AuthorizationHelper.GetLabel(347) + ": " + tr.MediaType + System.Environment.NewLine +
                                  AuthorizationHelper.GetLabel(387) + ": " + tr.Album + System.Environment.NewLine +
                                  AuthorizationHelper.GetLabel(388) + ": " + tr.Artist + System.Environment.NewLine +
                                  AuthorizationHelper.GetLabel(389) + ": " + tr.Genre + System.Environment.NewLine +
                                  AuthorizationHelper.GetLabel(390) + ": " + strYear + System.Environment.NewLine +
                                  AuthorizationHelper.GetLabel(185) + ": " + Helper.GetFileSizeString(tr.FileSize.ByteCount) + System.Environment.NewLine +
                                  AuthorizationHelper.GetLabel(391) + ": " + Helper.GetTimeStringFromSeconds((long)tr.Length.Seconds) + System.Environment.NewLine +
                                  AuthorizationHelper.GetLabel(294) + ": " + tr.Bitrate;

                //0
                lvi.Name = tr.Id.ToString();
                lvi.SubItems[0].Name = lvi.Name; // one name in .NET; Mono keeps the item's apart from its first sub-item's

                //1 
                ListViewItem.ListViewSubItem sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerAlbumColumn);
                sli.Text = tr.Album;
                lvi.SubItems.Add(sli);

                //2
                sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerArtistColumn);
                sli.Text = tr.Artist;
                lvi.SubItems.Add(sli);

                //3
                sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerGenreColumn);
                sli.Text = tr.Genre;
                lvi.SubItems.Add(sli);

                //4
                sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerYearColumn);
                sli.Text = strYear;
                lvi.SubItems.Add(sli);

                //5
                sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(186);
                sli.Text = Helper.GetFileSizeString(tr.FileSize.ByteCount);
                lvi.SubItems.Add(sli);

                //6
                sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(433);
                sli.Text = Helper.GetTimeStringFromSeconds((long)tr.Length.Seconds);
                lvi.SubItems.Add(sli);

                //7
                sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(294);
                sli.Text = tr.Bitrate.ToString();
                lvi.SubItems.Add(sli);

                //8
                sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(347);
                sli.Text = tr.MediaType.ToString();
                lvi.SubItems.Add(sli);

                //9
                sli = new ListViewItem.ListViewSubItem();
                // The raw byte count here and the raw seconds at 12 are stored next to the
                // formatted size at 5 and length at 6.
                sli.Name = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerSizeColumnRealValue);
                sli.Text = tr.FileSize.ByteCount.ToString();
                lvi.SubItems.Add(sli);

                //10
                sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(184);
                // With no device loaded the drive letter is empty, leaving only the
                // device-relative path.
                sli.Text = pDriveLetter + tr.FilePath;
                lvi.SubItems.Add(sli);

                //11
                sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(187);
                sli.Text = tr.Title;
                lvi.SubItems.Add(sli);

                //12
                sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(391);
                sli.Text = tr.Length.Seconds.ToString();
                lvi.SubItems.Add(sli);
            }
            catch (Exception ex)
            {
                Logger.LogException("bedb58dd-b2a8-4f39-af84-73f35041277f", ex);
            }
            return lvi;
        }

        /// <summary>
        /// Returns false when the name is already in the map or on any error. Otherwise it creates
        /// the playlist on the device and registers a hidden view for it.
        /// </summary>
        internal bool CreateTLV(string playlist)
        {
            try
            {
                if (Playlists.ContainsKey(playlist)) return false;
                Playlist pl = iPod.Playlists.Add(playlist);
                TrackListView tlv = LoadTrackListView(pl);
                tlv.LV.Visible = false;
                Playlists.Add(playlist, tlv);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("c88f285e-145a-43bb-92c9-12dc38621040", ex);
            }
            return false;
        }

        /// <summary>
        /// Builds the player playlist for a view only once; an existing WMPPlaylist returns at
        /// once. Each row gets media made from its path sub-item, and is linked to the player item
        /// at the same index so row and player entry stay paired.
        /// </summary>
        internal static void InitializeIPodPlaylist(AxWMPLib.AxWindowsMediaPlayer wmp, string playlist)
        {
            try
            {
                if (Playlists[playlist].WMPPlaylist != null) return;

                WMPLib.IWMPMedia media = null;
                WMPLib.IWMPPlaylist wmpPlaylist = wmp.newPlaylist(playlist, string.Empty);
                TrackListView tlv = IPodHelper.Playlists[playlist];

                int index = 0;
                // When pAllItems is empty the visible Items are used instead; both branches fill
                // the playlist the same way.
                if (tlv.LV.pAllItems.Count == 0)
                {
                    foreach (ListViewItem lvi in tlv.LV.Items)
                    {
                        media = wmp.newMedia(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                        wmpPlaylist.appendItem(media);

                        lvi.SetTrackMedia(wmpPlaylist[index]);
                        index++;
                    }
                }
                else
                {
                    foreach (ListViewItem lvi in tlv.LV.pAllItems)
                    {
                        media = wmp.newMedia(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                        wmpPlaylist.appendItem(media);

                        lvi.SetTrackMedia(wmpPlaylist[index]);
                        index++;
                    }

                }

                // Stored back into the map, since tlv is a struct copy.
                tlv.WMPPlaylist = wmpPlaylist;
                Playlists[playlist] = tlv;
            }
            catch (Exception ex)
            {
                Logger.LogException("72dabfb0-8802-48d1-af58-3e3879d9c165", ex);
            }
        }

        /// <summary>
        /// Adds a ripped file to the named playlist, creating it if needed. With smartReplace, one
        /// matching track on the device may be replaced; more than one match returns TrackExists.
        /// No match, or a match that fails CanPerformSmartReplace, falls through to a plain add
        /// without the file-name duplicate check used when smartReplace is off.
        /// </summary>
        internal LoadRippedTrackStatus LoadRippedTrackToIPod(string playlist, FileInfo fi, bool smartReplace)
        {
            try
            {
                Track tr = null;
                NewTrack nt = null;
                int trackIdToReplace = -1;
                if (smartReplace)
                {
                    List<Track> tracks = iPod.FindTracksByTitle(fi);
                    if (tracks.Count == 1 && CanPerformSmartReplace(tracks[0], fi)) // perform smart replace
                        tr = tracks[0];
                    else if (tracks.Count > 1) // won't attempt to perform smart replace anyway - it can only be to replace 1 track at a time
                        return LoadRippedTrackStatus.TrackExists;

                    if (tr != null)
                    {
                        nt = new NewTrack();
                        InitNewTrack(ref nt, fi.FullName);

                        // The device copy is kept unless the new file is longer or larger.
                        // Example: device 200000 ms and 5000000 bytes against a 210000 ms rip
                        // gives a replacement; device 210000 ms and 6000000 bytes against a 200000
                        // ms, 5000000-byte rip gives TrackExists.
                        if (tr.Length.MilliSeconds >= nt.Length && (long)tr.FileSize.ByteCount >= fi.Length)
                        {
                            return LoadRippedTrackStatus.TrackExists;
                        }
                        else // delete this version and add the new version from the disc
                        {
                            // The old track leaves the library before the new one is added, and
                            // its id is passed on so its rows are removed from the views.
                            iPod.Tracks.Remove(tr);
                            trackIdToReplace = tr.Id;
                        }
                    }
                }
                else if (iPod.ContainsTrack(fi.Name, true)) return LoadRippedTrackStatus.TrackExists;

                Playlist pl = iPod.GetPlaylistByName(playlist);

                // A missing playlist is created on the device and in the map as read-only; the
                // main form is told asynchronously through InsertIPodPlaylistDel.
                if (pl == null)
                {
                    pl = iPod.Playlists.Add(playlist);
                    TrackListView tlv = LoadTrackListView(pl);
                    tlv.ReadOnly = true;
                    Playlists.Add(playlist, tlv);
                    object[] parms = new object[] { playlist };
                    MM.BeginInvoke(MM.InsertIPodPlaylistDel, parms);
                }

                // The NewTrack built for the smart-replace comparison is reused when one exists.
                if (nt == null)
                {
                    nt = new NewTrack();
                    InitNewTrack(ref nt, fi.FullName);
                }

                try
                {
                    if (pl.IsMaster) tr = iPod.Tracks.Add(nt);
                    else
                    {
                        tr = iPod.Tracks.Add(nt);
                        pl.AddTrack(tr);
                    }
                }
                catch (SharePodLib.Exceptions.TrackAlreadyExistsException) { return LoadRippedTrackStatus.TrackExists; }
                catch (SharePodLib.Exceptions.OutOfDiskSpaceException) { return LoadRippedTrackStatus.iPodFull; }

                // The row is inserted in the target view and, for a non-master playlist, in the
                // master view as well.
                InsertNewLVI(tr, playlist, trackIdToReplace);
                if (!pl.IsMaster) // add it to master as well - it seems that no all track get there - SharePodLib API issue?!
                    InsertNewLVI(tr, iPod.GetMasterPlaylist().Name, trackIdToReplace);
            }
            catch (Exception ex)
            {
                Logger.LogException("70cc1954-e337-4de9-8b2c-6de90859da35", ex);
                return LoadRippedTrackStatus.Error;
            }
            return LoadRippedTrackStatus.Success;
        }

        /// <summary>
        /// Same steps as the overload taking a name, but the playlist object is given, so it is
        /// never created here and no new view is registered.
        /// </summary>
        internal LoadRippedTrackStatus LoadRippedTrackToIPod(Playlist playlist, FileInfo fi, bool smartReplace)
        {
            try
            {
                Track tr = null;
                NewTrack nt = null;
                int trackIdToReplace = -1;
                if (smartReplace)
                {
                    List<Track> tracks = iPod.FindTracksByTitle(fi);
                    if (tracks.Count == 1 && CanPerformSmartReplace(tracks[0], fi)) // perform smart replace
                        tr = tracks[0];
                    else if (tracks.Count > 1) // won't attempt to perform smart replace anyway - it can only be to replace 1 track at a time
                        return LoadRippedTrackStatus.TrackExists;

                    if (tr != null)
                    {
                        nt = new NewTrack();
                        InitNewTrack(ref nt, fi.FullName);

                        if (tr.Length.MilliSeconds >= nt.Length && (long)tr.FileSize.ByteCount >= fi.Length)
                        {
                            return LoadRippedTrackStatus.TrackExists;
                        }
                        else // delete this version and add the new version from the disc
                        {
                            iPod.Tracks.Remove(tr);
                            trackIdToReplace = tr.Id;
                        }
                    }
                }
                else if (iPod.ContainsTrack(fi.Name, true)) return LoadRippedTrackStatus.TrackExists;

                if (nt == null)
                {
                    nt = new NewTrack();
                    InitNewTrack(ref nt, fi.FullName);
                }

                try
                {
                    if (playlist.IsMaster) tr = iPod.Tracks.Add(nt);
                    else
                    {
                        tr = iPod.Tracks.Add(nt);
                        playlist.AddTrack(tr);
                    }
                }
                catch (SharePodLib.Exceptions.OutOfDiskSpaceException) { return LoadRippedTrackStatus.iPodFull; }
                catch (SharePodLib.Exceptions.TrackAlreadyExistsException) { return LoadRippedTrackStatus.TrackExists; }
                InsertNewLVI(tr, playlist.Name, trackIdToReplace);
                if (!playlist.IsMaster) // add it to master as well - it seems that no all track get there - SharePodLib API issue?!
                    InsertNewLVI(tr, iPod.GetMasterPlaylist().Name, trackIdToReplace);
            }
            catch (Exception ex)
            {
                Logger.LogException("c6e94a14-3b1c-4632-b5f7-bdbda35979ca", ex);
                return LoadRippedTrackStatus.Error;
            }
            return LoadRippedTrackStatus.Success;
        }

        /// <summary>
        /// Builds the row and its player media on the calling thread, then queues
        /// InsertIntoListView on the view's thread with BeginInvoke, which returns before the row
        /// is inserted. A media that cannot be created stays null. The playlist must already be in
        /// Playlists.
        /// </summary>
        private void InsertNewLVI(Track addedTrack, string playlist, int smartReplaceId)
        {
            try
            {
                ListViewItem lvi = CreateNewTrackListViewItem(addedTrack);

                // The array order must match the UpdateListView parameters: view, row, media, id
                // to replace.
                object[] items = new object[4];

                WMPLib.IWMPMedia media = null;
                try
                {
                    media = MM.pPlayerCtr.pWMP.newMedia(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                }
                catch (Exception)
                {
                    media = null;
                }
                items[0] = Playlists[playlist].LV;
                items[1] = lvi;
                items[2] = media;
                items[3] = smartReplaceId;

                UpdateListView ulvh = new UpdateListView(InsertIntoListView);
                Playlists[playlist].LV.BeginInvoke(ulvh, items);
            }
            catch (Exception ex)
            {
                Logger.LogException("d080baab-7d54-4597-a191-bbf6085f6165", ex);
            }
        }

        /// <summary>
        /// Only Action is reset; the copy lists and track properties keep their last values.
        /// </summary>
        internal void Reset()
        {
            Action = iPodAction.None;
        }

        #endregion

        #region IPod Access Restriction

        /// <summary>
        /// Waits as long as needed for the device, saves if it is writable, and releases
        /// SaveChanges access in finally.
        /// </summary>
        internal static void SaveIPodChanges()
        {
            try
            {
                ObtainIPodAccess(AccessType.SaveChanges);
                if (iPod != null && iPod.IsWritable) iPod.SaveChanges();
            }
            catch (Exception ex)
            {
                Logger.LogException("56c0aad1-462d-4425-935d-f607bcb5120b", ex);
            }
            finally
            {
                ReleaseIPodAccess(AccessType.SaveChanges);
            }

        }

        /// <summary>
        /// Does not wait for a different holder: a busy device shows a message and returns at once.
        /// Access is released only if it was obtained.
        /// </summary>
        internal static void SaveIPodChangesWithBlockingMessage()
        {
            bool acquired = false;
            try
            {
                acquired = ObtainIPodAccessWithBlockingMessage(AccessType.SaveChanges);
                if (!acquired) return;

                if (iPod != null && iPod.IsWritable) iPod.SaveChanges();
            }
            catch (Exception ex)
            {
                Logger.LogException("96021344-8b55-4609-83bd-dfafbb53c0a9", ex);
            }
            finally
            {
                if (acquired) ReleaseIPodAccess(AccessType.SaveChanges);
            }
        }

        /// <summary>
        /// True when tracks on the device times totalCount is under 300000. Example: 1000 tracks
        /// and 250 items gives 250000, so true; 1000 and 400 gives 400000, so false. No device
        /// gives false.
        /// </summary>
        internal static bool CanFindDuplicatesInOneSecond(int totalCount)
        {
            try
            {
                if (iPod == null) return false;
                return iPod.Tracks.Count * totalCount < (300 * 1000);
            }
            catch (Exception ex)
            {
                Logger.LogException("7c510a6a-ae8e-4790-96d7-537f7ac40a6b", ex);
            }
            
            return false;
        }

        /// <summary>
        /// Does nothing if the new name is taken. Otherwise it moves the map entry to the new key
        /// and renames the view, its player playlist and the device playlist, keeping the view's
        /// Name equal to its key.
        /// </summary>
        internal void RenamePlaylist(string originalName, string newName)
        {
            try
            {
                if (Playlists.ContainsKey(newName)) return;

                TrackListView tlv = Playlists[originalName];
                if (tlv.WMPPlaylist != null) tlv.WMPPlaylist.name = newName;

                tlv.LV.Name = newName;

                Playlists.Remove(originalName);
                Playlists.Add(newName, tlv);

                Playlist pl = iPod.GetPlaylistByName(originalName);
                pl.Name = newName;
            }
            catch (Exception ex)
            {
                Logger.LogException("4ad416cf-b91b-4797-aa2b-0413f0ba5f88", ex);
            }
        }

        /// <summary>
        /// A request of the type already holding the device only raises WaitCount and returns
        /// without waiting. Any other type waits on IPodAccessSemaphore until the holder's count
        /// reaches zero, then records itself with count 1. Example: SaveChanges holds with 1; a
        /// second SaveChanges makes 2; a RipToIPod request waits until both release.
        /// </summary>
        internal static void ObtainIPodAccess(AccessType action)
        {
            try
            {
                try
                {
                    AccessRegulationSemaphore.WaitOne();
                    if (iPodAccessHolder.Action == action) // if actions overlap, let them proceed as regular as they were before adding locking
                    {
                        iPodAccessHolder.WaitCount++;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("df8cbb44-6478-44a3-9e3c-7aafdbe6809a", ex);
                }
                finally
                {
                    // The finally also runs on the early return, so the regulating semaphore is
                    // never left taken.
                    AccessRegulationSemaphore.Release();
                }

                // The device semaphore is awaited without holding AccessRegulationSemaphore;
                // ReleaseIPodAccess needs that semaphore to free the device, so holding it here
                // would block the release being waited for.
                IPodAccessSemaphore.WaitOne();
                AccessRegulationSemaphore.WaitOne();
                iPodAccessHolder.Action = action;
                iPodAccessHolder.WaitCount = 1;
                AccessRegulationSemaphore.Release();
            }
            catch (Exception ex)
            {
                Logger.LogException("1f53f491-de03-400d-8fed-e57c5a7cd7cd", ex);
            }
        }

        /// <summary>
        /// Never waits on a different holder. When another type holds the device it shows a message
        /// matching that holder (logging types it has no text for) and returns false. Same type
        /// shares and returns true; NotInUse takes the device as ObtainIPodAccess does. Returns
        /// true after a logged exception as well.
        /// </summary>
        internal static bool ObtainIPodAccessWithBlockingMessage(AccessType action)
        {
            try
            {
                try
                {
                    AccessRegulationSemaphore.WaitOne();
                    if (iPodAccessHolder.Action != action && iPodAccessHolder.Action != AccessType.NotInUse)
                    {
                        if (iPodAccessHolder.Action == AccessType.RipToIPod)
                            CustomMessageBox.Show(AuthorizationHelper.GetLabel(102), AuthorizationHelper.GetLabel(103),
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        else if (iPodAccessHolder.Action == AccessType.SaveChanges)
                            CustomMessageBox.Show(AuthorizationHelper.GetLabel(104), AuthorizationHelper.GetLabel(105),
                                 MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        else if (iPodAccessHolder.Action == AccessType.IPodUI)
                            CustomMessageBox.Show(AuthorizationHelper.GetLabel(104), AuthorizationHelper.GetLabel(105),
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        else if (iPodAccessHolder.Action == AccessType.CopyToIPod)
                            CustomMessageBox.Show(AuthorizationHelper.GetLabel(331), AuthorizationHelper.GetLabel(152),
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        else if (iPodAccessHolder.Action == AccessType.CopyFromIPod)
                            CustomMessageBox.Show(AuthorizationHelper.GetLabel(419), AuthorizationHelper.GetLabel(152),
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        else Logger.LogMessage(Convert.ToInt32(iPodAccessHolder.Action).ToString(), "9cdcccdb-3598-4422-8cdf-51bc0412a44d");

                        return false;
                    }
                    else
                    {
                        if (iPodAccessHolder.Action == action) // if actions overlap, let them proceed as regular as they were before adding locking
                        {
                            iPodAccessHolder.WaitCount++;
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("ae0a0ec0-33c7-4ffb-9684-c4055534803e", ex);
                }
                finally
                {
                    AccessRegulationSemaphore.Release();
                }

                IPodAccessSemaphore.WaitOne();
                AccessRegulationSemaphore.WaitOne();
                iPodAccessHolder.Action = action;
                iPodAccessHolder.WaitCount = 1;
                AccessRegulationSemaphore.Release();
            }
            catch (Exception ex)
            {
                Logger.LogException("dc7ce30c-cea5-41e2-8da9-9225f44ba5e7", ex);
            }
            return true;
        }

        /// <summary>
        /// A release for a type that is not the current holder is logged and ignored. Otherwise
        /// WaitCount drops by one, and at zero the holder becomes NotInUse and the device semaphore
        /// is released. Example: count 2 becomes 1 with the device still held; the next release
        /// frees it.
        /// </summary>
        internal static void ReleaseIPodAccess(AccessType action)
        {
            if (iPodAccessHolder.Action != action)
            {
                Logger.LogMessage(string.Empty, "aac1d5fc-66c3-42c9-854d-8981dfe6054e");
                return;
            }

            AccessRegulationSemaphore.WaitOne();
            try
            {
                // The guard keeps the count from going below zero.
                if (iPodAccessHolder.WaitCount > 0)
                    iPodAccessHolder.WaitCount--;

                if (iPodAccessHolder.WaitCount == 0)
                {
                    iPodAccessHolder.Action = AccessType.NotInUse;
                    IPodAccessSemaphore.Release();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("06b364fd-e84f-4a90-8718-e5a5d24b80fe", ex);
            }
            finally
            {
                AccessRegulationSemaphore.Release();
            }
        }

        #endregion


        #region Delegates

        /// <summary>
        /// Matches InsertIntoListView so InsertNewLVI can pass it to BeginInvoke with a
        /// four-element argument array.
        /// </summary>
        private delegate void UpdateListView(ExListView lv, ListViewItem lvi, WMPLib.IWMPMedia media, int smartReplaceTrackId);

        #endregion
    }
}
