using System;
using System.Drawing;

namespace MusicManager.Classes
{
    /// <summary>
    /// Colour blending as image editors do it (opacity, soft light and overlay), for the Mac style controls.
    /// </summary>
    internal static class ColorHelper
    {
        /// <summary>
        /// The colour of the components, each clamped to 0..255.
        /// </summary>
        internal static Color CreateColorFromRGB(int red, int green, int blue)
        {
            return Color.FromArgb(Clamp(red), Clamp(green), Clamp(blue));
        }

        /// <summary>
        /// blendColor laid over baseColor with the opacity (0..100 %).
        /// </summary>
        internal static Color OpacityMix(Color blendColor, Color baseColor, int opacity)
        {
            double o = opacity / 100.0;
            return CreateColorFromRGB((int)(blendColor.R * o + baseColor.R * (1 - o)),
                (int)(blendColor.G * o + baseColor.G * (1 - o)),
                (int)(blendColor.B * o + baseColor.B * (1 - o)));
        }

        /// <summary>
        /// blendColor mixed into baseColor in soft light mode, with the opacity (0..100 %).
        /// </summary>
        internal static Color SoftLightMix(Color baseColor, Color blendColor, int opacity)
        {
            return Mix(baseColor, blendColor, opacity, SoftLight);
        }

        /// <summary>
        /// blendColor mixed into baseColor in overlay mode, with the opacity (0..100 %).
        /// </summary>
        internal static Color OverlayMix(Color baseColor, Color blendColor, int opacity)
        {
            return Mix(baseColor, blendColor, opacity, Overlay);
        }

        private static Color Mix(Color baseColor, Color blendColor, int opacity, Func<double, double, double> mode)
        {
            Color mixed = CreateColorFromRGB((int)(mode(baseColor.R / 255.0, blendColor.R / 255.0) * 255),
                (int)(mode(baseColor.G / 255.0, blendColor.G / 255.0) * 255),
                (int)(mode(baseColor.B / 255.0, blendColor.B / 255.0) * 255));
            return OpacityMix(mixed, baseColor, opacity);
        }

        private static double SoftLight(double b, double s)
        {
            return s < 0.5 ? 2 * b * s + b * b * (1 - 2 * s) : Math.Sqrt(b) * (2 * s - 1) + 2 * b * (1 - s);
        }

        private static double Overlay(double b, double s)
        {
            return b < 0.5 ? 2 * b * s : 1 - 2 * (1 - b) * (1 - s);
        }

        private static int Clamp(int value)
        {
            return Math.Max(0, Math.Min(255, value));
        }
    }
}
