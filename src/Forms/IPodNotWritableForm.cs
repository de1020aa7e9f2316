/*
 * Modal warning with two outcomes: Write Anyway closes with DialogResult.OK, while Cancel and
 * Escape close with DialogResult.Cancel. Cancel is both the accept button and the cancel button of
 * the form, so Write Anyway is never the default.
 */
using System;
using System.Windows.Forms;

using IxlaNex.Controls;

namespace MusicManager.Forms
{
    /// <summary>
    /// Tells the user that the iPod was mounted read-only (as Windows does with some drivers),
    /// so changes can't be saved to it. OK: write to it all the same; Cancel: leave it read-only.
    /// </summary>
    internal class IPodNotWritableForm : ExForm
    {
        #region Designer

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblMessage;
        private ExButton btnOK;
        private ExButton btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlMain = new IxlaNex.Controls.ExPanel();
            this.lblMessage = new IxlaNex.Controls.ExLabel();
            this.btnOK = new IxlaNex.Controls.ExButton();
            this.btnCancel = new IxlaNex.Controls.ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.lblMessage);
            this.pnlMain.Controls.Add(this.btnOK);
            this.pnlMain.Controls.Add(this.btnCancel);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.IPodNotWritableForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(384, 151);
            this.pnlMain.TabIndex = 0;
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblMessage.Location = new System.Drawing.Point(8, 8);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.pCustomizable = true;
            this.lblMessage.pID = "lblMessage.pnlMain.IPodNotWritableForm..";
            this.lblMessage.pTooltipID = null;
            this.lblMessage.Size = new System.Drawing.Size(368, 104);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Your iPod has been connected as a read-only disk, so the changes you make can't be saved to it. " +
                "Windows does this with some iPod drivers." + Environment.NewLine + Environment.NewLine +
                "Click Write Anyway to make changes to the iPod all the same, or Cancel to leave it as it is " +
                "(disconnect the iPod, reset it and connect it again to have it mounted normally).";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOK.Location = new System.Drawing.Point(182, 120);
            this.btnOK.Name = "btnOK";
            this.btnOK.pCustomizable = true;
            this.btnOK.pEnableContextMenu = true;
            this.btnOK.pID = "btnOK.pnlMain.IPodNotWritableForm..";
            this.btnOK.pTooltipID = null;
            this.btnOK.Size = new System.Drawing.Size(95, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "Write Anyway";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(281, 120);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pEnableContextMenu = true;
            this.btnCancel.pID = "btnCancel.pnlMain.IPodNotWritableForm..";
            this.btnCancel.pTooltipID = null;
            this.btnCancel.Size = new System.Drawing.Size(95, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // IPodNotWritableForm
            // 
            this.AcceptButton = this.btnCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 151);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPodNotWritableForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "iPod Is Read-Only";
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// mm is passed to ExForm as the parent form. The dialog therefore centres on it, copies
        /// its TopMost setting, and is owned by it when ExForm.ShowDialog runs while mm is visible.
        /// </summary>
        internal IPodNotWritableForm(MusicManager mm)
            : base(mm)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger.LogException("0f57d77a-6d53-41b3-8337-3494f7f080aa", ex);
            }
        }

        #endregion

        #region Event Handlers

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // DialogResult is set before Close so the result is still there after the form
                // closes. Close also shuts the form when it was shown modelessly.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("88e3573a-380d-49dd-b662-b8677aa36d5c", ex);
            }
        }

        #endregion
    }
}
