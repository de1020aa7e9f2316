using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using SharePodLib.Parsers.iTunesDB;

namespace MusicManager.Classes.WMPHostSupport
{
    /// <summary>
    /// Plays the tracks of an iPhone / iPod touch playlist: their files can't be played where they are, so they are
    /// copied in the background to a temporary folder, the track to play first then the tracks after it. Each copied
    /// track is reported (ProgressChanged, its index in the playlist's list as UserState) to be added to the player.
    /// </summary>
    internal class IPodWMPHelper : BackgroundWorker
    {
        #region Types

        /// <summary>A track to copy: the file on the device and the name of its copy.</summary>
        internal class TrackFile
        {
            internal string SourcePath;
            internal string FileName;
            internal string CopyPath;
        }

        #endregion

        #region Members

        private readonly List<TrackFile> TrackFiles = new List<TrackFile>();
        private int StartIndex;

        #endregion

        #region Properties

        /// <summary>The folder the tracks are copied to.</summary>
        internal string pTempDirectory { get; private set; }

        /// <summary>The playlist of the device whose tracks are played.</summary>
        internal Playlist pCurrentPlaylist { get; private set; }

        /// <summary>Index, in the playlist's list of tracks, of the track that plays.</summary>
        internal int pListViewTrackIndex { get; set; }

        #endregion

        #region Constructor

        internal IPodWMPHelper(Playlist playlist)
        {
            this.pCurrentPlaylist = playlist;
            this.pTempDirectory = Path.Combine(MusicManager.pGuaranteedToExistTempPath, "IPodPlayer");
            this.WorkerReportsProgress = true;
            this.WorkerSupportsCancellation = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts copying the given tracks (file on the device, name of the copy), from the track at startIndex.
        /// </summary>
        internal void Start(List<KeyValuePair<string, string>> tracks, int startIndex)
        {
            try
            {
                this.TrackFiles.Clear();
                foreach (KeyValuePair<string, string> track in tracks)
                {
                    this.TrackFiles.Add(new TrackFile { SourcePath = track.Key, FileName = track.Value, CopyPath = null });
                }

                this.StartIndex = Math.Max(0, Math.Min(startIndex, this.TrackFiles.Count - 1));
                this.pListViewTrackIndex = this.StartIndex;
                this.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("b6d85e51-bcd6-4233-a4ed-96d6735e7772", ex);
            }
        }

        /// <summary>The copy of a track of the playlist, null if not copied (yet).</summary>
        internal string GetCopyPath(int index)
        {
            try
            {
                if (index >= 0 && index < this.TrackFiles.Count)
                {
                    return this.TrackFiles[index].CopyPath;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("4051a393-b1b9-4468-86d6-30fa8737707c", ex);
            }

            return null;
        }

        /// <summary>The copy of a track of the device, null if not copied (yet).</summary>
        internal string GetCopyPath(Track track)
        {
            try
            {
                TrackFile trackFile = this.FindTrackFile(track);
                if (trackFile != null)
                {
                    return trackFile.CopyPath;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("49954ee6-7121-409c-b81f-c4db082f377c", ex);
            }

            return null;
        }

        /// <summary>
        /// A track of the device was renamed: its copy takes the new name. Returns the path of the copy.
        /// </summary>
        internal string TrackRenamed(Track track, string oldName, string newName)
        {
            string newPath = Path.Combine(this.pTempDirectory, newName);
            try
            {
                string oldPath = Path.Combine(this.pTempDirectory, oldName);
                TrackFile trackFile = this.FindTrackFile(track);
                if (trackFile == null)
                {
                    trackFile = this.TrackFiles.Find(t => string.Equals(t.FileName, oldName, StringComparison.CurrentCultureIgnoreCase));
                }

                if (trackFile != null)
                {
                    trackFile.FileName = newName;
                }

                if (File.Exists(oldPath) && !File.Exists(newPath))
                {
                    File.Move(oldPath, newPath);
                    if (trackFile != null)
                    {
                        trackFile.CopyPath = newPath;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("768ed40b-957a-432f-afe3-1b27d4280483", ex);
            }

            return newPath;
        }

        private TrackFile FindTrackFile(Track track)
        {
            if (track == null || string.IsNullOrEmpty(track.FilePath))
            {
                return null;
            }

            return this.TrackFiles.Find(t => string.Equals(t.SourcePath, track.FilePath, StringComparison.CurrentCultureIgnoreCase));
        }

        #endregion

        #region Background work

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                if (!Directory.Exists(this.pTempDirectory))
                {
                    Directory.CreateDirectory(this.pTempDirectory);
                }

                int count = this.TrackFiles.Count;
                for (int i = 0; i < count; i++)
                {
                    if (this.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    int index = (this.StartIndex + i) % count;
                    TrackFile trackFile = this.TrackFiles[index];
                    if (!File.Exists(trackFile.SourcePath))
                    {
                        continue;
                    }

                    string copyPath = Path.Combine(this.pTempDirectory, trackFile.FileName);
                    if (!File.Exists(copyPath))
                    {
                        File.Copy(trackFile.SourcePath, copyPath);
                    }

                    trackFile.CopyPath = copyPath;
                    this.ReportProgress(((i + 1) * 100) / count, index);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("337ca0c2-5073-40b6-bbf3-4fff485501d4", ex);
            }
        }

        #endregion
    }
}
