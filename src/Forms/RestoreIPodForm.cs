/*
 * Lets the user pick one of the database backups returned by SharePodLib.IPodBackup.GetBackups and
 * restore it onto IPodHelper.iPod. The constructor builds two list columns and fills the list.
 * Each row keeps the backup's full path in its Name, which RestoreSelectedBackup reads back.
 * Selecting a row enables Restore, and a double-click, the Restore button or Enter all lead to
 * RestoreSelectedBackup. That method closes with OK only after IPodBackup.Restore returns without
 * throwing. IPodEjected lets an outside caller close the form with Cancel.
 */
using System;
using System.IO;
using System.Windows.Forms;

using IxlaNex.Controls;
using MusicManager.Classes;
using MusicManager.BackgroundWorkers;

namespace MusicManager.Forms
{
    /// <summary>
    /// Lists the backups of the iPod's database (made before each save, see IPodHelper.InitIPod)
    /// and puts the chosen one back on the iPod. DialogResult OK once the iPod has been restored:
    /// the main window then loads the iPod again.
    /// </summary>
    internal class RestoreIPodForm : ExForm
    {
        #region Designer

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblInfo;
        private ExListView lvBackups;
        private ExButton btnRestore;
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
            this.lblInfo = new IxlaNex.Controls.ExLabel();
            this.lvBackups = new IxlaNex.Controls.ExListView();
            this.btnRestore = new IxlaNex.Controls.ExButton();
            this.btnCancel = new IxlaNex.Controls.ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.lblInfo);
            this.pnlMain.Controls.Add(this.lvBackups);
            this.pnlMain.Controls.Add(this.btnRestore);
            this.pnlMain.Controls.Add(this.btnCancel);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.RestoreIPodForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(376, 261);
            this.pnlMain.TabIndex = 0;
            // 
            // lblInfo
            // 
            this.lblInfo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblInfo.Location = new System.Drawing.Point(5, 6);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.pCustomizable = true;
            this.lblInfo.pID = "lblInfo.pnlMain.RestoreIPodForm..";
            this.lblInfo.pTooltipID = null;
            this.lblInfo.Size = new System.Drawing.Size(366, 30);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.Text = "Choose the backup to restore the iPod's playlists and tracks from. Changes made after it was taken are lost.";
            // 
            // lvBackups
            // 
            this.lvBackups.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lvBackups.Editable = false;
            this.lvBackups.FullRowSelect = true;
            this.lvBackups.HideSelection = false;
            this.lvBackups.Location = new System.Drawing.Point(5, 40);
            this.lvBackups.MultiSelect = false;
            this.lvBackups.Name = "lvBackups";
            this.lvBackups.pCustomizable = true;
            this.lvBackups.pID = "7e3c1b9a-52d4-4f6e-8a0b-1c9d7f2e4a63";
            this.lvBackups.pTooltipID = null;
            this.lvBackups.Size = new System.Drawing.Size(366, 186);
            this.lvBackups.TabIndex = 1;
            this.lvBackups.UseCompatibleStateImageBehavior = false;
            this.lvBackups.View = System.Windows.Forms.View.Details;
            this.lvBackups.SelectedIndexChanged += new System.EventHandler(this.lvBackups_SelectedIndexChanged);
            this.lvBackups.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvBackups_MouseDoubleClick);
            // 
            // btnRestore
            // 
            this.btnRestore.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnRestore.Enabled = false;
            this.btnRestore.Location = new System.Drawing.Point(177, 233);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.pCustomizable = true;
            this.btnRestore.pEnableContextMenu = true;
            this.btnRestore.pID = "btnRestore.pnlMain.RestoreIPodForm..";
            this.btnRestore.pTooltipID = null;
            this.btnRestore.Size = new System.Drawing.Size(95, 23);
            this.btnRestore.TabIndex = 2;
            this.btnRestore.Text = "Restore";
            this.btnRestore.UseVisualStyleBackColor = true;
            this.btnRestore.Click += new System.EventHandler(this.btnRestore_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(276, 233);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pEnableContextMenu = true;
            this.btnCancel.pID = "btnCancel.pnlMain.RestoreIPodForm..";
            this.btnCancel.pTooltipID = null;
            this.btnCancel.Size = new System.Drawing.Size(95, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // RestoreIPodForm
            // 
            this.AcceptButton = this.btnRestore;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(376, 261);
            this.Controls.Add(this.pnlMain);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 200);
            this.Name = "RestoreIPodForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Restore iPod";
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Constructor

        internal RestoreIPodForm(Form parentForm)
            : base(parentForm)
        {
            try
            {
                // This must run before InitListView and LoadBackups, which use the list view it
                // creates.
                InitializeComponent();

                // Columns are added before rows are loaded, so each row's sub item lines up with
                // the second column.
                InitListView();
                LoadBackups();
            }
            catch (Exception ex)
            {
                Logger.LogException("96aea63e-9800-4d84-ae0d-ba2aede8e34a", ex);
            }
        }

        #endregion

        #region Methods

        private void InitListView()
        {
            try
            {
                lvBackups.Columns.Add("Backup", 250, HorizontalAlignment.Left);
                // The first column shows the backup's date and is the one auto-resized to take up
                // spare width. The second shows the size text.
                lvBackups.Columns.Add(AuthorizationHelper.GetLabel(185), 90, HorizontalAlignment.Center);
                lvBackups.pAutoResizeColumnIndex = 0;
                lvBackups.pUseCustomSort = true; // newest first, as listed
                lvBackups.Initialize();
            }
            catch (Exception ex)
            {
                Logger.LogException("aaa9851f-0fb9-46e5-a04d-956c45518dde", ex);
            }
        }

        /// <summary>
        /// Lists the backups of the connected iPod, the newest first.
        /// </summary>
        private void LoadBackups()
        {
            try
            {
                // Cleared first so a reload after a missing file does not duplicate rows.
                lvBackups.ClearItems();

                foreach (FileInfo backup in SharePodLib.IPodBackup.GetBackups())
                {
                    // The visible text is the file's last write time in the current culture's
                    // format. It is for display only.
                    ListViewItem lvi = new ListViewItem(backup.LastWriteTime.ToString());
                    // The full path is stored in Name, and that is what RestoreSelectedBackup
                    // restores from.
                    lvi.Name = backup.FullName;
                    lvi.ToolTipText = backup.Name;

                    ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
                    lvsi.Name = AuthorizationHelper.GetLabel(186);
                    lvsi.Text = Helper.GetFileSizeString(backup.Length);
                    lvi.SubItems.Add(lvsi);

                    lvBackups.Items.Add(lvi);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ffb54acc-e337-4802-a791-ad7eb7f46dea", ex);
            }
        }

        /// <summary>
        /// Puts the selected backup back as the iPod's database.
        /// </summary>
        private void RestoreSelectedBackup()
        {
            try
            {
                // Returns quietly when nothing is selected or no iPod is loaded.
                if (lvBackups.SelectedItems.Count == 0 || IPodHelper.iPod == null)
                {
                    return;
                }

                string backupFile = lvBackups.SelectedItems[0].Name;
                // The file may have been removed since the list was built. The list is reloaded so
                // the stale row disappears, and nothing is restored.
                if (!File.Exists(backupFile))
                {
                    LoadBackups();
                    return;
                }

                // The restore runs on the UI thread, so a wait cursor is shown. The finally block
                // resets it even when Restore throws, and the outer catch then reports the error.
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    SharePodLib.IPodBackup.Restore(IPodHelper.iPod, backupFile);
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                }

                // Reached only when Restore returned without an exception.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("6865faeb-8a04-4d71-a075-685153656f51", ex);
                // The error text appears in a warning box under the form's caption. The form stays
                // open, so another backup can be chosen.
                CustomMessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The iPod has gone: nothing left to restore.
        /// </summary>
        internal void IPodEjected()
        {
            try
            {
                // Cancel tells the caller that nothing was restored.
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("ce805d1a-c0ef-4b2f-a255-71196f5d8f20", ex);
            }
        }

        #endregion

        #region Event Handlers

        private void lvBackups_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Restore is enabled only while a row is selected. The designer starts it
                // disabled.
                btnRestore.Enabled = lvBackups.SelectedItems.Count > 0;
            }
            catch (Exception ex)
            {
                Logger.LogException("c6729131-8fdb-4ea4-a087-bc5ddaf3dfe1", ex);
            }
        }

        private void lvBackups_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            RestoreSelectedBackup();
        }

        private void btnRestore_Click(object sender, EventArgs e)
        {
            RestoreSelectedBackup();
        }

        #endregion
    }
}
