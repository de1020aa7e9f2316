using System;
using System.IO;
using Microsoft.Win32;
using MusicManager.Extensions.System;

namespace MusicManager.Classes
{
    /// <summary>
    /// Install-time actions that the program also runs itself: the Explorer integration
    /// ("Music Manager" entry of the context menu of a folder, which opens the folder's music in Music Manager).
    /// The entry is a static shell verb of the current user, so no administrator rights are needed.
    /// </summary>
    internal static class InstallAction
    {
        #region Constants

        /// <summary>
        /// The registry key (under HKEY_CURRENT_USER) of the Explorer integration entry of a folder.
        /// </summary>
        internal const string ShellExtensionKeyPath = @"Software\Classes\Directory\shell\IxlaNexMusicManager";

        /// <summary>
        /// The command of the entry (a default value of this sub key).
        /// </summary>
        private const string CommandSubKey = "command";

        /// <summary>
        /// The value that names the Music Manager folder the entry was registered from.
        /// </summary>
        private const string BinPathValueName = "BinPath";

        /// <summary>
        /// The file name of the program the entry starts.
        /// </summary>
        private const string ExecutableFileName = "MusicManager.exe";

        #endregion

        #region Methods

        /// <summary>
        /// Adds the "Music Manager" entry to the context menu of the folders in Explorer;
        /// the entry starts the Music Manager of the given folder with the clicked folder.
        /// </summary>
        /// <param name="binPath">The folder that holds MusicManager.exe.</param>
        internal static void RegisterShellExtension(String binPath)
        {
            // Every failure is logged and swallowed, so a registry error never stops the caller.
            try
            {
                String exePath = Path.Combine(binPath, ExecutableFileName);

                // CreateSubKey also opens an existing key, so registering again overwrites the
                // values of any earlier registration, including another copy's BinPath.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ShellExtensionKeyPath))
                {
                    key.SetValue(String.Empty, GetOpenMusicText());
                    key.SetValue("Icon", exePath.PutQuotesAround());
                    // UnRegisterShellExtension compares against this value, so only the copy that
                    // registered the entry removes it.
                    key.SetValue(BinPathValueName, binPath);

                    using (RegistryKey command = key.CreateSubKey(CommandSubKey))
                    {
                        // Explorer puts the clicked folder in place of %1. Quoting both parts
                        // keeps paths with spaces whole, e.g. "C:\Program
                        // Files\MM\MusicManager.exe" "D:\My Music".
                        command.SetValue(String.Empty, exePath.PutQuotesAround() + " " + "%1".PutQuotesAround());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("83dfd975-29c1-40e4-97c3-0e5908dbb2e5", ex);
            }
        }

        /// <summary>
        /// Removes the "Music Manager" entry of the folders' context menu if the
        /// Music Manager of the given folder registered it (another copy's entry stays).
        /// </summary>
        /// <param name="binPath">The folder that holds MusicManager.exe.</param>
        internal static void UnRegisterShellExtension(String binPath)
        {
            try
            {
                String registeredBinPath = null;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ShellExtensionKeyPath, false))
                {
                    if (key == null)
                    {
                        return;
                    }
                    // A missing BinPath reads as empty, and any copy removes such an entry.
                    registeredBinPath = key.GetValue(BinPathValueName, String.Empty) as String;
                }

                // Full paths without a trailing separator are compared ignoring case, so "C:\MM\"
                // and "c:\mm" match.
                if (!String.IsNullOrEmpty(registeredBinPath) &&
                    !String.Equals(Path.GetFullPath(registeredBinPath).TrimEnd(Path.DirectorySeparatorChar),
                                   Path.GetFullPath(binPath).TrimEnd(Path.DirectorySeparatorChar),
                                   StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                RemoveShellExtensionFromRegistry();
            }
            catch (Exception ex)
            {
                Logger.LogException("502258c3-5276-4c7d-b5fe-f3ee2c9d843b", ex);
            }
        }

        /// <summary>
        /// Removes whatever is left of the "Music Manager" entry of the folders' context menu.
        /// </summary>
        internal static void RemoveShellExtensionFromRegistry()
        {
            try
            {
                // Checks for the key first so an absent entry returns quietly instead of making
                // DeleteSubKeyTree throw. The key is closed again before the delete.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ShellExtensionKeyPath, false))
                {
                    if (key == null)
                    {
                        return;
                    }
                }
                Registry.CurrentUser.DeleteSubKeyTree(ShellExtensionKeyPath);
            }
            catch (Exception ex)
            {
                Logger.LogException("71c08e3d-a795-49aa-b02f-60ae227f89e3", ex);
            }
        }

        /// <summary>
        /// The text of the entry: "Open with Music Manager" as the labels DB says it.
        /// </summary>
        private static String GetOpenMusicText()
        {
            try
            {
                return BackgroundWorkers.AuthorizationHelper.GetLabel(291) + " Music Manager";
            }
            catch (Exception ex)
            {
                // If the label lookup throws, the entry still gets the plain name.
                Logger.LogException("705cf7d2-d9ff-4f19-b07f-fcc852d2aea3", ex);
            }
            return "Music Manager";
        }

        #endregion
    }
}
