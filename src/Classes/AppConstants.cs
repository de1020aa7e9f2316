/*
 * Holds fixed application name strings; the executable and full names are composed from the others
 * at compile time.
 */
namespace MusicManager.Classes
{
    internal class AppConstants
    {
        internal const string CompanyName = "IxlaNex";
        internal const string AppName = "MusicManager";
        internal const string MusicManagerExe = AppName + ".exe";
        internal const string ProductName = "Music Manager";
        internal const string FullAppName = CompanyName + " " + ProductName;
    }
}
