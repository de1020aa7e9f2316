/*
 * Lists tracks handed over by the parent window, checks them against a chosen folder and copies
 * the checked ones through an IPodHelper background worker set to CopyToPC. The constructor clones
 * and numbers the tracks, then shows the folder dialog before the form ever appears. FinishLoading
 * then fills iPodHelper.pCopyToPCFiles, keyed by item Name, with the tracks whose target file is
 * not already there. btnCopy_Click sets each entry's Copy flag from its check box and starts the
 * worker. Progress reports mark finished items through Tag and Font, uncheck them and reduce the
 * running totals. The parent form is hidden while this form is open and gets this form's size and
 * position back when it closes.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using IxlaNex.Controls;
using MusicManager.Classes;
using MusicManager.Extensions.System.Windows.Forms;
using MusicManager.BackgroundWorkers;

namespace MusicManager.Forms
{
    /// <summary>
    /// A track can be in one of three states, and its Tag records which. A Tag of ItalicFont means
    /// the track was copied. A Tag of StrickeoutFont means it was skipped or failed. Any other Tag
    /// means it can still be copied. Marked tracks are held unchecked by the ItemCheck handler.
    /// </summary>
    internal class CopyTracksForm : ExForm
    {
        #region Designer

        /// <summary>
        /// Dispose only disposes this container when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private IxlaNex.Controls.ExPanel pnlMain;
        private IxlaNex.Controls.ExLabel lblSummary;
        private IxlaNex.Controls.ExLabel label1;
        private IxlaNex.Controls.ExTextBox txtDestinationPath;
        private IxlaNex.Controls.ExButton btnBrowse;
        private IxlaNex.Controls.ExProgressBar progressBar;
        private IxlaNex.Controls.ExButton btnCopy;
        private IxlaNex.Controls.ExCheckBox chbCheck;
        private IxlaNex.Controls.ExPanel pnlTracks;
        private IxlaNex.Controls.ExListView lvTracks;
        private IxlaNex.Controls.ExButton btnClose;

        /// <summary>
        /// Disposes the designer container, then lets the base form release its own resources.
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
        /// Builds the layout. The destination box is read-only, so the path only changes through
        /// the folder dialog. The progress bar starts hidden and is shown by UpdatePanelTracksSize
        /// while copying. btnCopy is the AcceptButton.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopyTracksForm));
            this.pnlMain = new IxlaNex.Controls.ExPanel();
            this.btnClose = new IxlaNex.Controls.ExButton();
            this.chbCheck = new IxlaNex.Controls.ExCheckBox();
            this.pnlTracks = new IxlaNex.Controls.ExPanel();
            this.lvTracks = new IxlaNex.Controls.ExListView();
            this.btnCopy = new IxlaNex.Controls.ExButton();
            this.progressBar = new IxlaNex.Controls.ExProgressBar();
            this.btnBrowse = new IxlaNex.Controls.ExButton();
            this.txtDestinationPath = new IxlaNex.Controls.ExTextBox();
            this.label1 = new IxlaNex.Controls.ExLabel();
            this.lblSummary = new IxlaNex.Controls.ExLabel();
            this.pnlMain.SuspendLayout();
            this.pnlTracks.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.btnClose);
            this.pnlMain.Controls.Add(this.chbCheck);
            this.pnlMain.Controls.Add(this.pnlTracks);
            this.pnlMain.Controls.Add(this.btnCopy);
            this.pnlMain.Controls.Add(this.progressBar);
            this.pnlMain.Controls.Add(this.btnBrowse);
            this.pnlMain.Controls.Add(this.txtDestinationPath);
            this.pnlMain.Controls.Add(this.label1);
            this.pnlMain.Controls.Add(this.lblSummary);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.CopyTracksForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(376, 301);
            this.pnlMain.TabIndex = 0;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnClose.Location = new System.Drawing.Point(277, 273);
            this.btnClose.Name = "btnClose";
            this.btnClose.pCustomizable = true;
            this.btnClose.pEnableContextMenu = true;
            this.btnClose.pID = "btnClose.pnlMain.CopyTracksForm..";
            this.btnClose.pTooltipID = null;
            this.btnClose.Size = new System.Drawing.Size(95, 23);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // chbCheck
            // 
            this.chbCheck.AutoSize = true;
            this.chbCheck.Checked = true;
            this.chbCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbCheck.Location = new System.Drawing.Point(6, 30);
            this.chbCheck.Name = "chbCheck";
            this.chbCheck.pCanResetSettings = false;
            this.chbCheck.pCustomizable = true;
            this.chbCheck.pDefaultValue = "";
            this.chbCheck.pID = "chbCheck.pnlMain.CopyTracksForm..";
            this.chbCheck.pSaveSettings = false;
            this.chbCheck.pTooltipID = null;
            this.chbCheck.pValue = true;
            this.chbCheck.Size = new System.Drawing.Size(84, 17);
            this.chbCheck.TabIndex = 0;
            this.chbCheck.Text = "Uncheck All";
            this.chbCheck.UseVisualStyleBackColor = true;
            this.chbCheck.CheckedChanged += new System.EventHandler(this.chbCheck_CheckedChanged);
            // 
            // pnlTracks
            // 
            this.pnlTracks.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlTracks.Controls.Add(this.lvTracks);
            this.pnlTracks.Location = new System.Drawing.Point(5, 51);
            this.pnlTracks.Name = "pnlTracks";
            this.pnlTracks.pCustomizable = true;
            this.pnlTracks.pID = "pnlTracks.pnlMain.CopyTracksForm..";
            this.pnlTracks.pTooltipID = null;
            this.pnlTracks.Size = new System.Drawing.Size(366, 217);
            this.pnlTracks.TabIndex = 18;
            // 
            // lvTracks
            // 
            this.lvTracks.CheckBoxes = true;
            this.lvTracks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvTracks.Editable = false;
            this.lvTracks.FullRowSelect = true;
            this.lvTracks.Location = new System.Drawing.Point(0, 0);
            this.lvTracks.MultiSelect = false;
            this.lvTracks.Name = "lvTracks";
            this.lvTracks.pCustomizable = true;
            this.lvTracks.pID = "0d9ed3b2-1f8b-49ab-acfc-b5d7eb5880d0";
            this.lvTracks.pTooltipID = null;
            this.lvTracks.ShowItemToolTips = true;
            this.lvTracks.Size = new System.Drawing.Size(366, 217);
            this.lvTracks.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvTracks.TabIndex = 0;
            this.lvTracks.UseCompatibleStateImageBehavior = false;
            this.lvTracks.View = System.Windows.Forms.View.Details;
            this.lvTracks.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvTracks_ItemCheck);
            this.lvTracks.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvTracks_MouseClick);
            // 
            // btnCopy
            // 
            this.btnCopy.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCopy.Location = new System.Drawing.Point(178, 273);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.pCustomizable = true;
            this.btnCopy.pEnableContextMenu = true;
            this.btnCopy.pID = "btnCopy.pnlMain.CopyTracksForm..";
            this.btnCopy.pTooltipID = null;
            this.btnCopy.Size = new System.Drawing.Size(95, 23);
            this.btnCopy.TabIndex = 2;
            this.btnCopy.Text = "Copy";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.progressBar.Location = new System.Drawing.Point(5, 254);
            this.progressBar.Name = "progressBar";
            this.progressBar.pCanResetSettings = false;
            this.progressBar.pDefaultValue = "";
            this.progressBar.pID = "c5b562c8-515f-4ac7-8814-9fae32ef3d5e";
            this.progressBar.pSaveSettings = false;
            this.progressBar.pTooltipID = null;
            this.progressBar.pValue = 0;
            this.progressBar.Size = new System.Drawing.Size(366, 14);
            this.progressBar.Step = 1;
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 6;
            this.progressBar.Visible = false;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnBrowse.Location = new System.Drawing.Point(276, 5);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.pCustomizable = true;
            this.btnBrowse.pEnableContextMenu = true;
            this.btnBrowse.pID = "btnBrowse.pnlMain.CopyTracksForm..";
            this.btnBrowse.pTooltipID = null;
            this.btnBrowse.Size = new System.Drawing.Size(95, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // txtDestinationPath
            // 
            this.txtDestinationPath.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtDestinationPath.Location = new System.Drawing.Point(84, 7);
            this.txtDestinationPath.Name = "txtDestinationPath";
            this.txtDestinationPath.pCanResetSettings = false;
            this.txtDestinationPath.pDefaultValue = "";
            this.txtDestinationPath.pID = "826377aa-222e-469f-8acc-1f693c21491c";
            this.txtDestinationPath.pSaveSettings = false;
            this.txtDestinationPath.pTooltipID = null;
            this.txtDestinationPath.pValue = "";
            this.txtDestinationPath.ReadOnly = true;
            this.txtDestinationPath.Size = new System.Drawing.Size(188, 20);
            this.txtDestinationPath.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 10);
            this.label1.Name = "label1";
            this.label1.pCustomizable = true;
            this.label1.pID = "label1.pnlMain.CopyTracksForm..";
            this.label1.pTooltipID = null;
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Copy to Folder:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblSummary
            // 
            this.lblSummary.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblSummary.AutoSize = true;
            this.lblSummary.Location = new System.Drawing.Point(3, 278);
            this.lblSummary.Name = "lblSummary";
            this.lblSummary.pCustomizable = true;
            this.lblSummary.pID = "lblSummary.pnlMain.CopyTracksForm..";
            this.lblSummary.pTooltipID = null;
            this.lblSummary.Size = new System.Drawing.Size(142, 13);
            this.lblSummary.TabIndex = 7;
            this.lblSummary.Text = "Tracks: 22  Size: 437.24 MB";
            this.lblSummary.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // CopyTracksForm
            // 
            this.AcceptButton = this.btnCopy;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.ClientSize = new System.Drawing.Size(376, 301);
            this.Controls.Add(this.pnlMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(384, 335);
            this.Name = "CopyTracksForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy to PC";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CopyTracksForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CopyTracksForm_FormClosed);
            this.Load += new System.EventHandler(this.CopyTracksForm_Load);
            this.Shown += new System.EventHandler(this.CopyTracksForm_Shown);
            this.SizeChanged += new System.EventHandler(this.CopyTracksForm_SizeChanged);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.pnlTracks.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Variables
        /// <summary>
        /// Ready is the default value, so a new form counts as idle. btnCopy_Click moves to
        /// Copying, and pressing Close during a copy moves to Finishing. RunWorkerCompleted returns
        /// to Ready.
        /// </summary>
        private enum Status
        {
            Ready,
            Copying,
            Finishing,
        }
        /// <summary>
        /// Maximized means the track panel fills the space of the hidden progress bar.
        /// CurrentPanelTracksState defaults to Maximized, which matches the designer layout.
        /// </summary>
        private enum PanelTracksState
        {
            Maximized,
            Minimized
        }

        /// <summary>
        /// IPodEjected sets this so FormClosing closes without asking to cancel the copy. Load
        /// resets it.
        /// </summary>
        private bool IPodEjectedCloseForm = false;// To track of copy operation, form closure from Code/User

        /// <summary>
        /// Counts progress reports of 0 during one run and is reset at the start of each run. A
        /// non-zero value picks the failure message at completion.
        /// </summary>
        private int FailedToCopyTracksCount = 0;

        /// <summary>
        /// These fonts also serve as markers in item Tags. Tags are compared by reference, so only
        /// these two instances count as markers.
        /// </summary>
        private Font ItalicFont;
        private Font StrickeoutFont;

        /// <summary>
        /// The layout the panel currently has. UpdatePanelTracksSize only acts when this differs
        /// from NeededPanelTracksState.
        /// </summary>
        private PanelTracksState CurrentPanelTracksState;
        private PanelTracksState NeededPanelTracksState;
        private global::MusicManager.BackgroundWorkers.IPodHelper iPodHelper;

        /// <summary>
        /// Set when the folder dialog shown by the constructor is not confirmed with OK. Code that
        /// creates the form can read it.
        /// </summary>
        internal bool Cancelled = false;

        private ExFolderBrowserDialog FolderBrowser = new ExFolderBrowserDialog();
        /// <summary>
        /// While a copy is running, ItemCheck undoes every check change unless this is false.
        /// ProgressChanged lowers it only long enough to uncheck the track it has just finished.
        /// </summary>
        private bool DisableItemCheck = true;
        /// <summary>
        /// Lets btnBrowse_Click reset the check-all box without the handler recounting the list,
        /// because FinishLoading recounts it right after.
        /// </summary>
        private bool SkipCheckAllEvent = false;
        /// <summary>
        /// ItemCheck ignores every event while this is false. This keeps bulk check changes from
        /// being counted twice. Shown sets it once the form is visible.
        /// </summary>
        private bool ListLoaded = false;
        /// <summary>
        /// Number of checked, copyable tracks. lblSummary shows it, and it gates btnCopy.
        /// </summary>
        private int TotalCount = 0;
        /// <summary>
        /// Sum of the checked tracks' sizes. It is parsed from the sub-item keyed by label 185 and
        /// compared with free drive space before copying.
        /// </summary>
        private long TotalSize = 0;
       
        /// <summary>
        /// The parent form, cast in the constructor. The cast throws, and the exception is logged,
        /// if the parent is not a MusicManager.
        /// </summary>
        private MusicManager MM;
        #endregion

        /// <summary>
        /// Starts at Ready, the enum's default value.
        /// </summary>
        private Status CopyStatus;
        #region CopyTracksForm()
        /// <summary>
        /// If both collections are given, allItems wins. The folder dialog opens modally inside the
        /// constructor, with MM as its owner. Only an OK result goes on to FinishLoading; any other
        /// result leaves Cancelled true and the list unchecked against a folder.
        /// </summary>
        internal CopyTracksForm(Form parentForm, ListView.ListViewItemCollection allItems, ListView.SelectedListViewItemCollection selectedItems)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();

                // UpdatePanelTracksSize shrinks the track panel by this height plus 3, so 13
                // pixels.
                this.progressBar.Height = 10;
                ItalicFont = new System.Drawing.Font(Font, FontStyle.Italic | FontStyle.Underline);
                StrickeoutFont = new System.Drawing.Font(Font, FontStyle.Strikeout);

                // Every later reference to the parent, such as hiding it, copying its size and
                // reading its settings, goes through this cast.
                MM = (MusicManager)parentForm;
                iPodHelper = new global::MusicManager.BackgroundWorkers.IPodHelper(MM);

                InitTrackListView();
                lblSummary.Text = AuthorizationHelper.GetLabel(374);
                this.WindowState = MM.WindowState;

                this.MinimumSize = MM.MinimumSize;
                this.Size = MM.Size;

                // Items must be in the list before FinishLoading walks it to build the copy
                // dictionary.
                if (allItems != null)
                    PreloadTrackList(allItems);
                else if (selectedItems != null)
                    PreloadTrackList(selectedItems);

                // The action is set before the handlers are attached. FormClosed resets it to
                // None, and ProgressChanged ignores reports when it is anything other than
                // CopyToPC.
                iPodHelper.pAction = global::MusicManager.BackgroundWorkers.IPodHelper.iPodAction.CopyToPC;
                iPodHelper.ProgressChanged += new ProgressChangedEventHandler(iPodHelper_ProgressChanged);
                iPodHelper.RunWorkerCompleted += new RunWorkerCompletedEventHandler(iPodHelper_RunWorkerCompleted);

                // The last folder is stored under the key label 30, which SaveFolderPath also
                // uses. It is reused only if the directory still exists; otherwise the user's
                // Music folder is the starting point.
                string defPath = Convert.ToString(MusicManager.Settings.GetValue(AuthorizationHelper.GetLabel(30), string.Empty));
                
                if (System.IO.Directory.Exists(defPath))
                    FolderBrowser.SelectedPath = defPath;
                else
                    FolderBrowser.SelectedPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);

                txtDestinationPath.Text = FolderBrowser.SelectedPath;
                if (FolderBrowser.ShowDialog(MM) == DialogResult.OK)
                {
                    SaveFolderPath(FolderBrowser.SelectedPath);
                    txtDestinationPath.Text = FolderBrowser.SelectedPath;
                    
                    // The form is not visible yet, so FinishLoading leaves ListLoaded false, and
                    // Shown turns it on. pathChanged is false because no tooltips or fonts have
                    // been changed yet.
                    FinishLoading(false);
                }
                else
                {
                    this.Cancelled = true;
                }
            }
            catch (Exception ex)
            {
                
                Logger.LogException("bde6d318-4cc4-41cf-8141-86f24a867790", ex);
            }
        }

        #endregion

        #region Event Handlers

        #region CopyTracksForm_Load
        /// <summary>
        /// Takes the parent's size and position and hides the parent, so this form appears to
        /// replace it. FormClosing hands both values back.
        /// </summary>
        private void CopyTracksForm_Load(object sender, EventArgs e)
        {
            try
            {
                IPodEjectedCloseForm = false;
                this.Size = MM.Size;
                this.Location = MM.Location;
                MM.Visible = false;
            }
            catch (Exception ex)
            {
                
                Logger.LogException("cc16e408-6079-46b4-89e0-cbb35e2a5bf4", ex);
            }
        }
        #endregion

        #region CopyTracksForm_Shown
        /// <summary>
        /// Check-change events only start counting from here. Focus goes to Copy when something can
        /// be copied, and to Browse otherwise.
        /// </summary>
        private void CopyTracksForm_Shown(object sender, EventArgs e)
        {
            try
            {
                ListLoaded = true;
                if (btnCopy.Enabled)
                    btnCopy.Focus();
                else
                    btnBrowse.Focus();
            }
            catch (Exception ex)
            {
                
                Logger.LogException("b0230f47-18f8-4a65-8ad7-5391b0277104", ex);
            }
        }
        #endregion

        #region CopyTracksForm_FormClosing
        /// <summary>
        /// Closing while the worker is busy, and not because of an eject, asks for confirmation;
        /// any answer other than Yes keeps the form open. On Yes, the handlers are detached before
        /// CancelAsync, so later reports and the completion event no longer touch this form.
        /// </summary>
        private void CopyTracksForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (IPodEjectedCloseForm == false && iPodHelper.IsBusy)
                {
                    // Show cancelation message.
                    if (CustomMessageBox.Show(AuthorizationHelper.GetLabel(113),
                                          AuthorizationHelper.GetLabel(47),
                                          MessageBoxButtons.YesNo,
                                          MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }

                    iPodHelper.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(iPodHelper_RunWorkerCompleted);
                    iPodHelper.ProgressChanged -= new ProgressChangedEventHandler(iPodHelper_ProgressChanged);
                    iPodHelper.CancelAsync();
                }

                // Runs on every close that is not cancelled, including after an eject, so the
                // parent is always shown again with this form's bounds.
                MM.Size = this.Size;
                MM.Location = this.Location;
                MM.Visible = true;
            }
            catch (Exception ex)
            {
                
                
                Logger.LogException("68982842-e095-4774-ae12-1def96a8120d", ex);
            }
        }
        #endregion

        #region CopyTracksForm_FormClosed
        /// <summary>
        /// Removing a delegate that is no longer attached has no effect, so detaching here again is
        /// harmless after FormClosing. Setting the action to None makes any late ProgressChanged
        /// report return at once.
        /// </summary>
        private void CopyTracksForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                iPodHelper.ProgressChanged -= new ProgressChangedEventHandler(iPodHelper_ProgressChanged);
                iPodHelper.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(iPodHelper_RunWorkerCompleted);
                iPodHelper.pAction = global::MusicManager.BackgroundWorkers.IPodHelper.iPodAction.None;
            }
            catch (Exception ex)
            {
                
                Logger.LogException("3ff4874d-5467-4e7c-953d-3d9935bade7c", ex);
            }
        }
        #endregion

        #region btnCopy_Click
        /// <summary>
        /// Checks free space, locks the UI into Copying, copies each check state into the matching
        /// pCopyToPCFiles entry and starts the worker. For example, with 10 entries of which 3 are
        /// unchecked, the progress bar's Maximum becomes 7.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(txtDestinationPath.Text);
                // Network paths whose root starts with two backslashes get no DriveInfo, so the
                // space check is skipped for them. For example, with 2 GB free and TotalSize at 3
                // GB, the message is shown and nothing is copied.
                DriveInfo drive = dInfo.Root.FullName.StartsWith(@"\\") ? null : new DriveInfo(dInfo.Root.FullName);
                if (drive != null && drive.AvailableFreeSpace < TotalSize)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(583, Helper.GetFileSizeString(drive.AvailableFreeSpace), Helper.GetFileSizeString(TotalSize)),
                        AuthorizationHelper.GetLabel(99), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                FailedToCopyTracksCount = 0;
                btnCopy.Enabled = false;
                txtDestinationPath.Enabled = btnBrowse.Enabled = false;
                this.CopyStatus = Status.Copying;

                btnCopy.Text = AuthorizationHelper.GetLabel(377);
                chbCheck.Enabled = false;

                // The sort happens before the loop below reads check boxes through the item index
                // stored in each entry by FinishLoading.
                lvTracks.SortByColumn(0, SortOrder.Ascending);
                progressBar.Value = 0;

                // Shrinks the track panel and shows the progress bar for the run.
                NeededPanelTracksState = PanelTracksState.Minimized;
                UpdatePanelTracksSize();

                List<int> fileIDs = new List<int>();
                int totalCopyFileCount = 0;
                // The loop writes entries back into the dictionary, so it walks a separate list of
                // keys instead of the live Keys collection.
                foreach (int fID in iPodHelper.pCopyToPCFiles.Keys) fileIDs.Add(fID);
                totalCopyFileCount = iPodHelper.pCopyToPCFiles.Count;

                global::MusicManager.BackgroundWorkers.IPodHelper.CopyToPCFile cpFile;
                foreach (int fileID in fileIDs)
                {
                    // Each entry is read, has its Copy flag changed and is stored back under its
                    // key at the end of the loop body.
                    cpFile = iPodHelper.pCopyToPCFiles[fileID];
                    if (lvTracks.Items[cpFile.ListViewItemIndex].Checked)
                    {
                        cpFile.Copy = true;
                    }
                    else
                    {
                        cpFile.Copy = false;
                        totalCopyFileCount--;
                    }
                    iPodHelper.pCopyToPCFiles[fileID] = cpFile;
                }

                progressBar.Maximum = totalCopyFileCount;
                btnClose.Text = AuthorizationHelper.GetLabel(400);

                // Column sorting stays off until completion, because ProgressChanged finds items
                // by their position in the list.
                lvTracks.pDisableColumnSortOnClick = true;

                iPodHelper.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                
                
                Logger.LogException("1533dece-84fb-47e0-b852-ac855c74ef22", ex);
            }
        } 
        #endregion

        #region btnClose_Click
        /// <summary>
        /// When idle, this simply closes the form. During a copy it only asks the worker to cancel
        /// and disables itself; RunWorkerCompleted re-enables the controls. IPodEjected also calls
        /// this.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.CopyStatus == Status.Ready)
                {
                    this.Close();
                }
                else
                {
                    btnClose.Text = AuthorizationHelper.GetLabel(84); ;
                    this.CopyStatus = Status.Finishing;
                    lvTracks.pDisableColumnSortOnClick = true;
                    btnClose.Enabled = false;

                    iPodHelper.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                
                Logger.LogException("fad7349c-f4fb-460f-b22a-22b0ea3a7bd7", ex);
            }
        }
        #endregion

        #region btnBrowse_Click
        /// <summary>
        /// Picking a new folder rebuilds the copy list. The check-all box is reset with
        /// SkipCheckAllEvent raised, so its handler only updates its caption. FinishLoading(true)
        /// gives untouched tracks back their original tooltip and font.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                if (FolderBrowser.ShowDialog(MM) == DialogResult.OK)
                {
                    this.SkipCheckAllEvent = true;
                    chbCheck.Checked = true;
                    this.SkipCheckAllEvent = false;

                    SaveFolderPath(FolderBrowser.SelectedPath);
                    txtDestinationPath.Text = FolderBrowser.SelectedPath;
                    
                    this.FinishLoading(true);
                    if (btnCopy.Enabled)
                        btnCopy.Focus();
                    else
                        btnBrowse.Focus();
                }
            }
            catch (Exception ex)
            {
                
                Logger.LogException("d28c79fc-46d6-4cc0-9e28-7a80545784c3", ex);
            }
        }
        #endregion

        #region chbCheck_CheckedChanged
        /// <summary>
        /// Checking or unchecking the box applies to every unmarked track. ListLoaded is lowered so
        /// ItemCheck ignores each change while the totals are rebuilt directly. For example, with 5
        /// tracks of which 2 are marked, checking gives TotalCount 3. Unchecking disables Copy.
        /// </summary>
        private void chbCheck_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chbCheck.Checked == true)
                    chbCheck.Text = AuthorizationHelper.GetLabel(624);
                else
                {
                    chbCheck.Text = AuthorizationHelper.GetLabel(623);
                    btnCopy.Enabled = false;
                }

                if (SkipCheckAllEvent == true) return;
                ListLoaded = false;
                TotalCount = 0;
                TotalSize = 0;
                foreach (ListViewItem item in lvTracks.Items)
                {
                    // Marked tracks (copied, already present or failed) keep their unchecked state
                    // and are not counted.
                    if ((item.Tag == ItalicFont) || (item.Tag == StrickeoutFont)) continue;
                    item.Checked = chbCheck.Checked;
                    if (chbCheck.Checked)
                    {
                        TotalCount++;
                        TotalSize += Convert.ToInt64(item.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                    }
                }
                ListLoaded = true;
                lblSummary.Text = AuthorizationHelper.GetLabel(371) + TotalCount.ToString() + AuthorizationHelper.GetLabel(372) + Helper.GetFileSizeString(TotalSize);
                
                // This only enables Copy when something is checked; the unchecked case was already
                // handled above.
                if (lvTracks.CheckedItems.Count > 0)
                    btnCopy.Enabled = true;
                
                if (btnCopy.Enabled)
                    btnCopy.Focus();
                else
                    btnBrowse.Focus();
            }
            catch (Exception ex)
            {
                
                Logger.LogException("0507a7e5-7ed1-4f30-aa9a-d2591683f16e", ex);
            }
        }
        #endregion

        #region lvTracksCheckStateChanged
        /// <summary>
        /// Keeps TotalCount and TotalSize in step with single check changes. Events are ignored
        /// while ListLoaded is false. During Copying or Finishing a change is undone unless
        /// DisableItemCheck has been lowered. Marked tracks are always forced to unchecked.
        /// </summary>
        private void lvTracks_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                if (ListLoaded == false) return;

                if ((this.CopyStatus != Status.Ready) && (DisableItemCheck == true))
                {
                    e.NewValue = e.CurrentValue;
                    return;
                }

                ListViewItem lvItem = ((ExListView)sender).Items[e.Index];
                if ((lvItem.Tag == ItalicFont) || (lvItem.Tag == StrickeoutFont))
                {
                    e.NewValue = CheckState.Unchecked;    
                }
                // While copying, ProgressChanged adjusts the totals itself, so this handler stops
                // here after forcing marked items unchecked.
                if(this.CopyStatus == Status.Copying)
                    return;

                // Only a real state change adjusts the totals. The size is read from the sub-item
                // keyed by label 185 and must parse as a whole number.
                if (e.CurrentValue == CheckState.Unchecked && e.NewValue == CheckState.Checked)
                {
                    TotalCount++;
                    TotalSize += Convert.ToInt64(lvItem.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                }

                else if (e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Unchecked)
                    if (TotalCount > 0 && TotalCount > 0)
                    {
                        TotalSize -= Convert.ToInt64(lvItem.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                        TotalCount--;
                    }

                // Marked tracks were already forced unchecked above; for them the summary and the
                // Copy button are left unchanged.
                if ((lvItem.Tag == ItalicFont) || (lvItem.Tag == StrickeoutFont))
                    e.NewValue = CheckState.Unchecked;
                else
                {
                    lblSummary.Text = AuthorizationHelper.GetLabel(371) + TotalCount.ToString() + AuthorizationHelper.GetLabel(372) + Helper.GetFileSizeString(TotalSize);
                    if (TotalCount > 0)
                        btnCopy.Enabled = true;
                    else
                        btnCopy.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("5268af74-a517-4725-8f0e-faacc512982e", ex);
            }
        }
        #endregion

        #region CopyTracksForm_SizeChanged
        /// <summary>
        /// Skips minimized windows, because their reported size would distort the panel height.
        /// Repeat calls are harmless, since UpdatePanelTracksSize returns once the panel already
        /// has the needed state.
        /// </summary>
        private void CopyTracksForm_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (WindowState == FormWindowState.Minimized)
                    return;

                UpdatePanelTracksSize();
            }
            catch (Exception ex)
            {

                Logger.LogException("a48eb676-ede0-44f3-a67d-e8926f0fcff4", ex);
            }
        }
        #endregion

        #region iPodHelper_RunWorkerCompleted
        /// <summary>
        /// Runs on the UI thread when the worker ends, whether it finished or was cancelled. It
        /// fills the bar, returns to Ready, re-enables the controls, reports the result and hides
        /// the progress bar again. Copy is re-enabled only if some track is still checked.
        /// </summary>
        private void iPodHelper_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                progressBar.Value = progressBar.Maximum;
                
                btnCopy.RestoreCustomText(AuthorizationHelper.GetLabel(2));
                btnClose.RestoreCustomText(AuthorizationHelper.GetLabel(323));

                this.CopyStatus = Status.Ready;
                lvTracks.pDisableColumnSortOnClick = false;
                
                btnClose.Enabled = true;
                chbCheck.Enabled = true;
                txtDestinationPath.Enabled = btnBrowse.Enabled = true;
                
                if (lvTracks.CheckedItems.Count > 0)
                    btnCopy.Enabled = true;

                // For successes, the suffix "s" is added for 0 or more than 1 track. For example,
                // 1 copied track gives no suffix, while 0 or 3 give "s".
                string plural = string.Empty;
                if (FailedToCopyTracksCount > 0)
                {
                    if (FailedToCopyTracksCount > 1)
                    {
                        plural = "s"; 
                    }
                    CustomMessageBox.Show(
                        AuthorizationHelper.GetMessage(447, FailedToCopyTracksCount.ToString(), plural),
                        AuthorizationHelper.GetMessage(446, plural), 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // The success count comes from the list markers, not from the worker.
                    int copiedTracksCount = this.CalculateCopiedTracksCount();
                    if (copiedTracksCount == 0 || copiedTracksCount > 1)
                        plural = "s";
                    CustomMessageBox.Show(
                        AuthorizationHelper.GetMessage(126, copiedTracksCount.ToString(), plural, txtDestinationPath.Text),
                        AuthorizationHelper.GetLabel(32), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                NeededPanelTracksState = PanelTracksState.Maximized;
                UpdatePanelTracksSize();
            }
            catch (Exception ex)
            {

                Logger.LogException("2e24a746-6feb-409b-bcdf-eabf1b80bae9", ex);
            }
        }
        #endregion

        #region iPodHelper_ProgressChanged
        /// <summary>
        /// Handles one finished track, which the worker identifies by its list position in
        /// pCopiedFileIndex. A value of 100 marks the track as copied (italic). A value of 50 marks
        /// it as skipped, with the same tooltip label FinishLoading uses for an existing file. A
        /// value of 0 counts a failure. UserState carries the progress bar value.
        /// </summary>
        private void iPodHelper_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (iPodHelper.pAction != global::MusicManager.BackgroundWorkers.IPodHelper.iPodAction.CopyToPC) return;

                ListViewItem lvItem = lvTracks.Items[iPodHelper.pCopiedFileIndex];
                if (e.ProgressPercentage == 100)
                {
                    // The tooltip gets the destination added in front of its earlier text, so the
                    // original text stays below it.
                    lvItem.Tag = lvItem.Font = ItalicFont;
                    lvItem.ToolTipText = "Copied to " + FolderBrowser.SelectedPath + Environment.NewLine + lvItem.ToolTipText;
                }
                else if (e.ProgressPercentage == 50)
                {
                    lvItem.ToolTipText = AuthorizationHelper.GetLabel(449) + Environment.NewLine + lvItem.ToolTipText;
                    lvItem.Tag = lvItem.Font = StrickeoutFont;
                }
                else if (e.ProgressPercentage == 0)
                {
                    FailedToCopyTracksCount++;
                    lvItem.ToolTipText = AuthorizationHelper.GetLabel(448);
                    lvItem.Tag = lvItem.Font = StrickeoutFont;
                }


                // Lowering the guard lets this uncheck go through ItemCheck. Because the status is
                // Copying, ItemCheck returns before touching the totals, and this method reduces
                // them below instead.
                DisableItemCheck = false;
                lvItem.Checked = false;
                DisableItemCheck = true;

                progressBar.Value = Convert.ToInt32(e.UserState);
               
                // The guard keeps TotalCount from going below zero if reports outnumber the
                // checked tracks.
                if (this.TotalCount > 0)
                {
                    TotalSize -= Convert.ToInt64(lvItem.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                    TotalCount--;
                }
                lblSummary.Text = AuthorizationHelper.GetLabel(371) + TotalCount.ToString() + AuthorizationHelper.GetLabel(372) + Helper.GetFileSizeString(TotalSize);
                // Scrolls the list so the track just handled stays in view.
                lvItem.EnsureVisible();
                
            }
            catch (Exception ex)
            {
                
                Logger.LogException("8c8485a1-529c-4dcd-90f9-a68c92be33fe", ex);
            }
        }
        #endregion

        #endregion

        #region lvTracks_MouseClick
        /// <summary>
        /// Right-clicking while idle, if the parent allows list customization, opens a one-item
        /// menu with a 32 by 32 icon. The item opens the column customization dialog.
        /// </summary>
        private void lvTracks_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (CopyStatus != Status.Ready || e.Button != System.Windows.Forms.MouseButtons.Right || MM.pEnableCustomizationForLists == false)
                return;
            //Display popup menu
            // Column chooser

            ImageList imageList = new ImageList();
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            imageList.ImageSize = new System.Drawing.Size(32, 32);
            imageList.Images.Add(global::MusicManager.Properties.Resources.Customize);
            
            IxlaNex.Controls.MenuExtender menuExtender = new IxlaNex.Controls.MenuExtender();
            menuExtender.ImageList = imageList;
            
            ContextMenu cm = new ContextMenu();
            MenuItem mi;

            mi = new MenuItem();
            menuExtender.SetExtEnable(mi, true);
            menuExtender.SetImageIndex(mi, 0);

            mi.Text = AuthorizationHelper.GetLabel(155);
            mi.Click += new EventHandler(mnuItem_Click);
            cm.MenuItems.Add(mi);

            cm.Show((Control)sender, e.Location);
        }
        #endregion

        #region mnuItem_Click
        /// <summary>
        /// The menu item is recognised by comparing its lowercased text with label 155.
        /// </summary>
        void mnuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string strItemName = ((System.Windows.Forms.MenuItem)sender).Text.ToLower();

                if (strItemName == AuthorizationHelper.GetLabel(155).ToLower())
                {
                    lvTracks.ShowCustomizationForm();
                }
            }
            catch (Exception ex)
            {
                
                Logger.LogException("45b2979c-0a42-4b37-a8cb-2d83add9d8b2", ex);
            }
        }
        #endregion

        #region Result methods

        #region SaveFolderPath()
        /// <summary>
        /// Stores the chosen folder under the same settings key the constructor reads, so the
        /// dialog opens there next time. A failure is only logged.
        /// </summary>
        private void SaveFolderPath(string path)
        {
            try
            {
                MusicManager.Settings.SetValue(AuthorizationHelper.GetLabel(30), path);
            }
            catch (Exception ex)
            {
                
                
                Logger.LogException("3360db6e-c6c0-4fca-93bd-a4bfcdfc577b", ex);
            }
        }
        #endregion

        #region PreloadTrackList(for All Items)
        /// <summary>
        /// Copies the given tracks into the list. Duplicates are dropped by comparing item text
        /// case-insensitively, and the first one wins. Each copy's text becomes the value of the
        /// sub-item keyed by label 187. After sorting, each text gets a 1-based number and the
        /// label 498 separator in front. For example, the third sorted track "Intro" becomes "3" +
        /// label 498 + "Intro".
        /// </summary>
        private void PreloadTrackList(ListView.ListViewItemCollection items)
        {
            try
            {
                List<ListViewItem> clonedLvItems = new List<ListViewItem>();
                List<string> addedLocations = new List<string>();
                foreach (ListViewItem listItem in items)
                {
                    if (addedLocations.Contains(listItem.Text.ToLower()) == false)
                    {
                        addedLocations.Add(listItem.Text.ToLower());
                        ListViewItem listItemCp = ExtListViewItem.CloneItem(listItem);
                        listItemCp.Text = listItem.SubItems[AuthorizationHelper.GetLabel(187)].Text;
                        clonedLvItems.Add(listItemCp);
                    }
                }
                ExListView.SortListOfItems(ref clonedLvItems);

                ListViewItem[] subitems = new ListViewItem[clonedLvItems.Count];
                int iNo = 0;

                foreach (ListViewItem item in clonedLvItems)
                {
                    item.Text = Convert.ToString(iNo + 1) + AuthorizationHelper.GetLabel(498) + item.Text;
                    subitems[iNo] = item;
                    iNo++;
                }
                lvTracks.AddRange(subitems);
            }
            catch (Exception ex)
            {
                
                
                Logger.LogException("2a342469-a0b6-42d2-acfd-7423623d2c99", ex);
            }
        }
        #endregion

        #region PreloadTrackList(for selected Items)
        /// <summary>
        /// The same as the overload above, but for the parent's selected items only.
        /// </summary>
        private void PreloadTrackList(ListView.SelectedListViewItemCollection items)
        {
            try
            {
                List<ListViewItem> clonedLvItems = new List<ListViewItem>();
                List<string> addedLocations = new List<string>();
                foreach (ListViewItem listItem in items)
                {
                    if (addedLocations.Contains(listItem.Text.ToLower()) == false)
                    {
                        addedLocations.Add(listItem.Text.ToLower());
                        ListViewItem listItemCp = ExtListViewItem.CloneItem(listItem);
                        listItemCp.Text = listItem.SubItems[AuthorizationHelper.GetLabel(187)].Text;
                        clonedLvItems.Add(listItemCp);
                    }
                }
                ExListView.SortListOfItems(ref clonedLvItems);

                ListViewItem[] subitems = new ListViewItem[clonedLvItems.Count];
                
                int iNo = 0;

                foreach (ListViewItem item in clonedLvItems)
                {
                    item.Text = Convert.ToString(iNo + 1) + AuthorizationHelper.GetLabel(498) + item.Text;
                    subitems[iNo] = item;
                    iNo++;
                }
                lvTracks.AddRange(subitems);
            }
            catch (Exception ex)
            {
                
                
                Logger.LogException("a2164d92-92eb-42ea-a064-90b4c54943c4", ex);
            }
        }
        #endregion

        #region FinishLoading()
        /// <summary>
        /// Rebuilds the copy list for the folder in FolderBrowser.SelectedPath. The totals and
        /// pCopyToPCFiles start from zero. A track whose target file already exists is marked,
        /// unchecked and left out. Every other track gets a dictionary entry and is checked and
        /// counted.
        /// </summary>
        private void FinishLoading(bool pathChanged)
        {
            try
            {
                ListLoaded = false;
                TotalCount = 0;
                TotalSize = 0;

                string basePath = FolderBrowser.SelectedPath;

                iPodHelper.pCopyToPCFiles.Clear();
                string fileName = null;

                //Cross check the existence for prompt
                foreach (ListViewItem item in lvTracks.Items)
                {

                    // The target name is the sub-item keyed by label 187 plus the extension of the
                    // path in the sub-item keyed by label 184. For example, "Intro" with a path
                    // ending in ".mp3" in folder C:\Out gives C:\Out\Intro.mp3.
                    fileName = item.SubItems[AuthorizationHelper.GetLabel(187)].Text + Path.GetExtension(item.SubItems[AuthorizationHelper.GetLabel(184)].Text);

                    // The current tooltip is saved in a sub-item named by label 404, so a later
                    // call with pathChanged can bring it back.
                    ListViewItem.ListViewSubItem tempPath = new ListViewItem.ListViewSubItem();
                    tempPath.Name = AuthorizationHelper.GetLabel(404);
                    tempPath.Text = item.ToolTipText;

                    item.SubItems.Add(tempPath);

                    if (File.Exists(basePath + Path.DirectorySeparatorChar + fileName))
                    {
                        item.ToolTipText = AuthorizationHelper.GetLabel(449);
                        item.Tag = item.Font = this.StrickeoutFont;
                        item.Checked = false;
                    }
                    else
                    {
                        // When the folder changes, a track that is not present there gets its
                        // saved tooltip back. Its Tag becomes the form font, which is not a
                        // marker, so the track can be checked again.
                        if (pathChanged == true)
                        {
                            item.ToolTipText = item.SubItems[AuthorizationHelper.GetLabel(404)].Text;
                            item.Tag = item.Font = this.Font;
                        }
                        //create an item in pCopyToPCFiles dictionary
                        global::MusicManager.BackgroundWorkers.IPodHelper.CopyToPCFile cpFile = new global::MusicManager.BackgroundWorkers.IPodHelper.CopyToPCFile();
                        // Item Name must parse as an integer and be unique. Dictionary Add throws
                        // on a repeated key, which is logged and stops the loop.
                        int fileID = Convert.ToInt32(item.Name);
                        cpFile.ListViewItemIndex = item.Index;
                        cpFile.DestinationPath = Path.Combine(basePath, fileName);
                        cpFile.Copy = true;
                        iPodHelper.pCopyToPCFiles.Add(fileID, cpFile);

                        TotalCount++;
                        TotalSize += Convert.ToInt64(item.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                        item.Checked = true;
                    }
                }

                lblSummary.Text = AuthorizationHelper.GetLabel(371) + TotalCount.ToString() + AuthorizationHelper.GetLabel(372) + Helper.GetFileSizeString(TotalSize);
                if (TotalCount > 0)
                    btnCopy.Enabled = true;
                else
                    btnCopy.Enabled = false;

                //To avoid all the checkchange events
                if (this.Visible == true)
                    this.ListLoaded = true;
            }
            catch (Exception ex)
            {
                
                
                Logger.LogException("c8d03861-53fd-4451-9c24-9cfea6648b6a", ex);
            }
         }
        #endregion

        #region InitTrackListView()
        /// <summary>
        /// Initializes List view for display
        /// </summary>
        private void InitTrackListView()
        {
            // Sets up the name column and the size column, then lets the custom list view apply
            // its own setup.
            try
            {
                // Add columns
                lvTracks.Columns.Add(AuthorizationHelper.GetLabel(253), 292, HorizontalAlignment.Left);
                // The second, narrower column uses label 185, the same label used as the sub-item
                // key when track sizes are read elsewhere in this form.
                lvTracks.Columns.Add(AuthorizationHelper.GetLabel(185), 70, HorizontalAlignment.Center);
                // Set because PreloadTrackList puts a sequence number in front of every item text.
                lvTracks.pListViewItemSorter.pListHasItemNumbering = true;

                lvTracks.pAutoResizeColumnIndex = 0;
                lvTracks.Initialize();
            }
            catch(Exception ex)
            {
                
                Logger.LogException("493a215b-e3d4-4dc5-ab59-55113999eae4", ex);
            }
        }
        #endregion

        #endregion

        #region UpdatePanelTracksSize()
        /// <summary>
        /// Moves the track panel between its full height and a height reduced by the progress bar
        /// plus 3 pixels, and shows or hides the bar to match. Minimized windows and a collapsed
        /// panel are skipped without updating the current state, so the change is applied by a
        /// later call.
        /// </summary>
        private void UpdatePanelTracksSize()
        {
            try
            {
                if (WindowState == FormWindowState.Minimized || pnlTracks.Height == 0)
                    return;

                // Returning when the state already matches keeps repeated resize events from
                // shrinking or growing the panel more than once.
                if (this.CurrentPanelTracksState == NeededPanelTracksState)
                    return;

                if (NeededPanelTracksState == PanelTracksState.Maximized)
                {
                    pnlTracks.Height += this.progressBar.Height + 3;
                    progressBar.Visible = false;
                }
                else
                {
                    pnlTracks.Height -= this.progressBar.Height + 3;
                    progressBar.Visible = true;
                }
                CurrentPanelTracksState = NeededPanelTracksState;
            }
            catch(Exception ex)
            {
                
                Logger.LogException("e01c000d-8a64-4b08-92d6-584be82cb035", ex);
            }
        }
        #endregion

        #region CalculateCopiedTracksCount()
        /// <summary>
        /// Counts unchecked italic tracks, which are the ones ProgressChanged marked as copied. It
        /// counts the whole list, so tracks marked by an earlier run since the last folder choice
        /// are included. An exception is logged, and whatever count was reached is returned.
        /// </summary>
        private int CalculateCopiedTracksCount()
        {
            int copiedTracksCount = 0;
            try
            {

                foreach (ListViewItem item in lvTracks.Items)
                {
                    if (item.Checked == false && item.Font == ItalicFont)
                    {
                        copiedTracksCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("966896b4-7147-49c8-a101-af43ef79ad6f", ex);
            }
            return copiedTracksCount;
        } 
        #endregion

        #region IPod Ejected
        /// <summary>
        /// The flag makes FormClosing skip its confirmation. btnClose_Click then closes the form
        /// when idle or asks a running worker to cancel, and Close is called afterwards in either
        /// case.
        /// </summary>
        internal void IPodEjected()
        {
            try
            {
                IPodEjectedCloseForm = true;
                btnClose_Click(btnClose, new EventArgs());
                this.Close();
            }
            catch (Exception ex)
            {
                
                Logger.LogException("0bc0619d-810b-4a4b-bd5e-b6f987bef4c5", ex);
            }
        } 
        #endregion
    }
}
