/*
 * Asks whether to install a new version now. The constructor picks the message and the second
 * button's text according to whether the update is optional. The result comes from the buttons'
 * DialogResult: Yes for Update Now, and No for Later or Exit, which is also the Cancel button. The
 * What's new link asks the parent form's authorization helper for the release history since the
 * running version, collects the releases by version number, and passes them with the highest
 * version found to a release-history dialog. The parent form and the optional flag are the only
 * state kept after construction.
 */
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.MMService;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MusicManager.Forms
{
    /// <summary>
    /// Tells the user that a new version of Music Manager is out and asks whether to update now (DialogResult.Yes).
    /// An optional update can wait ("Later"); a required one (this version is no longer supported) can only be
    /// applied or the program closes ("Exit"). "What's new" shows the releases since this version (ReleaseHistoryForm).
    /// </summary>
    internal class UpdatePromptForm : ExForm
    {
        #region Label Ids

        /// <summary>
        /// Ids passed to AuthorizationHelper.GetLabel for the shown texts; the constructor replaces
        /// the designer texts with them.
        /// </summary>
        private const int UpdateNowLabel = 543;
        private const int LaterLabel = 545;
        private const int OptionalUpdateMessage = 551;
        private const int RequiredUpdateMessage = 552;
        private const int WhatsNewLabel = 553;
        private const int UpdateTitleLabel = 605;
        private const int ExitLabel = 292;
        private const int ServerUnavailableMessage = 11;
        private const int ServerUnavailableTitle = 12;

        #endregion

        #region Designer Variables

        private System.ComponentModel.IContainer components = null;
        private PictureBox picIcon;
        private ExLabel lblMessage;
        private ExLinkLabel linkWhatsNew;
        private ExButton btnUpdate;
        private ExButton btnLater;

        #endregion

        #region Fields

        /// <summary>
        /// Null when the parent form is not a MusicManager; the link handler then does nothing.
        /// </summary>
        private MusicManager MM;
        /// <summary>
        /// Selects the message and the second button's text; that button returns DialogResult.No in
        /// both cases.
        /// </summary>
        private bool Optional = true;

        #endregion

        #region Constructor

        internal UpdatePromptForm(Form parentForm, bool optional)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();

                MM = parentForm as MusicManager;
                Optional = optional;

                Text = AuthorizationHelper.GetLabel(UpdateTitleLabel);
                lblMessage.Text = AuthorizationHelper.GetLabel(Optional ? OptionalUpdateMessage : RequiredUpdateMessage);
                linkWhatsNew.Text = AuthorizationHelper.GetLabel(WhatsNewLabel);
                btnUpdate.Text = AuthorizationHelper.GetLabel(UpdateNowLabel);
                // A required update turns Later into Exit, but the button's DialogResult stays No.
                btnLater.Text = AuthorizationHelper.GetLabel(Optional ? LaterLabel : ExitLabel);
                picIcon.Image = SystemIcons.Information.ToBitmap();
            }
            catch (Exception ex)
            {
                Logger.LogException("fc415418-b07d-4d42-911d-f51a89ad36e5", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            this.picIcon = new PictureBox();
            this.lblMessage = new ExLabel();
            this.linkWhatsNew = new ExLinkLabel();
            this.btnUpdate = new ExButton();
            this.btnLater = new ExButton();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // picIcon
            // 
            this.picIcon.Location = new Point(12, 12);
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new Size(32, 32);
            this.picIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            this.picIcon.TabIndex = 0;
            this.picIcon.TabStop = false;
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new Point(54, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.pCustomizable = true;
            this.lblMessage.pID = "lblMessage.UpdatePromptForm..";
            this.lblMessage.Size = new Size(300, 58);
            this.lblMessage.TabIndex = 1;
            this.lblMessage.Text = "A new version of Music Manager is available.";
            // 
            // linkWhatsNew
            // 
            this.linkWhatsNew.AutoSize = true;
            this.linkWhatsNew.Location = new Point(54, 76);
            this.linkWhatsNew.Name = "linkWhatsNew";
            this.linkWhatsNew.pCustomizable = true;
            this.linkWhatsNew.pID = "linkWhatsNew.UpdatePromptForm..";
            this.linkWhatsNew.TabIndex = 2;
            this.linkWhatsNew.TabStop = true;
            this.linkWhatsNew.Text = "What's new?";
            this.linkWhatsNew.LinkClicked += new ExLinkLabel.LinkClikedEventHandler(this.linkWhatsNew_LinkClicked);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnUpdate.DialogResult = DialogResult.Yes;
            this.btnUpdate.Location = new Point(158, 102);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.pCustomizable = true;
            this.btnUpdate.pID = "btnUpdate.UpdatePromptForm..";
            this.btnUpdate.Size = new Size(95, 23);
            this.btnUpdate.TabIndex = 3;
            this.btnUpdate.Text = "Update Now";
            this.btnUpdate.UseVisualStyleBackColor = true;
            // 
            // btnLater
            // 
            this.btnLater.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnLater.DialogResult = DialogResult.No;
            this.btnLater.Location = new Point(259, 102);
            this.btnLater.Name = "btnLater";
            this.btnLater.pCustomizable = true;
            this.btnLater.pID = "btnLater.UpdatePromptForm..";
            this.btnLater.Size = new Size(95, 23);
            this.btnLater.TabIndex = 4;
            this.btnLater.Text = "Later";
            this.btnLater.UseVisualStyleBackColor = true;
            // 
            // UpdatePromptForm
            // 
            this.AcceptButton = this.btnUpdate;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.CancelButton = this.btnLater;
            this.ClientSize = new Size(366, 134);
            this.Controls.Add(this.picIcon);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.linkWhatsNew);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.btnLater);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdatePromptForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Music Manager Update";
            this.Shown += new EventHandler(this.UpdatePromptForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Event Handlers

        private void UpdatePromptForm_Shown(object sender, EventArgs e)
        {
            try
            {
                // Puts the focus on Update Now once the form is visible, so a key press confirms
                // the update.
                btnUpdate.Focus();
            }
            catch (Exception ex)
            {
                Logger.LogException("eba44c39-89fa-49aa-8df6-fd853555c447", ex);
            }
        }

        /// <summary>
        /// Shows the releases after this version, as the service lists them.
        /// </summary>
        private void linkWhatsNew_LinkClicked(object sender)
        {
            // The cursor is saved first so the finally block can restore it on every exit path,
            // including the early returns.
            Cursor oldCursor = Cursor;
            try
            {
                // Without a MusicManager parent, its helper, or an internet connection, the link
                // does nothing.
                if (MM == null || MM.pAuthorizationHelper == null || !Classes.Helper.ConnectedToInternet(true))
                {
                    return;
                }

                Cursor = Cursors.WaitCursor;

                // The running version as a whole number is both the query and the floor for
                // latestVersion. A value that doesn't convert throws and only reaches the outer
                // catch, which logs it.
                int currentVersion = Convert.ToInt32(MM.pAuthorizationHelper.pProductVersion);
                int latestVersion = currentVersion;
                // Keyed by RI.V, so the releases come out in version order; a repeated V keeps the
                // last one received.
                SortedList<int, RI> releases = new SortedList<int, RI>();

                try
                {
                    RI[] history = MM.pAuthorizationHelper.GetReleasesHistory(currentVersion);
                    if (history != null)
                    {
                        foreach (RI release in history)
                        {
                            if (release == null)
                            {
                                continue;
                            }

                            releases[release.V] = release;
                            // With running version 40 and releases 41 and 43 returned,
                            // latestVersion ends at 43.
                            latestVersion = Math.Max(latestVersion, release.V);
                        }
                    }
                }
                catch (System.Net.WebException ex)
                {
                    // Only a WebException is treated as the server being unreachable: it is
                    // logged, the cursor is put back before the message box, and the user is told.
                    // Any other exception goes to the outer catch and is only logged.
                    Logger.LogMessage(ex.Message, "28b70c45-1d68-486a-a001-5293b5f1307e");
                    Cursor = oldCursor;
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(ServerUnavailableMessage), AuthorizationHelper.GetLabel(ServerUnavailableTitle),
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // Restored before the modal dialog opens, so the wait cursor doesn't remain over
                // this form while the history is read.
                Cursor = oldCursor;
                // The history dialog opens modally over this prompt even when no releases came
                // back; it then gets an empty list and latestVersion equal to the running version.
                new ReleaseHistoryForm(this, latestVersion, releases).ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.LogException("1dcf7ce5-f539-44da-a786-f90a6cd7fdd3", ex);
            }
            finally
            {
                Cursor = oldCursor;
            }
        }

        #endregion
    }
}
