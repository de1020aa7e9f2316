using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using MusicManager.BackgroundWorkers;
using MusicManager.Extensions.System.IO;

namespace MusicManager.Classes
{
    /// <summary>
    /// The static helpers the whole program shares: files and folders, temp folders and names, sizes and times as text,
    /// name validation, the encryption constants and keys, OS and Windows Media Player checks, USB disks and processes.
    /// </summary>
    internal static class Helper
    {
        #region Constants

        //Rijndael (AES) key of 256 bits and IV of 128 bits, the start offset of the buffers, the file buffer size
        internal const int CryptionGetBytes1 = 32;
        internal const int CryptionGetBytes2 = 16;
        internal const int CryptionZero = 0;
        internal const int CryptionBufferSize = 4096;

        internal const string WMPFileTypes = "*.mp3,*.wma,*.wav,*.m4a,*.aac,*.mid,*.midi,*.rmi,*.aif,*.aifc,*.aiff,*.au,*.snd,*.mp2,*.mpa";
        internal const string IPodFileTypes = "*.mp3,*.m4a,*.m4b,*.aac,*.wav,*.aif,*.aiff,*.m4v,*.mp4,*.mov";
        private const string IPodVideoFileTypes = "*.m4v,*.mp4,*.mov";

        private const string HomePageUrl = "http://www.ixlanex.com";
        private const string PurchasePageUrl = HomePageUrl + "/purchase.aspx?d=";
        private const string WMPDownloadPageUrl = "http://windows.microsoft.com/en-US/windows/download-windows-media-player";
        private const string ITunesProcessName = "iTunes";
        private const string LaunchMMBatchFileName = "Launch Music Manager.bat";
        private const string TempNameChars = "abcdefghijklmnopqrstuvwxyz0123456789";

        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };
        private static readonly string[] SystemFolders = { FolderConstants.SysFolder, FolderConstants.SysBackupFolder, FolderConstants.UpdateFolder,
            FolderConstants.LogsFolder, FolderConstants.IPodBackupsFolder, FolderConstants.VACFolder, FolderConstants.MFCFolder, FolderConstants.CRTFolder };
        private static readonly string[] SettingsFiles = { "SDB.MM", "LDB.MM", "CDB.MM", "ADB.MM" };
        private static readonly Random pRandom = new Random();
        // the characters a Windows (or iPod) file name can't have, which the message names: not only this system's own
        private static readonly char[] IllegalNameChars = "\\/:*?\"<>|".ToCharArray();

        //labels shown by the checks below
        private const int NoNameLabel = 175;
        private const int IllegalCharactersMessage = 176;
        private const int InvalidNameLabel = 177;
        private const int NoInternetLabel = 178;
        private const int NoInternetTitleLabel = 192;

        #endregion

        #region DiskInfo

        /// <summary>
        /// A removable disk found by FindUSBDrives.
        /// </summary>
        internal class DiskInfo
        {
            internal string Name { get; set; }
            internal string VolumeName { get; set; }
            internal long FreeSpace { get; set; }
        }

        #endregion

        #region Encryption

