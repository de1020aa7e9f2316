// Stand-in for SharePodLib.Parsers.iTunesDB (the iPod library's database objects): Track, Playlist, NewTrack, the
// iPod's track and playlist lists, and a track's length, file size and media type. A plain stand-in written from the
// callers: the objects live in the iPod stand-in's XML database (see SharePodLib.cs); a new track's file is copied
// into the iPod folder when it is added, a deleted track's file is removed when the changes are saved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using SharePodLib.Exceptions;
using SharePodLib.Parsers.Artwork;
using Stubs;

namespace SharePodLib.Parsers.iTunesDB
{
    #region Values

    public enum MediaType
    {
        Audio,
        Video
    }

    public class IPodTrackLength
    {
        private readonly uint pMilliseconds;

        internal IPodTrackLength(uint milliseconds)
        {
            pMilliseconds = milliseconds;
        }

        public uint MilliSeconds { get { return pMilliseconds; } }

        /// <summary>The whole length in seconds.</summary>
        public uint Seconds { get { return pMilliseconds / 1000; } }

        public override string ToString()
        {
            return StandInMediaInfo.FormatDuration(Seconds);
        }
    }

    public class IPodFileSize
    {
        private readonly uint pBytes;

        internal IPodFileSize(uint bytes)
        {
            pBytes = bytes;
        }

        public uint ByteCount { get { return pBytes; } }

        public override string ToString()
        {
            return string.Format("{0:0.0} MB", pBytes / 1048576.0);
        }
    }

    #endregion

    #region NewTrack

    /// <summary>What the caller says of a file to add: its path and the properties the track is to have.</summary>
    public class NewTrack
    {
        public string FilePath { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public uint Year { get; set; }
        /// <summary>In kbit/s.</summary>
        public uint Bitrate { get; set; }
        /// <summary>In milliseconds.</summary>
        public uint Length { get; set; }
        public bool IsVideo { get; set; }
    }

    #endregion

    #region Track

    public class Track
    {
        #region Fields

        private readonly IPod pIPod;
        private readonly int pId;

        internal string pTitle;
        internal string pArtist;
        internal string pAlbum;
        internal string pGenre;
        internal uint pYear;
        internal uint pBitrate;
        internal uint pLengthMilliseconds;
        internal bool pIsVideo;
        internal string pFilePath;

        #endregion

        internal Track(IPod iPod, int id)
        {
            pIPod = iPod;
            pId = id;
        }

        #region Properties

        public int Id { get { return pId; } }

        public string Title { get { return pTitle; } set { pTitle = value; } }

        public string Artist { get { return pArtist; } set { pArtist = value; } }

        public string Album { get { return pAlbum; } set { pAlbum = value; } }

        public string Genre { get { return pGenre; } set { pGenre = value; } }

        public uint Year { get { return pYear; } set { pYear = value; } }

        /// <summary>In kbit/s.</summary>
        public uint Bitrate { get { return pBitrate; } }

        public IPodTrackLength Length { get { return new IPodTrackLength(pLengthMilliseconds); } }

        public IPodFileSize FileSize
        {
            get
            {
                string path = pIPod.FullPathOf(pFilePath);
                long bytes = File.Exists(path) ? new FileInfo(path).Length : 0;
                return new IPodFileSize((uint)Math.Min(uint.MaxValue, bytes));
            }
        }

        public bool IsVideo { get { return pIsVideo; } }

        public MediaType MediaType { get { return pIsVideo ? MediaType.Video : MediaType.Audio; } }

        /// <summary>The file's path from the iPod's root, starting with a separator (FileSystem.DriveLetter + FilePath is the file).</summary>
        public string FilePath { get { return pFilePath; } }

        #endregion

        #region Artwork

        private string ArtworkPath
        {
            get { return Path.Combine(Path.Combine(pIPod.ControlFolder, "Artwork"), pId + ".png"); }
        }

