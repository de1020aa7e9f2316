/*
 * Modal prompt whose answer is the form's DialogResult. The Folder, Files and CD buttons route
 * through Answer as OK, No and Yes. Cancel closes the dialog without code, through its
 * DialogResult and the form's CancelButton. Errors during construction are logged rather than
 * thrown.
 */
using System;
using System.Windows.Forms;

using IxlaNex.Controls;

namespace MusicManager.Forms
{
    /// <summary>
    /// Asks where the tracks to add to the iPod come from. The answer is the dialog result:
    /// OK: a folder, No: files, Yes: an audio CD, Cancel: nothing.
    /// </summary>
    internal class AddTracksSourcePromptForm : ExForm
    {
        #region Designer

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblPrompt;
        private ExButton btnFolder;
        private ExButton btnFiles;
        private ExButton btnCD;
        private ExButton btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The four buttons sit in a row at y 50, each starting 101 pixels after the last (95 wide
        /// plus a 6-pixel gap). AcceptButton makes Enter choose Folder, and CancelButton makes Esc
        /// answer Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new IxlaNex.Controls.ExPanel();
            this.lblPrompt = new IxlaNex.Controls.ExLabel();
            this.btnFolder = new IxlaNex.Controls.ExButton();
            this.btnFiles = new IxlaNex.Controls.ExButton();
            this.btnCD = new IxlaNex.Controls.ExButton();
            this.btnCancel = new IxlaNex.Controls.ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.lblPrompt);
            this.pnlMain.Controls.Add(this.btnFolder);
            this.pnlMain.Controls.Add(this.btnFiles);
            this.pnlMain.Controls.Add(this.btnCD);
            this.pnlMain.Controls.Add(this.btnCancel);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.AddTracksSourcePromptForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(414, 81);
            this.pnlMain.TabIndex = 0;
            // 
            // lblPrompt
            // 
            this.lblPrompt.AutoSize = true;
            this.lblPrompt.Location = new System.Drawing.Point(8, 12);
            this.lblPrompt.Name = "lblPrompt";
            this.lblPrompt.pCustomizable = true;
            this.lblPrompt.pID = "lblPrompt.pnlMain.AddTracksSourcePromptForm..";
            this.lblPrompt.pTooltipID = null;
            this.lblPrompt.Size = new System.Drawing.Size(300, 13);
            this.lblPrompt.TabIndex = 0;
            this.lblPrompt.Text = "Add all the tracks of a folder, chosen files, or rip the tracks of an audio CD.";
            // 
            // btnFolder
            // 
            this.btnFolder.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnFolder.Location = new System.Drawing.Point(8, 50);
            this.btnFolder.Name = "btnFolder";
            this.btnFolder.pCustomizable = true;
            this.btnFolder.pEnableContextMenu = true;
            this.btnFolder.pID = "btnFolder.pnlMain.AddTracksSourcePromptForm..";
            this.btnFolder.pTooltipID = null;
            this.btnFolder.Size = new System.Drawing.Size(95, 23);
            this.btnFolder.TabIndex = 1;
            this.btnFolder.Text = "Folder...";
            this.btnFolder.UseVisualStyleBackColor = true;
            this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
            // 
            // btnFiles
            // 
            this.btnFiles.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnFiles.Location = new System.Drawing.Point(109, 50);
            this.btnFiles.Name = "btnFiles";
            this.btnFiles.pCustomizable = true;
            this.btnFiles.pEnableContextMenu = true;
            this.btnFiles.pID = "btnFiles.pnlMain.AddTracksSourcePromptForm..";
            this.btnFiles.pTooltipID = null;
            this.btnFiles.Size = new System.Drawing.Size(95, 23);
            this.btnFiles.TabIndex = 2;
            this.btnFiles.Text = "Files...";
            this.btnFiles.UseVisualStyleBackColor = true;
            this.btnFiles.Click += new System.EventHandler(this.btnFiles_Click);
            // 
            // btnCD
            // 
            this.btnCD.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnCD.Location = new System.Drawing.Point(210, 50);
            this.btnCD.Name = "btnCD";
            this.btnCD.pCustomizable = true;
            this.btnCD.pEnableContextMenu = true;
            this.btnCD.pID = "btnCD.pnlMain.AddTracksSourcePromptForm..";
            this.btnCD.pTooltipID = null;
            this.btnCD.Size = new System.Drawing.Size(95, 23);
            this.btnCD.TabIndex = 3;
            this.btnCD.Text = "Rip CD";
            this.btnCD.UseVisualStyleBackColor = true;
            this.btnCD.Click += new System.EventHandler(this.btnCD_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(311, 50);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pEnableContextMenu = true;
            this.btnCancel.pID = "btnCancel.pnlMain.AddTracksSourcePromptForm..";
            this.btnCancel.pTooltipID = null;
            this.btnCancel.Size = new System.Drawing.Size(95, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // AddTracksSourcePromptForm
            // 
            this.AcceptButton = this.btnFolder;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(414, 81);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddTracksSourcePromptForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Tracks";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Constructor

        internal AddTracksSourcePromptForm(Form parentForm, MusicManager mm)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger.LogException("51b1ecb1-1941-4a70-bc1b-5f73ef002b63", ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The three choice buttons share this method. The result is set before Close, so whoever
        /// shows the dialog reads the chosen value once it closes.
        /// </summary>
        private void Answer(DialogResult result)
        {
            try
            {
                this.DialogResult = result;
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("b617b039-9ee4-4caf-80a2-6e6ef45e1a18", ex);
            }
        }

        #endregion

        #region Event Handlers

        private void btnFolder_Click(object sender, EventArgs e)
        {
            Answer(DialogResult.OK);
        }

        private void btnFiles_Click(object sender, EventArgs e)
        {
            Answer(DialogResult.No);
        }

        private void btnCD_Click(object sender, EventArgs e)
        {
            Answer(DialogResult.Yes);
        }

        #endregion
    }
}
