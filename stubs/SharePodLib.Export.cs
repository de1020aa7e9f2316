// Stand-in for SharePodLib.Export (the iPod library's copying of tracks to the computer): IPodFileExporter and its
// result. A plain stand-in written from the callers: PerformCopy copies the chosen tracks' files from the iPod
// stand-in's folder into the destination folder, naming each file by a pattern of the track's fields
// ([Title], [Artist], [Album], [Genre], [Year]), and raises ProgressEvent after each track (ProgressErrorEvent
// for a track that failed) on the calling thread, until StopCopying.
using System;
using System.Collections.Generic;
using System.IO;
using SharePodLib.Parsers.iTunesDB;
using Stubs;

namespace SharePodLib.Export
{
    public class IPodFileExporter
    {
        #region Types

        public enum FilenameCollisionBehavior
        {
            /// <summary>A file already there: the track fails (ProgressErrorEvent).</summary>
            Error,
            /// <summary>A file already there: the track is passed over (ProgressEvent, not in Result.TracksCopied).</summary>
            Skip
        }

        public delegate void ProgressEventHandler(Track track);
        public delegate void ProgressErrorEventHandler(Track track, string errorMessage);

        public class ExportResult
        {
            private readonly Dictionary<Track, string> pTracksCopied = new Dictionary<Track, string>();

            /// <summary>Each copied track and the file it was copied to.</summary>
            public Dictionary<Track, string> TracksCopied { get { return pTracksCopied; } }
        }

        #endregion

        #region Fields

        private readonly IPod pIPod;
        private readonly List<Track> pTracks = new List<Track>();
        private ExportResult pResult = new ExportResult();
        private volatile bool pStop;

        #endregion

        public event ProgressEventHandler ProgressEvent;
        public event ProgressErrorEventHandler ProgressErrorEvent;

        public IPodFileExporter(IPod iPod)
        {
            if (iPod == null) throw new ArgumentNullException("iPod");
            pIPod = iPod;
        }

        public ExportResult Result { get { return pResult; } }

        public void SetTracksToCopy(IEnumerable<Track> tracks)
        {
            pTracks.Clear();
            if (tracks == null) return;
            foreach (Track track in tracks)
            {
                if (track != null) pTracks.Add(track);
            }
        }

        /// <summary>
        /// Copies the tracks into destinationFolder (and into the subfolder that folderPattern names, where given),
        /// each file named by fileNamePattern plus the track file's extension.
        /// </summary>
        public void PerformCopy(string destinationFolder, string fileNamePattern, string folderPattern, FilenameCollisionBehavior collisionBehavior)
        {
            pStop = false;
            pResult = new ExportResult();
            foreach (Track track in new List<Track>(pTracks))
            {
                if (pStop) break;

                string error = null;
                try
                {
                    string folder = destinationFolder;
                    if (!string.IsNullOrEmpty(folderPattern)) folder = Path.Combine(folder, StandInMediaInfo.ToFileName(Expand(folderPattern, track)));
                    Directory.CreateDirectory(folder);

                    string pattern = string.IsNullOrEmpty(fileNamePattern) ? "[Title]" : fileNamePattern;
                    string destination = Path.Combine(folder, StandInMediaInfo.ToFileName(Expand(pattern, track)) + Path.GetExtension(track.FilePath));
                    string source = pIPod.FullPathOf(track.FilePath);

                    if (File.Exists(destination))
                    {
                        if (collisionBehavior == FilenameCollisionBehavior.Error) error = "The file " + destination + " already exists.";
                        destination = null;
                    }
                    if (destination != null)
                    {
                        File.Copy(source, destination, false);
                        pResult.TracksCopied[track] = destination;
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }

                if (error != null)
                {
                    ProgressErrorEventHandler handler = ProgressErrorEvent;
                    if (handler != null) handler(track, error);
                }
                else
                {
                    ProgressEventHandler handler = ProgressEvent;
                    if (handler != null) handler(track);
                }
            }
        }

        public void StopCopying()
        {
            pStop = true;
        }

        private static string Expand(string pattern, Track track)
        {
            return pattern
                .Replace("[Title]", track.Title ?? string.Empty)
                .Replace("[Artist]", track.Artist ?? string.Empty)
                .Replace("[Album]", track.Album ?? string.Empty)
                .Replace("[Genre]", track.Genre ?? string.Empty)
                .Replace("[Year]", track.Year > 0 ? track.Year.ToString() : string.Empty);
        }
    }
}
