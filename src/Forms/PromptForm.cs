/*
 * Shows a prompt with an optional icon, an info label and one text box, and hands back the trimmed
 * text. The constructor fills the controls and sets OK's enabled state from the default value, and
 * TextChanged keeps that state in step as the user types. On OK the trimmed value goes to the
 * parent's NewName when the parent is a MusicManager, then the form closes with DialogResult.OK.
 * Cancel closes through the button's DialogResult and the CancelButton mapping.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using IxlaNex.Controls;

namespace MusicManager.Forms
{
    /// <summary>
    /// Asks the user for a name (e.g. of a new playlist). On OK the name typed, trimmed, is handed to
    /// the main window (MusicManager.NewName); OK stays disabled while the field is empty.
    /// </summary>
    internal class PromptForm : ExForm
    {
        #region Designer Variables

        private System.ComponentModel.IContainer components = null;
        private PictureBox picImage;
        private ExLabel lblInfo;
        private ExTextBox txtValue;
        private ExButton btnOK;
        private ExButton btnCancel;

        #endregion

        #region Constructor

        internal PromptForm(Form parentForm, string caption, string info, string defaultValue, Icon icon)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();

                Text = caption;
                lblInfo.Text = info;
                // A null default becomes empty, so the Trim calls below and in pValue never see
                // null.
                txtValue.Text = defaultValue ?? string.Empty;
                picImage.Image = icon == null ? null : icon.ToBitmap();
                // Needed because an empty default leaves Text unchanged, so TextChanged does not
                // fire and the designer's enabled OK button would stay active.
                btnOK.Enabled = txtValue.Text.Trim().Length > 0;
            }
            catch (Exception ex)
            {
                Logger.LogException("6d8f8998-94f2-4cf7-8e27-7607cedd287c", ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The name typed, trimmed.
        /// </summary>
        internal string pValue
        {
            // Whitespace-only input counts as empty: "  " gives "", which keeps OK disabled.
            get { return txtValue.Text.Trim(); }
        }

        #endregion

        #region Event Handlers

        private void txtValue_TextChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = pValue.Length > 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Checked again here so a click can never pass an empty name on.
                if (pValue.Length == 0)
                {
                    return;
                }

                // Only a MusicManager parent has the name pushed to it. Other parents get nothing
                // set and can still read pValue.
                if (pParentForm is MusicManager)
                {
                    ((MusicManager)pParentForm).NewName = pValue;
                }

                // The result is set before Close so the caller sees OK.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("e3f3c4d9-bca0-4fd8-866e-a0dbac4e1f2f", ex);
            }
        }

        private void PromptForm_Shown(object sender, EventArgs e)
        {
            // Shown runs once the form is visible, so focus lands in the box and the default text
            // is selected. Typing then replaces it.
            txtValue.Focus();
            txtValue.SelectAll();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            this.picImage = new PictureBox();
            this.lblInfo = new ExLabel();
            this.txtValue = new ExTextBox();
            this.btnOK = new ExButton();
            this.btnCancel = new ExButton();
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).BeginInit();
            this.SuspendLayout();
            // 
            // picImage
            // 
            this.picImage.Location = new Point(12, 12);
            this.picImage.Name = "picImage";
            this.picImage.Size = new Size(32, 32);
            this.picImage.SizeMode = PictureBoxSizeMode.Zoom;
            this.picImage.TabStop = false;
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new Point(56, 12);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.pCustomizable = true;
            this.lblInfo.pID = "lblInfo.PromptForm..";
            this.lblInfo.Size = new Size(266, 32);
            this.lblInfo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtValue
            // 
            this.txtValue.Location = new Point(56, 52);
            this.txtValue.Name = "txtValue";
            this.txtValue.pID = "txtValue.PromptForm..";
            this.txtValue.pSaveSettings = false;
            this.txtValue.Size = new Size(266, 20);
            this.txtValue.TabIndex = 0;
            this.txtValue.TextChanged += new EventHandler(this.txtValue_TextChanged);
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(146, 84);
            this.btnOK.Name = "btnOK";
            this.btnOK.pCustomizable = true;
            this.btnOK.pID = "btnOK.PromptForm..";
            this.btnOK.Size = new Size(85, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(237, 84);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pID = "btnCancel.PromptForm..";
            this.btnCancel.Size = new Size(85, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // PromptForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(334, 119);
            this.Controls.Add(this.picImage);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PromptForm";
            this.ShowInTaskbar = false;
            this.Shown += new EventHandler(this.PromptForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
