// Stand-in for SharePodLib (an iPod library): the connected iPod (IPod, its file system), the device-change
// listener (Device), the database backups (IPodBackup), the licence call (SharePodLib.SetLicence) and the
// exceptions of SharePodLib.Exceptions. A plain stand-in written from the callers: an iPod is a folder holding the
// marker folder iPod_Control, found at the path of the environment variable MM_IPOD or else at the root of a drive;
// its tracks are files under iPod_Control/Music and its database the XML file iPod_Control/iTunes/iTunesDB.xml.
// Adding, removing, renaming and tagging tracks and playlists change the folder: the files at once, the database
// (and the removal of deleted tracks' files) at SaveChanges. MM_IPOD_CAPACITY (bytes), where set, is the iPod's size.
// An iPod held by another running program (the process id in iPod_Control/iTunes/iTunesLock) can't be locked.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SharePodLib.Exceptions;
using SharePodLib.Parsers.iTunesDB;
using Stubs;

namespace SharePodLib
{
    #region IPod

    public class IPod
    {
        #region Constants

        internal const string MarkerFolder = "iPod_Control";
        internal const string PathVariable = "MM_IPOD";
        internal const string CapacityVariable = "MM_IPOD_CAPACITY";
        private const string DatabaseFileName = "iTunesDB.xml";
        private const string LockFileName = "iTunesLock";

        internal static readonly string[] MediaExtensions = { ".mp3", ".m4a", ".m4b", ".aac", ".wav", ".mp4", ".m4v", ".mov" };

        #endregion

        #region Fields

        internal readonly object pSync = new object();
        private readonly string pRoot;
        private readonly TrackList pTracks;
        private readonly PlaylistList pPlaylists;
        private readonly IPodFileSystem pFileSystem;
        private readonly List<string> pFilesToDelete = new List<string>();
        private int pNextId = 1;
        private bool pLocked;

        #endregion

        #region Finding the iPod

        /// <summary>
        /// The connected iPod: the folder of MM_IPOD where that is set, else the first drive whose root holds
        /// iPod_Control. Throws IPodNotFoundException when there is none, UnsupportedIPodException when its
        /// database can't be read.
        /// </summary>
        public static IPod GetConnectedIPod()
        {
            string root = FindRoot();
            if (root == null) throw new IPodNotFoundException();
            return new IPod(root);
        }

