/*
 * Walks the user through two modal steps before sound recording, reusing one dialog instance for
 * both. ShowStep1 and ShowStep2 both go through ShowStep. ShowStep skips a step when
 * MusicManager.CanMessageBeShown returns false for its key; otherwise it fills in the title and
 * text, shows the form modally and, if the box was ticked, records the key with
 * MusicManager.DoNotShowAgain. The Open Sound Control Panel button hands off to
 * AudioDeviceHelper.OpenVolumeControlPanel. Errors while building the form, showing a step or
 * handling the button are caught and logged instead of reaching the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using MusicManager.Classes;
using MusicManager.BackgroundWorkers;

using IxlaNex.Controls;

namespace MusicManager.Forms
{
    /// <summary>
    /// Windows XP has no per program sound sessions: before recording, this form walks the user through
    /// the two settings of the Sounds and Audio Devices control panel that recording needs.
    /// Each step can be turned off ("Do not show this again"; Options->Reset->Messages brings it back).
    /// </summary>
    internal class ConfigureWindowsXPSoundRecordingForm : ExForm
    {
        #region Constants

        /// <summary>The message keys of the steps (see MusicManager.CanMessageBeShown).</summary>
        private const string Step1MessageKey = "ConfigureWindowsXPSoundRecordingForm.Step1";
        /// <summary>
        /// Each step has its own key, so turning off one step leaves the other still shown.
        /// </summary>
        private const string Step2MessageKey = "ConfigureWindowsXPSoundRecordingForm.Step2";

        #endregion

        #region Members

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblStep;
        private ExLabel lblInfo;
        private ExCheckBox chbDoNotShowAgain;
        private ExButton btnOpenSoundControlPanel;
        private ExButton btnOK;

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the form over the main window.
        /// </summary>
        /// <param name="mm">The main window.</param>
        internal ConfigureWindowsXPSoundRecordingForm(MusicManager mm)
            : base(mm)
        {
            // A failure while building the layout is logged instead of thrown, so the caller still
            // receives a form object.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger.LogException("1430d258-d360-4bfa-9dd4-db263d80f496", ex);
            }
        }

        /// <summary>
        /// Releases the resources used by the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout of the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new ExPanel();
            this.lblStep = new ExLabel();
            this.lblInfo = new ExLabel();
            this.chbDoNotShowAgain = new ExCheckBox();
            this.btnOpenSoundControlPanel = new ExButton();
            this.btnOK = new ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();

            // pnlMain
            this.pnlMain.Controls.Add(this.lblStep);
            this.pnlMain.Controls.Add(this.lblInfo);
            this.pnlMain.Controls.Add(this.chbDoNotShowAgain);
            this.pnlMain.Controls.Add(this.btnOpenSoundControlPanel);
            this.pnlMain.Controls.Add(this.btnOK);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.ConfigureWindowsXPSoundRecordingForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new Size(384, 161);
            this.pnlMain.TabIndex = 0;

            // lblStep
            this.lblStep.AutoSize = true;
            this.lblStep.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
            this.lblStep.Location = new Point(9, 9);
            this.lblStep.Name = "lblStep";
            this.lblStep.pCustomizable = true;
            this.lblStep.pID = "lblStep.pnlMain.ConfigureWindowsXPSoundRecordingForm..";
            this.lblStep.pTooltipID = null;
            this.lblStep.TabIndex = 0;
            this.lblStep.Text = "Step 1 of 2";

            // lblInfo
            this.lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblInfo.Location = new Point(9, 30);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.pCustomizable = true;
            this.lblInfo.pID = "lblInfo.pnlMain.ConfigureWindowsXPSoundRecordingForm..";
            this.lblInfo.pTooltipID = null;
            this.lblInfo.Size = new Size(366, 72);
            this.lblInfo.TabIndex = 1;
            this.lblInfo.TextAlign = ContentAlignment.TopLeft;

            // chbDoNotShowAgain
            this.chbDoNotShowAgain.AutoSize = true;
            this.chbDoNotShowAgain.Location = new Point(12, 106);
            this.chbDoNotShowAgain.Name = "chbDoNotShowAgain";
            this.chbDoNotShowAgain.pCustomizable = true;
            this.chbDoNotShowAgain.pID = "chbDoNotShowAgain.pnlMain.ConfigureWindowsXPSoundRecordingForm..";
            this.chbDoNotShowAgain.pTooltipID = null;
            this.chbDoNotShowAgain.TabIndex = 2;
            this.chbDoNotShowAgain.Text = "Do not show this again";
            this.chbDoNotShowAgain.UseVisualStyleBackColor = true;

            // btnOpenSoundControlPanel
            this.btnOpenSoundControlPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOpenSoundControlPanel.Location = new Point(130, 130);
            this.btnOpenSoundControlPanel.Name = "btnOpenSoundControlPanel";
            this.btnOpenSoundControlPanel.pCustomizable = true;
            this.btnOpenSoundControlPanel.pEnableContextMenu = true;
            this.btnOpenSoundControlPanel.pID = "btnOpenSoundControlPanel.pnlMain.ConfigureWindowsXPSoundRecordingForm..";
            this.btnOpenSoundControlPanel.pTooltipID = null;
            this.btnOpenSoundControlPanel.Size = new Size(145, 23);
            this.btnOpenSoundControlPanel.TabIndex = 3;
            this.btnOpenSoundControlPanel.Text = "Open Sound Control Panel";
            this.btnOpenSoundControlPanel.UseVisualStyleBackColor = true;
            this.btnOpenSoundControlPanel.Click += new EventHandler(this.btnOpenSoundControlPanel_Click);

            // btnOK
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(280, 130);
            this.btnOK.Name = "btnOK";
            this.btnOK.pCustomizable = true;
            this.btnOK.pEnableContextMenu = true;
            this.btnOK.pID = "btnOK.pnlMain.ConfigureWindowsXPSoundRecordingForm..";
            this.btnOK.pTooltipID = null;
            this.btnOK.Size = new Size(95, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;

            // ConfigureWindowsXPSoundRecordingForm
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.ClientSize = new Size(384, 161);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureWindowsXPSoundRecordingForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Sound Recording on Windows XP";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Step 1: the sound of the computer plays through the Virtual Audio Cable while recording.
        /// </summary>
        internal void ShowStep1()
        {
            ShowStep(Step1MessageKey, "Step 1 of 2",
                "While recording, Music Manager plays the sound of your computer through its Virtual Audio Cable driver "
                + "(set as the Sound playback default device of Windows) so that it can be recorded, and gives it back "
                + "to your speakers when you stop. If your music program was playing already, restart its playback now.");
        }

        /// <summary>
        /// Step 2: the recording side of the Virtual Audio Cable must be the recording device, not muted.
        /// </summary>
        internal void ShowStep2()
        {
            // The device label comes from AuthorizationHelper.GetLabel at run time instead of
            // being written into this text.
            ShowStep(Step2MessageKey, "Step 2 of 2",
                "Click Open Sound Control Panel: on the Audio tab, choose the Virtual Audio Cable (\""
                + AuthorizationHelper.GetLabel(360) + "\") as the Sound recording default device, "
                + "click Volume under it and make sure its recording volume is up and not muted.");
        }

        /// <summary>
        /// Shows one step as a dialog, unless the user turned it off.
        /// </summary>
        /// <param name="messageKey">The key of the step in the turned off messages.</param>
        /// <param name="step">The step's title.</param>
        /// <param name="info">What to do.</param>
        private void ShowStep(string messageKey, string step, string info)
        {
            try
            {
                // ShowStep returns nothing, so the caller cannot tell a skipped step from one the
                // user saw and closed.
                if (!MusicManager.CanMessageBeShown(messageKey))
                {
                    return;
                }

                lblStep.Text = step;
                lblInfo.Text = info;
                // The same instance serves both steps, so without this reset a box ticked in step
                // 1 would already be ticked in step 2 and silence it too.
                chbDoNotShowAgain.Checked = false;

                // ShowDialog blocks until OK, Escape (CancelButton is also btnOK) or the close box
                // ends it; the form is then hidden rather than disposed, which lets the next step
                // show it again.
                ShowDialog();

                // DialogResult is not checked, so the tick counts however the dialog was closed.
                if (chbDoNotShowAgain.Checked)
                {
                    MusicManager.DoNotShowAgain(messageKey);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f7c17c8a-548f-4684-9e73-4903e2a2f15a", ex);
            }
        }

        #endregion

        #region Event Handlers

        private void btnOpenSoundControlPanel_Click(object sender, EventArgs e)
        {
            try
            {
                // This only opens the control panel; the dialog stays open so the user can return
                // and click OK.
                AudioDeviceHelper.OpenVolumeControlPanel();
            }
            catch (Exception ex)
            {
                Logger.LogException("f89f62b6-20b9-48f8-a8eb-1eb59fae94e6", ex);
            }
        }

        #endregion
    }
}
