/*
 * Shared colour and window size defaults, static readonly because Color and Size cannot be const.
 */
using System.Drawing;

namespace MusicManager.Classes
{
	class ComplexConstants
	{
		internal static readonly Color DefaultBackColor = Color.FromArgb(240, 241, 245);
		internal static readonly Size DefaultMMSize = new Size(1000, 720);
		internal static readonly Size MinimumMMSize = new Size(800, 600);
	}
}
