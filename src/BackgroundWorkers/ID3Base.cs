using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Reads and writes the tags of music files (through TagLibSharp), and is the base of the background workers
    /// that read (ID3TagsReader) or write (ID3TagsWriter) the tags of a list of files, reporting each processed
    /// file (a TagInfo) and waiting until the list confirms it showed it.
    /// </summary>
    public class ID3Base : BackgroundWorker
    {
        #region Types

        /// <summary>
        /// The tags of a track. A field left null (or Year without value) is not written to a file.
        /// </summary>
        public struct ID3Tags
        {
            public string Album;
            public string Artist;
            public string Genre;
            public short? Year;
            /// <summary>kbps</summary>
            public uint Bitrate;
            /// <summary>seconds</summary>
            public uint Duration;
            public bool IsVideo;
        }

        /// <summary>
        /// A file to process, the list item that shows it and its tags (read, or to write).
        /// </summary>
        public class TagInfo
        {
            internal ListViewItem LVI;
            internal ID3Tags Tags;
            internal FileInfo FI;
        }

        #endregion

        #region Members

        private const int ConfirmationWaitInterval = 100;   // milliseconds
        private const int MaxConfirmationWait = 10000;      // milliseconds

        private readonly AutoResetEvent TagProcessingConfirmed = new AutoResetEvent(false);
        private List<TagInfo> TagInfos = new List<TagInfo>();

        #endregion

        #region Properties

        /// <summary>The files to process, in the order they were given.</summary>
        protected List<TagInfo> pTagInfos
        {
            get { return this.TagInfos; }
        }

        #endregion

        #region Constructor

        public ID3Base()
        {
            this.WorkerReportsProgress = true;
            this.WorkerSupportsCancellation = true;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Sets the files the worker processes when it runs.
        /// </summary>
        internal void SetFiles(Dictionary<FileInfo, TagInfo> tagInfos)
        {
            try
            {
                this.TagInfos = new List<TagInfo>();
                if (tagInfos == null)
                {
                    return;
                }

                foreach (KeyValuePair<FileInfo, TagInfo> pair in tagInfos)
                {
                    if (pair.Value.FI == null)
                    {
                        pair.Value.FI = pair.Key;
                    }
                    this.TagInfos.Add(pair.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("8f82ec42-24d8-46bc-a786-351b5708c24c", ex);
            }
        }

        /// <summary>
        /// Called by the list once it has shown the reported TagInfo: the worker goes on with the next file.
        /// </summary>
        internal void ConfirmTagProcessing()
        {
            try
            {
                this.TagProcessingConfirmed.Set();
            }
            catch (Exception ex)
            {
                Logger.LogException("eb2c0d80-7e71-475c-9814-5233d1d79b71", ex);
            }
        }

        #endregion

        #region Tags reading and writing

        /// <summary>
        /// Reads the tags and the audio properties of a file (the tags alone if it holds no audio); null if the file is
        /// missing or can't be read.
        /// </summary>
        internal static ID3Tags? LoadFileTags(FileInfo fi)
        {
            try
            {
                if (fi == null)
                {
                    return null;
                }

                fi.Refresh();
                if (!fi.Exists)
                {
                    return null;
                }

                TagLib.File tagFile;
                try
                {
                    tagFile = TagLib.File.Create(fi.FullName);
                }
                catch (TagLib.CorruptFileException)
                {
                    tagFile = TagLib.File.Create(fi.FullName, TagLib.ReadStyle.None);    // no audio (an empty recorded track): its tags alone
                }

                using (TagLib.File file = tagFile)
                {
                    ID3Tags tags = new ID3Tags();
                    tags.Album = file.Tag.Album ?? string.Empty;
                    tags.Artist = file.Tag.JoinedPerformers ?? string.Empty;
                    tags.Genre = file.Tag.JoinedGenres ?? string.Empty;
                    if (file.Tag.Year > 0)
                    {
                        tags.Year = (short)Math.Min(file.Tag.Year, (uint)short.MaxValue);
                    }

                    if (file.Properties != null)
                    {
                        tags.Bitrate = (uint)Math.Max(0, file.Properties.AudioBitrate);
                        tags.Duration = (uint)Math.Round(file.Properties.Duration.TotalSeconds);
                        tags.IsVideo = (file.Properties.MediaTypes & TagLib.MediaTypes.Video) == TagLib.MediaTypes.Video;
                    }

                    return tags;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("d70c4fb5-f934-42c3-9228-ccc88e3084ba", ex);
            }

            return null;
        }

        /// <summary>
        /// Writes the given tags to a file: album, artist, genre (an empty text clears them) and year (0 clears it).
        /// Tags left null are kept as the file has them. Returns false if the file could not be written.
        /// </summary>
        internal static bool WriteTagsToFile(FileInfo fi, ID3Tags tags)
        {
            try
            {
                if (fi == null)
                {
                    return false;
                }

                fi.Refresh();
                if (!fi.Exists)
                {
                    return false;
                }

                using (TagLib.File file = TagLib.File.Create(fi.FullName, TagLib.ReadStyle.None))    // the tags need no audio: an empty track takes them too
                {
                    if (tags.Album != null)
                    {
                        file.Tag.Album = tags.Album.Length == 0 ? null : tags.Album;
                    }

                    if (tags.Artist != null)
                    {
                        file.Tag.Performers = tags.Artist.Length == 0 ? new string[0] : new string[] { tags.Artist };
                    }

                    if (tags.Genre != null)
                    {
                        file.Tag.Genres = tags.Genre.Length == 0 ? new string[0] : new string[] { tags.Genre };
                    }

                    if (tags.Year.HasValue)
                    {
                        file.Tag.Year = (uint)Math.Max((short)0, tags.Year.Value);
                    }

                    file.Save();
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("629180a7-338e-489a-9a72-3df75108a24e", ex);
            }

            return false;
        }

        #endregion

        #region Background work

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                int count = this.TagInfos.Count;
                for (int i = 0; i < count; i++)
                {
                    if (this.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    TagInfo info = this.TagInfos[i];
                    if (!this.ProcessTagInfo(info))
                    {
                        continue;
                    }

                    if (!this.ReportTagInfo(info, ((i + 1) * 100) / count))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("05153be7-dd77-4ac6-a767-dad3cfe99421", ex);
            }
        }

        /// <summary>
        /// Does the work on one file; true if the file is to be reported to the list.
        /// </summary>
        protected virtual bool ProcessTagInfo(TagInfo info)
        {
            return false;
        }

        /// <summary>
        /// Reports a processed file and waits until the list confirmed it (or the work is cancelled).
        /// Returns false if the work was cancelled.
        /// </summary>
        private bool ReportTagInfo(TagInfo info, int percentProgress)
        {
            try
            {
                this.TagProcessingConfirmed.Reset();
                this.ReportProgress(Math.Min(100, percentProgress), info);

                int waited = 0;
                while (!this.TagProcessingConfirmed.WaitOne(ConfirmationWaitInterval, false))
                {
                    if (this.CancellationPending)
                    {
                        return false;
                    }

                    waited += ConfirmationWaitInterval;
                    if (waited >= MaxConfirmationWait)
                    {
                        break;
                    }
                }

                return !this.CancellationPending;
            }
            catch (Exception ex)
            {
                Logger.LogException("9d9a2a5e-bac5-465f-9c64-4cff528b014b", ex);
            }

            return false;
        }

        #endregion
    }
}
