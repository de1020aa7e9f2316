/*
 * Builds the program's absolute folder paths once, when the static class is first used, from the
 * relative names in FolderConstants. One group sits under the user's local application data
 * folder; the other sits beside the running executable or one level above it. Static initializers
 * run in declaration order, so each field may only read fields declared above it.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace MusicManager.Classes
{
	static class Paths
	{
		#region Constants
		/// <summary>
		/// Also serves as the first part of AppDataFolder, which gives IxlaNex\Music Manager under
		/// local application data.
		/// </summary>
		internal const string TempFolder = "IxlaNex";
        internal static readonly string AppDataFolder = Path.Combine(TempFolder, "Music Manager");
        internal static readonly string DefaultMusicPath = Path.Combine("Music Manager", FolderConstants.MusicFolder);
        internal static readonly string FilteredContentPath = Path.Combine("Music Manager", FolderConstants.FilteredContentFolder);
        internal static readonly string DefaultSoundRecorderPath = Path.Combine("Music Manager", FolderConstants.SoundRecorderFolder);
        #endregion

		#region %APPDATA% specific paths

		internal static readonly string AppData = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDataFolder);

		internal static readonly string AppDataSys = Path.Combine(AppData, FolderConstants.SysFolder);
		internal static readonly string AppDataSysBackup = Path.Combine(AppData, FolderConstants.SysBackupFolder);
		internal static readonly string AppDataSkins = Path.Combine(AppData, FolderConstants.SkinsFolder);
		internal static readonly string AppDataCustomImages = Path.Combine(AppData, FolderConstants.CustomImagesFolder);
		internal static readonly string AppDataIPodBackups = Path.Combine(AppData, FolderConstants.IPodBackupsFolder);
		internal static readonly string AppDataLogs = Path.Combine(AppData, FolderConstants.LogsFolder);
		#endregion


		#region Program Specific Paths
		/// <summary>
		/// This is the directory that holds the running executable; the Program Files paths below
		/// are derived from it.
		/// </summary>
		internal static readonly string ProgramFilesBin = Path.GetDirectoryName(Application.ExecutablePath);

		/// <summary>
		/// This is the parent of the executable's folder. If the executable sat in a drive root,
		/// Parent would be null and the type initializer would throw.
		/// </summary>
		internal static readonly string ProgramFilesMusicManager = new DirectoryInfo(ProgramFilesBin).Parent.FullName;

		internal static readonly string ProgramFilesUpdate = Path.Combine(ProgramFilesBin, FolderConstants.UpdateFolder);

		internal static readonly string ProgramFilesIncludedSkins = Path.Combine(ProgramFilesBin, FolderConstants.IncludedSkinsFolder);

		internal static readonly string ProgramFilesSys = Path.Combine(ProgramFilesBin, FolderConstants.SysFolder);

		/// <summary>
		/// Custom images and skins resolve one level above the executable's folder, while Update,
		/// IncludedSkins and Sys sit beside it.
		/// </summary>
		internal static readonly string ProgramFilesCustomImages = Path.Combine(ProgramFilesMusicManager, FolderConstants.CustomImagesFolder);

		internal static readonly string ProgramFilesSkins = Path.Combine(ProgramFilesMusicManager, FolderConstants.SkinsFolder);
		#endregion
	}
}
