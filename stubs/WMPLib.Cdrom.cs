// Stand-in for WMPLib (the Windows Media Player type library): the CD drives (IWMPCdromCollection, IWMPCdrom)
// with their ripping (IWMPCdromRip) and burning (IWMPCdromBurn) sides, and the rip and burn states and formats.
// A plain stand-in written from the callers: a CD drive is a folder named by the environment variable MM_CD_DRIVE
// (several folders separated by the path separator, ':' here, ';' on Windows); the disc's tracks are the audio
// files in it. Ripping copies the tracks selected for it (item attribute "SelectedForRip") into the rip folder
// (Windows Media Player's CDRecordPath setting, else MM_RIP_FOLDER, else My Music) and adds them to the media
// library, reporting each track's "RipProgress"; burning writes the burn playlist's files into the folder, at the
// speed of a 48x burner (a burn takes time, and can be stopped while it runs).
// The burner answers getItemInfo for "FreeSpace", "TotalSpace", "UsedSpace" (bytes), "AvailableTime",
// "TotalTime" (seconds) and "Erasable" (a missing folder: no disc, no space or time); isAvailable answers true for
// any item while the folder is writable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Stubs;

namespace WMPLib
{
    #region Enums

    public enum WMPRipState
    {
        wmprsUnknown = 0,
        wmprsRipping = 1,
        wmprsStopped = 2
    }

    public enum WMPBurnState
    {
        wmpbsUnknown = 0,
        wmpbsBusy = 1,
        wmpbsReady = 2,
        wmpbsWaitingForDisc = 3,
        wmpbsRefreshStatusPending = 4,
        wmpbsPreparingToBurn = 5,
        wmpbsBurning = 6,
        wmpbsStopped = 7,
        wmpbsErasing = 8,
        wmpbsDownloading = 9
    }

    public enum WMPBurnFormat
    {
        wmpbfAudioCD = 0,
        wmpbfDataCD = 1
    }

    #endregion

    #region Interfaces

    /// <summary>
    /// Declares count and Item only; the library's IWMPCdromCollection also has
    /// getByDriveSpecifier, so callers of this stub can reach a drive only by its index.
    /// </summary>
    public interface IWMPCdromCollection
    {
        int count { get; }
        IWMPCdrom Item(int lIndex);
    }

    /// <summary>
    /// Declares driveSpecifier and Playlist only; the library's IWMPCdrom also has eject, which
    /// this stub lacks.
    /// </summary>
    public interface IWMPCdrom
    {
        string driveSpecifier { get; }
        IWMPPlaylist Playlist { get; }
    }

    public interface IWMPCdromRip
    {
        WMPRipState ripState { get; }
        int ripProgress { get; }
        void startRip();
        void stopRip();
    }

    /// <summary>
    /// Has no erase, which the library's IWMPCdromBurn offers; getItemInfo here answers Erasable as
    /// False for every folder.
    /// </summary>
    public interface IWMPCdromBurn
    {
        bool isAvailable(string bstrItem);
        string getItemInfo(string bstrItem);
        string label { get; set; }
        WMPBurnFormat burnFormat { get; set; }
        IWMPPlaylist burnPlaylist { get; set; }
        WMPBurnState burnState { get; }
        int burnProgress { get; }
        void refreshStatus();
        void startBurn();
        void stopBurn();
    }

    #endregion

    #region Drives

    /// <summary>The CD drive folders of MM_CD_DRIVE, as one player sees them.</summary>
    internal class StandInCdromCollection : IWMPCdromCollection
    {
        internal const string DriveVariable = "MM_CD_DRIVE";

        private readonly WindowsMediaPlayer pPlayer;
        private readonly Dictionary<string, StandInCdrom> pDrives = new Dictionary<string, StandInCdrom>(StringComparer.Ordinal);

        internal StandInCdromCollection(WindowsMediaPlayer player)
        {
            pPlayer = player;
        }

        private List<StandInCdrom> Drives()
        {
            List<StandInCdrom> drives = new List<StandInCdrom>();
            string value = Environment.GetEnvironmentVariable(DriveVariable);
            if (string.IsNullOrEmpty(value)) return drives;

            lock (pDrives)
            {
                foreach (string part in value.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string folder = Path.GetFullPath(part.Trim());
                    StandInCdrom drive;
                    if (!pDrives.TryGetValue(folder, out drive))
                    {
                        drive = new StandInCdrom(pPlayer, folder, pDrives.Count);
                        pDrives.Add(folder, drive);
                    }
                    drives.Add(drive);
                }
            }
            return drives;
        }

        public int count { get { return Drives().Count; } }