        internal static string FindRoot()
        {
            string path = Environment.GetEnvironmentVariable(PathVariable);
            if (!string.IsNullOrEmpty(path))
            {
                return Directory.Exists(Path.Combine(path, MarkerFolder)) ? Path.GetFullPath(path) : null;
            }
            try
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    try
                    {
                        string candidate = drive.RootDirectory.FullName;
                        if (Directory.Exists(Path.Combine(candidate, MarkerFolder))) return candidate;
                    }
                    catch (Exception)
                    {
                        // a drive that can't be looked into is no iPod
                    }
                }
            }
            catch (Exception)
            {
                // no drive list: no iPod
            }
            return null;
        }

        #endregion

        #region Construction and loading

        private IPod(string root)
        {
            pRoot = root.Length > 1 ? root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : root;
            pTracks = new TrackList(this);
            pPlaylists = new PlaylistList(this);
            pFileSystem = new IPodFileSystem(this);
            IsWritable = ProbeWritable();

            try
            {
                if (File.Exists(DatabasePath)) Load(XDocument.Load(DatabasePath));
                else CreateDatabase();
            }
            catch (Exception ex)
            {
                throw new UnsupportedIPodException(ex);
            }
        }

        internal string pRootPath { get { return pRoot; } }

        internal string ControlFolder { get { return Path.Combine(pRoot, MarkerFolder); } }

        internal string DatabasePath { get { return Path.Combine(Path.Combine(ControlFolder, "iTunes"), DatabaseFileName); } }

        private string LockPath { get { return Path.Combine(Path.Combine(ControlFolder, "iTunes"), LockFileName); } }

        /// <summary>A first connection: the database starts with a master playlist (the iPod's name) and the music files already there.</summary>
        private void CreateDatabase()
        {
            string name = Path.GetFileName(pRoot);
            if (string.IsNullOrEmpty(name)) name = "iPod";
            Playlist master = new Playlist(this, name, true, false);
            pPlaylists.AddLoaded(master);

            string music = Path.Combine(ControlFolder, "Music");
            if (!Directory.Exists(music)) return;
            foreach (string file in Directory.GetFiles(music, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (Array.IndexOf(MediaExtensions, Path.GetExtension(file).ToLowerInvariant()) < 0) continue;
                StandInMediaInfo info = StandInMediaInfo.Read(file);
                Track track = new Track(this, pNextId++)
                {
                    pTitle = info.pTitle, pArtist = info.pArtist, pAlbum = info.pAlbum, pGenre = info.pGenre,
                    pYear = info.pYear, pBitrate = (uint)Math.Max(0, info.pBitrate), pLengthMilliseconds = (uint)(info.pDurationSeconds * 1000),
                    pIsVideo = info.pIsVideo, pFilePath = file.Substring(pRoot.Length)
                };
                if (!track.pFilePath.StartsWith(Path.DirectorySeparatorChar.ToString())) track.pFilePath = Path.DirectorySeparatorChar + track.pFilePath;
                pTracks.AddLoaded(track);
                master.AddLoaded(track);
            }
        }

        private void Load(XDocument document)
        {
            XElement db = document.Root;
            Dictionary<int, Track> byId = new Dictionary<int, Track>();
            foreach (XElement element in db.Elements("track"))
            {
                Track track = new Track(this, (int)element.Attribute("id"))
                {
                    pTitle = (string)element.Attribute("title"),
                    pArtist = (string)element.Attribute("artist"),
                    pAlbum = (string)element.Attribute("album"),
                    pGenre = (string)element.Attribute("genre"),
                    pYear = (uint?)element.Attribute("year") ?? 0,
                    pBitrate = (uint?)element.Attribute("bitrate") ?? 0,
                    pLengthMilliseconds = (uint?)element.Attribute("length") ?? 0,
                    pIsVideo = (bool?)element.Attribute("video") ?? false,
                    pFilePath = ToLocalSeparators((string)element.Attribute("path"))
                };
                byId[track.Id] = track;
                pTracks.AddLoaded(track);
                pNextId = Math.Max(pNextId, track.Id + 1);
            }
            foreach (XElement element in db.Elements("playlist"))
            {
                Playlist playlist = new Playlist(this, (string)element.Attribute("name"),
                    (bool?)element.Attribute("master") ?? false, (bool?)element.Attribute("smart") ?? false);
                foreach (XElement item in element.Elements("item"))
                {
                    Track track;
                    if (byId.TryGetValue((int)item.Attribute("id"), out track)) playlist.AddLoaded(track);
                }
                pPlaylists.AddLoaded(playlist);
            }
            if (!pPlaylists.Any(p => p.IsMaster))
            {
                Playlist master = new Playlist(this, "iPod", true, false);
                foreach (Track track in pTracks) master.AddLoaded(track);
                pPlaylists.AddLoaded(master);
            }
        }

        private static string ToLocalSeparators(string path)
        {
            if (path == null) return string.Empty;
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        private bool ProbeWritable()
        {
            try
            {
                string probe = Path.Combine(ControlFolder, ".write-probe-" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Properties

        public TrackList Tracks { get { return pTracks; } }

        public PlaylistList Playlists { get { return pPlaylists; } }

        public IPodFileSystem FileSystem { get { return pFileSystem; } }

        /// <summary>Whether changes can be written (found by writing into the iPod's folder; the callers may force it).</summary>
        public bool IsWritable { get; set; }

        internal int NextId()
        {
            lock (pSync) return pNextId++;
        }

        #endregion

        #region Lock

        /// <summary>Takes the iPod for this program; IPodLockedException where another running program holds it.</summary>
        public void AcquireLock()
        {
            lock (pSync)
            {
                if (pLocked) return;
                int ownId = Process.GetCurrentProcess().Id;
                if (File.Exists(LockPath))
                {
                    int holder;
                    if (int.TryParse(File.ReadAllText(LockPath).Trim(), out holder) && holder != ownId && ProcessRuns(holder))
                    {
                        throw new IPodLockedException(holder);
                    }
                }
                if (IsWritable)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LockPath));
                    File.WriteAllText(LockPath, ownId.ToString(CultureInfo.InvariantCulture));
                }
                pLocked = true;
            }
        }

        public void ReleaseLock()
        {
            lock (pSync)
            {
                if (!pLocked) return;
                pLocked = false;
                try
                {
                    if (File.Exists(LockPath)) File.Delete(LockPath);
                }
                catch (IOException)
                {
                    // an iPod already gone keeps no lock
                }
            }
        }

        private static bool ProcessRuns(int id)
        {
            try
            {
                using (Process process = Process.GetProcessById(id)) return !process.HasExited;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Saving

        /// <summary>Writes the database (after backing up the previous one) and deletes the files of deleted tracks.</summary>
        public void SaveChanges()
        {
            lock (pSync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
                IPodBackup.Backup(this);

                XElement db = new XElement("iTunesDB", new XAttribute("version", 1));
                foreach (Track track in pTracks)
                {
                    db.Add(new XElement("track",
                        new XAttribute("id", track.Id),
                        new XAttribute("title", track.Title ?? string.Empty),
                        new XAttribute("artist", track.Artist ?? string.Empty),
                        new XAttribute("album", track.Album ?? string.Empty),
                        new XAttribute("genre", track.Genre ?? string.Empty),
                        new XAttribute("year", track.Year),
                        new XAttribute("bitrate", track.Bitrate),
                        new XAttribute("length", track.pLengthMilliseconds),
                        new XAttribute("video", track.IsVideo),
                        new XAttribute("path", track.FilePath.Replace(Path.DirectorySeparatorChar, '/'))));
                }
                foreach (Playlist playlist in pPlaylists)
                {
                    XElement element = new XElement("playlist",
                        new XAttribute("name", playlist.Name ?? string.Empty),
                        new XAttribute("master", playlist.IsMaster),
                        new XAttribute("smart", playlist.IsSmartPlaylist));
                    foreach (Track track in playlist.Tracks) element.Add(new XElement("item", new XAttribute("id", track.Id)));
                    db.Add(element);
                }

                string temporary = DatabasePath + ".tmp";
                new XDocument(db).Save(temporary);
                if (File.Exists(DatabasePath)) File.Delete(DatabasePath);
                File.Move(temporary, DatabasePath);

                foreach (string file in pFilesToDelete)
                {
                    try
                    {
                        if (File.Exists(file)) File.Delete(file);
                    }
                    catch (IOException)
                    {
                        // a file in use stays: the database no longer names it
                    }
                }
                pFilesToDelete.Clear();
            }
        }

        internal void DeleteFileOnSave(string file)
        {
            lock (pSync) pFilesToDelete.Add(file);
        }

        /// <summary>Reads the database again (after a restore of a backup).</summary>
        internal void Reload()
        {
            lock (pSync)
            {
                pTracks.ClearLoaded();
                pPlaylists.ClearLoaded();
                pFilesToDelete.Clear();
                if (File.Exists(DatabasePath)) Load(XDocument.Load(DatabasePath));
                else CreateDatabase();
            }
        }

        #endregion

        #region Adding files

        /// <summary>Copies a new track's file into iPod_Control/Music/Fnn under a free name; returns the path from the root.</summary>
        internal string CopyIntoMusic(string sourceFile, int id)
        {
            string folder = Path.Combine(Path.Combine(ControlFolder, "Music"), string.Format("F{0:00}", id % 20));
            Directory.CreateDirectory(folder);
            string extension = Path.GetExtension(sourceFile).ToLowerInvariant();
            Random random = new Random(id ^ Environment.TickCount);
            string destination;
            do
            {
                char[] name = new char[4];
                for (int i = 0; i < name.Length; i++) name[i] = (char)('A' + random.Next(26));
                destination = Path.Combine(folder, new string(name) + extension);
            }
            while (File.Exists(destination));
            File.Copy(sourceFile, destination);
            return destination.Substring(pRoot.Length).StartsWith(Path.DirectorySeparatorChar.ToString())
                ? destination.Substring(pRoot.Length)
                : Path.DirectorySeparatorChar + destination.Substring(pRoot.Length);
        }

        internal string FullPathOf(string filePath)
        {
            return pRoot + filePath;
        }

        #endregion
    }

    #endregion

    #region File system

    public class IPodFileSystem
    {
        private readonly IPod pIPod;

        internal IPodFileSystem(IPod iPod)
        {
            pIPod = iPod;
        }

        /// <summary>The iPod's root folder (no separator at its end); a track's FilePath follows it.</summary>
        public string DriveLetter { get { return pIPod.pRootPath; } }

        /// <summary>Free bytes: MM_IPOD_CAPACITY less what iPod_Control holds, where set; else the drive's free space.</summary>
        public long AvailableFreeSpace
        {
            get
            {
                long capacity;
                string value = Environment.GetEnvironmentVariable(IPod.CapacityVariable);
                if (!string.IsNullOrEmpty(value) && long.TryParse(value, out capacity))
                {
                    long used = 0;
                    if (Directory.Exists(pIPod.ControlFolder))
                    {
                        foreach (string file in Directory.GetFiles(pIPod.ControlFolder, "*", SearchOption.AllDirectories))
                        {
                            used += new FileInfo(file).Length;
                        }
                    }
                    return Math.Max(0, capacity - used);
                }

                DriveInfo best = null;
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    try
                    {
                        string root = drive.RootDirectory.FullName;
                        if (!pIPod.pRootPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) && pIPod.pRootPath + Path.DirectorySeparatorChar != root) continue;
                        if (best == null || root.Length > best.RootDirectory.FullName.Length) best = drive;
                    }
                    catch (Exception)
                    {
                        // a drive that can't be looked into isn't the iPod's
                    }
                }
                return best == null ? 0 : best.AvailableFreeSpace;
            }
        }
    }

    #endregion

    #region Device changes

    /// <summary>
    /// The library's listening for devices coming and going (WM_DEVICECHANGE on a window). The stand-in only
    /// keeps whether it listens and for which window: an iPod folder is found by looking for it (GetConnectedIPod).
    /// </summary>
    public static class Device
    {
        internal static IntPtr pWindow;
        internal static bool pListening;

        public static void ListenForDeviceChanges(IntPtr windowHandle)
        {
            pWindow = windowHandle;
            pListening = true;
        }

        public static void StopListeningForDeviceChanges()
        {
            pListening = false;
        }
    }

    #endregion

    #region Backups

    /// <summary>Copies of the iPod's database, taken at each SaveChanges while enabled, the newest kept.</summary>
    public static class IPodBackup
    {
        private const string Prefix = "iTunesDB-";

        static IPodBackup()
        {
            NumberBackupsToKeep = 5;
        }

        public static string BackupsFolder { get; set; }

        public static bool EnableBackups { get; set; }

        public static int NumberBackupsToKeep { get; set; }

        /// <summary>The backups in BackupsFolder, newest first.</summary>
        public static FileInfo[] GetBackups()
        {
            if (string.IsNullOrEmpty(BackupsFolder) || !Directory.Exists(BackupsFolder)) return new FileInfo[0];
            return new DirectoryInfo(BackupsFolder).GetFiles(Prefix + "*.xml")
                .OrderByDescending(f => f.Name, StringComparer.Ordinal).ToArray();
        }

        /// <summary>Puts a backup back as the iPod's database and reads it again.</summary>
        public static void Restore(IPod iPod, string backupFile)
        {
            lock (iPod.pSync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(iPod.DatabasePath));
                File.Copy(backupFile, iPod.DatabasePath, true);
                iPod.Reload();
            }
        }

        internal static void Backup(IPod iPod)
        {
            if (!EnableBackups || string.IsNullOrEmpty(BackupsFolder) || !File.Exists(iPod.DatabasePath)) return;
            Directory.CreateDirectory(BackupsFolder);
            string name = Prefix + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".xml";
            File.Copy(iPod.DatabasePath, Path.Combine(BackupsFolder, name), true);

            FileInfo[] backups = GetBackups();
            for (int i = Math.Max(0, NumberBackupsToKeep); i < backups.Length; i++)
            {
                backups[i].Delete();
            }
        }
    }

    #endregion

    #region Licence

    /// <summary>The library's licence call: the name and key given are kept; the stand-in works the same without them.</summary>
    public static class SharePodLib
    {
        internal static string pLicenceName;
        internal static string pLicenceKey;

        public static void SetLicence(string name, string key)
        {
            pLicenceName = name;
            pLicenceKey = key;
        }
    }

    #endregion
}

namespace SharePodLib.Exceptions
{
    public class IPodNotFoundException : Exception
    {
        public IPodNotFoundException() : base("No iPod is connected.") { }
    }

    public class IPodLockedException : Exception
    {
        public IPodLockedException(int processId)
            : base(string.Format("The iPod is in use by another program (process {0}). Close it, then connect the iPod again.", processId)) { }
    }

    public class UnsupportedIPodException : Exception
    {
        public UnsupportedIPodException(Exception inner) : base("The iPod's database can't be read: " + inner.Message, inner) { }
    }

    public class TrackAlreadyExistsException : Exception
    {
        public TrackAlreadyExistsException(string title) : base(string.Format("The track '{0}' is already on the iPod.", title)) { }
    }

    public class OutOfDiskSpaceException : Exception
    {
        public OutOfDiskSpaceException(long needed, long available)
            : base(string.Format("The iPod has {0} bytes free; the track needs {1}.", available, needed)) { }
    }
}
