using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.FileIO;

namespace MusicManager.Extensions.System.IO
{
    internal static class ExtFileInfo
    {
        /// <summary>
        /// Deletes the file, read-only or not.
        /// </summary>
        internal static void DeleteFile(this FileInfo fi)
        {
            fi.DeleteFile(false);
        }

        /// <summary>
        /// Deletes the file, read-only or not; failures are thrown when asked, logged otherwise.
        /// </summary>
        internal static void DeleteFile(this FileInfo fi, bool throwException)
        {
            try
            {
                fi.Refresh();
                if (!fi.Exists)
                    return;
                fi.Attributes = FileAttributes.Normal;
                fi.Delete();
            }
            catch (Exception ex)
            {
                if (throwException)
                    throw;
                Logger.LogException("917a0941-5378-4d01-9e2b-3f125ace1714", ex);
            }
        }

        /// <summary>
        /// Sends the file to the recycle bin (elsewhere than on Windows: to the desktop's trash folder).
        /// </summary>
        internal static void DeleteFileToRecycleBin(this FileInfo fi)
        {
            try
            {
                fi.Refresh();
                if (!fi.Exists)
                    return;
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    SendToRecycleBin(fi.FullName);
                else
                    MoveToTrash(fi);
            }
            catch (Exception ex)
            {
                Logger.LogException("2bdf7584-f29e-404c-b7d9-c742307dd392", ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SendToRecycleBin(string path)
        {
            FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }

        /// <summary>
        /// Moves the file to the freedesktop.org trash (~/.local/share/Trash), with the .trashinfo that lets it be restored.
        /// </summary>
        private static void MoveToTrash(FileInfo fi)
        {
            string trash = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Trash");
            string files = Directory.CreateDirectory(Path.Combine(trash, "files")).FullName;
            string info = Directory.CreateDirectory(Path.Combine(trash, "info")).FullName;
            string name = fi.Name;
            for (int i = 1; File.Exists(Path.Combine(files, name)) || File.Exists(Path.Combine(info, name + ".trashinfo")); i++)
                name = Path.GetFileNameWithoutExtension(fi.Name) + "." + i + fi.Extension;
            File.WriteAllText(Path.Combine(info, name + ".trashinfo"), "[Trash Info]\nPath=" + Uri.EscapeUriString(fi.FullName)
                + "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\n");
            fi.MoveTo(Path.Combine(files, name));
        }

        /// <summary>
        /// True when the file can be opened for reading and writing by nobody else (no other program holds it).
        /// </summary>
        internal static bool CanAccess(this FileInfo fi)
        {
            try
            {
                using (new FileStream(fi.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Hides the file from view in Windows Explorer or Command Prompt.
        /// </summary>
        /// <param name="fi">The FileInfo to hide.</param>
        /// <param name="hide">True to hide, false to unhide.</param>
        internal static void Hide(this FileInfo fi, bool hide)
        {
            try
            {
                fi.Refresh();
                if (!fi.Exists)
                    return;
                const FileAttributes hidden = FileAttributes.Hidden | FileAttributes.System;
                fi.Attributes = hide ? fi.Attributes | hidden : fi.Attributes & ~hidden;
            }
            catch (Exception ex)
            {
                Logger.LogException("746fca2e-8928-470c-b37c-e87768b4ac9c", ex);
            }
        }
    }
}
