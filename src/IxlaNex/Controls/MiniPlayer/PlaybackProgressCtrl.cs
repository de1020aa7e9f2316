/*
 * Shows a seek bar between played-time and remaining-time labels and tells listeners when the user
 * seeks. A left-button press raises PositionChanging(true). While the bar holds mouse capture,
 * each value change marks a pending seek. On left release, PositionChanged carries the new value,
 * then PositionChanging(false) follows and the mark is cleared. The back colour comes from the
 * default constant at construction and from the calibration event later, and the tooltip event
 * refreshes the bar's tooltip text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IxlaNex.Logging;
using MusicManager;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;

namespace IxlaNex.Controls.MiniPlayer
{
    /// <summary>
    /// Summary description for PlaybackProgressCtrl.
    /// </summary>
    public partial class PlaybackProgressCtrl : ExUserControl
    {
        public delegate void PositionChangingEventHandler(object sender, bool changing);
        public delegate void CurrentPositionChangedEventHandler(object sender, int newValue);
        public event CurrentPositionChangedEventHandler PositionChanged;
        public event PositionChangingEventHandler PositionChanging;
        /// <summary>
        /// This is true only after a value change made while the bar holds mouse capture, so values
        /// set through pValue from code don't count as a user seek.
        /// </summary>
        private bool ChangePosition = false;
        public PlaybackProgressCtrl()
        {
            InitializeComponent();

            SetBackColor(ComplexConstants.DefaultBackColor);

            // events
            MusicManager.MusicManager.CalibrationPart1Completed += MusicManager_CalibrationPart1Completed;
            MusicManager.MusicManager.OnSetToolTips += MusicManager_OnSetToolTips;
        }

        internal int pMaximum
        {
            get { return tbSeek.Maximum; }
            set { tbSeek.Maximum = value; }
        }
        internal int pMinimum
        {
            get { return tbSeek.Minimum; }
            set { tbSeek.Minimum = value; }
        }
        internal int pValue
        {
            get { return tbSeek.Value; }
            set { tbSeek.Value = value; }
        }
        internal long pSecondsPlayed
        {
            set { lblTimePlayed.Text = Helper.GetTimeStringFromSeconds(value); }
        }
        internal long pSecondsRemaining
        {
            set { lblTimeLeft.Text = Helper.GetTimeStringFromSeconds(value); }
        }

        /// <summary>
        /// The Contains checks make repeated calls harmless: the label is never added twice or
        /// removed when absent.
        /// </summary>
        internal void ShowSecondsRemaining(bool show)
        {
            if (show)
            {
                if (!pnlMain.Controls.Contains(lblTimeLeft))
                {
                    pnlMain.Controls.Add(lblTimeLeft);
                }
            }
            else
            {
                if (pnlMain.Controls.Contains(lblTimeLeft))
                {
                    pnlMain.Controls.Remove(lblTimeLeft);
                } //if
            }//if
        }
        internal void ShowProgressBar(bool show)
        {
            // The remaining-time label is hidden together with the bar, while the played-time
            // label stays visible.
            tbSeek.Visible = lblTimeLeft.Visible = show;
        }
        /// <summary>
        /// One colour is applied to the control, the panel and the seek bar, and the time labels
        /// keep their own.
        /// </summary>
        private void SetBackColor(System.Drawing.Color color)
        {
            BackColor = color;
            pnlMain.BackColor = color;
            tbSeek.BackColor = color;
        }
        private void tbSeek_ValueChanged(object sender, decimal value)
        {
            // This is overwritten on every change, so whichever change came last decides whether a
            // seek is pending.
            ChangePosition = tbSeek.Capture;
        }
        private void tbSeek_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Left)
                    return;

                // A release with no captured value change raises only PositionChanging(false), not
                // PositionChanged.
                if (ChangePosition && PositionChanged != null)
                    PositionChanged(sender, tbSeek.Value);

                if (PositionChanging != null)
                    PositionChanging(sender, false);

            }
            finally
            {
                // The flag is reset in finally so that a throwing listener can't leave a pending
                // seek for the next release.
                ChangePosition = false;
            }
        }
        private void tbSeek_MouseDown(object sender, MouseEventArgs e)
        {
            // Non-left presses are ignored, matching the left-only check on release, so each
            // PositionChanging(true) is paired with a false.
            if (e.Button != MouseButtons.Left)
                return;
            
            if (PositionChanging != null)
                PositionChanging(sender, true);
        }
        private void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator)
        {
            SetBackColor(calibrator.pPanelColor);
        }
        private void MusicManager_OnSetToolTips(object sender, EventArgs e)
        {
            // The tooltip text is re-read from label 542 whenever the tooltip event fires.
            tbSeek.SetToolTip(AuthorizationHelper.GetLabel(542));
        }
    }
}
