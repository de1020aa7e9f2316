/*
 * Holds one shared constant, the '<' character used to separate items.
 */
namespace MusicManager.Classes
{
	class CharConstants
	{
		internal const char ItemSeparator = '<';
	}
}
