/*
 * Lets the user pick tracks from individual files, a folder or an audio CD, shows them in a
 * checkable list with a running count and a size or duration total, and copies the checked ones
 * into a named playlist on the device. Files from the PC are queued by list index into an
 * IPodHelper background worker, whose progress reports mark each item as copied or failed and move
 * the progress bar. CD tracks are first ripped through Windows Media Player. When the rip stops,
 * RipFromCDTimer waits a few ticks, turns the list into file entries and then reuses the PC copy
 * path. An item whose Tag holds ItalicFont or StrickeoutFont can no longer be checked, and
 * CopyStatus makes ItemCheck revert the user's check changes while a copy or rip runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using WMPLib;
using MusicManager.Extensions.Sharepod;
using MusicManager.Classes;
using MusicManager.BackgroundWorkers;
using SharePodLib;
using MusicManager.Extensions;
using System.Threading;
using IxlaNex.Controls;
using System.Windows.Forms.VisualStyles;

namespace MusicManager.Forms
{
    internal class AddTracksForm : ExForm
    {
        #region Member Variables
        /// <summary>
        /// Number of RipFromCDTimer ticks to let pass after a finished rip before the copy starts.
        /// With 5, ticks one to five only raise CurrentWaitTimeAfterCDRipCompleted from 0 to 5, and
        /// the sixth tick converts the list and launches the copy.
        /// </summary>
        private const int MinWaitIntervalsAfterCDRipCompletes = 5;
        private ExFolderBrowserDialog FolderBrowser;
        /// <summary>
        /// Files the media library reports as added while a rip runs. CleanUpAfterRipFromCD deletes
        /// those that lie outside the temporary rip folder and then empties the list, and
        /// LaunchCopyFromCD clears it before each rip.
        /// </summary>
        private List<FileInfo> FilesToDeleteAfterRipFromCD;
        private CustomTimer RipFromCDTimer;
        /// <summary>
        /// Ticks counted so far by RipFromCDTimer_ProgressChanged; set back to 0 once the threshold
        /// is reached.
        /// </summary>
        private int CurrentWaitTimeAfterCDRipCompleted;
        /// <summary>
        /// Set by IPodEjected so that FormClosing skips the confirm-and-cancel prompts and only
        /// restores the main window.
        /// </summary>
        private bool IPodEjectedCloseForm;
        /// <summary>
        /// Stored both as an item's Font and as its Tag, so Tag reference comparisons tell item
        /// states apart: ItalicFont means copied to the playlist.
        /// </summary>
        private Font ItalicFont;
        /// <summary>
        /// Marks items already found on the device, or items whose copy failed; these are kept
        /// unchecked.
        /// </summary>
        private Font StrickeoutFont;
        /// <summary>
        /// Marks CD items for which Windows Media Player has reported rip progress; it also
        /// replaces any strikeout Tag.
        /// </summary>
        private Font UnderlineFont;
        /// <summary>
        /// UpdatePanelTracksSize only resizes while these two differ, so the progress bar's height
        /// is taken from or given back to the track panel once per change.
        /// </summary>
        private PanelTracksState CurrentPanelTracksState;
        private PanelTracksState NeededPanelTracksState;
        /// <summary>
        /// Drive remembered between prompts. SetUpPlaylistFromCD reuses it while its playlist still
        /// has tracks, and PromptForFiles sets it to null before a new CD selection.
        /// </summary>
        private IWMPCdrom SelectedCDRom;
        private IPodHelper iPodHelper;
        /// <summary>
        /// Chooses whether the check totals read the duration sub-item into TotalLength or the
        /// byte-length sub-item into TotalSize, and whether btnOK_Click rips or copies directly.
        /// </summary>
        private bool AddFromCD;
        private WindowsMediaPlayer WMP;
        /// <summary>
        /// RipPlaylist and CDRipper are always assigned together from the same drive by
        /// SetUpPlaylistFromCD, or set to null together.
        /// </summary>
        private IWMPPlaylist RipPlaylist;
        private IWMPCdromRip CDRipper;
        /// <summary>
        /// While true and CopyStatus is not Ready, ItemCheck reverts check changes. The progress
        /// handler lowers it around its own unchecking so that change goes through.
        /// </summary>
        private bool DisableItemCheck;
        private enum PanelTracksState
        {
            Maximized = 0,
            Minimized = 1
        }
        /// <summary>
        /// True between ResizeBegin and ResizeEnd, so SizeChanged lays out only for changes that
        /// are not part of a drag, such as maximize or restore.
        /// </summary>
        private bool ResizeStarted;
        /// <summary>
        /// Files handed in before PromptForFiles through pFilesToAdd. When set, the source dialog
        /// is skipped and these are listed directly. SetUIForLoadingFiles(false) and
        /// AddFromCDSelected reset it to null.
        /// </summary>
        private List<FileInfo> FilesToAdd;
        /// <summary>
        /// When true, chbCheck_CheckedChanged only updates its own text and leaves the items and
        /// totals alone.
        /// </summary>
        private bool SkipCheckAllEvent;
        /// <summary>
        /// TotalCount, TotalSize and TotalLength describe the checked, untagged items. Each list
        /// builder resets them, and ItemCheck adjusts them one item at a time.
        /// </summary>
        private int TotalCount;
        private long TotalSize;
        private double TotalLength;
        private MusicManager MM;
        private SharePodLib.Parsers.iTunesDB.Playlist PlaylistToEdit;
        /// <summary>
        /// While false, ItemCheck returns at once, so checks set by code during list building or
        /// check-all do not change totals that those callers compute themselves. A mouse click on
        /// the list or an OK click sets it back to true.
        /// </summary>
        private bool ListLoaded;
        /// <summary>
        /// Set when the user confirms closing during a copy, so RunWorkerCompleted only syncs the
        /// playlist view and shows no summary.
        /// </summary>
        private bool Cancelled;
        /// <summary>
        /// Ready when idle, Copying from DisableControlsForProcessing, Finishing once the user
        /// cancels. EnableControlsAfterCopy returns it to Ready.
        /// </summary>
        private Status CopyStatus;
        private enum Status
        {
            Ready = 0,
            Copying = 1,
            Finishing = 2
        }
        #endregion Member Variables

        // Properties
        internal List<FileInfo> pFilesToAdd
        {
            // Write-only. It must be set before PromptForFiles runs for the source prompt to be
            // skipped.
            set { FilesToAdd = value; }
        }

        #region Constructor
        /// <summary>
        /// Builds the form for the playlist named playlistName on the loaded device, restores the
        /// last-used browse paths, and wires the copy worker, the rip timer and the Windows Media
        /// Player events. Any failure is logged, and the form is left partly set up.
        /// </summary>
        internal AddTracksForm(string playlistName, MusicManager mm)
            : base(mm)
        {
            try
            {
                InitializeComponent();

                MM = mm;
                // Italic is combined with underline so copied items look different from items that
                // are only underlined during a rip.
                ItalicFont = new Font(Font, FontStyle.Italic | FontStyle.Underline);
                StrickeoutFont = new Font(Font, FontStyle.Strikeout);
                UnderlineFont = new Font(Font, FontStyle.Underline);
                DisableItemCheck = true;
                CopyStatus = Status.Ready;
                // Both start Maximized, which matches the designer layout where the progress bar
                // is hidden, so no resize happens until a copy asks for Minimized.
                CurrentPanelTracksState = NeededPanelTracksState = PanelTracksState.Maximized;
                FilesToDeleteAfterRipFromCD = new List<FileInfo>();

                // btnOK_Click does nothing while this is null.
                PlaylistToEdit = IPodHelper.iPod.GetPlaylistByName(playlistName);
                this.Text += " - " + playlistName;
                this.WindowState = MM.WindowState;
                this.MinimumSize = MM.MinimumSize;

                InitListView();
                lblSummary.Text = AuthorizationHelper.GetLabel(374);

                FolderBrowser = new ExFolderBrowserDialog();
                // The folder and files paths are read back from the settings keys that
                // SaveFolderPath and SaveFilesPath write. A path that no longer exists falls back
                // to My Music.
                string folderPath = Convert.ToString(MusicManager.Settings.GetValue(AuthorizationHelper.GetLabel(326), string.Empty));
                FolderBrowser.SelectedPath = Directory.Exists(folderPath) ? folderPath : Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                string filesPath = Convert.ToString(MusicManager.Settings.GetValue(AuthorizationHelper.GetLabel(327), string.Empty));
                openFileDialog.InitialDirectory = Directory.Exists(filesPath) ? filesPath : Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);

                // One worker per form. Its ProgressChanged marks list items and RunWorkerCompleted
                // ends each copy run.
                iPodHelper = new IPodHelper(MM);
                iPodHelper.ProgressChanged += new ProgressChangedEventHandler(iPodHelper_ProgressChanged);
                iPodHelper.RunWorkerCompleted += new RunWorkerCompletedEventHandler(iPodHelper_RunWorkerCompleted);

                // Delay timer started by AttemptToCopyRippedTracksToIPod once a rip reaches 100
                // percent.
                RipFromCDTimer = new CustomTimer(1000);
                RipFromCDTimer.ProgressChanged += new ProgressChangedEventHandler(RipFromCDTimer_ProgressChanged);

                // MediaChange supplies rip progress, MediaCollectionMediaAdded supplies the ripped
                // file paths, and CdromRipStateChange starts the copy once ripping stops.
                WMP = new WindowsMediaPlayer();
                WMP.MediaChange += WMP_MediaChange;
                WMP.MediaCollectionMediaAdded += WMP_MediaCollectionMediaAdded;
                WMP.CdromRipMediaError += WMP_CdromRipMediaError;
                WMP.CdromRipStateChange += WMP_CdromRipStateChange;
            }
            catch (Exception ex) { Logger.LogException("22ac6701-f0bd-4674-affa-8b42e3fafe01", ex); }
        }
        #endregion Constructor

        #region Events
        #region Control events
        /// <summary>
        /// Keeps TotalCount and TotalSize or TotalLength in step with single check changes, and
        /// enables OK only while something is counted.
        /// </summary>
        private void lvTracks_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                #region Initial Check
                if (!ListLoaded)
                    return;
                // During a copy or rip the user's change is undone by putting the current value
                // back.
                if (CopyStatus != Status.Ready && DisableItemCheck == true)
                {
                    e.NewValue = e.CurrentValue;
                    return;
                }
                #endregion Initial Check

                #region Calculate Display Size Of Selected Files And Counts
                ExListView LV = (ExListView)sender;
                ListViewItem Item = LV.Items[e.Index];
                // Copied, duplicate or failed items are forced to unchecked, so they can never be
                // queued again. When the progress handler unchecks a copied item (Tag already
                // ItalicFont), the change is Checked to Unchecked, so that item's size is
                // subtracted below.
                if (Item.Tag == ItalicFont || Item.Tag == StrickeoutFont)
                {
                    e.NewValue = CheckState.Unchecked;
                }
                // Checking an unchecked 4000000-byte file adds 1 to TotalCount and 4000000 to
                // TotalSize. In a CD list the numeric duration sub-item is added to TotalLength
                // instead.
                if (e.CurrentValue == CheckState.Unchecked && e.NewValue == CheckState.Checked)
                {
                    TotalCount++;
                    if (AddFromCD == true)
                        TotalLength += Convert.ToDouble(Item.SubItems[AuthorizationHelper.GetLabel(391)].Text);
                    else
                        TotalSize += Convert.ToInt64(Item.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                }
                else if (e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Unchecked &&
                    TotalCount > 0 && TotalCount > 0)
                {
                    // Unchecking reverses the same amounts, taken from the same sub-item.
                    if (AddFromCD == true)
                        TotalLength -= Convert.ToDouble(Item.SubItems[AuthorizationHelper.GetLabel(391)].Text);
                    else
                        TotalSize -= Convert.ToInt64(Item.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                    TotalCount--;
                }
                // For tagged items the summary and OK button are left unchanged here; the progress
                // handler refreshes the summary itself.
                if (Item.Tag == ItalicFont || Item.Tag == StrickeoutFont)
                {
                    e.NewValue = CheckState.Unchecked;
                }
                else
                {
                    UpdateUISizeString();
                    if (TotalCount > 0)
                        btnOK.Enabled = true;
                    else
                        btnOK.Enabled = false;
                }
                #endregion Calculate Display Size Of Selected Files And Counts
            }
            catch (Exception ex) { Logger.LogException("8c01aa3d-3dc4-444a-a229-ab4d0a9d8ba5", ex); }
        }
        /// <summary>
        /// Applies the check-all box to every untagged item and recomputes the totals from scratch
        /// rather than adjusting them.
        /// </summary>
        private void chbCheck_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                bool Checked = false;
                // The box's label switches with its state, and unchecking also disables OK unless
                // SkipCheckAllEvent is set.
                if (chbCheck.Checked == true)
                {
                    chbCheck.Text = AuthorizationHelper.GetLabel(624);
                    Checked = true;
                }
                else
                {
                    chbCheck.Text = AuthorizationHelper.GetLabel(623);
                    if (SkipCheckAllEvent == false)
                        btnOK.Enabled = false;
                }
                //Calculate Display Size Of Selected Files And Counts
                if (SkipCheckAllEvent == true)
                    return;                
                // ListLoaded is lowered so the ItemCheck event raised by each Item.Checked
                // assignment below does not add to the totals a second time.
                ListLoaded = false;
                ExListView LV = null;
                LV = lvTracks;
                TotalCount = 0;
                if (LV == null)
                    return;
                TotalSize = 0;
                TotalLength = 0;
                int Count = 0;
                // Tagged items keep their state and are never counted. With 10 items of which 2
                // are strikeout, checking all gives TotalCount 8 and unchecking all gives 0.
                foreach (ListViewItem Item in LV.Items)
                {
                    if (Item.Tag != ItalicFont && Item.Tag != StrickeoutFont)
                    {
                        Item.Checked = chbCheck.Checked;
                        if (Checked == true)
                        {
                            if (AddFromCD == true)
                                TotalLength += Convert.ToDouble(Item.SubItems[AuthorizationHelper.GetLabel(391)].Text);
                            else
                                TotalSize += Convert.ToInt64(Item.SubItems[AuthorizationHelper.GetLabel(185)].Text);
                        }
                        if(chbCheck.Checked == true)
                        {
                            Count++;
                            TotalCount++;
                        }
                    }
                }
                UpdateUISizeString();
                // OK is turned back on only if at least one item ended up checked.
                if (chbCheck.Checked == true && LV.CheckedItems.Count > 0)
                    btnOK.Enabled = true;
            }
            catch (Exception ex) { Logger.LogException("36fe766c-4476-4096-b760-2e2ed3b8b5df", ex); }
        }
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            PromptForFiles();
        }
        /// <summary>
        /// Starts a copy run from the current list, by ripping first for a CD list or by copying
        /// directly for files.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing starts unless MM.IPodWritable returns true.
                if (MM.IPodWritable(true) == false)
                    return;
                // Raised here so ItemCheck handles the events raised while the copy runs.
                ListLoaded = true;
                // The queue is keyed by list index, so entries from an earlier run must not
                // remain.
                iPodHelper.pCopyToIPodFiles.Clear();
                prgCopyProgress.Value = 0;
                if (PlaylistToEdit == null)
                    return;
                if (AddFromCD == true)
                    LaunchCopyFromCD();
                else
                    LaunchCopyFromPC();
            }
            catch (Exception ex) { Logger.LogException("8d467b13-c59d-4da6-a42a-dcb2137883d8", ex);}
        }
        /// <summary>
        /// Picks one of three actions: cancel a running copy, stop a running rip, or close the
        /// form. In the first two cases the button is disabled and CopyStatus becomes Finishing
        /// until the completion handlers restore it.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                if (iPodHelper.IsBusy == true && iPodHelper.pAction == IPodHelper.iPodAction.CopyToIPod)
                {
                    CopyStatus = Status.Finishing;
                    btnCancel.Text = AuthorizationHelper.GetLabel(84);
                    btnCancel.Enabled = false;
                    iPodHelper.CancelAsync();
                }
                else if (IsRipInProgress() == true)
                {
                    #region Finish Ripping CD
                    CopyStatus = Status.Finishing;
                    btnCancel.Text = AuthorizationHelper.GetLabel(84);
                    btnCancel.Enabled = false;
                    // Stopping raises a Stopped rip state. AttemptToCopyRippedTracksToIPod then
                    // sees Finishing and reloads the CD list instead of copying.
                    CDRipper.stopRip();
                    #endregion Finish Ripping CD
                }
                else
                {
                    Close();
                }
            }
            catch (Exception ex) { Logger.LogException("b5b9685c-a213-4c0b-8574-3688ad54f832", ex); }
        }
        /// <summary>
        /// Sets ListLoaded first, so later ItemCheck events count. A right click opens a
        /// customization menu, but only for file lists, while idle and when the main window allows
        /// list customization.
        /// </summary>
        private void lvTracks_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                ListLoaded = true;
                if (CopyStatus != Status.Ready)
                    return;
                if (AddFromCD == true)
                    return;
                if (e.Button == MouseButtons.Right)
                {
                    #region Create Context Menu
                    if (MM.pEnableCustomizationForLists == false)
                        return;
                    // A new single-item menu with a 32x32 icon is built on every right click.
                    ImageList IMGL = new ImageList();
                    IMGL.ColorDepth = ColorDepth.Depth32Bit;
                    IMGL.ImageSize = new Size(32, 32);
                    IMGL.Images.Add(Properties.Resources.Customize);
                    IxlaNex.Controls.MenuExtender Ext = new MenuExtender();
                    Ext.ImageList = IMGL;
                    ContextMenu cnt = new ContextMenu();
                    MenuItem mnuItem;
                    mnuItem = new MenuItem();
                    Ext.SetExtEnable(mnuItem, true);
                    Ext.SetImageIndex(mnuItem, 0);
                    mnuItem.Text = AuthorizationHelper.GetLabel(155);
                    mnuItem.Click += new EventHandler(mnuItem_Click);
                    cnt.MenuItems.Add(mnuItem);
                    cnt.Show(sender as Control, e.Location);
                    #endregion Create Context Menu
                }
            }
            catch (Exception ex) { Logger.LogException("30c602a8-46a0-4b06-8fd2-50988dddbda2", ex); }
        }
        /// <summary>
        /// Opens the list's customization form when the clicked item's text matches label 155,
        /// compared case-insensitively.
        /// </summary>
        private void mnuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string Str = (sender as MenuItem).Text.ToLower();
                if (Str != AuthorizationHelper.GetLabel(155).ToLower())
                    return;
                #region Create Extended form
                ExListView LV;
                LV = lvTracks;
                LV.ShowCustomizationForm();
                #endregion Create Extended form
            }
            catch (Exception ex) { Logger.LogException("9b5be17f-91af-4960-b8cd-d525fcebf700", ex); }
        }
        #endregion Control events

        #region Form level events
        /// <summary>
        /// The form takes the main window's place by copying its size and location and hiding it.
        /// FormClosing reverses this. AttemptToCopyRippedTracksToIPod treats a visible main window
        /// as a sign that this form has exited.
        /// </summary>
        private void AddTracksForm_Load(object sender, EventArgs e)
        {
            try
            {
                IPodEjectedCloseForm = false;
                this.Size = MM.Size;
                this.Location = MM.Location;
                MM.Visible = false;
            }
            catch (Exception ex) { Logger.LogException("9ac22886-3701-45cb-bf63-baf1db5765bd", ex); }
        }
        /// <summary>
        /// Asks for confirmation before closing during a copy or rip and keeps the form open on No.
        /// It then hands size and position back to the main window and removes rip leftovers.
        /// </summary>
        private void AddTracksForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (IPodEjectedCloseForm == false)
                {
                    if (iPodHelper.IsBusy == true)
                    {
                        if (CustomMessageBox.Show(AuthorizationHelper.GetLabel(112), AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            e.Cancel = true;
                            return;
                        }
                        Cancelled = true;
                        // ProgressChanged is unhooked before cancelling so that late reports do
                        // not touch a list that is closing.
                        iPodHelper.ProgressChanged -= new ProgressChangedEventHandler(iPodHelper_ProgressChanged);
                        iPodHelper.CancelAsync();
                    }
                    else if (IsRipInProgress() == true)
                    {
                        if (CustomMessageBox.Show(AuthorizationHelper.GetLabel(114), AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            e.Cancel = true;
                            return;
                        }
                        // Rip stops are handled by the rip state event, which finds the main
                        // window visible again and only restores settings.
                        CDRipper.stopRip();
                    }
                }
                MM.Size = this.Size;
                MM.Location = this.Location;
                MM.Visible = true;
                // Stops the rip timer and clears temporary rip output even when no rip took place.
                CleanUpAfterRipFromCD();
            }
            catch (Exception ex) { Logger.LogException("3dae1aba-647d-46a6-845f-170274df4b49", ex); }
        }
        /// <summary>
        /// Undoes the rip settings that LaunchCopyFromCD applied; this runs on every close.
        /// </summary>
        private void AddTracksForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                MusicManager.WMPConfigurator.RestoreRipSettings();
            }
            catch (Exception ex) { Logger.LogException("3808f101-c6cd-4000-aeaf-2ad1f3b06577", ex); }
        }
        /// <summary>
        /// Drag resizes wait for ResizeEnd. Other size changes, such as maximize or restore, lay
        /// out immediately.
        /// </summary>
        private void AddTracksForm_SizeChanged(object sender, EventArgs e)
        {
            if (sender == null || ResizeStarted == false)
                AddTracksForm_ResizeEnd(null, null);
        }
        private void AddTracksForm_ResizeBegin(object sender, EventArgs e)
        {
            ResizeStarted = true;
        }
        /// <summary>
        /// Also called directly with null arguments after NeededPanelTracksState changes, so the
        /// progress bar's space is applied at once.
        /// </summary>
        private void AddTracksForm_ResizeEnd(object sender, EventArgs e)
        {
            try
            {
                ResizeStarted = false;
                // Looks like we get invoked when WindowState changes. Which means we should return
                // if the new WindowState is minimized.
                if (this.WindowState == FormWindowState.Minimized)
                    return;
                // Calculate label loading position
                int x = lblLoading.Parent.Width / 2 - lblLoading.Width / 2;
                int y = lblLoading.Parent.Height / 2 - lblLoading.Height / 2;
                lblLoading.Location = new Point(x, y);
                UpdatePanelTracksSize();
            }
            catch (Exception ex) { Logger.LogException("2e557016-7aec-4da6-92f7-7826f1971ed7", ex); }
        }
        /// <summary>
        /// Centres the loading label once, when the form is first shown.
        /// </summary>
        private void AddTracksForm_Shown(object sender, EventArgs e)
        {
            try
            {
                // Calculate label loading position
                int x = lblLoading.Parent.Width / 2 - lblLoading.Width / 2;
                int y = lblLoading.Parent.Height / 2 - lblLoading.Height / 2;
                lblLoading.Location = new Point(x, y);
            }
            catch (Exception ex) { Logger.LogException("8dcc974e-d88a-49fe-9fce-0b2d0acb97c5", ex); }
        }
        #endregion Form level events

        #region BG Worker Events
        #region Copy files bg events
        /// <summary>
        /// The worker's percentage is used as a status code: 100 for a copied file, 50 for a failed
        /// file, 0 for the start of the run. UserState carries the progress bar value, whose
        /// maximum LaunchCopyFromPC set to the number of queued files.
        /// </summary>
        private void iPodHelper_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // Reports from other worker actions are ignored.
                if (iPodHelper.pAction != IPodHelper.iPodAction.CopyToIPod)
                    return;
                if (e.ProgressPercentage == 100) //Success
                {
                    // pCopiedFileIndex is the Item.Index stored when the queue was built, which is
                    // why sorting stays disabled during a copy.
                    ListViewItem Item = lvTracks.Items[iPodHelper.pCopiedFileIndex];
                    // The Tag is set before unchecking, so ItemCheck treats the item as blocked
                    // and subtracts its size from the totals.
                    Item.Tag = Item.Font = ItalicFont;
                    DisableItemCheck = false;
                    Item.Checked = false;
                    DisableItemCheck = true;
                    Item.EnsureVisible();
                    Item.ToolTipText = "Added to " + iPodHelper.pDestinationPlaylist.Name + " playlist" + Environment.NewLine + Item.ToolTipText;
                    prgCopyProgress.Value = Convert.ToInt32(e.UserState);
                    UpdateUISizeString();
                }
                else if (e.ProgressPercentage == 50) //Failure
                {
                    ListViewItem Item = lvTracks.Items[iPodHelper.pCopiedFileIndex];
                    Item.ToolTipText = AuthorizationHelper.GetLabel(249) + Environment.NewLine + Item.ToolTipText;
                    Item.Tag = Item.Font = StrickeoutFont;
                    // DisableItemCheck is briefly lowered so the copy-time guard in ItemCheck lets
                    // this programmatic uncheck through.
                    DisableItemCheck = false;
                    Item.Checked = false;
                    DisableItemCheck = true;
                    prgCopyProgress.Value = Convert.ToInt32(e.UserState);
                    UpdateUISizeString();
                }
                else if (e.ProgressPercentage == 0) //Beginning
                {
                    // At the start of the run, OK is re-enabled with its label 322 text and column
                    // sorting is allowed again.
                    btnOK.Enabled = true;
                    btnOK.RestoreCustomText(AuthorizationHelper.GetLabel(322));
                    lvTracks.pDisableColumnSortOnClick = false;
                }
            }
            catch (Exception ex) { Logger.LogException("d1f897ad-c88b-4b1d-ae9c-45b6487a2e1b", ex); }
        }
        /// <summary>
        /// Ends a copy run. The main window's view of the playlist is synced first, even when the
        /// form is closing. The summary, control reset and rip cleanup are skipped in that case.
        /// </summary>
        private void iPodHelper_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                iPodHelper.SyncListView(PlaylistToEdit.Name, true);
                if (Cancelled == true)
                    return;
                btnCancel.Enabled = false;
                string S = string.Empty;
                // Counts every unchecked italic item in the list.
                int Count = CalculateCopiedTracksCount();
                // Plural suffix for the message: a count of 0 or 2 gives "s", and a count of 1
                // gives none.
                if (Count == 0 || Count > 1)
                    S = "s";
                prgCopyProgress.Value = prgCopyProgress.Maximum;
                CustomMessageBox.Show(AuthorizationHelper.GetMessage(115, Count.ToString(), S, PlaylistToEdit.Name), AuthorizationHelper.GetLabel(32), MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                EnableControlsAfterCopy();
                // After a copy that followed a rip, this deletes the ripped copies and resets the
                // temporary rip folder.
                CleanUpAfterRipFromCD();
                // Gives the progress bar's space back to the track list.
                NeededPanelTracksState = PanelTracksState.Maximized;
                AddTracksForm_ResizeEnd(null, null);

            }
            catch (Exception ex) 
            {
                // If finishing the run throws, the buttons, sort and check-all are still reset so
                // the form stays usable.
                btnCancel.RestoreCustomText(AuthorizationHelper.GetLabel(323));
                NeededPanelTracksState = PanelTracksState.Maximized;
                AddTracksForm_ResizeEnd(null, null);

                btnCancel.Enabled = true;
                btnOK.RestoreCustomText(AuthorizationHelper.GetLabel(322));
                CopyStatus = Status.Ready; 
                lvTracks.pDisableColumnSortOnClick = false;
                chbCheck.Enabled = true;
                Logger.LogException("88d4d0fa-a8c0-4ef1-a899-1c11ed48fcd2", ex); 
            }
        }
        #endregion Copy files bg events
        #endregion BG Worker Events
        #endregion Events

        #region Methods
        #region Directory Prompt
        /// <summary>
        /// Asks for a source and fills the list from it. The source dialog returns Yes for CD, No
        /// for individual files and OK for a folder. The loop body always ends in a return or a
        /// break, so it runs once.
        /// </summary>
        internal DialogResult PromptForFiles()
        {
            DialogResult DR = DialogResult.Cancel;
            bool ModifyUIForLoading = false;
            try
            {
                for (; ; )
                {
                    #region Determine Source: CD Drive, Folder or Individual Files
                    string[] files = null;
                    List<FileInfo> SelectedFilesList = null;
                    ListViewItem[] LVItems = null;
                    // With FilesToAdd preset, DR keeps its initial Cancel value, and that is what
                    // the method returns after listing the files.
                    if (FilesToAdd == null)
                    {
                        AddTracksSourcePromptForm frm = new AddTracksSourcePromptForm(this, MM);

                        DR = frm.ShowDialog();
                        if (DR == DialogResult.Cancel)
                            return DR;
                    }
                    #region Select From CD Drive
                    if (DR == DialogResult.Yes) //Select songs from CD drive
                    {
                        // Cleared so SetUpPlaylistFromCD searches the drives again instead of
                        // reusing the last one.
                        SelectedCDRom = null;
                        if (AddFromCDSelected() == true)
                            return DialogResult.OK;
                        return DialogResult.Cancel;
                    }
                    #endregion Select From CD Drive
                    #region Select From Folder or Individual Files
                    if (FilesToAdd == null)
                    {
                        if (DR == DialogResult.No) //Select files/songs
                        {
                            // Commas become semicolons only in the pattern part. If the file types
                            // were "*.mp3,*.m4a", the filter would show "Media Files
                            // (*.mp3,*.m4a)" and match "*.mp3;*.m4a".
                            openFileDialog.Filter = "Media Files (" + Helper.IPodFileTypes + ")|" + Helper.IPodFileTypes.Replace(",", ";");
                            if (openFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                ModifyUIForLoading = true;
                                // The loading view is shown before the list is built, and the
                                // finally block restores it.
                                SetUIForLoadingFiles(true);
                                AddFromCD = false;
                                // Column 1 shows sizes for file lists; AddFromCDSelected relabels
                                // it for durations.
                                lvTracks.Columns[1].Text = AuthorizationHelper.GetLabel(185);
                                SaveFilesPath(Path.GetDirectoryName(openFileDialog.FileName));
                                lblSummary.Text = string.Empty;
                                files = openFileDialog.FileNames;
                            }
                            else
                                return DialogResult.Cancel;
                        }
                        else if (DR == DialogResult.OK)
                        {
                            if (FolderBrowser.ShowDialog(MM) == DialogResult.OK)
                            {
                                AddFromCD = false;
                                lvTracks.Columns[1].Text = AuthorizationHelper.GetLabel(185);
                                SaveFolderPath(FolderBrowser.SelectedPath);
                                lblSummary.Text = string.Empty;
                                DirectoryInfo DI = new DirectoryInfo(FolderBrowser.SelectedPath);
                                bool scanSubFolders = false;
                                #region Prompt If User Wants To Search Sub-folders
                                // The subfolder question is asked only when the chosen folder has
                                // subfolders.
                                if (DI.GetDirectories().Length > 0 && CustomMessageBox.Show(AuthorizationHelper.GetLabel(110),
                                    AuthorizationHelper.GetLabel(111), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                { scanSubFolders = true; }
                                #endregion Prompt If User Wants To Search Sub-folders

                                ModifyUIForLoading = true;
                                SetUIForLoadingFiles(true);
                                SelectedFilesList = Helper.GetIPodMediaFiles(DI, scanSubFolders);
                            }
                            else
                                return DialogResult.Cancel;
                        }
                    }
                    else
                        SelectedFilesList = FilesToAdd;
                    #endregion Select From Folder or Individual Files
                    #endregion Determine Source: CD Drive, Folder or Individual Files

                    if (files != null || SelectedFilesList != null)
                    {
                        // Lowered before items are added so their check events do not count twice
                        // on top of the builder's totals.
                        ListLoaded = false;
                        lvTracks.ClearItems();
                        if (files != null)
                            LVItems = CreateListViewRange(files);
                        else if (SelectedFilesList != null)
                            LVItems = CreateListViewRange(SelectedFilesList);
                        if (LVItems != null)
                        {
                            ModifyUIForLoading = true;
                            lvTracks.AddRange(LVItems);
                            // Setting the box raises CheckedChanged only when its value changes.
                            // That handler then reapplies the same state to untagged items and
                            // recomputes the totals.
                            if (lvTracks.CheckedItems.Count > 0)
                                chbCheck.Checked = true;
                            else
                                chbCheck.Checked = false;
                            UpdateUISizeString();
                        }
                    }
                    break;
                }
            }
            catch (Exception ex) { Logger.LogException("ee9bb48d-729a-4275-9fd1-2bb155a94110", ex); }
            finally { if (ModifyUIForLoading == true) SetUIForLoadingFiles(false); }
            return DR;
        }
        /// <summary>
        /// Switches between the loading view (list hidden, inputs disabled) and the normal view.
        /// Returning to normal sorts by column 0 and clears FilesToAdd, so the next browse shows
        /// the source dialog again.
        /// </summary>
        private void SetUIForLoadingFiles(bool loading)
        {
            try
            {
                lvTracks.Visible = !loading;
                lblLoading.Visible = loading;
                DisableInputControls(!loading);
                if (loading)
                {
                    prgCopyProgress.Value = 0;
                    lblLoading.Text = AuthorizationHelper.GetLabel(241);
                    // Refresh paints the loading label before the file scan runs on this same
                    // thread.
                    this.Refresh();
                }
                else
                {
                    UpdatePanelTracksSize();
                    lvTracks.SortByColumn(0, SortOrder.Ascending);
                    FilesToAdd = null;
                }
            }
            catch (Exception ex) { Logger.LogException("84572677-0647-4ac1-9c5a-40f30fdae48b", ex); }
        }
        /// <summary>
        /// Stores the last browsed folder under the key the constructor reads back.
        /// </summary>
        private void SaveFolderPath(string path)
        {
            try
            {
                MusicManager.Settings.SetValue(AuthorizationHelper.GetLabel(326), path);
            }
            catch (Exception ex) { Logger.LogException("767d1593-963c-46b0-84d7-337b7eafd374", ex); }
        }
        /// <summary>
        /// Stores the folder of the last picked files under the key the constructor reads back.
        /// </summary>
        private void SaveFilesPath(string path)
        {
            try
            {
                MusicManager.Settings.SetValue(AuthorizationHelper.GetLabel(327), path);
            }
            catch (Exception ex) { Logger.LogException("8cb31dc2-3981-481b-a852-f9ff628b1b07", ex); }
        }
        #endregion Directory Prompt

        #region ListView
        /// <summary>
        /// Builds numbered list items for file paths and resets the totals to the checked items. A
        /// repeated file name is skipped even if it comes from another folder, so only the first of
        /// several same-named files is listed.
        /// </summary>
        private ListViewItem[] CreateListViewRange(string[] fileNames)
        {
            List<ListViewItem> Items = new List<ListViewItem>();
            try
            {
                int Counter = 0;
                TotalSize = 0;
                TotalCount = 0;
                List<string> AddedFiles = new List<string>();
                // The device is searched for existing tracks only when
                // IPodHelper.CanFindDuplicatesInOneSecond approves this many files; otherwise
                // every file starts checked.
                bool CanCheckDuplicates = IPodHelper.CanFindDuplicatesInOneSecond(fileNames.Length);
                foreach (string fileName in fileNames)
                {
                    FileInfo FI = new FileInfo(fileName);
                    if (AddedFiles.Contains(FI.Name) == true)
                        continue;
                    AddedFiles.Add(FI.Name);
                    ListViewItem Item = new ListViewItem(FI.Name);
                    string Size = Helper.GetFileSizeString(FI.Length);
                    Item.ToolTipText = FI.Name + Environment.NewLine + AuthorizationHelper.GetLabel(185) + ": " +
                        Size + Environment.NewLine + AuthorizationHelper.GetLabel(268) + ": " + FI.DirectoryName;

                    // Sub-item order is display size, raw byte length, then full path. Later code
                    // reads them by these label names, not by position.
                    ListViewItem.ListViewSubItem LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(186);
                    LVItem.Text = Size;
                    Item.SubItems.Add(LVItem);

                    LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(185);
                    LVItem.Text = FI.Length.ToString();
                    Item.SubItems.Add(LVItem);

                    LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(184);
                    LVItem.Text = FI.FullName;
                    Item.SubItems.Add(LVItem);

                    // Tracks already on the device are struck out, left unchecked and not counted.
                    if (CanCheckDuplicates == true &&
                        IPodHelper.iPod.ContainsTrack(FI.Name, true) == true)
                    {
                        Item.ToolTipText = AuthorizationHelper.GetLabel(249) + Environment.NewLine + Item.ToolTipText;
                        Item.Checked = false;
                        Item.Tag = Item.Font = StrickeoutFont;
                    }
                    else
                    {
                        Item.Checked = true;
                        TotalSize += FI.Length;
                        TotalCount++;
                    }
                    Items.Add(Item);
                    Counter++;
                }
                // Items are sorted before numbering. The third sorted item "song.mp3" becomes "3",
                // then label 498, then "song.mp3".
                ExListView.SortListOfItems(ref Items);
                ListViewItem[] LVItems = new ListViewItem[Items.Count];
                Counter = 0;
                foreach (ListViewItem LVItem in Items)
                {
                    LVItem.Text = Convert.ToString(Counter + 1) + AuthorizationHelper.GetLabel(498) + LVItem.Text;
                    LVItems[Counter] = LVItem;
                    Counter++;
                }
                return LVItems;
            }
            catch (Exception ex) { Logger.LogException("cdd374cb-9748-4c69-ac3a-30f3158ea0f7", ex); }
            // On failure the caller gets null and adds no items.
            return null;
        }
        /// <summary>
        /// Same as the string overload, with the FileInfo objects used directly.
        /// </summary>
        private ListViewItem[] CreateListViewRange(List<FileInfo> fileNames)
        {
            List<ListViewItem> Items = new List<ListViewItem>();
            try
            {
                int Counter = 0;
                TotalSize = 0;
                TotalCount = 0;
                List<string> AddedFiles = new List<string>();
                bool CanCheckDuplicates = IPodHelper.CanFindDuplicatesInOneSecond(fileNames.Count);
                foreach (FileInfo FI in fileNames)
                {
                    if (AddedFiles.Contains(FI.Name) == true)
                        continue;
                    AddedFiles.Add(FI.Name);
                    ListViewItem Item = new ListViewItem(FI.Name);
                    string Size = Helper.GetFileSizeString(FI.Length);
                    Item.ToolTipText = FI.Name + Environment.NewLine + AuthorizationHelper.GetLabel(185) + ": " +
                        Size + Environment.NewLine + AuthorizationHelper.GetLabel(268) + ": " + FI.DirectoryName;

                    ListViewItem.ListViewSubItem LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(186);
                    LVItem.Text = Size;
                    Item.SubItems.Add(LVItem);

                    LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(185);
                    LVItem.Text = FI.Length.ToString();
                    Item.SubItems.Add(LVItem);

                    LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(184);
                    LVItem.Text = FI.FullName;
                    Item.SubItems.Add(LVItem);

                    if (CanCheckDuplicates == true &&
                        IPodHelper.iPod.ContainsTrack(FI.Name, true) == true)
                    {
                        Item.ToolTipText = AuthorizationHelper.GetLabel(249) + Environment.NewLine + Item.ToolTipText;
                        Item.Checked = false;
                        Item.Tag = Item.Font = StrickeoutFont;
                    }
                    else
                    {
                        Item.Checked = true;
                        TotalSize += FI.Length;
                        TotalCount++;
                    }
                    Items.Add(Item);
                    Counter++;
                }
                ExListView.SortListOfItems(ref Items);
                ListViewItem[] LVItems = new ListViewItem[Items.Count];
                Counter = 0;
                foreach (ListViewItem LVItem in Items)
                {
                    LVItem.Text = Convert.ToString(Counter + 1) + AuthorizationHelper.GetLabel(498) + LVItem.Text;
                    LVItems[Counter] = LVItem;
                    Counter++;
                }
                return LVItems;
            }
            catch (Exception ex) { Logger.LogException("9ba26da0-61d5-47a0-beee-5f38cce89575", ex); }
            return null;
        }
        /// <summary>
        /// Builds items for the CD playlist, keeping only entries whose sourceURL starts with
        /// "wmpcd" in any case. Items are numbered in playlist order and not sorted. Item.Name is
        /// the media name, which the rip handlers use to find each item.
        /// </summary>
        private ListViewItem[] CreateListViewRange(IWMPPlaylist playlist)
        {
            List<ListViewItem> Items = new List<ListViewItem>();
            try
            {
                int Counter = 0;
                TotalLength = 0;
                TotalCount = 0;
                for (int I = 0; I < playlist.count; I++)
                {
                    IWMPMedia media = playlist[I];
                    if (media.sourceURL.ToLower().StartsWith("wmpcd") == false)
                        continue;
                    ListViewItem Item = new ListViewItem();
                    Item.Text = Convert.ToString(Counter + 1) + AuthorizationHelper.GetLabel(498) + media.name;
                    Item.Name = media.name;
                    Item.ToolTipText = media.name + Environment.NewLine + AuthorizationHelper.GetLabel(391) + ": " + media.durationString;

                    // Sub-items are duration text, numeric duration, then empty path, empty rip
                    // progress and empty byte length; the rip events and SetPCListForCopyingFromPC
                    // fill these later.
                    ListViewItem.ListViewSubItem LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(433);
                    LVItem.Text = media.durationString;
                    Item.SubItems.Add(LVItem);

                    LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(391);
                    LVItem.Text = media.duration.ToString();
                    Item.SubItems.Add(LVItem);

                    LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(184);
                    LVItem.Text = string.Empty;
                    Item.SubItems.Add(LVItem);

                    LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(295);
                    LVItem.Text = string.Empty;
                    Item.SubItems.Add(LVItem);

                    LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(185);
                    LVItem.Text = string.Empty;
                    Item.SubItems.Add(LVItem);

                    // Each media item also gets a True or False value under attribute label 250.
                    // LaunchCopyFromCD rewrites it from the final checks before ripping.
                    if (IPodHelper.iPod.ContainsTrack(media.name, false) == true)
                    {
                        media.setItemInfo(AuthorizationHelper.GetLabel(250), bool.FalseString);
                        Item.ToolTipText = AuthorizationHelper.GetLabel(249) + Environment.NewLine + Item.ToolTipText;
                        Item.Checked = false;
                        Item.Tag = Item.Font = StrickeoutFont;
                    }
                    else
                    {
                        media.setItemInfo(AuthorizationHelper.GetLabel(250), bool.TrueString);
                        Item.Checked = true;
                        TotalLength += media.duration;
                        TotalCount++;
                    }
                    Items.Add(Item);
                    Counter++;
                }
                return Items.ToArray();
            }
            catch (Exception ex) { Logger.LogException("9b5baa59-37fd-4ea8-a6a9-68eef31fe93c", ex); }
            return null;
        }
        /// <summary>
        /// Sets up two columns: name, 292 wide and auto-resized, and size or duration, 70 wide. It
        /// also tells the sorter that item texts carry numbering.
        /// </summary>
        private void InitListView()
        {
            try
            {
                lvTracks.Columns.Add(AuthorizationHelper.GetLabel(253), 292, HorizontalAlignment.Left);
                lvTracks.Columns.Add(AuthorizationHelper.GetLabel(185), 70, HorizontalAlignment.Center);
                lvTracks.pAutoResizeColumnIndex = 0;
                lvTracks.pListViewItemSorter.pListHasItemNumbering = true;
                lvTracks.Initialize();
            }
            catch (Exception ex) { Logger.LogException("cfa43c73-9fac-40d1-bc17-9d808108450f", ex); }
        }
        #endregion ListView

        #region UI
        /// <summary>
        /// Enters the Copying state. Column sorting is disabled because the queue and progress
        /// reports refer to items by Item.Index, and reordering would point them at the wrong rows.
        /// </summary>
        private void DisableControlsForProcessing()
        {
            try
            {
                btnBrowse.Enabled = false;
                btnOK.Enabled = false;
                btnOK.Text = AuthorizationHelper.GetLabel(377);
                CopyStatus = Status.Copying;
                lvTracks.pDisableColumnSortOnClick = true;
                btnCancel.Text = AuthorizationHelper.GetLabel(400);
                chbCheck.Enabled = false;
                this.Refresh();
            }
            catch (Exception ex) { Logger.LogException("8d38e21f-73fe-4d15-a21a-51a97f276ba6", ex); }
        }
        /// <summary>
        /// true enables input. OK is enabled only with something counted, and check-all only when
        /// the list has items.
        /// </summary>
        private void DisableInputControls(bool enable)
        {
            try
            {
                btnBrowse.Enabled = enable;
                btnCancel.Enabled = enable;
                if (enable == true && TotalCount > 0)
                    btnOK.Enabled = true;
                else
                    btnOK.Enabled = false;
                if (enable == true)
                    chbCheck.Enabled = lvTracks.Items.Count > 0;
                else
                    chbCheck.Enabled = false;
                this.Refresh();
            }
            catch (Exception ex) { Logger.LogException("4be60207-eab5-4d78-8126-b88dd9baf498", ex); }
        }
        /// <summary>
        /// CD lists show count and duration, where Convert.ToUInt32 rounds TotalLength to whole
        /// seconds (245.6 becomes 246). File lists show count and formatted byte size.
        /// </summary>
        private void UpdateUISizeString()
        {
            try
            {
                if (AddFromCD == true)
                    lblSummary.Text = AuthorizationHelper.GetLabel(371) + TotalCount.ToString() + "  " + AuthorizationHelper.GetLabel(391) + ": " + Helper.GetTimeStringFromSeconds(Convert.ToUInt32(TotalLength));
                else
                    lblSummary.Text = AuthorizationHelper.GetLabel(371) + TotalCount.ToString() + AuthorizationHelper.GetLabel(372) + Helper.GetFileSizeString(TotalSize);
            }
            catch (Exception ex) { Logger.LogException("b15caf91-5986-4c08-900d-495791269ab3", ex); }                
        }
        #endregion UI

        #region Copy files
        /// <summary>
        /// Queues every checked item and starts the copy worker, provided the selection fits in
        /// free space. With 500 MB free and 500 MB selected, the remainder is 0 and the copy is
        /// refused with a message.
        /// </summary>
        private bool LaunchCopyFromPC()
        {
            try
            {
                #region Check for space to copy files
                long SpaceRemaining = IPodHelper.iPod.FileSystem.AvailableFreeSpace - TotalSize;
                if (SpaceRemaining > 0)
                {
                    #region Begin copy in a background thread
                    //Sort Listview by track number so tracks copy in order to iPod
                    lvTracks.SortByColumn(0, SortOrder.Ascending);
                    DisableControlsForProcessing();
                    //Add all tracks to be copied to the iPod
                    foreach (ListViewItem Item in lvTracks.Items)
                        if (Item.Checked == true)
                            iPodHelper.pCopyToIPodFiles.Add(Item.Index, Item.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                    prgCopyProgress.Minimum = 0;
                    // The maximum matches the queue size, so the UserState counts from the
                    // progress reports stay within the bar's range.
                    prgCopyProgress.Maximum = iPodHelper.pCopyToIPodFiles.Count;
                    // Shrinks the track panel so the progress bar shows during the copy.
                    NeededPanelTracksState = PanelTracksState.Minimized;
                    AddTracksForm_ResizeEnd(null, null);
                    iPodHelper.pAction = IPodHelper.iPodAction.CopyToIPod;
                    iPodHelper.pDestinationPlaylist = PlaylistToEdit;
                    iPodHelper.RunWorkerAsync();
                    #endregion Begin copy in a background thread
                    return true;
                }
                else
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(116, Helper.GetFileSizeString(IPodHelper.iPod.FileSystem.AvailableFreeSpace),
                        Helper.GetFileSizeString(TotalSize)), AuthorizationHelper.GetLabel(99), MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return false;
                }
                #endregion Check for space to copy files
            }
            catch (Exception ex) { Logger.LogException("18bbceeb-d0a7-45cd-bcc0-a8276aae67e5", ex); }
            return false;
        }
        /// <summary>
        /// Returns the form to Ready: buttons, check-all and sorting are re-enabled and the button
        /// texts restored.
        /// </summary>
        private void EnableControlsAfterCopy()
        {
            try
            {
                if (TotalCount > 0)
                    btnOK.Enabled = true;
                else
                    btnOK.Enabled = false;
                chbCheck.Enabled = true;
                btnCancel.Enabled = true;
                btnBrowse.Enabled = true;
                btnOK.RestoreCustomText(AuthorizationHelper.GetLabel(322));
                CopyStatus = Status.Ready;
                btnCancel.RestoreCustomText(AuthorizationHelper.GetLabel(323));
                lvTracks.pDisableColumnSortOnClick = false;
            }
            catch (Exception ex) { Logger.LogException("0f041444-fcce-4263-bd31-e37bc5b997f8", ex); }
        }
        /// <summary>
        /// Moves the progress bar's height plus 3 pixels between the track panel and the bar. With
        /// a 14-pixel bar, the panel shrinks by 17 pixels, from 234 to 217. Nothing happens while
        /// the form is minimized or the panel has zero height.
        /// </summary>
        private void UpdatePanelTracksSize()
        {
            try
            {
                if (WindowState == FormWindowState.Minimized || pnlTracks.Height == 0)
                    return;
                if (CurrentPanelTracksState == NeededPanelTracksState)
                    return;
                if (NeededPanelTracksState == PanelTracksState.Maximized)
                {
                    pnlTracks.Height += prgCopyProgress.Height + 3;
                    prgCopyProgress.Visible = false;
                }
                else
                {
                    pnlTracks.Height -= prgCopyProgress.Height + 3;
                    prgCopyProgress.Visible = true;
                }
                CurrentPanelTracksState = NeededPanelTracksState;
            }
            catch (Exception ex) { Logger.LogException("5244765d-8d11-4189-b95c-26d215e907a5", ex); }
        }
        /// <summary>
        /// Counts items in the copied state, meaning unchecked with ItalicFont as their Font.
        /// </summary>
        private int CalculateCopiedTracksCount()
        {
            int Count = 0;
            try
            {
                foreach (ListViewItem Item in lvTracks.Items)
                    if (Item.Checked == false && Item.Font == ItalicFont)
                        Count++;
            }
            catch (Exception ex) { Logger.LogException("155f8b70-1d27-4b14-9302-1563d32dec97", ex); }
            return Count;
        }
        /// <summary>
        /// Called when the device goes away. It cancels any copy or rip through btnCancel_Click and
        /// closes without prompts; when nothing runs, btnCancel_Click already closes the form
        /// itself.
        /// </summary>
        internal void IPodEjected()
        {
            try
            {
                IPodEjectedCloseForm = true;
                btnCancel_Click(null, null);
                this.Close();
            }
            catch (Exception ex) { Logger.LogException("8a2b45b0-c481-4bae-8895-d28156822a91", ex); }
        }
        #endregion Copy files

        #region Copy files from CD
        /// <summary>
        /// Lists the selected CD's tracks and switches the form into CD mode. It returns false when
        /// no drive, disc or CD track is found. AttemptToCopyRippedTracksToIPod also calls it to
        /// reload the list after a stopped rip.
        /// </summary>
        private bool AddFromCDSelected()
        {
            try
            {
                #region Get Track List From CD
                if (SetUpPlaylistFromCD() == false)
                    return false;
                ListViewItem[] items = CreateListViewRange(RipPlaylist);
                // The list is cleared before the empty check, so a failed reload leaves an empty
                // list.
                lvTracks.ClearItems();
                if (items == null || items.Length == 0)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(120), AuthorizationHelper.GetLabel(121), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                AddFromCD = true;
                lvTracks.Columns[1].Text = AuthorizationHelper.GetLabel(391);
                ListLoaded = false;
                lvTracks.AddRange(items);
                if (lvTracks.CheckedItems.Count > 0)
                    chbCheck.Checked = true;
                else
                    chbCheck.Checked = false;
                UpdateUISizeString();
                DisableInputControls(true);
                UpdatePanelTracksSize();
                lvTracks.SortByColumn(0, SortOrder.Ascending);
                FilesToAdd = null;
                #endregion Get Track List From CD
                return true;
            }
            catch (Exception ex) { Logger.LogException("2e9ea864-f3d6-4f81-9d53-656f66524db4", ex); }
            return false;
        }
        /// <summary>
        /// Chooses the drive to rip from and sets CDRipper and RipPlaylist from it. Every failure
        /// path leaves both null.
        /// </summary>
        private bool SetUpPlaylistFromCD()
        {
            try
            {
                #region Check if any CD drive is present
                if (WMP.cdromCollection.count == 0)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(118), AuthorizationHelper.GetLabel(119), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    CDRipper = null;
                    RipPlaylist = null;
                    return false;
                }
                #endregion Check if any CD drive is present
                #region Get CD drives with actual CDs
                List<IWMPCdrom> DisksWithTracks = new List<IWMPCdrom>();
                // Drives whose playlist is empty, with no disc or nothing playable, are left out.
                for (int iCount = 0; iCount < WMP.cdromCollection.count; iCount++)
                    if (WMP.cdromCollection.Item(iCount).Playlist.count > 0)
                        DisksWithTracks.Add(WMP.cdromCollection.Item(iCount));
                if (DisksWithTracks.Count == 0)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(120), AuthorizationHelper.GetLabel(121), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                #endregion Get CD drives with actual CDs
                #region Check if an accurate CD drive in memeory is present
                // A remembered drive that still has tracks is reused without prompting.
                if (SelectedCDRom != null && SelectedCDRom.Playlist.count > 0)
                {
                    CDRipper = (IWMPCdromRip)SelectedCDRom;
                    RipPlaylist = SelectedCDRom.Playlist;
                    return true;
                }
                #endregion Check if an accurate CD drive in memeory is present
                // The first drive with tracks is the default, and the user is asked only when
                // there are several.
                SelectedCDRom = DisksWithTracks[0];
                if (DisksWithTracks.Count > 1)
                {
                    SelectDiskPromptForm SDPForm = new SelectDiskPromptForm(this, DisksWithTracks);
                    if (SDPForm.ShowDialog() != DialogResult.OK || SDPForm.pSelectedDisk == null)
                    {
                        CDRipper = null;
                        RipPlaylist = null;
                        SelectedCDRom = null;
                        return false;
                    }
                    // The choice is matched by its lowercased first character. A selection named
                    // "E: Audio" gives "e", which matches a drive whose driveSpecifier is "E:". If
                    // nothing matches, the first drive stays selected.
                    string SelectedDiskDriveLetter = SDPForm.pSelectedDisk.Name.Substring(0, 1).ToLower();
                    foreach (IWMPCdrom Disk in DisksWithTracks)
                    {
                        string DiskLetter = Disk.driveSpecifier.Substring(0, 1).ToLower();
                        if (SelectedDiskDriveLetter == DiskLetter)
                        {
                            SelectedCDRom = Disk;
                            break;
                        }
                    }
                }
                if (SelectedCDRom.Playlist.count > 0)
                {
                    CDRipper = (IWMPCdromRip)SelectedCDRom;
                    RipPlaylist = SelectedCDRom.Playlist;
                    return true;
                }
            }
            catch (Exception ex) { Logger.LogException("8d1e3d70-0edc-4d0c-8b5a-48d533c9dc58", ex); }
            CDRipper = null;
            RipPlaylist = null;
            return false;
        }
        /// <summary>
        /// Starts ripping the CD. Rip settings are applied here and restored in FormClosed, in the
        /// timer handler and in AttemptToCopyRippedTracksToIPod.
        /// </summary>
        private void LaunchCopyFromCD()
        {
            try
            {
                FilesToDeleteAfterRipFromCD.Clear();
                if (RipPlaylist == null || RipPlaylist.count == 0)
                    return;
                #region Start Ripping Tracks To Local PC
                MusicManager.WMPConfigurator.SetRipSettings();
                //Sort Listview by track number so tracks copy in order to iPod
                lvTracks.SortByColumn(0, SortOrder.Ascending);
                DisableControlsForProcessing();
                //Add all tracks to be copied to the iPod
                for (int I = 0; I < RipPlaylist.count; I++)
                {
                    IWMPMedia media = RipPlaylist[I];
                    // The item is found by media name, which CreateListViewRange stored as
                    // Item.Name.
                    ListViewItem Item = lvTracks.Items[media.name];
                    if (Item.Checked == true)
                        media.setItemInfo(AuthorizationHelper.GetLabel(250), bool.TrueString);
                    else
                        media.setItemInfo(AuthorizationHelper.GetLabel(250), bool.FalseString);
                }
                btnOK.Text = AuthorizationHelper.GetLabel(466);
                // The rip runs in the background. Its events fill in paths, and a Stopped state
                // leads on to AttemptToCopyRippedTracksToIPod.
                CDRipper.startRip();
                #endregion Start Ripping Tracks To Local PC
            }
            catch (Exception ex) { Logger.LogException("ecc4b2bc-4c06-4e8a-b622-dedf19fdf37f", ex); }
        }
        /// <summary>
        /// Turns the ripped CD list into a file list. Unchecked items and items without an existing
        /// file are removed, the rest are renumbered, their byte lengths filled in, and the totals
        /// recomputed. With 5 tracks of which 2 are unchecked, 3 items remain, numbered 1 to 3, and
        /// the method returns true.
        /// </summary>
        private bool SetPCListForCopyingFromPC()
        {
            try
            {
                TotalCount = 0;
                TotalSize = 0;
                TotalLength = 0;
                // Cleared so ItemCheck and the summary switch to byte sizes.
                AddFromCD = false;
                List<ListViewItem> ItemsToRemove = new List<ListViewItem>();
                int Counter = 1;
                for (int I = 0; I < lvTracks.Items.Count; I++)
                {
                    ListViewItem Item = lvTracks.Items[I];
                    string Filename = Item.SubItems[AuthorizationHelper.GetLabel(184)].Text;
                    // The path sub-item is filled by WMP_MediaChange or
                    // WMP_MediaCollectionMediaAdded; an empty path fails File.Exists.
                    if (Item.Checked == false || File.Exists(Filename) == false)
                    {
                        ItemsToRemove.Add(Item);
                        continue;
                    }
                    FileInfo FI = new FileInfo(Item.SubItems[AuthorizationHelper.GetLabel(184)].Text);
                    Item.SubItems[AuthorizationHelper.GetLabel(185)].Text = FI.Length.ToString();
                    string Size = Helper.GetFileSizeString(FI.Length);
                    Item.Text = Counter + AuthorizationHelper.GetLabel(498) + FI.Name;
                    Counter++;
                    ListViewItem.ListViewSubItem LVItem = new ListViewItem.ListViewSubItem();
                    LVItem.Name = AuthorizationHelper.GetLabel(186);
                    LVItem.Text = Size;
                    // Inserting at position 1 pushes the existing sub-items right, so column 1 now
                    // shows the formatted size.
                    Item.SubItems.Insert(1, LVItem);
                    TotalSize += FI.Length;
                    TotalCount++;
                    Item.ToolTipText = FI.Name + Environment.NewLine + AuthorizationHelper.GetLabel(185) + ": " +
                        Size + Environment.NewLine + AuthorizationHelper.GetLabel(391) + ": " + Item.SubItems[AuthorizationHelper.GetLabel(433)].Text;
                }
                // Items are removed after the loop so the indexes used while iterating do not
                // shift.
                foreach (ListViewItem Item in ItemsToRemove)
                    lvTracks.Items.Remove(Item);
                AddTracksForm_ResizeEnd(null, null);
                lvTracks.Columns[1].Text = AuthorizationHelper.GetLabel(185);
                UpdateUISizeString();
                return TotalCount > 0;
            }
            catch (Exception ex) { Logger.LogException("b2f288ee-8672-47e2-8827-514d72ae17ca", ex); } 
            return false;
        }
        /// <summary>
        /// Runs when a rip stops. If the form has exited (main window visible again) or the user
        /// cancelled, it restores settings, controls and the CD list and cleans up. Otherwise it
        /// starts the delay timer only when the rip reached 100 percent, and any other stop returns
        /// without further action.
        /// </summary>
        private void AttemptToCopyRippedTracksToIPod()
        {
            try
            {
                if (MM.Visible == true || CopyStatus == Status.Finishing)
                {
                    #region If has exited, leave
                    MusicManager.WMPConfigurator.RestoreRipSettings();
                    EnableControlsAfterCopy();
                    AddFromCDSelected();
                    CleanUpAfterRipFromCD();
                    return;
                    #endregion If has exited, leave
                }
                if (CDRipper.ripProgress != 100)
                    return;
                RipFromCDTimer.RunWorkerAsync();
            }
            catch (Exception ex) { Logger.LogException("a4de3b7b-c40e-450d-bc46-a1f981a5aaf6", ex); }
        }
        /// <summary>
        /// True only while a ripper exists and reports the Ripping state.
        /// </summary>
        private bool IsRipInProgress()
        {
            try
            {
                if (CDRipper != null && CDRipper.ripState == WMPRipState.wmprsRipping)
                    return true;
            }
            catch (Exception ex) { Logger.LogException("c6564bf0-f05c-4c91-8eae-b30439da6828", ex); }
            return false;
        }
        /// <summary>
        /// Looks up media-library entries by track name and returns the first that passes
        /// ValidRipToIPodTrack, or null.
        /// </summary>
        private FileInfo FindMediaInLibrary(string trackName)
        {
            try
            {
                IWMPPlaylist playlist = WMP.mediaCollection.getByName(trackName);
                if (playlist == null || playlist.count == 0)
                    return null;
                for (int I = 0; I < playlist.count; I++)
                {
                    string fileName = playlist[I].sourceURL;
                    if (ValidRipToIPodTrack(fileName) == true)
                        return new FileInfo(fileName);
                }
            }
            catch (Exception ex) { Logger.LogException("9207704d-d8d1-4d0c-bd53-7586bd052fe1", ex); }
            return null;
        }
        /// <summary>
        /// Only existing .mp3 files qualify, compared case-insensitively, so "a.MP3" passes and
        /// "a.wma" fails.
        /// </summary>
        private bool ValidRipToIPodTrack(string fileName)
        {
            if (File.Exists(fileName) == false)
                return false;
            FileInfo FI = new FileInfo(fileName);
            if (FI.Extension.ToLower() != ".mp3")
                return false;
            return true;
        }
        /// <summary>
        /// Stops the rip timer and resets the temporary rip folder. Recorded files outside that
        /// folder are deleted, together with parent folders left empty up to the rip folder.
        /// </summary>
        private void CleanUpAfterRipFromCD()
        {
            try
            {
                RipFromCDTimer.CancelAsync();
                Helper.ResetDirectory(MusicManager.TempRipCDPath);

                if (FilesToDeleteAfterRipFromCD.Count == 0)
                    return;
                foreach (FileInfo FI in FilesToDeleteAfterRipFromCD)
                    if (FI.Exists == true && FI.FullName.ToLower().StartsWith(MusicManager.TempRipCDPath.ToLower()) == false)
                        Helper.DeleteFileAndParentEmptyFolders(FI, MusicManager.WMPConfigurator.pRipFolder);
                FilesToDeleteAfterRipFromCD.Clear();
            }
            catch (Exception ex) { Logger.LogException("031694d3-0408-432e-a7ad-fc5b6f9d4e55", ex); }
        }
        #endregion Copy files from CD

        #region WMP Events
        /// <summary>
        /// During a rip, each media change may carry progress text under attribute label 295. The
        /// matching item's progress sub-item and text are updated, and its path and size are filled
        /// from the library when a ripped .mp3 is found.
        /// </summary>
        private void WMP_MediaChange(object Item)
        {
            try
            {
                if (AddFromCD == false || RipPlaylist == null || RipPlaylist.count == 0 ||
                    CDRipper.ripState != WMPRipState.wmprsRipping)
                    return;
                IWMPMedia media = (IWMPMedia)Item;
                if (lvTracks.Items.ContainsKey(media.name) == false)
                    return;
                string progress = media.getItemInfo(AuthorizationHelper.GetLabel(295));
                if (string.IsNullOrEmpty(progress) == true)
                    return;
                ListViewItem LVItem = lvTracks.Items[media.name];
                FileInfo FI = FindMediaInLibrary(media.name);
                if (FI != null)
                {
                    LVItem.SubItems[AuthorizationHelper.GetLabel(184)].Text = FI.FullName;
                    LVItem.SubItems[AuthorizationHelper.GetLabel(185)].Text = FI.Length.ToString();
                }
                string oldProgress = string.Empty;
                if (string.IsNullOrEmpty(LVItem.SubItems[AuthorizationHelper.GetLabel(295)].Text) == true)
                {
                    LVItem.SubItems[AuthorizationHelper.GetLabel(295)].Text = progress;
                    oldProgress = progress;
                    // On the first report, the progress text and a space are inserted three
                    // characters past the first "." in the item text.
                    LVItem.Text = LVItem.Text.Insert(LVItem.Text.IndexOf(".") + 3, progress + " ");
                }
                else
                {
                    oldProgress = LVItem.SubItems[AuthorizationHelper.GetLabel(295)].Text;
                    LVItem.SubItems[AuthorizationHelper.GetLabel(295)].Text = progress;
                    // Later reports replace the old progress text. Once the text contains "100",
                    // the progress and its trailing space are removed from the item text.
                    if (progress.Contains("100") == true)
                    {
                        LVItem.Text = LVItem.Text.Replace(oldProgress + " ", string.Empty);
                    }
                    else
                        LVItem.Text = LVItem.Text.Replace(oldProgress, progress);
                }
                // Underline marks the item as being ripped. Replacing a strikeout Tag here lets
                // ItemCheck accept the item again.
                LVItem.Tag = LVItem.Font = UnderlineFont;
                LVItem.EnsureVisible();
            }
            catch (Exception ex) { Logger.LogException("20554f3a-fe8e-4c9a-9153-db62f79cca46", ex); }
        }
        /// <summary>
        /// When a ripped .mp3 enters the library, the file name without extension is matched
        /// against item names. For example "...\Track 01.mp3" matches the item named "Track 01".
        /// The file is recorded for later deletion and its path and size are stored on the item.
        /// </summary>
        private void WMP_MediaCollectionMediaAdded(object pdispMedia)
        {
            try
            {
                if (AddFromCD == false || RipPlaylist == null || RipPlaylist.count == 0)
                    return;
                IWMPMedia media = (IWMPMedia)pdispMedia;
                if (ValidRipToIPodTrack(media.sourceURL) == false)
                    return;
                FileInfo FI = new FileInfo(media.sourceURL);
                string name = Path.GetFileNameWithoutExtension(FI.FullName);
                if (lvTracks.Items.ContainsKey(name) == false)
                    return;
                FilesToDeleteAfterRipFromCD.Add(FI);
                ListViewItem LVItem = lvTracks.Items[name];
                LVItem.SubItems[AuthorizationHelper.GetLabel(184)].Text = FI.FullName;
                LVItem.SubItems[AuthorizationHelper.GetLabel(185)].Text = FI.Length.ToString();
            }
            catch (Exception ex) { Logger.LogException("560489e9-3969-4ae9-a43d-9f7010ebcb25", ex); }
        }
        /// <summary>
        /// A rip error in CD mode returns the controls to the Ready state.
        /// </summary>
        private void WMP_CdromRipMediaError(IWMPCdromRip pCdromRip, object pMedia)
        {
            try
            {
                if (AddFromCD == false || RipPlaylist == null || RipPlaylist.count == 0)
                    return;
                EnableControlsAfterCopy();
            }
            catch (Exception ex) { Logger.LogException("0f0408e3-ae00-4be8-97b8-6c603a2a8dfe", ex); }
        }
        /// <summary>
        /// Only the Stopped state is acted on.
        /// </summary>
        private void WMP_CdromRipStateChange(IWMPCdromRip pCdromRip, WMPRipState wmprs)
        {
            try
            {
                if (wmprs != WMPRipState.wmprsStopped)
                    return;
                AttemptToCopyRippedTracksToIPod();
            }
            catch (Exception ex) { Logger.LogException("deaec895-0da2-45d6-adad-327c9d34b70f", ex); }
        }
        #endregion WMP Events

        #region Ripping from CD Timer Events
        /// <summary>
        /// Each tick of the delay timer ends here. After the wait, the timer is stopped, rip
        /// settings are restored and the list is converted for a PC copy. If no usable track
        /// remains or the space check fails, the controls are restored and the rip files cleaned
        /// up.
        /// </summary>
        private void RipFromCDTimer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // If the timer's worker has already exited, the tick only stops the timer.
                if (Helper.BackgroundWorkerExited((BackgroundWorker)sender) == true)
                {
                    RipFromCDTimer.CancelAsync();
                    return;
                }
                if (CurrentWaitTimeAfterCDRipCompleted < MinWaitIntervalsAfterCDRipCompletes)
                {
                    CurrentWaitTimeAfterCDRipCompleted++;
                    return; 
                }
                CurrentWaitTimeAfterCDRipCompleted = 0;
                RipFromCDTimer.CancelAsync();
                MusicManager.WMPConfigurator.RestoreRipSettings();
                if (SetPCListForCopyingFromPC() == false || LaunchCopyFromPC() == false)
                {
                    EnableControlsAfterCopy();
                    CleanUpAfterRipFromCD();
                }
                else
                    btnOK.Text = AuthorizationHelper.GetLabel(377);
            }
            catch (Exception ex) { Logger.LogException("6ff72e21-deda-4522-b667-0e43e71b91f0", ex); }        
        }
        #endregion Ripping from CD Timer Events
        #endregion Methods

        /// <summary>
        /// F1 opens the main window's help; the key is still passed on to the base handling.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            try
            {
                switch (keyData)
                {
                    case Keys.F1:
                        {
                            MM.LaunchHelp();
                            break;
                        }
                }
            }
            catch (Exception ex) { Logger.LogException("1fc0a877-e359-4495-a682-f678c3514c11", ex); }
            return base.ProcessDialogKey(keyData);
        }

        #region Designer
        private System.ComponentModel.IContainer components = null;
        private IxlaNex.Controls.ExButton btnBrowse;
        private IxlaNex.Controls.ExButton btnOK;
        private IxlaNex.Controls.ExButton btnCancel;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private IxlaNex.Controls.ExLabel lblSummary;
        private IxlaNex.Controls.ExProgressBar prgCopyProgress;
        private IxlaNex.Controls.ExPanel pnlMain;
        private IxlaNex.Controls.ExPanel pnlTracks;
        private IxlaNex.Controls.ExListView lvTracks;
        private IxlaNex.Controls.ExLabel lblLoading;
        private IxlaNex.Controls.ExCheckBox chbCheck;

        /// <summary>
        /// Disposes designer components when disposing is true, then the base form.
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
        /// Designer layout. The progress bar starts hidden, OK starts disabled, and check-all
        /// starts checked and disabled until a list is loaded.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddTracksForm));
            this.btnBrowse = new IxlaNex.Controls.ExButton();
            this.btnOK = new IxlaNex.Controls.ExButton();
            this.btnCancel = new IxlaNex.Controls.ExButton();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.lblSummary = new IxlaNex.Controls.ExLabel();
            this.prgCopyProgress = new IxlaNex.Controls.ExProgressBar();
            this.pnlMain = new IxlaNex.Controls.ExPanel();
            this.chbCheck = new IxlaNex.Controls.ExCheckBox();
            this.pnlTracks = new IxlaNex.Controls.ExPanel();
            this.lvTracks = new IxlaNex.Controls.ExListView();
            this.lblLoading = new IxlaNex.Controls.ExLabel();
            this.pnlMain.SuspendLayout();
            this.pnlTracks.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnBrowse.Location = new System.Drawing.Point(212, 6);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.pCustomizable = true;
            this.btnBrowse.pEnableContextMenu = true;
            this.btnBrowse.pID = "btnBrowse.pnlMain.AddTracksForm..";
            this.btnBrowse.pTooltipID = null;
            this.btnBrowse.Size = new System.Drawing.Size(160, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "Change Music Source...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(177, 274);
            this.btnOK.Name = "btnOK";
            this.btnOK.pCustomizable = true;
            this.btnOK.pEnableContextMenu = true;
            this.btnOK.pID = "btnOK.pnlMain.AddTracksForm..";
            this.btnOK.pTooltipID = null;
            this.btnOK.Size = new System.Drawing.Size(95, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "Add";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.Location = new System.Drawing.Point(277, 274);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pEnableContextMenu = true;
            this.btnCancel.pID = "btnCancel.pnlMain.AddTracksForm..";
            this.btnCancel.pTooltipID = null;
            this.btnCancel.Size = new System.Drawing.Size(95, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Multiselect = true;
            this.openFileDialog.RestoreDirectory = true;
            // 
            // lblSummary
            // 
            this.lblSummary.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblSummary.AutoSize = true;
            this.lblSummary.Location = new System.Drawing.Point(2, 279);
            this.lblSummary.Name = "lblSummary";
            this.lblSummary.pCustomizable = true;
            this.lblSummary.pID = "lblSummary.pnlMain.AddTracksForm..";
            this.lblSummary.pTooltipID = null;
            this.lblSummary.Size = new System.Drawing.Size(142, 13);
            this.lblSummary.TabIndex = 8;
            this.lblSummary.Text = "Tracks: 22  Size: 437.24 MB";
            this.lblSummary.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // prgCopyProgress
            // 
            this.prgCopyProgress.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.prgCopyProgress.Location = new System.Drawing.Point(5, 255);
            this.prgCopyProgress.Name = "prgCopyProgress";
            this.prgCopyProgress.pCanResetSettings = false;
            this.prgCopyProgress.pDefaultValue = "";
            this.prgCopyProgress.pID = "38b43472-b84a-438d-8c45-2405dc9836ca";
            this.prgCopyProgress.pSaveSettings = false;
            this.prgCopyProgress.pTooltipID = null;
            this.prgCopyProgress.pValue = 0;
            this.prgCopyProgress.Size = new System.Drawing.Size(366, 14);
            this.prgCopyProgress.Step = 1;
            this.prgCopyProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prgCopyProgress.TabIndex = 9;
            this.prgCopyProgress.Visible = false;
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.chbCheck);
            this.pnlMain.Controls.Add(this.pnlTracks);
            this.pnlMain.Controls.Add(this.prgCopyProgress);
            this.pnlMain.Controls.Add(this.btnCancel);
            this.pnlMain.Controls.Add(this.lblSummary);
            this.pnlMain.Controls.Add(this.btnOK);
            this.pnlMain.Controls.Add(this.btnBrowse);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.AddTracksForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(376, 301);
            this.pnlMain.TabIndex = 10;
            // 
            // chbCheck
            // 
            this.chbCheck.AutoSize = true;
            this.chbCheck.Checked = true;
            this.chbCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbCheck.Enabled = false;
            this.chbCheck.Location = new System.Drawing.Point(5, 11);
            this.chbCheck.Name = "chbCheck";
            this.chbCheck.pCanResetSettings = false;
            this.chbCheck.pCustomizable = true;
            this.chbCheck.pDefaultValue = "";
            this.chbCheck.pID = "chbCheck.pnlMain.AddTracksForm..";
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
            this.pnlTracks.Controls.Add(this.lblLoading);
            this.pnlTracks.Location = new System.Drawing.Point(5, 35);
            this.pnlTracks.Name = "pnlTracks";
            this.pnlTracks.pCustomizable = true;
            this.pnlTracks.pID = "pnlTracks.pnlMain.AddTracksForm..";
            this.pnlTracks.pTooltipID = null;
            this.pnlTracks.Size = new System.Drawing.Size(366, 234);
            this.pnlTracks.TabIndex = 8;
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
            this.lvTracks.pID = "b651c3b2-a1cf-4900-8c5f-3b7a8ac588e5";
            this.lvTracks.pTooltipID = null;
            this.lvTracks.ShowItemToolTips = true;
            this.lvTracks.Size = new System.Drawing.Size(366, 234);
            this.lvTracks.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvTracks.TabIndex = 0;
            this.lvTracks.UseCompatibleStateImageBehavior = false;
            this.lvTracks.View = System.Windows.Forms.View.Details;
            this.lvTracks.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvTracks_ItemCheck);
            this.lvTracks.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvTracks_MouseClick);
            // 
            // lblLoading
            // 
            this.lblLoading.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblLoading.AutoSize = true;
            this.lblLoading.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLoading.Location = new System.Drawing.Point(122, 99);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.pCustomizable = true;
            this.lblLoading.pID = "lblLoading.pnlTracks.pnlMain.AddTracksForm..";
            this.lblLoading.pTooltipID = null;
            this.lblLoading.Size = new System.Drawing.Size(129, 20);
            this.lblLoading.TabIndex = 0;
            this.lblLoading.Text = "Loading playlist...";
            this.lblLoading.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // AddTracksForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.ClientSize = new System.Drawing.Size(376, 301);
            this.Controls.Add(this.pnlMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(384, 335);
            this.Name = "AddTracksForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Tracks";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AddTracksForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AddTracksForm_FormClosed);
            this.Load += new System.EventHandler(this.AddTracksForm_Load);
            this.Shown += new System.EventHandler(this.AddTracksForm_Shown);
            this.ResizeBegin += new System.EventHandler(this.AddTracksForm_ResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.AddTracksForm_ResizeEnd);
            this.SizeChanged += new System.EventHandler(this.AddTracksForm_SizeChanged);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.pnlTracks.ResumeLayout(false);
            this.pnlTracks.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion Designer
    }
}
