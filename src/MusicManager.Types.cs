/*
 * Declares the nested types and the static state shared across the MusicManager form's partial
 * class: a ripper settings struct, status enums, delegate signatures and process-wide paths, flags
 * and helper objects. Because the fields are static, one copy serves every form instance, and the
 * helper objects are built by field initializers when the type is first initialized.
 */
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.ComponentModel;
namespace MusicManager
{
	internal partial class MusicManager: global::MusicManager.Forms.ExForm
	{
		/// <summary>
		/// As a struct it is copied by value, and unset fields default to zero and false.
		/// </summary>
		internal struct RipperSettings
		{
			internal int MinTrackSize;
			internal bool SmartReplace;
		}
		/// <summary>
		/// Its parameters match the BackgroundWorker RunWorkerCompleted event, so a completion
		/// handler can be wrapped in this delegate.
		/// </summary>
		private delegate void DropHandler_RunWorkerCompletedHandler(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e);
		private delegate void LV_FileDropToExplorerHandler(System.Windows.Forms.DataObject dropData, string destinationFolder);
		private enum ProgressBarState
		{
			Hidden,
			Shown
		}
		internal enum RadioSearchType
		{
			Classic,
			New,
			EnforceClassic,
			EnforceNew
		}
		internal enum SkinType
		{
			Custom,
			Classic
		}
		internal delegate void InsertNewIPodPlaylistDelegate(string playlist);
		/// <summary>
		/// Its parameters match the BackgroundWorker ProgressChanged event.
		/// </summary>
		private delegate void TrackCopier_ProgressChangedHandler(object sender, System.ComponentModel.ProgressChangedEventArgs e);
		private delegate void TrackCopier_RunWorkerCompletedHandler(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e);
		internal delegate void OnCalibrationPart1CompletedHanlder(object sender, global::MusicManager.Classes.ColorCalibrationHelper calibrator);
		internal delegate void OnCalibrationPart2CompletedHanlder(object sender, global::MusicManager.Classes.ColorCalibrationHelper calibrator);
		/// <summary>
		/// These paths start as empty strings; Path.Combine with an empty first part returns the
		/// second part unchanged.
		/// </summary>
		internal static string TempPath = string.Empty;
		internal static string TempRipperPath = string.Empty;
		internal static string TempPlayerPath = string.Empty;
		internal static string TempUpdatePath = string.Empty;
		internal static string TempRipCDPath = string.Empty;
		internal static string TempBurnPath = string.Empty;
		internal static string ClassName = "MusicManager";
		/// <summary>
		/// Computed once during type initialization, so later changes to ProgramFilesBin do not
		/// change this value.
		/// </summary>
		internal static string HelpFilePath = System.IO.Path.Combine(global::MusicManager.Classes.Paths.ProgramFilesBin, "Help.chm");
		private static string UpdatorArguments = string.Empty;
		internal static bool SaveFilteredFiles = false;
		internal static bool AdFreeEnabled = false;
		internal static bool ThumbDownEnabled = false;
		internal static bool CanDeleteTempFolder = true;
		internal static RadioSearchType SearchType = RadioSearchType.Classic;
		/// <summary>
		/// If any of these constructors throws, the type fails to initialize and every later access
		/// to it throws TypeInitializationException.
		/// </summary>
		internal static global::MusicManager.Classes.MemoryManager MemManager = new global::MusicManager.Classes.MemoryManager();
		internal static global::MusicManager.Classes.AdsDatabase AdsDB = new global::MusicManager.Classes.AdsDatabase();
		internal static global::MusicManager.Classes.CustomizationHelper CustHelper = new global::MusicManager.Classes.CustomizationHelper();
		internal static global::MusicManager.Classes.SettingsDatabase Settings = new global::MusicManager.Classes.SettingsDatabase();
		internal static global::MusicManager.Classes.ColorCalibrationHelper Calibrator = new global::MusicManager.Classes.ColorCalibrationHelper();
		internal static global::MusicManager.Classes.WMPConfig WMPConfigurator = new global::MusicManager.Classes.WMPConfig();
		internal static global::MusicManager.Classes.ShoutcastSearcher ShoutcastSearcher = new global::MusicManager.Classes.ShoutcastSearcher();
		internal static DMSoft.SkinCrafter Skin = new DMSoft.SkinCrafter();
		/// <summary>
		/// Stays zero until code assigns it.
		/// </summary>
		internal static int MainThreadId = 0;
		/// <summary>
		/// Defaults to Classic until changed.
		/// </summary>
		internal static SkinType SType = SkinType.Classic;
	}
}
