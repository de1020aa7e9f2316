/*
 * Captures a rectangle of the screen into a bitmap and reads single pixel colours from it, next to
 * two settable calibration flags and three stored colours. DoScreenShot must run before GetColor,
 * since GetColor reads whichever capture was taken last, and each new capture replaces the
 * previous one.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace MusicManager.Classes
{
    class ColorCalibrationHelper
    {
        private Bitmap CurrentScreenShot;

        private bool Part1CalibrationPerformed = false;
        private bool Part2CalibrationPerformed = false;
        private Color ListViewColor;
        private Color HighlightBackColor;
        private Color PanelColor;

        internal bool pPart1CalibrationPerformed
        {
            get { return this.Part1CalibrationPerformed; }
            set { this.Part1CalibrationPerformed = value; }
        }
        internal bool pPart2CalibrationPerformed
        {
            get { return this.Part2CalibrationPerformed; }
            set { this.Part2CalibrationPerformed = value; }
        }
        internal Color pListViewColor
        {
            get { return this.ListViewColor; }
            set { this.ListViewColor = value; }
        }
        internal Color pHighlightBackColor
        {
            get { return this.HighlightBackColor; }
            set { this.HighlightBackColor = value; }
        }
        internal Color pPanelColor
        {
            get { return this.PanelColor; }
            set { this.PanelColor = value; }
        }


        /// <summary>
        /// Builds a 32-bit ARGB bitmap the size of the requested area and fills it with the screen
        /// content, then keeps it as the current capture.
        /// </summary>
        internal void DoScreenShot(Point point, Size size)
        {
            Bitmap screenShot = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            Graphics screenShotGraphics = Graphics.FromImage(screenShot);
            // The source corner is the screen point and the target corner is (0,0), so bitmap
            // pixel (0,0) holds the screen pixel at point.
            screenShotGraphics.CopyFromScreen(point.X, point.Y, 0, 0, size, CopyPixelOperation.SourceCopy);
            CurrentScreenShot = screenShot;
        }
        internal Color GetColor(int x, int y)
        {
            // Coordinates are relative to the captured area, not the screen: after capturing at
            // point (100,50), GetColor(0,0) returns the screen pixel at (100,50). Before any
            // capture there is no bitmap to read.
            return CurrentScreenShot.GetPixel(x, y);
        }
    }
}
