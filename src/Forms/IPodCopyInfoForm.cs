/*
 * Read-only summary dialog with five value labels that the caller fills through string properties.
 * Each property reads and writes one label's Text directly, so formatting the counts and sizes is
 * up to the caller. The labels start at "0" and can be set at any time after construction,
 * including while the dialog is shown. OK is both the accept and the cancel button, so Enter,
 * Escape and clicking the button all close the dialog with DialogResult.OK.
 */
using System;
using System.Windows.Forms;

using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;

namespace MusicManager.Forms
{
    /// <summary>
    /// The summary shown once the track copier has finished copying tracks to or from the iPod.
    /// </summary>
    internal class IPodCopyInfoForm : ExForm
    {
        #region Designer

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblSuccessfullyCopied;
        private ExLabel lblSuccessfullyCopiedValue;
        private ExLabel lblTotalCopiedSize;
        private ExLabel lblTotalCopiedSizeValue;
        private ExLabel lblSkippedDuplicate;
        private ExLabel lblSkippedDuplicateValue;
        private ExLabel lblSkippedUnsupported;
        private ExLabel lblSkippedUnsupportedValue;
        private ExLabel lblFailedToCopy;
        private ExLabel lblFailedToCopyValue;
        private ExButton btnOK;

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
            this.lblSuccessfullyCopied = new IxlaNex.Controls.ExLabel();
            this.lblSuccessfullyCopiedValue = new IxlaNex.Controls.ExLabel();
            this.lblTotalCopiedSize = new IxlaNex.Controls.ExLabel();
            this.lblTotalCopiedSizeValue = new IxlaNex.Controls.ExLabel();
            this.lblSkippedDuplicate = new IxlaNex.Controls.ExLabel();
            this.lblSkippedDuplicateValue = new IxlaNex.Controls.ExLabel();
            this.lblSkippedUnsupported = new IxlaNex.Controls.ExLabel();
            this.lblSkippedUnsupportedValue = new IxlaNex.Controls.ExLabel();
            this.lblFailedToCopy = new IxlaNex.Controls.ExLabel();
            this.lblFailedToCopyValue = new IxlaNex.Controls.ExLabel();
            this.btnOK = new IxlaNex.Controls.ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.lblSuccessfullyCopied);
            this.pnlMain.Controls.Add(this.lblSuccessfullyCopiedValue);
            this.pnlMain.Controls.Add(this.lblTotalCopiedSize);
            this.pnlMain.Controls.Add(this.lblTotalCopiedSizeValue);
            this.pnlMain.Controls.Add(this.lblSkippedDuplicate);
            this.pnlMain.Controls.Add(this.lblSkippedDuplicateValue);
            this.pnlMain.Controls.Add(this.lblSkippedUnsupported);
            this.pnlMain.Controls.Add(this.lblSkippedUnsupportedValue);
            this.pnlMain.Controls.Add(this.lblFailedToCopy);
            this.pnlMain.Controls.Add(this.lblFailedToCopyValue);
            this.pnlMain.Controls.Add(this.btnOK);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.IPodCopyInfoForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(304, 161);
            this.pnlMain.TabIndex = 0;
            // 
            // lblSuccessfullyCopied
            // 
            this.lblSuccessfullyCopied.AutoSize = true;
            this.lblSuccessfullyCopied.Location = new System.Drawing.Point(10, 12);
            this.lblSuccessfullyCopied.Name = "lblSuccessfullyCopied";
            this.lblSuccessfullyCopied.pCustomizable = true;
            this.lblSuccessfullyCopied.pID = "lblSuccessfullyCopied.pnlMain.IPodCopyInfoForm..";
            this.lblSuccessfullyCopied.pTooltipID = null;
            this.lblSuccessfullyCopied.Size = new System.Drawing.Size(80, 13);
            this.lblSuccessfullyCopied.TabIndex = 0;
            this.lblSuccessfullyCopied.Text = "Copied tracks:";
            // 
            // lblSuccessfullyCopiedValue
            // 
            this.lblSuccessfullyCopiedValue.AutoSize = true;
            this.lblSuccessfullyCopiedValue.Location = new System.Drawing.Point(200, 12);
            this.lblSuccessfullyCopiedValue.Name = "lblSuccessfullyCopiedValue";
            this.lblSuccessfullyCopiedValue.pCustomizable = true;
            this.lblSuccessfullyCopiedValue.pID = "lblSuccessfullyCopiedValue.pnlMain.IPodCopyInfoForm..";
            this.lblSuccessfullyCopiedValue.pTooltipID = null;
            this.lblSuccessfullyCopiedValue.Size = new System.Drawing.Size(13, 13);
            this.lblSuccessfullyCopiedValue.TabIndex = 1;
            this.lblSuccessfullyCopiedValue.Text = "0";
            // 
            // lblTotalCopiedSize
            // 
            this.lblTotalCopiedSize.AutoSize = true;
            this.lblTotalCopiedSize.Location = new System.Drawing.Point(10, 34);
            this.lblTotalCopiedSize.Name = "lblTotalCopiedSize";
            this.lblTotalCopiedSize.pCustomizable = true;
            this.lblTotalCopiedSize.pID = "lblTotalCopiedSize.pnlMain.IPodCopyInfoForm..";
            this.lblTotalCopiedSize.pTooltipID = null;
            this.lblTotalCopiedSize.Size = new System.Drawing.Size(69, 13);
            this.lblTotalCopiedSize.TabIndex = 2;
            this.lblTotalCopiedSize.Text = "Copied size:";
            // 
            // lblTotalCopiedSizeValue
            // 
            this.lblTotalCopiedSizeValue.AutoSize = true;
            this.lblTotalCopiedSizeValue.Location = new System.Drawing.Point(200, 34);
            this.lblTotalCopiedSizeValue.Name = "lblTotalCopiedSizeValue";
            this.lblTotalCopiedSizeValue.pCustomizable = true;
            this.lblTotalCopiedSizeValue.pID = "lblTotalCopiedSizeValue.pnlMain.IPodCopyInfoForm..";
            this.lblTotalCopiedSizeValue.pTooltipID = null;
            this.lblTotalCopiedSizeValue.Size = new System.Drawing.Size(13, 13);
            this.lblTotalCopiedSizeValue.TabIndex = 3;
            this.lblTotalCopiedSizeValue.Text = "0";
            // 
            // lblSkippedDuplicate
            // 
            this.lblSkippedDuplicate.AutoSize = true;
            this.lblSkippedDuplicate.Location = new System.Drawing.Point(10, 56);
            this.lblSkippedDuplicate.Name = "lblSkippedDuplicate";
            this.lblSkippedDuplicate.pCustomizable = true;
            this.lblSkippedDuplicate.pID = "lblSkippedDuplicate.pnlMain.IPodCopyInfoForm..";
            this.lblSkippedDuplicate.pTooltipID = null;
            this.lblSkippedDuplicate.Size = new System.Drawing.Size(160, 13);
            this.lblSkippedDuplicate.TabIndex = 4;
            this.lblSkippedDuplicate.Text = "Skipped (already there):";
            // 
            // lblSkippedDuplicateValue
            // 
            this.lblSkippedDuplicateValue.AutoSize = true;
            this.lblSkippedDuplicateValue.Location = new System.Drawing.Point(200, 56);
            this.lblSkippedDuplicateValue.Name = "lblSkippedDuplicateValue";
            this.lblSkippedDuplicateValue.pCustomizable = true;
            this.lblSkippedDuplicateValue.pID = "lblSkippedDuplicateValue.pnlMain.IPodCopyInfoForm..";
            this.lblSkippedDuplicateValue.pTooltipID = null;
            this.lblSkippedDuplicateValue.Size = new System.Drawing.Size(13, 13);
            this.lblSkippedDuplicateValue.TabIndex = 5;
            this.lblSkippedDuplicateValue.Text = "0";
            // 
            // lblSkippedUnsupported
            // 
            this.lblSkippedUnsupported.AutoSize = true;
            this.lblSkippedUnsupported.Location = new System.Drawing.Point(10, 78);
            this.lblSkippedUnsupported.Name = "lblSkippedUnsupported";
            this.lblSkippedUnsupported.pCustomizable = true;
            this.lblSkippedUnsupported.pID = "lblSkippedUnsupported.pnlMain.IPodCopyInfoForm..";
            this.lblSkippedUnsupported.pTooltipID = null;
            this.lblSkippedUnsupported.Size = new System.Drawing.Size(160, 13);
            this.lblSkippedUnsupported.TabIndex = 6;
            this.lblSkippedUnsupported.Text = "Skipped (unsupported files):";
            // 
            // lblSkippedUnsupportedValue
            // 
            this.lblSkippedUnsupportedValue.AutoSize = true;
            this.lblSkippedUnsupportedValue.Location = new System.Drawing.Point(200, 78);
            this.lblSkippedUnsupportedValue.Name = "lblSkippedUnsupportedValue";
            this.lblSkippedUnsupportedValue.pCustomizable = true;
            this.lblSkippedUnsupportedValue.pID = "lblSkippedUnsupportedValue.pnlMain.IPodCopyInfoForm..";
            this.lblSkippedUnsupportedValue.pTooltipID = null;
            this.lblSkippedUnsupportedValue.Size = new System.Drawing.Size(13, 13);
            this.lblSkippedUnsupportedValue.TabIndex = 7;
            this.lblSkippedUnsupportedValue.Text = "0";
            // 
            // lblFailedToCopy
            // 
            this.lblFailedToCopy.AutoSize = true;
            this.lblFailedToCopy.Location = new System.Drawing.Point(10, 100);
            this.lblFailedToCopy.Name = "lblFailedToCopy";
            this.lblFailedToCopy.pCustomizable = true;
            this.lblFailedToCopy.pID = "lblFailedToCopy.pnlMain.IPodCopyInfoForm..";
            this.lblFailedToCopy.pTooltipID = null;
            this.lblFailedToCopy.Size = new System.Drawing.Size(100, 13);
            this.lblFailedToCopy.TabIndex = 8;
            this.lblFailedToCopy.Text = "Failed to copy:";
            // 
            // lblFailedToCopyValue
            // 
            this.lblFailedToCopyValue.AutoSize = true;
            this.lblFailedToCopyValue.Location = new System.Drawing.Point(200, 100);
            this.lblFailedToCopyValue.Name = "lblFailedToCopyValue";
            this.lblFailedToCopyValue.pCustomizable = true;
            this.lblFailedToCopyValue.pID = "lblFailedToCopyValue.pnlMain.IPodCopyInfoForm..";
            this.lblFailedToCopyValue.pTooltipID = null;
            this.lblFailedToCopyValue.Size = new System.Drawing.Size(13, 13);
            this.lblFailedToCopyValue.TabIndex = 9;
            this.lblFailedToCopyValue.Text = "0";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(201, 130);
            this.btnOK.Name = "btnOK";
            this.btnOK.pCustomizable = true;
            this.btnOK.pEnableContextMenu = true;
            this.btnOK.pID = "btnOK.pnlMain.IPodCopyInfoForm..";
            this.btnOK.pTooltipID = null;
            this.btnOK.Size = new System.Drawing.Size(95, 23);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // IPodCopyInfoForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(304, 161);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPodCopyInfoForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Completed";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Constructor