        public IWMPCdrom Item(int lIndex)
        {
            List<StandInCdrom> drives = Drives();
            if (lIndex < 0 || lIndex >= drives.Count) throw new ArgumentOutOfRangeException("lIndex");
            return drives[lIndex];
        }
    }

    /// <summary>One CD drive: a folder whose audio files are the disc's tracks.</summary>
    internal class StandInCdrom : IWMPCdrom, IWMPCdromRip, IWMPCdromBurn
    {
        #region Constants

        internal const string SelectedForRipAttribute = "SelectedForRip";
        internal const string RipProgressAttribute = "RipProgress";
        internal const string RipFolderVariable = "MM_RIP_FOLDER";

        private const long CapacityBytes = 734003200; // a 700 MB disc
        private const long CapacitySeconds = 80 * 60; // an 80 minutes disc
        private const long BurnBytesPerSecond = 48 * 176400; // a 48x burner: 48 times an audio CD's 176,400 bytes a second
        private const string PreferencesKey = @"Software\Microsoft\MediaPlayer\Preferences";

        private static readonly string[] AudioExtensions = { ".mp3", ".wma", ".wav", ".m4a", ".aac", ".ogg", ".flac" };

        #endregion

        #region Fields

        private readonly object pSync = new object();
        private readonly WindowsMediaPlayer pPlayer;
        private readonly string pFolder;
        private readonly int pNumber;

        private string pSignature;
        private StandInPlaylist pPlaylist;

        private WMPRipState pRipState = WMPRipState.wmprsUnknown;
        private int pRipProgress;
        private bool pStopRip;

        private WMPBurnState pBurnState = WMPBurnState.wmpbsUnknown;
        private int pBurnProgress;
        private bool pStopBurn;

        #endregion

        internal StandInCdrom(WindowsMediaPlayer player, string folder, int number)
        {
            pPlayer = player;
            pFolder = folder;
            pNumber = number;
            burnFormat = WMPBurnFormat.wmpbfAudioCD;
            label = string.Empty;
        }

        #region IWMPCdrom

        /// <summary>
        /// Gives the folder's full path, where Windows Media Player gives a drive letter such as
        /// E:.
        /// </summary>
        public string driveSpecifier { get { return pFolder; } }

        /// <summary>The disc's tracks; the same items while the folder's content doesn't change.</summary>
        public IWMPPlaylist Playlist
        {
            get
            {
                lock (pSync)
                {
                    List<string> files = AudioFiles();
                    StringBuilder signature = new StringBuilder();
                    foreach (string file in files)
                    {
                        FileInfo fi = new FileInfo(file);
                        signature.Append(fi.Name).Append('|').Append(fi.Length).Append('|').Append(fi.LastWriteTimeUtc.Ticks).Append('\n');
                    }
                    if (pPlaylist == null || pSignature != signature.ToString())
                    {
                        StandInPlaylist playlist = new StandInPlaylist(Path.GetFileName(pFolder));
                        for (int i = 0; i < files.Count; i++)
                        {
                            playlist.appendItem(new StandInMedia(string.Format("wmpcd://{0}/{1}", pNumber, i + 1), files[i]));
                        }
                        pPlaylist = playlist;
                        pSignature = signature.ToString();
                    }
                    return pPlaylist;
                }
            }
        }

