/*
 * Holds registry subkey paths and value names as constants. The paths carry no hive, so whichever
 * registry root they are opened under decides where they resolve.
 */
namespace MusicManager.Classes
{
	class RegistryConstants
	{
		/// <summary>
		/// Ends with a backslash, so an application's subkey name can be appended directly.
		/// </summary>
		internal const string RegistryInstalledAppsPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
		internal const string WMPInstallRegistryPath = @"Software\Microsoft\Active Setup\Installed Components\{6BF52A52-394A-11d3-B153-00C04F79FAA6}";

		internal const string RootRegistryPath = @"Software\IxlaNex";
		internal const string RegistryPath = @"Software\IxlaNex\MusicManager";

		internal const string RegInstallPath = "InstallPath";

		//VAC
		internal const string VacPlaybackDeviceModuleNameKey = "VPD";
		internal const string VacCaptureDeviceModuleNameKey = "VCD";
	}
}
