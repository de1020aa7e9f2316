/*
 * Paints glossy pill shapes, a rectangle with round ends, in GDI+. DrawAquaPill derives five
 * colours from one base colour with ColorHelper mixes and paints two gradient layers: a full-size
 * base and a white-topped glow inset by 3 pixels on each side. DrawAquaPillSingleLayer paints a
 * single gradient of progressively lighter shades. Both hand their brush to FillPill, which picks
 * the shape by comparing width with height.
 */
namespace IxlaNex.Controls {
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using MusicManager.Classes;

    /// <summary>
    /// Mac user interface drawing helper.
    /// </summary>
    public sealed class DrawMACStyleHelper {
        /// <summary>
        /// Private so the class, which holds only static members, cannot be instantiated.
        /// </summary>
        private DrawMACStyleHelper() {
        }

        /// <summary>
        /// Draws aqua pill.
        /// </summary>
		/// <param name="orientation">Fade direction</param>
		public static void DrawAquaPill(Graphics g, RectangleF drawRectF, Color drawColor, Orientation orientation) {
			// Horizontal orientation runs the gradient top to bottom across the pill's height,
			// Vertical runs it left to right across its width.
			Color fillCol1, fillCol2, fillCol3, fillCol4, fillCol5;
			LinearGradientBrush fillBrush;
			ColorBlend blnd = new ColorBlend();

			/* Draw fill layer */
			//Alpha blend between SoftLight mixed colors.
			//Colors: (Transparent)White, 1/3, 2/3, 3/3, 6/6 White
			fillCol1 = ColorHelper.OpacityMix(Color.White, 
				ColorHelper.SoftLightMix(drawColor, Color.Black, 100),
				40);

			fillCol2 = ColorHelper.OpacityMix(Color.White,
				ColorHelper.SoftLightMix(drawColor, ColorHelper.CreateColorFromRGB(64, 64, 64), 100),
				20);
			fillCol3 = ColorHelper.SoftLightMix(drawColor, ColorHelper.CreateColorFromRGB(128, 128, 128), 100);
			fillCol4 = ColorHelper.SoftLightMix(drawColor, ColorHelper.CreateColorFromRGB(192, 192, 192), 100);
			fillCol5 = ColorHelper.OverlayMix(ColorHelper.SoftLightMix(drawColor, Color.White, 100),
				Color.White, 75);

			// InterpolationColors, set below, replaces the two end colours given to the brush
			// constructor with these five stops at quarter steps.
			blnd.Colors = new Color[] { fillCol1, fillCol2, fillCol3, fillCol4, fillCol5 };
			blnd.Positions = new float[] { 0.0f, 0.25f, 0.5f, 0.75f, 1.0f };

			// The brush line starts one pixel before and ends one pixel after the rectangle, and
			// the integer casts truncate the float edges: Top 10.6 with Height 20.4 gives a line
			// from y 9 to y 31.
			if(orientation == Orientation.Horizontal)
				fillBrush = new LinearGradientBrush(new Point((int)drawRectF.Left, (int)drawRectF.Top - 1),
					new Point((int)drawRectF.Left, (int)drawRectF.Top + (int)drawRectF.Height + 1),
					fillCol1, fillCol5);
			else
				fillBrush = new LinearGradientBrush(new Point((int)drawRectF.Left - 1, (int)drawRectF.Top),
					new Point((int)drawRectF.Left + (int)drawRectF.Width + 1, (int)drawRectF.Top),
					fillCol1, fillCol5);

			fillBrush.InterpolationColors = blnd;

			//Draw it
			FillPill(fillBrush, drawRectF, g);

			/* Draw "glow", gradient mix layer */
			fillCol1 = Color.White;
			// The glow reuses fillCol3 to fillCol5 but starts from plain white and drops fillCol2,
			// so its first half fades out of white.
			blnd.Colors = new Color[] { fillCol1, fillCol3, fillCol4, fillCol5 };
			blnd.Positions = new float[] { 0.0f, 0.5f, 0.75f, 1.0f };

			if(orientation == Orientation.Horizontal)
				fillBrush = new LinearGradientBrush(new Point((int)drawRectF.Left + 1, (int)drawRectF.Top),
					new Point((int)drawRectF.Left + 1, (int)drawRectF.Top + (int)drawRectF.Height - 1),
					fillCol1, fillCol5);
			else
				fillBrush = new LinearGradientBrush(new Point((int)drawRectF.Left, (int)drawRectF.Top + 1),
					new Point((int)drawRectF.Left + (int)drawRectF.Width - 1, (int)drawRectF.Top + 1),
					fillCol1, fillCol5);

			fillBrush.InterpolationColors = blnd;

			//Draw it
			FillPill(fillBrush, RectangleF.Inflate(drawRectF, -3.0f, -3.0f), g);
		}