        internal IPodCopyInfoForm(Form parentForm)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();

                // If GetLabel(32) returns null or an empty string, the designer title stays.
                string title = AuthorizationHelper.GetLabel(32);
                if (!string.IsNullOrEmpty(title))
                {
                    this.Text = title;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here and not rethrown.
                Logger.LogException("d926080d-2258-433f-b053-68d22402d830", ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>Size of the copied tracks, as shown.</summary>
        internal string pTotalCopiedSize
        {
            // Takes a string the caller has already formatted. The label sizes itself and grows to
            // the right from x=200.
            get { return lblTotalCopiedSizeValue.Text; }
            set { lblTotalCopiedSizeValue.Text = value; }
        }

        /// <summary>
        /// Number of tracks copied, as text. It reads "0" until this is set.
        /// </summary>
        internal string pSuccessfullyCopiedTracksCount
        {
            get { return lblSuccessfullyCopiedValue.Text; }
            set { lblSuccessfullyCopiedValue.Text = value; }
        }

        /// <summary>Tracks skipped because they were already at the destination.</summary>
        internal string pSkippedDuplicateTracksCount
        {
            get { return lblSkippedDuplicateValue.Text; }
            set { lblSkippedDuplicateValue.Text = value; }
        }

        /// <summary>Files skipped because the iPod can't play them.</summary>
        internal string pSkippedUnsupportedTracksCount
        {
            get { return lblSkippedUnsupportedValue.Text; }
            set { lblSkippedUnsupportedValue.Text = value; }
        }

        /// <summary>
        /// Number of tracks whose copy failed, as text.
        /// </summary>
        internal string pFailedToCopyTracksCount
        {
            get { return lblFailedToCopyValue.Text; }
            set { lblFailedToCopyValue.Text = value; }
        }

        #endregion
    }
}
