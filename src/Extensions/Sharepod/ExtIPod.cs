using System;
using System.Collections.Generic;
using SharePodLib;
using SharePodLib.Parsers.iTunesDB;
using System.IO;

namespace MusicManager.Extensions.Sharepod
{
    /// <summary>
    /// Extension lookups on IPod. Every method catches and logs any exception, so callers get an
    /// empty or partial list, or null, instead of an exception.
    /// </summary>
    static class ExtIPod
    {
        /// <summary>
        /// Returns all tracks on the iPod whose title matches the name of 
        /// the provided file (excluding extensions).
        /// </summary>
        /// <param name="fi"></param>
        /// <returns></returns>
        internal static List<Track> FindTracksByTitle(this IPod iPod, FileInfo fi)
        {
            List<Track> tracks = new List<Track>();
            try
            {
                // Only the file name without directory or extension is compared, and both sides
                // are lowercased with the current culture. For example, "C:\x\Song.MP3" matches
                // the title "song".
                string fileNameWithoutExtension =
                    Path.GetFileNameWithoutExtension(fi.Name).ToLower();
                foreach (Track t in iPod.Tracks)
                {
                    if (fileNameWithoutExtension == t.Title.ToLower())
                        tracks.Add(t);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("51428f48-0b8f-44ad-bfb7-f9fcb6b43886", exc);
            }
            // If an exception stops the loop, the tracks matched before it are still returned.
            return tracks;
        }

        internal static Track GetTrackById(this IPod iPod, Playlist playlist, int trackId)
        {
            try
            {
                // The playlist is searched first. If it is null or lacks the id, the whole iPod
                // track list is searched instead.
                if (playlist != null)
                {
                    foreach (Track foundTrack in playlist.Tracks)
                    {
                        if (foundTrack.Id == trackId)
                            return foundTrack;
                    }
                }
                return iPod.Tracks.FindById(trackId);
            }
            catch (Exception exc)
            {
                Logger.LogException("1f8f2e6b-0be7-47eb-91ab-506630b830d6",
                    exc);
            }
            return null;
        }

        /// <summary>
        /// Returns true if a track exists on the iPod with the same name as 
        /// the provided file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileNameContainsExtension">If true, the extension of each track's file is appended to its title before comparing</param>
        /// <returns></returns>
        internal static bool ContainsTrack(this IPod iPod, string fileName, bool fileNameContainsExtension)
        {
            // An error inside the lookup is logged there and counts as "not found".
            return !(iPod.FindFirstTrackByTitle(fileName, fileNameContainsExtension) == null);
        }

        /// <summary>
        /// Looks for a track on the iPod with the same name as 
        /// the provided file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileNameContainsExtension">If true, the extension of each track's file is appended to its title before comparing</param>
        /// <returns></returns>
        internal static Track FindFirstTrackByTitle(this IPod iPod, string fileName, bool fileNameContainsExtension)
        {
            try
            {
                // The directory is dropped, so a full path compares by file name only.
                fileName = Path.GetFileName(fileName);
                foreach (Track t in iPod.Tracks)
                {
                    string temp = t.Title;
                    // For example, a title of "Song" with FilePath ending ".mp3" becomes
                    // "Song.mp3", which matches "song.MP3" ignoring case. The first track in
                    // iPod.Tracks order wins.
                    if(fileNameContainsExtension)
                        temp += Path.GetExtension(t.FilePath);
                    if (fileName.Equals(temp, StringComparison.CurrentCultureIgnoreCase))
                        return t;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("105fdbac-9851-4363-b034-5fbfd6cd9cf8",
                    exc);
            }
            return null;
        }

        internal static Playlist GetPlaylistByName(this IPod iPod, string name)
        {
            try
            {
                foreach (Playlist pl in iPod.Playlists)
                {
                    // Unlike the title lookups, this match is exact and case-sensitive. The first
                    // playlist with that name is returned.
                    if (pl.Name == name)
                        return pl;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("3c55d453-5a38-4972-aabc-dc59f21c4fd4",
                    exc);
                return null;
            }
            return null;
        }

        internal static Playlist GetMasterPlaylist(this IPod iPod)
        {
            try
            {
                foreach (Playlist pl in iPod.Playlists)
                {
                    // Returns the first playlist flagged as master, or null if none is.
                    if (pl.IsMaster)
                        return pl;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("a6313705-e03c-463f-b7b3-ac8a217795f4",
                    exc);
                return null;
            }
            return null;
        }
    }
}