		/// <summary>
		/// Each ControlPaint.Light step brightens the previous colour, giving four shades starting
		/// from drawColor; unlike DrawAquaPill there is no glow layer and the brush line spans
		/// exactly the rectangle.
		/// </summary>
		public static void DrawAquaPillSingleLayer(Graphics g, RectangleF drawRectF, Color drawColor, Orientation orientation) {
			Color fillCol1, fillCol2, fillCol3, fillCol4;
			LinearGradientBrush fillBrush;
			ColorBlend blnd = new ColorBlend();

			/* Draw fill layer */
			fillCol1 = drawColor;
			fillCol2 = ControlPaint.Light(fillCol1);
			fillCol3 = ControlPaint.Light(fillCol2);
			fillCol4 = ControlPaint.Light(fillCol3);

			blnd.Colors = new Color[] { fillCol1, fillCol2, fillCol3, fillCol4 };
			// The stops are unevenly spaced, so the widest band lies between 0.25 and 0.65.
			blnd.Positions = new float[] { 0.0f, 0.25f, 0.65f, 1.0f };

			if(orientation == Orientation.Horizontal)
				fillBrush = new LinearGradientBrush(new Point((int)drawRectF.Left, (int)drawRectF.Top),
					new Point((int)drawRectF.Left, (int)drawRectF.Top + (int)drawRectF.Height),
					fillCol1, fillCol4);
			else
				fillBrush = new LinearGradientBrush(new Point((int)drawRectF.Left, (int)drawRectF.Top),
					new Point((int)drawRectF.Left + (int)drawRectF.Width, (int)drawRectF.Top),
					fillCol1, fillCol4);

			fillBrush.InterpolationColors = blnd;

			//Draw it
			FillPill(fillBrush, drawRectF, g);
		}

        /// <summary>
        /// Fills the pill.
        /// </summary>
		public static void FillPill(Brush b, RectangleF rect, Graphics g) {
			// Wider than tall: two circles of diameter Height at each end joined by a rectangle
			// between their centres. A 100 by 20 rectangle at (0,0) gives circles at x 0 and x 80
			// and a rectangle from x 10 to x 90.
			if(rect.Width > rect.Height) {
				// Anti-aliasing is turned on for the curved edges and afterwards set to Default,
				// not back to whatever mode the caller had.
				g.SmoothingMode = SmoothingMode.HighQuality;
				g.FillEllipse(b, new RectangleF(rect.Left, rect.Top, rect.Height, rect.Height));
				g.FillEllipse(b, new RectangleF(rect.Left + rect.Width - rect.Height, rect.Top, rect.Height, rect.Height));
				float rectWidth = rect.Width - rect.Height;
				float rectLeft = rect.Left + rect.Height / 2;
				g.FillRectangle(b, new RectangleF(rectLeft, rect.Top, rectWidth, rect.Height));
				g.SmoothingMode = SmoothingMode.Default;
			}
			else if(rect.Width < rect.Height) {
				g.SmoothingMode = SmoothingMode.HighQuality;
				g.FillEllipse(b, new RectangleF(rect.Left, rect.Top, rect.Width, rect.Width));
				g.FillEllipse(b, new RectangleF(rect.Left, rect.Top + rect.Height - rect.Width, rect.Width, rect.Width));
				float rectTop = rect.Top + rect.Width / 2;
				float rectHeight = rect.Height - rect.Width;
				g.FillRectangle(b, new RectangleF(rect.Left, rectTop, rect.Width, rectHeight));
				g.SmoothingMode = SmoothingMode.Default;
			}
			else if(rect.Width == rect.Height) {
				g.SmoothingMode = SmoothingMode.HighQuality;
				g.FillEllipse(b, rect);
				g.SmoothingMode = SmoothingMode.Default;
			}
		}
    }
}