        private List<string> AudioFiles()
        {
            List<string> files = new List<string>();
            if (!Directory.Exists(pFolder)) return files;
            foreach (string file in Directory.GetFiles(pFolder))
            {
                if (Array.IndexOf(AudioExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0) files.Add(file);
            }
            files.Sort(StringComparer.OrdinalIgnoreCase);
            return files;
        }

        #endregion

        #region IWMPCdromRip

        public WMPRipState ripState { get { lock (pSync) return pRipState; } }

        public int ripProgress { get { lock (pSync) return pRipProgress; } }

        public void startRip()
        {
            IWMPPlaylist playlist = Playlist;
            lock (pSync)
            {
                if (pRipState == WMPRipState.wmprsRipping) return;
                pRipState = WMPRipState.wmprsRipping;
                pRipProgress = 0;
                pStopRip = false;
            }
            pPlayer.OnCdromRipStateChange(this, WMPRipState.wmprsRipping);

            Thread worker = new Thread(() => Rip(playlist));
            worker.IsBackground = true;
            worker.Name = "CD rip stand-in";
            worker.Start();
        }

        public void stopRip()
        {
            lock (pSync) pStopRip = true;
        }

        private void Rip(IWMPPlaylist playlist)
        {
            List<StandInMedia> tracks = new List<StandInMedia>();
            for (int i = 0; i < playlist.count; i++)
            {
                StandInMedia media = playlist[i] as StandInMedia;
                if (media == null) continue;
                if (string.Equals(media.getItemInfo(SelectedForRipAttribute), bool.FalseString, StringComparison.OrdinalIgnoreCase)) continue;
                tracks.Add(media);
            }

            string folder = RipFolder();
            int done = 0;
            foreach (StandInMedia media in tracks)
            {
                lock (pSync) if (pStopRip) break;
                try
                {
                    Directory.CreateDirectory(folder);
                    string destination = Path.Combine(folder, StandInMediaInfo.ToFileName(media.name) + Path.GetExtension(media.pFilePath));
                    CopyFile(media.pFilePath, destination, percent =>
                    {
                        media.setItemInfo(RipProgressAttribute, percent + "%");
                        pPlayer.OnMediaChange(media);
                        lock (pSync) return !pStopRip;
                    });
                    lock (pSync) if (pStopRip) break;
                    StandInMediaCollection.Instance.add(destination);
                }
                catch (Exception)
                {
                    pPlayer.OnCdromRipMediaError(this, media);
                }
                done++;
                lock (pSync) pRipProgress = tracks.Count == 0 ? 100 : done * 100 / tracks.Count;
            }

            lock (pSync)
            {
                if (tracks.Count == 0) pRipProgress = 100;
                pRipState = WMPRipState.wmprsStopped;
            }
            pPlayer.OnCdromRipStateChange(this, WMPRipState.wmprsStopped);
        }

        /// <summary>Windows Media Player's own setting (CDRecordPath), else MM_RIP_FOLDER, else My Music.</summary>
        private static string RipFolder()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(PreferencesKey, false))
                {
                    string path = key == null ? null : key.GetValue("CDRecordPath", null) as string;
                    if (!string.IsNullOrEmpty(path)) return path;
                }
            }
            catch (Exception)
            {
                // no registry: the other places below
            }
            string folder = Environment.GetEnvironmentVariable(RipFolderVariable);
            if (!string.IsNullOrEmpty(folder)) return folder;
            folder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            if (!string.IsNullOrEmpty(folder)) return folder;
            return Path.Combine(Path.GetTempPath(), "Ripped");
        }

        #endregion

        #region IWMPCdromBurn

        public string label { get; set; }

        public WMPBurnFormat burnFormat { get; set; }

        public IWMPPlaylist burnPlaylist { get; set; }

        public WMPBurnState burnState { get { lock (pSync) return pBurnState; } }

        public int burnProgress { get { lock (pSync) return pBurnProgress; } }

        /// <summary>
        /// Gives the same answer for any item name, namely whether the folder can be written now;
        /// the library answers for each named item.
        /// </summary>
        public bool isAvailable(string bstrItem)
        {
            return Writable();
        }

        public string getItemInfo(string bstrItem)
        {
            long usedBytes = 0;
            double usedSeconds = 0;
            long capacityBytes = 0, capacitySeconds = 0;    // no folder: a drive with no disc in it
            if (Directory.Exists(pFolder))
            {
                capacityBytes = CapacityBytes;
                capacitySeconds = CapacitySeconds;
                foreach (string file in Directory.GetFiles(pFolder, "*", SearchOption.AllDirectories))
                {
                    usedBytes += new FileInfo(file).Length;
                }
                foreach (string file in AudioFiles())
                {
                    usedSeconds += StandInMediaInfo.Read(file).pDurationSeconds;
                }
            }

            switch ((bstrItem ?? string.Empty).ToLowerInvariant())
            {
                case "freespace": return Math.Max(0, capacityBytes - usedBytes).ToString();
                case "totalspace": return capacityBytes.ToString();
                case "usedspace": return usedBytes.ToString();
                case "availabletime": return Math.Max(0, capacitySeconds - (long)Math.Ceiling(usedSeconds)).ToString();
                case "totaltime": return capacitySeconds.ToString();
                case "erasable": return bool.FalseString;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Sets the state at once, Ready when the folder exists and WaitingForDisc when it doesn't,
        /// and leaves it alone while a burn is preparing or running; in Windows Media Player the
        /// refresh is asynchronous and the state passes through wmpbsRefreshStatusPending.
        /// </summary>
        public void refreshStatus()
        {
            lock (pSync)
            {
                if (pBurnState == WMPBurnState.wmpbsPreparingToBurn || pBurnState == WMPBurnState.wmpbsBurning) return;
                pBurnState = Directory.Exists(pFolder) ? WMPBurnState.wmpbsReady : WMPBurnState.wmpbsWaitingForDisc;
            }
        }

        public void startBurn()
        {
            List<string> files = new List<string>();
            List<string> names = new List<string>();
            IWMPPlaylist playlist = burnPlaylist;
            if (playlist != null)
            {
                for (int i = 0; i < playlist.count; i++)
                {
                    IWMPMedia media = playlist[i];
                    StandInMedia standIn = media as StandInMedia;
                    string file = standIn != null ? standIn.pFilePath : StandInMedia.LocalPathOf(media.sourceURL);
                    if (string.IsNullOrEmpty(file)) continue;
                    files.Add(file);
                    names.Add(media.name);
                }
            }

            lock (pSync)
            {
                if (pBurnState == WMPBurnState.wmpbsPreparingToBurn || pBurnState == WMPBurnState.wmpbsBurning) return;
                pBurnState = WMPBurnState.wmpbsPreparingToBurn;
                pBurnProgress = 0;
                pStopBurn = false;
            }

            WMPBurnFormat format = burnFormat;
            Thread worker = new Thread(() => Burn(files, names, format));
            worker.IsBackground = true;
            worker.Name = "CD burn stand-in";
            worker.Start();
        }

        public void stopBurn()
        {
            lock (pSync) pStopBurn = true;
        }

        /// <summary>
        /// Callers must poll burnState and burnProgress: unlike Windows Media Player, no
        /// CdromBurnStateChange or CdromBurnMediaError event is raised here, and an error that ends
        /// the burn leaves wmpbsStopped just as a finished burn does.
        /// </summary>
        private void Burn(List<string> files, List<string> names, WMPBurnFormat format)
        {
            try
            {
                Directory.CreateDirectory(pFolder);
                lock (pSync) pBurnState = WMPBurnState.wmpbsBurning;

                int firstNumber = AudioFiles().Count + 1;
                for (int i = 0; i < files.Count; i++)
                {
                    lock (pSync) if (pStopBurn) break;

                    string name = format == WMPBurnFormat.wmpbfAudioCD
                        ? string.Format("{0:00} {1}{2}", firstNumber + i, StandInMediaInfo.ToFileName(names[i]), Path.GetExtension(files[i]))
                        : Path.GetFileName(files[i]);
                    string destination = FreeName(Path.Combine(pFolder, name));
                    int index = i;
                    long bytes = new FileInfo(files[i]).Length;
                    CopyFile(files[i], destination, percent =>
                    {
                        // Paces the copy at 48x: each call sleeps a tenth of the file's time at
                        // BurnBytesPerSecond, so an 8,467,200-byte file waits 100 ms a call, about
                        // 1.1 s over the calls at 0, at each 10 % step and at 100.
                        Thread.Sleep((int)(bytes * 100 / BurnBytesPerSecond));    // a tenth of the file written
                        lock (pSync)
                        {
                            pBurnProgress = (index * 100 + percent) / files.Count;
                            return !pStopBurn;
                        }
                    });
                }
            }
            catch (Exception)
            {
                // a failed burn ends like a stopped one: the callers read the state
            }
            finally
            {
                lock (pSync)
                {
                    if (!pStopBurn) pBurnProgress = 100;
                    pBurnState = WMPBurnState.wmpbsStopped;
                }
            }
        }

        private static string FreeName(string path)
        {
            if (!File.Exists(path)) return path;
            string folder = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            for (int i = 2; ; i++)
            {
                string candidate = Path.Combine(folder, string.Format("{0} ({1}){2}", name, i, extension));
                if (!File.Exists(candidate)) return candidate;
            }
        }

        private bool Writable()
        {
            try
            {
                if (!Directory.Exists(pFolder)) return false;
                string probe = Path.Combine(pFolder, ".write-probe-" + Guid.NewGuid().ToString("N"));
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

        #region Copying

        /// <summary>Copies a file, telling its progress in percent (0 to 100); the callback says whether to go on.</summary>
        private static void CopyFile(string source, string destination, Func<int, bool> progress)
        {
            const int ChunkSize = 64 * 1024;
            int lastPercent = -1;
            bool completed = false;
            using (FileStream input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (FileStream output = new FileStream(destination, FileMode.Create, FileAccess.Write))
            {
                byte[] buffer = new byte[ChunkSize];
                long total = Math.Max(1, input.Length);
                long copied = 0;
                if (!progress(0)) return;
                lastPercent = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    copied += read;
                    int percent = (int)(copied * 100 / total);
                    if (percent >= lastPercent + 10 && percent < 100)
                    {
                        lastPercent = percent;
                        if (!progress(percent)) break;
                    }
                }
                completed = copied >= input.Length;
            }
            if (completed) progress(100);
            else if (File.Exists(destination)) File.Delete(destination);
        }

        #endregion
    }

    #endregion
}
