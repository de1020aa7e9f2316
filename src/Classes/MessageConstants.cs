/*
 * Holds the English texts of the start-up dialogs as compile-time constants, each split into
 * paragraphs by a blank line (\r\n\r\n), so they can be shown without any lookup.
 */
namespace MusicManager.Classes
{
	//messages shown before (or without) the labels database
	class MessageConstants
	{
		internal const string MMAlreadyRunningMessage = "Music Manager is already running, but it does not respond.\r\n\r\nDo you want to close it and start Music Manager again?";
		/// <summary>
		/// Shares its first paragraph with InstallationCorruptedMessage but asks a yes/no question,
		/// while that one only tells the user to install again.
		/// </summary>
		internal const string StartAutoRepairMessage = "Some of the files Music Manager needs are missing or damaged.\r\n\r\nDo you want to repair Music Manager now?";
		internal const string InstallationCorruptedMessage = "Some of the files Music Manager needs are missing or damaged.\r\n\r\nPlease install Music Manager again.";
		internal const string WMPRequiredMsg2 = "Music Manager needs Windows Media Player 11 or newer, which is not installed.\r\n\r\nDo you want to install it now?\r\n(No opens its download page.)";
		internal const string WMPRequiredMsg3 = "Music Manager needs Windows Media Player 11 or newer, which is not installed.\r\n\r\nIts download page will open now.";
	}
}
