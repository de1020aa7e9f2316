/*
 * Shows a fixed dialog that offers to install the Virtual Audio Cable driver, or to install it
 * anew when the constructor finds it already present, and reports the result. The constructor
 * makes that choice once and keeps it in pDriverPresent. Clicking Install calls Install, which
 * picks InstallVAC or ReInstallVAC from that flag, keeps the outcome in pInstallStatus for the
 * caller to read after the dialog closes, and hands it to ShowStatus. ShowStatus turns the outcome
 * into a message and decides which result the Cancel button closes the dialog with.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using MusicManager.Classes;
using MusicManager.BackgroundWorkers;
using MusicManager.Extensions.SoundRecorder;

using SoundRecorder.Sound;

using IxlaNex.Controls;

namespace MusicManager.Forms
{
    /// <summary>
    /// Offers to install (or repair) the Virtual Audio Cable driver that the Recorder tab records
    /// the sound of the computer through, and reports what the installer did.
    /// </summary>
    internal class InstallVACForm : ExForm
    {
        #region Constants

        /// <summary>The help topic of the sound recorder settings.</summary>
        private const string SoundRecorderHelpTopicId = "22";

        #endregion

        #region Members

        /// <summary>
        /// Dispose releases this container only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblInfo;
        private ExLabel lblStatus;
        private ExButton btnInstall;
        private ExButton btnHelp;
        private ExButton btnCancel;

        #endregion

        #region Properties

        /// <summary>The main window.</summary>
        private MusicManager pMM { get; set; }

        /// <summary>The outcome of the last install (null until the user installs).</summary>
        internal VACInstallStatus? pInstallStatus { get; private set; }

        /// <summary>Whether the driver is there already but can't be opened (then it is installed anew).</summary>
        private bool pDriverPresent { get; set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the form over the main window.
        /// </summary>
        /// <param name="mm">The main window.</param>
        internal InstallVACForm(MusicManager mm)
            : base(mm)
        {
            try
            {
                InitializeComponent();
                pMM = mm;

                // Either test alone is enough: a playback device whose name matches that label, or
                // a capture device that FindVirtualAudioCable picks out, puts the dialog into
                // Repair mode.
                pDriverPresent = AudioDeviceHelper.GetPlaybackDeviceByName(AuthorizationHelper.GetLabel(360)) != null ||
                                 SoundCaptureDevice.AllAvailable.FindVirtualAudioCable() != null;
                // Only the Repair case rewrites the texts; otherwise the Install wording set in
                // InitializeComponent stays.
                if (pDriverPresent)
                {
                    lblInfo.Text = "The Virtual Audio Cable driver that Music Manager records the sound of your computer through "
                                 + "is installed but does not respond. Click Repair to install it again; "
                                 + "the sound of your speakers is not changed.";
                    btnInstall.Text = "Repair";
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the dialog still opens. If detection threw,
                // pDriverPresent keeps its default false and Install takes the fresh-install path.
                Logger.LogException("53b7775f-2768-48c8-80bf-f8f5114faf7e", ex);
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
            this.lblInfo = new ExLabel();
            this.lblStatus = new ExLabel();
            this.btnInstall = new ExButton();
            this.btnHelp = new ExButton();
            this.btnCancel = new ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();

            // pnlMain
            this.pnlMain.Controls.Add(this.lblInfo);
            this.pnlMain.Controls.Add(this.lblStatus);
            this.pnlMain.Controls.Add(this.btnInstall);
            this.pnlMain.Controls.Add(this.btnHelp);
            this.pnlMain.Controls.Add(this.btnCancel);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.InstallVACForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new Size(384, 151);
            this.pnlMain.TabIndex = 0;

            // lblInfo
            this.lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblInfo.Location = new Point(9, 9);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.pCustomizable = true;
            this.lblInfo.pID = "lblInfo.pnlMain.InstallVACForm..";
            this.lblInfo.pTooltipID = null;
            this.lblInfo.Size = new Size(366, 70);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.TextAlign = ContentAlignment.TopLeft;
            this.lblInfo.Text = "To record the sound of your computer (Internet radio, videos, calls...) Music Manager uses "
                              + "its Virtual Audio Cable driver, which is not installed yet. Click Install to install it; "
                              + "the sound of your speakers is not changed.";

            // lblStatus
            this.lblStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblStatus.Location = new Point(9, 84);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.pCustomizable = true;
            this.lblStatus.pID = "lblStatus.pnlMain.InstallVACForm..";
            this.lblStatus.pTooltipID = null;
            this.lblStatus.Size = new Size(366, 30);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.TextAlign = ContentAlignment.TopLeft;
            this.lblStatus.Text = String.Empty;

            // btnInstall
            this.btnInstall.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnInstall.Location = new Point(80, 120);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.pCustomizable = true;
            this.btnInstall.pEnableContextMenu = true;
            this.btnInstall.pID = "btnInstall.pnlMain.InstallVACForm..";
            this.btnInstall.pTooltipID = null;
            this.btnInstall.Size = new Size(95, 23);
            this.btnInstall.TabIndex = 2;
            this.btnInstall.Text = "Install";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new EventHandler(this.btnInstall_Click);

            // btnHelp
            this.btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnHelp.Location = new Point(180, 120);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.pCustomizable = true;
            this.btnHelp.pEnableContextMenu = true;
            this.btnHelp.pID = "btnHelp.pnlMain.InstallVACForm..";
            this.btnHelp.pTooltipID = null;
            this.btnHelp.Size = new Size(95, 23);
            this.btnHelp.TabIndex = 3;
            this.btnHelp.Text = "Help";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new EventHandler(this.btnHelp_Click);

            // btnCancel
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(280, 120);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pEnableContextMenu = true;
            this.btnCancel.pID = "btnCancel.pnlMain.InstallVACForm..";
            this.btnCancel.pTooltipID = null;
            this.btnCancel.Size = new Size(95, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;

            // InstallVACForm
            this.AcceptButton = this.btnInstall;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.ClientSize = new Size(384, 151);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallVACForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Install Virtual Audio Cable";
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the driver installer (anew when the driver is there but broken) and tells the outcome.
        /// </summary>
        private void Install()
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Both buttons are disabled so neither can be clicked while the installer runs.
                // The finally block re-enables only Cancel, and ShowStatus re-enables Install only
                // when the install fails.
                btnInstall.Enabled = btnCancel.Enabled = false;
                lblStatus.Text = "Installing the Virtual Audio Cable driver...";
                // The installer runs synchronously on this thread, so without Refresh the label
                // would not be repainted until the call returned.
                lblStatus.Refresh();

                VACInstallStatus status = pDriverPresent
                    ? AudioDeviceHelper.ReInstallVAC(Paths.ProgramFilesBin, false)
                    : AudioDeviceHelper.InstallVAC(Paths.ProgramFilesBin, false);
                // The catch below shows Failure without setting this, so pInstallStatus stays null
                // when the installer throws.
                pInstallStatus = status;

                ShowStatus(status);
            }
            catch (Exception ex)
            {
                Logger.LogException("76fbaa81-1a93-4ee3-87e7-44f1edee6029", ex);
                ShowStatus(VACInstallStatus.Failure);
            }
            finally
            {
                // Runs on both paths, so the wait cursor never outlives the attempt.
                this.Cursor = Cursors.Default;
                btnCancel.Enabled = true;
            }
        }

        /// <summary>
        /// Tells the outcome of the installer and what to do next.
        /// </summary>
        /// <param name="status">The outcome of the installer.</param>
        private void ShowStatus(VACInstallStatus status)
        {
            try
            {
                switch (status)
                {
                    // Success and AlreadyInstalled are treated alike: Cancel becomes Close and its
                    // DialogResult becomes OK, so closing the dialog returns OK instead of Cancel.
                    case VACInstallStatus.Success:
                    case VACInstallStatus.AlreadyInstalled:
                        lblStatus.Text = "The driver is installed. Click Record to start recording.";
                        btnCancel.Text = "Close";
                        btnCancel.DialogResult = DialogResult.OK;
                        break;
                    // This case also ends with OK, as the two cases above do.
                    case VACInstallStatus.RebootRequired:
                        // The install is finished by Music Manager's next start after Windows restarts.
                        AudioDeviceHelper.pRequestedVACInstallTime = DateTime.Now;
                        lblStatus.Text = "Restart Windows and start Music Manager again to finish the install.";
                        btnCancel.Text = "Close";
                        btnCancel.DialogResult = DialogResult.OK;
                        break;
                    // Any other status, including the Failure that Install passes after an
                    // exception, re-enables Install for another try; Cancel keeps its Cancel
                    // result.
                    default:
                        lblStatus.Text = "The driver could not be installed. Click Help to install it by hand.";
                        btnInstall.Enabled = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("c0e9ee05-78a5-4212-a427-7e9181259459", ex);
            }
        }

        #endregion

        #region Event Handlers

        private void btnInstall_Click(object sender, EventArgs e)
        {
            Install();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            try
            {
                // Help does nothing when the form was built without a main window.
                if (pMM != null)
                {
                    pMM.LaunchHelp(SoundRecorderHelpTopicId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("1c9d1e68-6d13-4e46-8615-de6421cee3ca", ex);
            }
        }

        #endregion
    }
}