        /// <summary>The track's images (none, or the one image set).</summary>
        public IList<IPodImageFormat> Artwork
        {
            get
            {
                List<IPodImageFormat> formats = new List<IPodImageFormat>();
                if (File.Exists(ArtworkPath)) formats.Add(new IPodImageFormat(ArtworkPath));
                return formats.AsReadOnly();
            }
        }

        public void SetArtwork(Image image)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ArtworkPath));
            using (Bitmap copy = new Bitmap(image))
            {
                copy.Save(ArtworkPath, ImageFormat.Png);
            }
        }

        public void RemoveArtwork()
        {
            if (File.Exists(ArtworkPath)) File.Delete(ArtworkPath);
        }

        #endregion

        public override string ToString()
        {
            return pTitle;
        }
    }

    #endregion

    #region Playlist

    public class Playlist
    {
        private readonly IPod pIPod;
        private readonly List<Track> pTracks = new List<Track>();
        private readonly bool pMaster;
        private readonly bool pSmart;

        internal Playlist(IPod iPod, string name, bool master, bool smart)
        {
            pIPod = iPod;
            Name = name;
            pMaster = master;
            pSmart = smart;
        }

        public string Name { get; set; }

        /// <summary>The iPod's own list of all its tracks (named after the iPod).</summary>
        public bool IsMaster { get { return pMaster; } }

        public bool IsSmartPlaylist { get { return pSmart; } }

        public int TrackCount
        {
            get { lock (pIPod.pSync) return pTracks.Count; }
        }

        /// <summary>The size of the playlist's files, as "12.3 MB" (number, space, unit).</summary>
        public string SizeSummary
        {
            get
            {
                double bytes = 0;
                foreach (Track track in Tracks) bytes += track.FileSize.ByteCount;
                string[] units = { "B", "KB", "MB", "GB", "TB" };
                int unit = 0;
                while (bytes >= 1024 && unit < units.Length - 1)
                {
                    bytes /= 1024;
                    unit++;
                }
                return string.Format(CultureInfo.InvariantCulture, "{0:0.0} {1}", bytes, units[unit]);
            }
        }

        /// <summary>The length of the playlist's tracks, as "m:ss" or "h:mm:ss".</summary>
        public string LengthSummary
        {
            get
            {
                double seconds = 0;
                foreach (Track track in Tracks) seconds += track.Length.Seconds;
                string summary = StandInMediaInfo.FormatDuration(seconds);
                return summary.Length == 0 ? "00:00" : summary;
            }
        }

        /// <summary>A copy of the playlist's tracks, in order.</summary>
        public ReadOnlyCollection<Track> Tracks
        {
            get { lock (pIPod.pSync) return new List<Track>(pTracks).AsReadOnly(); }
        }

        public void AddTrack(Track track)
        {
            if (track == null) throw new ArgumentNullException("track");
            lock (pIPod.pSync)
            {
                if (!pTracks.Contains(track)) pTracks.Add(track);
            }
        }

        public void RemoveTrack(Track track)
        {
            lock (pIPod.pSync) pTracks.Remove(track);
        }

        public bool ContainsTrack(Track track)
        {
            lock (pIPod.pSync) return pTracks.Contains(track);
        }

        internal void AddLoaded(Track track)
        {
            pTracks.Add(track);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    #endregion

    #region Lists

    public class TrackList : IEnumerable<Track>
    {
        private readonly IPod pIPod;
        private readonly List<Track> pTracks = new List<Track>();

        internal TrackList(IPod iPod)
        {
            pIPod = iPod;
        }

        public int Count { get { lock (pIPod.pSync) return pTracks.Count; } }

        public Track FindById(int id)
        {
            lock (pIPod.pSync) return pTracks.Find(t => t.Id == id);
        }

        /// <summary>
        /// Copies the new track's file onto the iPod and lists it (in the master playlist too).
        /// TrackAlreadyExistsException where a track of the same title, artist, album and length is there;
        /// OutOfDiskSpaceException where the file doesn't fit.
        /// </summary>
        public Track Add(NewTrack newTrack)
        {
            if (newTrack == null) throw new ArgumentNullException("newTrack");
            if (!File.Exists(newTrack.FilePath)) throw new FileNotFoundException("The track's file doesn't exist.", newTrack.FilePath);

            string title = string.IsNullOrEmpty(newTrack.Title) ? Path.GetFileNameWithoutExtension(newTrack.FilePath) : newTrack.Title;
            uint length = newTrack.Length;
            if (length == 0) length = (uint)(StandInMediaInfo.Read(newTrack.FilePath).pDurationSeconds * 1000);

            lock (pIPod.pSync)
            {
                foreach (Track existing in pTracks)
                {
                    if (string.Equals(existing.Title, title, StringComparison.CurrentCultureIgnoreCase)
                        && string.Equals(existing.Artist ?? string.Empty, newTrack.Artist ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)
                        && string.Equals(existing.Album ?? string.Empty, newTrack.Album ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)
                        && Math.Abs((long)existing.pLengthMilliseconds - length) < 1000)
                    {
                        throw new TrackAlreadyExistsException(title);
                    }
                }
            }

            long size = new FileInfo(newTrack.FilePath).Length;
            long free = pIPod.FileSystem.AvailableFreeSpace;
            if (size > free) throw new OutOfDiskSpaceException(size, free);

            int id = pIPod.NextId();
            Track track = new Track(pIPod, id)
            {
                pTitle = title,
                pArtist = newTrack.Artist,
                pAlbum = newTrack.Album,
                pGenre = newTrack.Genre,
                pYear = newTrack.Year,
                pBitrate = newTrack.Bitrate,
                pLengthMilliseconds = length,
                pIsVideo = newTrack.IsVideo,
                pFilePath = pIPod.CopyIntoMusic(newTrack.FilePath, id)
            };

            lock (pIPod.pSync)
            {
                pTracks.Add(track);
                foreach (Playlist playlist in pIPod.Playlists)
                {
                    if (playlist.IsMaster) playlist.AddTrack(track);
                }
            }
            return track;
        }

        /// <summary>Takes the track off the iPod: out of every playlist now, its file at SaveChanges.</summary>
        public void Remove(Track track)
        {
            if (track == null) return;
            lock (pIPod.pSync)
            {
                if (!pTracks.Remove(track)) return;
                foreach (Playlist playlist in pIPod.Playlists) playlist.RemoveTrack(track);
                pIPod.DeleteFileOnSave(pIPod.FullPathOf(track.FilePath));
            }
            track.RemoveArtwork();
        }

        internal void AddLoaded(Track track)
        {
            pTracks.Add(track);
        }

        internal void ClearLoaded()
        {
            pTracks.Clear();
        }

        public IEnumerator<Track> GetEnumerator()
        {
            lock (pIPod.pSync) return new List<Track>(pTracks).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PlaylistList : IEnumerable<Playlist>
    {
        private readonly IPod pIPod;
        private readonly List<Playlist> pPlaylists = new List<Playlist>();

        internal PlaylistList(IPod iPod)
        {
            pIPod = iPod;
        }

        /// <summary>A new, empty playlist of that name.</summary>
        public Playlist Add(string name)
        {
            Playlist playlist = new Playlist(pIPod, name, false, false);
            lock (pIPod.pSync) pPlaylists.Add(playlist);
            return playlist;
        }

        /// <summary>Removes a playlist (not the master one); with deleteTracks its tracks leave the iPod as well.</summary>
        public void Remove(Playlist playlist, bool deleteTracks)
        {
            if (playlist == null) return;
            if (playlist.IsMaster) throw new InvalidOperationException("The master playlist can't be removed.");
            lock (pIPod.pSync) pPlaylists.Remove(playlist);
            if (deleteTracks)
            {
                foreach (Track track in playlist.Tracks) pIPod.Tracks.Remove(track);
            }
        }

        internal void AddLoaded(Playlist playlist)
        {
            pPlaylists.Add(playlist);
        }

        internal void ClearLoaded()
        {
            pPlaylists.Clear();
        }

        public IEnumerator<Playlist> GetEnumerator()
        {
            lock (pIPod.pSync) return new List<Playlist>(pPlaylists).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    #endregion
}
