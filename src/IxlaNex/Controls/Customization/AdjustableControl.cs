using System;
using System.Drawing;
using System.Windows.Forms;

using MusicManager.Classes;

namespace IxlaNex.Controls.Customization
{
    /// <summary>
    /// A control whose colours follow the skin: once the colour calibration has read the colours the skin
    /// paints (panels, lists, highlighted menu items), the control takes the matching one; back on the
    /// classic look it gets its own colours back.
    /// </summary>
    internal class AdjustableControl
    {
        #region Enums

        /// <summary>
        /// The calibrated colour a control takes as its back colour.
        /// </summary>
        internal enum CalibratedColor
        {
            /// <summary>The colour of the skin's panels.</summary>
            Panel,
            /// <summary>The colour of the skin's lists.</summary>
            ListView,
            /// <summary>The colour of the skin's highlighted menu items.</summary>
            HighlightBack
        }

        #endregion

        #region Properties

        /// <summary>The control.</summary>
        internal Control pControl { get; private set; }

        /// <summary>The calibrated colour the control takes as its back colour.</summary>
        internal CalibratedColor pBackColorSource { get; private set; }

        /// <summary>Whether the fore colour takes the back colour too (image buttons hide their text that way).</summary>
        internal bool pForeColorFollowsBackColor { get; private set; }

        /// <summary>The back colour the control had before any calibration.</summary>
        internal Color pOriginalBackColor { get; private set; }

        /// <summary>The fore colour the control had before any calibration.</summary>
        internal Color pOriginalForeColor { get; private set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Makes a control follow a calibrated colour.
        /// </summary>
        /// <param name="ctrl">The control.</param>
        /// <param name="backColorSource">The calibrated colour it takes as its back colour.</param>
        /// <param name="foreColorFollowsBackColor">Whether its fore colour takes the same colour.</param>
        internal AdjustableControl(Control ctrl, CalibratedColor backColorSource, bool foreColorFollowsBackColor)
        {
            try
            {
                pControl = ctrl;
                pBackColorSource = backColorSource;
                pForeColorFollowsBackColor = foreColorFollowsBackColor;
                pOriginalBackColor = ctrl.BackColor;
                pOriginalForeColor = ctrl.ForeColor;
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("e07fedfd-5756-4fa6-bd8c-e3c12a3d0f84", ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The calibrated colour of the given source.
        /// </summary>
        internal static Color GetCalibratedColor(ColorCalibrationHelper calibrator, CalibratedColor source)
        {
            switch (source)
            {
                case CalibratedColor.ListView:
                    return calibrator.pListViewColor;
                case CalibratedColor.HighlightBack:
                    return calibrator.pHighlightBackColor;
                default:
                    return calibrator.pPanelColor;
            }
        }

        /// <summary>
        /// Gives the control the calibrated colour.
        /// </summary>
        /// <param name="calibrator">The calibration that read the skin's colours.</param>
        /// <param name="renderTextOnly">Only redraw the control (its colours are right already).</param>
        internal void Adjust(ColorCalibrationHelper calibrator, bool renderTextOnly)
        {
            try
            {
                if (pControl == null || pControl.IsDisposed)
                {
                    return;
                }

                if (!renderTextOnly)
                {
                    Color color = GetCalibratedColor(calibrator, pBackColorSource);
                    if (color.IsEmpty)
                    {
                        return;
                    }
                    pControl.BackColor = color;
                    if (pForeColorFollowsBackColor)
                    {
                        pControl.ForeColor = color;
                    }
                }
                pControl.Invalidate(true);
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("7c62d539-816c-49ea-b262-39ddbf944c98", ex);
            }
        }

        /// <summary>
        /// Gives the control its own colours back (the classic look).
        /// </summary>
        internal void Restore()
        {
            try
            {
                if (pControl == null || pControl.IsDisposed)
                {
                    return;
                }
                pControl.BackColor = pOriginalBackColor;
                pControl.ForeColor = pOriginalForeColor;
                pControl.Invalidate(true);
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("6a72e729-0095-4aa9-9099-029ea48bdb2e", ex);
            }
        }

        #endregion
    }
}
