namespace MusicManager.Classes
{
	/// <summary>
	/// Display strings only; callers choose entries by index, so the order matters.
	/// </summary>
	class StringConstants
	{
		//the minimum sizes a saved track may have; index 5 (1.0 MB) is the default
		internal static readonly string[] MinTrackSizes = { "0.5 MB", "0.6 MB", "0.7 MB", "0.8 MB", "0.9 MB", "1.0 MB", "1.5 MB", "2.0 MB", "2.5 MB", "3.0 MB" };
	}
}
