/*
 * Extension methods that scan a playlist's tracks in order and return the first match, by track id
 * or by title against a file name. Each method catches any exception raised during the scan, logs
 * it under its own identifier and falls back to null or false, so a failed scan looks the same to
 * the caller as no match.
 */
using System;
using System.IO;
using SharePodLib.Parsers.iTunesDB;

namespace MusicManager.Extensions.Sharepod
{
    internal static class ExtPlaylist
    {
        #region Extension Methods

        /// <summary>
        /// Returns the first track whose Id equals trackId, or null when none matches or the scan
        /// throws.
        /// </summary>
        internal static Track GetTrackById(this Playlist playlist, int trackId)
        {
            try
            {
                foreach (Track track in playlist.Tracks)
                {
                    if (track.Id == trackId)
                    {
                        return track;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("1f8f2e6b-0be7-47eb-91ab-506630b830d6", ex);
            }
            return null;
        }

        /// <summary>
        /// Same id scan as GetTrackById, but only reports whether a match exists.
        /// </summary>
        internal static bool ContainsTrack(this Playlist playlist, int trackId)
        {
            try
            {
                foreach (Track track in playlist.Tracks)
                {
                    if (track.Id == trackId)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("cc705691-c618-4ced-88f3-cbf7395fd46a", ex);
            }
            return false;
        }

        /// <summary>
        /// The first track whose title, optionally with the extension of its stored file, matches
        /// the bare file name, ignoring case under the current culture; null on no match or error.
        /// </summary>
        internal static Track FindFirstTrackByTitle(this Playlist playlist, string fileName, bool fileNameContainsExtension)
        {
            try
            {
                // Drops any directory part, so "C:\rips\Song.mp3" compares as "Song.mp3".
                fileName = Path.GetFileName(fileName);
                foreach (Track track in playlist.Tracks)
                {
                    string title = track.Title;
                    if (fileNameContainsExtension)
                    {
                        // Borrows the extension from the track's own file path, so title "Song"
                        // with FilePath ending ".mp3" compares as "Song.mp3".
                        title += Path.GetExtension(track.FilePath);
                    }
                    if (fileName.Equals(title, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return track;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("7ce46112-fbfb-47b4-bfab-0480a87472e6", ex);
            }
            return null;
        }

        #endregion
    }
}
