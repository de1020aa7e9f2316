/*
 * Bare folder names with no drive or parent; Paths combines them with the local application data
 * folder, the executable's folder or its parent to form full paths.
 */
namespace MusicManager.Classes
{
	class FolderConstants
	{
		#region User Folders
		internal const string SysFolder = "SYS";
		internal const string SysBackupFolder = "SYSBKP";
		internal const string BinFolder = "BIN";
		internal const string UpdateFolder = "UPDATE";
		internal const string CustomImagesFolder = "CustomImages";
		internal const string IPodBackupsFolder = "IPodBackups";
		internal const string SkinsFolder = "Skins";
		internal const string IncludedSkinsFolder = "IncludedSkins";
		internal const string LogsFolder = "Logs";
		#endregion

		#region Program Files Folders
		internal const string VACFolder = "MHDA";
		internal const string SampleMusicFolder = "Sample Music";
		#endregion

		#region Dependancies Folders
		internal const string MFCFolder = "Microsoft.VC80.MFC";
		internal const string CRTFolder = "Microsoft.VC80.CRT";
		#endregion


		#region v5.1.4 Folders
		/// <summary>
		/// Paths joins these three under a "Music Manager" folder, e.g. Music Manager\Music, and
		/// applies no base directory to them.
		/// </summary>
		internal const string MusicFolder = "Music";
		internal const string FilteredContentFolder = "Filtered Content";
		internal const string SoundRecorderFolder = "Sound Recorder";
		#endregion
	}
}
