/*
 * Shows a bulb button that lights up on hover and, on a left click, calls ShowTips to open a
 * dialog listing the tips in pTips. Its colours follow the static calibration event, and its
 * tooltip is set again whenever the static tooltip event fires.
 */
using System;
using System.Collections.Generic;
using IxlaNex.Controls;
using MusicManager.Classes;
using MusicManager.Forms;
using MusicManager.BackgroundWorkers;
using MusicManager.Extensions.System.Windows.Forms;
using System.Windows.Forms;

namespace IxlaNex.Controls
{
    class ViewTipsCtrl : ImageButton
    {
        internal List<Tip> pTips { get; set; }

        public ViewTipsCtrl()
        {
            // A failure here is logged rather than thrown, so the button is still constructed with
            // whatever images and subscriptions were set before the failure.
            try
            {
                this.NormalImage = MusicManager.Properties.Resources.BulbOff.ToBitmap();
                this.DisabledImage = MusicManager.Properties.Resources.BulbOff.ToBitmap();
                this.HoverImage = MusicManager.Properties.Resources.BulbOn.ToBitmap();
                this.PushedImage = MusicManager.Properties.Resources.BulbOff.ToBitmap();
                this.Size = new System.Drawing.Size(23, 23);
                this.BackColor = this.ForeColor = ComplexConstants.DefaultBackColor;
                this.Cursor = Cursors.Hand;
                this.MouseClick += new MouseEventHandler(ViewTipsCtrl_MouseClick);
                MusicManager.MusicManager.CalibrationPart1Completed += new MusicManager.MusicManager.OnCalibrationPart1CompletedHanlder(MusicManager_CalibrationPart1Completed);
                MusicManager.MusicManager.OnSetToolTips += new EventHandler(MusicManager_OnSetToolTips);
            }
            catch (Exception e)
            {
                MusicManager.Logger.LogException("d33a0961-ba11-400d-b198-28c67a964dd7", e);
            }
        }

        void ViewTipsCtrl_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                // Only the left mouse button opens the tips; other clicks return silently.
                if (e.Button != MouseButtons.Left)
                    return;

                this.ShowTips();
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("f98ed8a9-63a2-4356-b4c6-79347ef968b7", ex);
            }

        }

        void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator)
        {
            this.ForeColor = this.BackColor = calibrator.pPanelColor;
        }

        void MusicManager_OnSetToolTips(object sender, EventArgs e)
        {
            // The tooltip text comes from AuthorizationHelper.GetLabel by a numeric label id, and
            // it is fetched again every time tooltips are set across the application.
            this.SetToolTip(AuthorizationHelper.GetLabel(680));
        }

        internal void ShowTips()
        {
            try
            {
                // A null or empty tip list opens no dialog and shows no message.
                if (pTips == null || pTips.Count == 0)
                    return;

                // Opens TipsForm modally with the parent form as owner and blocks until it closes.
                // Errors are logged, not rethrown.
                new TipsForm(this.GetParentForm(), pTips).ShowDialog();
            }
            catch (Exception e)
            {
                MusicManager.Logger.LogException("287a96fc-b22c-454e-9078-744343e094d6", e);
            }
        }
    }
}