        /// <summary>
        /// Returns the 128 bit key (16 bytes) derived from the input: the MD5 hash of its UTF-16 bytes.
        /// </summary>
        internal static byte[] Get128Bytes(string input)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    return md5.ComputeHash(Encoding.Unicode.GetBytes(input ?? string.Empty));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("9f33252f-69da-40cb-8d3d-443fe1d3e645", ex);
            }
            return new byte[CryptionGetBytes2];
        }

        #endregion

        #region Background Workers

        /// <summary>
        /// True when the worker is gone, not running or asked to stop.
        /// </summary>
        internal static bool BackgroundWorkerExited(BackgroundWorker worker)
        {
            try
            {
                return worker == null || !worker.IsBusy || worker.CancellationPending;
            }
            catch (Exception ex)
            {
                Logger.LogException("11223f40-2304-4d52-b744-21070ff1c15d", ex);
            }
            return true;
        }

        #endregion

        #region Files

        internal static void DeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                    new FileInfo(path).DeleteFile();
            }
            catch (Exception ex)
            {
                Logger.LogException("fe322260-f7d7-42be-88f7-ebae00cc0318", ex);
            }
        }

        /// <summary>
        /// Deletes the file, then each parent folder that is left empty inside the given folder (which stays).
        /// </summary>
        internal static void DeleteFileAndParentEmptyFolders(FileInfo fi, string rootFolder)
        {
            try
            {
                fi.DeleteFile();
                string root = Path.GetFullPath(rootFolder).TrimEnd(Path.DirectorySeparatorChar).ToLower() + Path.DirectorySeparatorChar;
                DirectoryInfo di = fi.Directory;
                while (di != null && di.FullName.ToLower().StartsWith(root) && di.Exists && di.GetFileSystemInfos().Length == 0)
                {
                    di.Delete();
                    di = di.Parent;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("56fa60cb-7b97-4e44-b00d-61d27861d3db", ex);
            }
        }

        /// <summary>
        /// Creates an empty file with the given extension in the temp folder and returns its path.
        /// </summary>
        internal static string CreateTempFile(string extension)
        {
            try
            {
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
                File.Create(path).Close();
                return path;
            }
            catch (Exception ex)
            {
                Logger.LogException("53a87608-ba7a-443d-bc9d-5a7f87e88982", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the path of a file that does not exist yet, in the program's temp folder (MusicManager.TempPath).
        /// </summary>
        internal static string GetTempFileName()
        {
            try
            {
                string folder = Path.Combine(Path.GetTempPath(), Paths.TempFolder);
                EnsureDirectoryExists(folder);
                return Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
            }
            catch (Exception ex)
            {
                Logger.LogException("ccdd7fb0-4a68-4d9c-850f-0b6ee0796037", ex);
            }
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
        }

        /// <summary>
        /// True for hidden or system files (desktop.ini, Thumbs.db, ...).
        /// </summary>
        internal static bool SystemFile(FileInfo fi)
        {
            return (fi.Attributes & (FileAttributes.System | FileAttributes.Hidden)) != 0;
        }

        /// <summary>
        /// Appends " (n)" to the file name, n counting up from trackNumber until no such file exists.
        /// </summary>
        internal static string IncrementTrackNumber(string filePath, ref int trackNumber)
        {
            try
            {
                string baseName = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));
                string extension = Path.GetExtension(filePath);
                string path;
                while (File.Exists(path = string.Format("{0} ({1}){2}", baseName, trackNumber, extension)))
                    trackNumber++;
                return path;
            }
            catch (Exception ex)
            {
                Logger.LogException("d49d9850-df94-461d-a3ca-dee4fb1a1637", ex);
            }
            return filePath;
        }

        /// <summary>
        /// Shortens the file name (not its folder or extension) so that the whole path has at most maxLength characters.
        /// </summary>
        internal static string TrimFileNameToLength(string fullPath, int maxLength)
        {
            try
            {
                int excess = fullPath.Length - maxLength;
                if (excess <= 0)
                    return fullPath;
                string name = Path.GetFileNameWithoutExtension(fullPath);
                name = name.Substring(0, Math.Max(1, name.Length - excess)).Trim();
                return Path.Combine(Path.GetDirectoryName(fullPath), name + Path.GetExtension(fullPath));
            }
            catch (Exception ex)
            {
                Logger.LogException("638f63d3-f99c-4910-a89b-89f217c1ed98", ex);
            }
            return fullPath;
        }

        internal static int GetFileVersion(string path)
        {
            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                return Convert.ToInt32(info.ProductVersion.Replace(".", string.Empty));
            }
            catch (Exception ex)
            {
                Logger.LogException("65e6a681-a07d-45a2-a321-3d4ec2eaba0b", ex);
            }
            return 0;
        }

        /// <summary>
        /// The version number as text: 5155 -> "5.1.5.5".
        /// </summary>
        internal static string GetVersionString(int version)
        {
            return string.Join(".", Array.ConvertAll(version.ToString(CultureInfo.InvariantCulture).ToCharArray(), c => c.ToString()));
        }

        #endregion

        #region File Types

        internal static bool IsValidWMPFile(string path)
        {
            return HasFileType(path, WMPFileTypes);
        }

        internal static bool IsValidIPodFile(string path)
        {
            return HasFileType(path, IPodFileTypes);
        }

        internal static bool IsVideoIPodFile(string path)
        {
            return HasFileType(path, IPodVideoFileTypes);
        }

        private static bool HasFileType(string path, string fileTypes)
        {
            string extension = Path.GetExtension(path ?? string.Empty).ToLower();
            return extension.Length > 1 && ("," + fileTypes + ",").Contains(",*" + extension + ",");
        }

        /// <summary>
        /// The iPod media files of the folder (and of its subfolders when asked), hidden and system files left out.
        /// </summary>
        internal static List<FileInfo> GetIPodMediaFiles(DirectoryInfo di, bool scanSubFolders)
        {
            List<FileInfo> files = new List<FileInfo>();
            try
            {
                foreach (FileInfo fi in di.GetFiles("*.*", scanSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    if (!SystemFile(fi) && IsValidIPodFile(fi.FullName))
                        files.Add(fi);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a56e6264-aca1-4d79-8a29-672f0d5b4650", ex);
            }
            return files;
        }

        #endregion

        #region Folders

        internal static void EnsureDirectoryExists(string path)
        {
            EnsureDirectoryExists(new DirectoryInfo(path));
        }

        internal static void EnsureDirectoryExists(DirectoryInfo di)
        {
            try
            {
                di.Refresh();
                di.EnsureDirectoryExists();
            }
            catch (Exception ex)
            {
                Logger.LogException("192bc3c6-620e-49aa-9fa6-b4180790e4ca", ex);
            }
        }

        internal static void DeleteDirectory(string path)
        {
            DeleteDirectory(path, true);
        }

        /// <summary>
        /// Deletes the folder; with its files and subfolders when recursive, or only when it is empty.
        /// </summary>
        internal static void DeleteDirectory(string path, bool recursive)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                    return;
                if (recursive)
                    new DirectoryInfo(path).DeleteDirectory();
                else
                    Directory.Delete(path, false);
            }
            catch (Exception ex)
            {
                Logger.LogException("ffda8a96-17fa-420b-8c88-a12188fad7ec", ex);
            }
        }

        /// <summary>
        /// Empties the folder: deletes it with all it holds and creates it again.
        /// </summary>
        internal static void ResetDirectory(string path)
        {
            DeleteDirectory(path, true);
            EnsureDirectoryExists(path);
        }

        internal static long GetDirectorySize(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    return new DirectoryInfo(path).GetSize();
            }
            catch (Exception ex)
            {
                Logger.LogException("d04b6e02-0e31-45da-a39a-d5a1e5aaf768", ex);
            }
            return 0;
        }

        /// <summary>
        /// True when the music files of the folder and its subfolders take at least minSize bytes.
        /// </summary>
        internal static bool FolderHasMusic(string path, long minSize)
        {
            try
            {
                long size = 0;
                foreach (FileInfo fi in new DirectoryInfo(path).GetFilesRecursive("*.*"))
                {
                    if (IsValidWMPFile(fi.FullName) && (size += fi.Length) >= minSize)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("d5cf9ac5-0505-4141-8afe-2bc9e6bf2866", ex);
            }
            return false;
        }

        /// <summary>
        /// Looks through the subfolders of path, breadth first, for the first one whose size lies within (minSize, maxSize] and that holds music.
        /// </summary>
        internal static bool FindFirstMusicDirectoryWithinSizeRange(string path, long minSize, long maxSize, out string foundPath)
        {
            foundPath = path;
            try
            {
                Queue<DirectoryInfo> folders = new Queue<DirectoryInfo>(new DirectoryInfo(path).GetDirectories());
                while (folders.Count > 0)
                {
                    DirectoryInfo di = folders.Dequeue();
                    long size;
                    if (di.SizeLargerThan(maxSize, out size))
                    {
                        foreach (DirectoryInfo sub in di.GetDirectories())
                            folders.Enqueue(sub);
                    }
                    else if (size > minSize && FolderHasMusic(di.FullName, minSize))
                    {
                        foundPath = di.FullName;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("2d77e929-f471-41e7-9c8c-976d4d7423bf", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns a path, in basePath, of a folder (or lock file) that does not exist yet.
        /// </summary>
        internal static string GetTempFolderPath(string basePath)
        {
            return GetTempFolders(basePath, 1, 8)[0];
        }

        /// <summary>
        /// Returns count paths in basePath, with random names of nameLength characters, that do not exist yet.
        /// </summary>
        internal static List<string> GetTempFolders(string basePath, int count, int nameLength)
        {
            List<string> folders = new List<string>();
            try
            {
                EnsureDirectoryExists(basePath);
                while (folders.Count < count)
                {
                    StringBuilder name = new StringBuilder(nameLength);
                    lock (pRandom)
                    {
                        while (name.Length < nameLength)
                            name.Append(TempNameChars[pRandom.Next(TempNameChars.Length)]);
                    }
                    string path = Path.Combine(basePath, name.ToString());
                    if (!folders.Contains(path) && !Directory.Exists(path) && !File.Exists(path))
                        folders.Add(path);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("11dc09ea-4476-466c-8360-dac10d701abe", ex);
            }
            return folders;
        }

        /// <summary>
        /// Hides the program's own folders (SYS, backups, logs, updates, ...) found in path.
        /// </summary>
        internal static void HideSystemFolders(string path)
        {
            try
            {
                foreach (string folder in SystemFolders)
                    new DirectoryInfo(Path.Combine(path, folder)).Hide(true);
            }
            catch (Exception ex)
            {
                Logger.LogException("6685e108-015c-4553-ab1b-91eb22175995", ex);
            }
        }

        /// <summary>
        /// True when the program files are there: the exe and its SYS files.
        /// </summary>
        internal static bool RequiredFilesInPlace(string binPath)
        {
            return File.Exists(Path.Combine(binPath, AppConstants.MusicManagerExe))
                && RequiredSettingsFilesInPlace(Path.Combine(binPath, FolderConstants.SysFolder));
        }

        /// <summary>
        /// True when the folder holds every SYS file: settings, labels, customization and ads databases.
        /// </summary>
        internal static bool RequiredSettingsFilesInPlace(string sysPath)
        {
            foreach (string file in SettingsFiles)
            {
                if (!File.Exists(Path.Combine(sysPath, file)))
                    return false;
            }
            return true;
        }

        internal static void OpenFolder(string path)
        {
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                Logger.LogException("b1c69ae5-c829-42bf-8f3c-2d41a816c844", ex);
            }
        }

        /// <summary>
        /// Shows the file selected in Explorer (elsewhere: opens its folder).
        /// </summary>
        internal static void LocateOnDisk(string path)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    Process.Start("explorer.exe", "/select,\"" + path + "\"");
                else
                    OpenFolder(Path.GetDirectoryName(path));
            }
            catch (Exception ex)
            {
                Logger.LogException("08909edf-36a9-474b-ac6f-1844e4df123d", ex);
            }
        }

        #endregion

        #region Sizes And Times As Text

        /// <summary>
        /// The size as text: 1536 -> "1.5 KB".
        /// </summary>
        internal static string GetFileSizeString(double bytes)
        {
            int unit = 0;
            while (Math.Abs(bytes) >= 1024 && unit < SizeUnits.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return bytes.ToString("0.##", CultureInfo.InvariantCulture) + " " + SizeUnits[unit];
        }

        /// <summary>
        /// Sharepod's size summary ("123456789" or "117.7 MB") in the program's own size text.
        /// </summary>
        internal static string FixSharepodSizeSummary(string sizeSummary)
        {
            try
            {
                string[] parts = (sizeSummary ?? string.Empty).Trim().Split(' ');
                double size;
                if (!double.TryParse(parts[0].Replace(",", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                    return sizeSummary;
                int unit = parts.Length > 1 ? Array.IndexOf(SizeUnits, parts[1].ToUpper()) : 0;
                return GetFileSizeString(size * Math.Pow(1024, Math.Max(unit, 0)));
            }
            catch (Exception ex)
            {
                Logger.LogException("5c6669af-e3d4-4804-a08f-41585a541e13", ex);
            }
            return sizeSummary;
        }

        /// <summary>
        /// Megabytes as text ("1.5 MB") in bytes.
        /// </summary>
        internal static double GetBytes(string input)
        {
            return Convert.ToDouble(input.ToLower().Replace("mb", string.Empty).Trim(), CultureInfo.InvariantCulture) * 1024 * 1024;
        }

        /// <summary>
        /// The track size chosen in the combo box, in bytes or megabytes; the default entry is chosen when none is.
        /// </summary>
        internal static double GetTrackSize(ComboBox cmb, bool bytes, int defaultIndex)
        {
            try
            {
                if (cmb.SelectedIndex < 0)
                {
                    SetSelectedIndex(cmb, defaultIndex, defaultIndex);
                    Logger.LogMessage(string.Empty, "9f8b7692-f5b0-4774-a7d8-306a5e4a4f75");
                }
                double size = GetBytes(cmb.SelectedItem.ToString());
                return bytes ? size : size / 1024 / 1024;
            }
            catch (Exception ex)
            {
                Logger.LogException("c365b8a0-fc8d-4a4a-8d39-0df46a82d959", ex);
            }
            double megabytes = defaultIndex == 5 ? 1 : 200;
            return bytes ? megabytes * 1024 * 1024 : megabytes;
        }

        /// <summary>
        /// The seconds as "hh:mm:ss".
        /// </summary>
        internal static string GetTimeStringFromSeconds(long seconds)
        {
            return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds % 3600 / 60, seconds % 60);
        }

        /// <summary>
        /// The seconds as "1 h 20 min 5 sec".
        /// </summary>
        internal static string GetLongTimeStringFromSeconds(long seconds)
        {
            List<string> parts = new List<string>();
            if (seconds >= 3600)
                parts.Add(seconds / 3600 + " h");
            if (seconds >= 60)
                parts.Add(seconds % 3600 / 60 + " min");
            if (seconds % 60 != 0 || parts.Count == 0)
                parts.Add(seconds % 60 + " sec");
            return string.Join(" ", parts.ToArray());
        }

        #endregion

        #region Text

        /// <summary>
        /// The number in front of a list item's text: "12. Station" -> "12".
        /// </summary>
        internal static string GetItemNumber(string text)
        {
            int length = 0;
            while (text != null && length < text.Length && char.IsDigit(text[length]))
                length++;
            return length == 0 ? string.Empty : text.Substring(0, length);
        }

        /// <summary>
        /// Doubles the ampersands, which menus would show as an underlined next letter.
        /// </summary>
        internal static string EscapeMenuItemSpecialChars(string text)
        {
            return (text ?? string.Empty).Replace("&", "&&");
        }

        /// <summary>
        /// The genre as a station sends it, trimmed and in title case.
        /// </summary>
        internal static string FormatGenre(string genre)
        {
            if (string.IsNullOrEmpty(genre) || genre.Trim().Length == 0)
                return string.Empty;
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(genre.Trim().ToLower());
        }

        /// <summary>
        /// The bit rate a station sends ("128" or "128,128"); 0 when there is none.
        /// </summary>
        internal static int ExtractBitRate(string bitRate)
        {
            int rate;
            return int.TryParse(GetItemNumber((bitRate ?? string.Empty).Trim()), out rate) ? rate : 0;
        }

        /// <summary>
        /// Cuts the text to about length characters, at the first word separator found within [length - before, length + after].
        /// </summary>
        internal static string TrimToFirstWordOccurenceWithinRange(string input, string separator, int length, int before, int after)
        {
            try
            {
                if (input.Length <= length)
                    return input;
                int start = Math.Max(0, length - before);
                int index = input.IndexOf(separator, start, Math.Min(input.Length, length + after) - start, StringComparison.Ordinal);
                return input.Substring(0, index > 0 ? index : length).Trim();
            }
            catch (Exception ex)
            {
                Logger.LogException("1c14bf89-33ae-468e-82de-a675e29a2f1f", ex);
            }
            return input;
        }

        /// <summary>
        /// Asks the stream at the url for the station's name (its icy-name header); empty when it does not answer.
        /// </summary>
        internal static string StationNameFromURL(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Headers.Add("Icy-MetaData", "1");
                request.Timeout = 10000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.GetResponseHeader(AuthorizationHelper.GetLabel(260)).Trim();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("11c4c1ec-661a-47d0-929d-553925710766", ex);
            }
            return string.Empty;
        }

        #endregion

        #region Name Validation

        /// <summary>
        /// A new name of a track file: not empty, no character a file name cannot have. Says why when it is not valid.
        /// </summary>
        internal static bool ValidateNewTrackName(string name)
        {
            if (!ValidateNewName(name))
                return false;
            if (name.IndexOfAny(IllegalNameChars) < 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                return true;
            CustomMessageBox.Show(AuthorizationHelper.GetMessage(IllegalCharactersMessage, "\\ / : * ? \" < > |"),
                AuthorizationHelper.GetLabel(InvalidNameLabel), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }

        internal static bool ValidateNewIPodTrackName(string name)
        {
            return ValidateNewName(name);
        }

        internal static bool ValidateNewPlaylistName(string name)
        {
            return ValidateNewName(name);
        }

        private static bool ValidateNewName(string name)
        {
            if (!string.IsNullOrEmpty(name) && name.Trim().Length > 0)
                return true;
            CustomMessageBox.Show(AuthorizationHelper.GetLabel(NoNameLabel), AuthorizationHelper.GetLabel(InvalidNameLabel),
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }

        #endregion

        #region Controls And Forms

        /// <summary>
        /// Every control within the parent, at any depth.
        /// </summary>
        internal static List<Control> GetControls(Control parent)
        {
            List<Control> controls = new List<Control>();
            foreach (Control child in parent.Controls)
            {
                controls.Add(child);
                controls.AddRange(GetControls(child));
            }
            return controls;
        }

        /// <summary>
        /// An id made of the names of the control and of its parents: "MusicManager.tabRip.ctrl".
        /// </summary>
        internal static string GetControlId(Control ctrl)
        {
            string id = ctrl.Name;
            for (Control parent = ctrl.Parent; parent != null; parent = parent.Parent)
                id = parent.Name + "." + id;
            return id;
        }

        /// <summary>
        /// Selects the item at index, or at defaultIndex when index is out of range.
        /// </summary>
        internal static void SetSelectedIndex(ComboBox cmb, int index, int defaultIndex)
        {
            try
            {
                if (index >= 0 && index < cmb.Items.Count)
                    cmb.SelectedIndex = index;
                else if (defaultIndex >= 0 && defaultIndex < cmb.Items.Count)
                    cmb.SelectedIndex = defaultIndex;
            }
            catch (Exception ex)
            {
                Logger.LogException("b3045272-ab0e-489f-bd93-b7fa66750ef8", ex);
            }
        }

        internal static bool IsFormOpened(Type formType)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.GetType() == formType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The last opened form that is visible (the main window when none is).
        /// </summary>
        internal static Form GetTopVisibleForm()
        {
            for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
            {
                if (Application.OpenForms[i].Visible)
                    return Application.OpenForms[i];
            }
            return Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
        }

        internal static IntPtr WindowFromPoint(Point point)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix) //No user32 under Mono: the program's own top-level window there, as Mono knows its forms
                {
                    for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                    {
                        if (Application.OpenForms[i].Visible && Application.OpenForms[i].Bounds.Contains(point))
                            return Application.OpenForms[i].Handle;
                    }
                    return IntPtr.Zero;
                }
                return WinAPI.WindowFromPoint(point);
            }
            catch (Exception ex)
            {
                Logger.LogException("344d34d4-2466-416d-a53a-0b7c980d7c38", ex);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The image drawn at the given size.
        /// </summary>
        internal static Image ResizeImage(Image image, Size size)
        {
            Bitmap bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
            }
            return bitmap;
        }

        internal static void DisplayInstallationCorruptedMessage()
        {
            MessageBox.Show(MessageConstants.InstallationCorruptedMessage, "Installation Corrupted", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion

        #region Web

        /// <summary>
        /// True when a network is available; otherwise says so when asked.
        /// </summary>
        internal static bool ConnectedToInternet(bool showMessage)
        {
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                    return true;
                if (showMessage)
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(NoInternetLabel), AuthorizationHelper.GetLabel(NoInternetTitleLabel),
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            catch (Exception ex)
            {
                Logger.LogException("3d21fea1-dd77-4a28-97a3-8ce3843bcbf0", ex);
            }
            return false;
        }

        internal static string GetHostIP()
        {
            try
            {
                foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        return address.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("38e3f7fd-badc-41cc-b2dd-95a718d8b9ce", ex);
            }
            return string.Empty;
        }

        internal static void OpenHomePage()
        {
            OpenFolder(HomePageUrl);
        }

        internal static void OpenPurchasePage(string data)
        {
            OpenFolder(PurchasePageUrl + Uri.EscapeDataString(data));
        }

        internal static void OpenWMPDownloadPage()
        {
            OpenFolder(WMPDownloadPageUrl);
        }

        #endregion

        #region OS And Windows Media Player

        internal static string GetOSInfo()
        {
            return OSInfo.pOSVersion + " (" + Environment.OSVersion.VersionString + ")";
        }

        /// <summary>
        /// Windows Vista or newer; elsewhere (Mono) the newest branch the code has.
        /// </summary>
        internal static bool RunningVistaOrHigher()
        {
            return Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major >= 6;
        }

        /// <summary>
        /// Windows 7 or newer; elsewhere (Mono) the newest branch the code has.
        /// </summary>
        internal static bool RunningWindows7OrHigher()
        {
            return Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version >= new Version(6, 1);
        }

        /// <summary>
        /// Windows Media Player 11 or newer is installed; elsewhere: the stand-in player library is there.
        /// </summary>
        internal static bool WMP11Installed()
        {
            try
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return WMPStandInPresent();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryConstants.WMPInstallRegistryPath, false))
                {
                    string version = key == null ? null : Convert.ToString(key.GetValue("Version"));
                    return !string.IsNullOrEmpty(version) && Convert.ToInt32(version.Split(',', '.')[0]) >= 11;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a221f615-c395-4b8b-b5dd-6c3c65fab1d8", ex);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool WMPStandInPresent()
        {
            return typeof(AxWMPLib.AxWindowsMediaPlayer).Assembly != null;
        }

        /// <summary>
        /// Windows Media Player 11 can be installed on Windows XP only (Vista and newer ship with it).
        /// </summary>
        internal static bool CanInstallWMP()
        {
            return OSInfo.pOSVersion == OSVersion.Windows_XP || OSInfo.pOSVersion == OSVersion.Windows_XP_64;
        }

        /// <summary>
        /// True when this is the installed copy (the install path the setup wrote in the registry).
        /// </summary>
        internal static bool RunningInstalledVersion()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryConstants.RegistryPath, false))
                {
                    string installPath = key == null ? null : key.GetValue(RegistryConstants.RegInstallPath) as string;
                    return !string.IsNullOrEmpty(installPath) && string.Equals(Path.GetFullPath(installPath).TrimEnd(Path.DirectorySeparatorChar),
                        Paths.ProgramFilesMusicManager.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("8f9d0f44-0460-411d-bd37-7390c58959c5", ex);
            }
            return false;
        }

        internal static bool ShellExtensionInstalled()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(InstallAction.ShellExtensionKeyPath, false))
                {
                    return key != null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("dbade385-bdd1-4c20-8a0a-01e1a6f455d4", ex);
            }
            return false;
        }

        /// <summary>
        /// The file name of the Explorer extension of the given version and platform (old versions are deleted on start).
        /// </summary>
        internal static string GetExtensionName(uint version, WinAPI.Platform platform)
        {
            return "MMShellExt" + version + (platform == WinAPI.Platform.X86 ? string.Empty : platform.ToString()) + ".dll";
        }

        /// <summary>
        /// The installer of the virtual audio cable (in the program's BIN folder) for this processor.
        /// </summary>
        internal static string GetVACInstallerFileName()
        {
            return Path.Combine(FolderConstants.VACFolder, Environment.Is64BitOperatingSystem ? "vacinst64.exe" : "vacinst.exe");
        }

        internal static DateTime? GetLastSystemBootTime()
        {
            try
            {
                if (File.Exists("/proc/uptime"))
                    return DateTime.Now.AddSeconds(-double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture));
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT LastBootUpTime FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject os in searcher.Get())
                        return ManagementDateTimeConverter.ToDateTime(os["LastBootUpTime"].ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("bae44fcd-7267-46d1-b0ca-77b4b212ac73", ex);
            }
            return null;
        }

        #endregion

        #region Processes

        internal static bool iTunesIsRunning()
        {
            return Process.GetProcessesByName(ITunesProcessName).Length > 0;
        }

        /// <summary>
        /// Asks iTunes to close; ends it when it has not closed within 5 seconds.
        /// </summary>
        internal static void CloseITunes()
        {
            foreach (Process process in Process.GetProcessesByName(ITunesProcessName))
            {
                try
                {
                    if (!process.CloseMainWindow() || !process.WaitForExit(5000))
                        process.Kill();
                }
                catch (Exception ex)
                {
                    Logger.LogException("9690910e-1c0a-49df-a298-a8b307ccb5d5", ex);
                }
            }
        }

        /// <summary>
        /// The flag through which the running instance tells a second one that it has handled its message.
        /// </summary>
        internal static bool GetProcessMessengerRegStatus()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryConstants.RegistryPath, false))
                {
                    return key != null && Convert.ToBoolean(key.GetValue(KeyConstants.ProcessMessengerRegKey, false));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("5b77e564-7111-45c8-834f-65ade30361c1", ex);
            }
            return false;
        }

        internal static void SetProcessMessengerRegStatus(bool status)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryConstants.RegistryPath))
                {
                    key.SetValue(KeyConstants.ProcessMessengerRegKey, status.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("46cf5aa5-f3fb-4f6b-9eb8-edf25b612776", ex);
            }
        }

        #endregion

        #region Disks

        /// <summary>
        /// The removable disks that are ready.
        /// </summary>
        internal static List<DiskInfo> FindUSBDrives()
        {
            List<DiskInfo> disks = new List<DiskInfo>();
            try
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType == DriveType.Removable && drive.IsReady)
                        disks.Add(new DiskInfo { Name = drive.Name, VolumeName = drive.VolumeLabel, FreeSpace = drive.AvailableFreeSpace });
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("6c3c3a1e-f7e7-4d38-99d8-fa7811d6785e", ex);
            }
            return disks;
        }

        /// <summary>
        /// The folder Music Manager is set up in on the disk: "X:\IxlaNex Music Manager".
        /// </summary>
        internal static string GetMusicManagerSetupPathOnDisk(DriveInfo disk)
        {
            return Path.Combine(disk.RootDirectory.FullName, AppConstants.FullAppName);
        }

        internal static bool MusicManagerSetUpOnDisk(DriveInfo disk)
        {
            return File.Exists(Path.Combine(Path.Combine(GetMusicManagerSetupPathOnDisk(disk), FolderConstants.BinFolder), AppConstants.MusicManagerExe));
        }

        internal static bool RunningMusicManagerFromDisk(DriveInfo disk)
        {
            return RunningMusicManagerFromDisk(disk.RootDirectory.FullName);
        }

        /// <summary>
        /// True when this program runs from the copy set up on the disk with the given root.
        /// </summary>
        internal static bool RunningMusicManagerFromDisk(string diskRoot)
        {
            try
            {
                return !string.IsNullOrEmpty(diskRoot) && Paths.ProgramFilesBin.StartsWith(
                    Path.Combine(diskRoot, AppConstants.FullAppName), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Logger.LogException("4e847b9c-622f-44af-a544-1d9f4edd3633", ex);
            }
            return false;
        }

        /// <summary>
        /// Writes, at the root of the disk, the batch file that starts the Music Manager set up there, whatever letter the disk gets.
        /// </summary>
        internal static void CreateLaunchMMBatchFile(DriveInfo disk)
        {
            try
            {
                File.WriteAllText(Path.Combine(disk.RootDirectory.FullName, LaunchMMBatchFileName),
                    "@echo off\r\nstart \"\" \"%~d0\\" + AppConstants.FullAppName + "\\" + FolderConstants.BinFolder + "\\" + AppConstants.MusicManagerExe + "\"\r\n");
            }
            catch (Exception ex)
            {
                Logger.LogException("4f5d3e89-c34e-4f0b-afa6-684a4492f557", ex);
            }
        }

        #endregion
    }
}
