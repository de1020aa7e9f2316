// Stand-in helper, shared by the stand-ins of WMPLib (media attributes), SharePodLib (track properties) and the
// CD drive folders: reads what a media file says about itself (title, artist, album, genre, year, bitrate,
// duration) with TagLibSharp, the way the outside libraries read it from the file. Not a stand-in of a library.
using System;
using System.IO;

namespace Stubs
{
    internal sealed class StandInMediaInfo
    {
        #region Properties

        internal string pTitle { get; set; }
        internal string pArtist { get; set; }
        internal string pAlbum { get; set; }
        internal string pGenre { get; set; }
        internal uint pYear { get; set; }
        internal uint pTrackNumber { get; set; }
        internal int pBitrate { get; set; }
        internal double pDurationSeconds { get; set; }
        internal bool pIsVideo { get; set; }
        internal long pFileSize { get; set; }

        #endregion

        #region Reading

        /// <summary>
        /// Reads the tags and the audio properties of a file. A file TagLib can't read still gives its size
        /// and its name (as the title); a missing file gives an empty description.
        /// </summary>
        internal static StandInMediaInfo Read(string path)
        {
            StandInMediaInfo info = new StandInMediaInfo();
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    return info;
                }

                info.pFileSize = new FileInfo(path).Length;
                info.pTitle = Path.GetFileNameWithoutExtension(path);

                using (TagLib.File file = TagLib.File.Create(path))
                {
                    if (file.Tag != null)
                    {
                        if (!string.IsNullOrEmpty(file.Tag.Title)) info.pTitle = file.Tag.Title;
                        info.pArtist = file.Tag.FirstPerformer ?? file.Tag.FirstAlbumArtist;
                        info.pAlbum = file.Tag.Album;
                        info.pGenre = file.Tag.FirstGenre;
                        info.pYear = file.Tag.Year;
                        info.pTrackNumber = file.Tag.Track;
                    }
                    if (file.Properties != null)
                    {
                        info.pBitrate = file.Properties.AudioBitrate;
                        info.pDurationSeconds = file.Properties.Duration.TotalSeconds;
                        info.pIsVideo = (file.Properties.MediaTypes & TagLib.MediaTypes.Video) == TagLib.MediaTypes.Video;
                    }
                }
            }
            catch (Exception)
            {
                // an unreadable file keeps what could be learnt without TagLib (size and name)
            }
            return info;
        }

        #endregion

        #region Formatting

        /// <summary>"m:ss" under an hour, "h:mm:ss" above, as a player shows a duration.</summary>
        internal static string FormatDuration(double seconds)
        {
            if (seconds <= 0) return string.Empty;
            TimeSpan ts = TimeSpan.FromSeconds(Math.Round(seconds));
            if (ts.TotalHours >= 1)
            {
                return string.Format("{0}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
            }
            return string.Format("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
        }

        /// <summary>A name that can be used as a file name (the characters a file system refuses are dropped).</summary>
        internal static string ToFileName(string name)
        {
            if (string.IsNullOrEmpty(name)) return "Track";
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c.ToString(), string.Empty);
            }
            foreach (char c in new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' })
            {
                name = name.Replace(c.ToString(), string.Empty);
            }
            name = name.Trim();
            return name.Length == 0 ? "Track" : name;
        }

        #endregion
    }
}
