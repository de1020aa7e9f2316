/*
 * Handles the rip tab of the main form and the shared context menus. Progress reports from the CD
 * rip background worker turn ripped files into burn-list entries, and a burn starts once the
 * disc's space or time would be used up. The rip list's right-click menu is built from each row's
 * Status column. Buttons cancel, finish or restart every ripper, and one click handler sends each
 * menu choice to the radio, rip or iPod tab logic. Rows are tied to rippers because each list
 * item's Name is the key into DownloadList, and ControlSelectedForEdit carries the clicked control
 * from the mouse handler to the menu handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Windows.Forms;
using MusicManager.BackgroundWorkers;
using static MusicManager.BackgroundWorkers.ID3Base;
using MusicManager.Controls;
using MusicManager.Forms;
using IxlaNex.Controls;
using WMPLib;
using MusicManager.Classes;
using MusicManager.Objects;
namespace MusicManager
{
    partial class MusicManager
    {
        /// <summary>
        /// Runs for each progress report of CDRipController, whose UserState is the list of newly
        /// ripped files. Each file with readable tags becomes a BurnLVI entry. A file that would
        /// fill the disc stops the loop without being added, and a burn is then started.
        /// </summary>
        private void CDRipController_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Read in the finally block, so a burn the loop asked for still starts even if a later
            // step throws.
            bool burn = false;
            try
            {
                // A running burn or an exited worker ends ripping at once; burn is still false
                // here, so the finally block starts nothing.
                if (BurnCtr.pBurnInProgress || Helper.BackgroundWorkerExited(CDRipController))
                {
                    CDRipController.CancelAsync();
                    return;
                }
                List<FileInfo> files = (List<FileInfo>)e.UserState;
                if (files.Count == 0)
                {
                    return;
                }
                List<BurnCtrl.BurnLVI> fiBurnInfo = new List<BurnCtrl.BurnLVI>();
                ID3Tags? Tags;
                BurnCtrl.BurnLVI biTemp;
                string SizeArg;
                foreach (FileInfo file in files)
                {
                    // A file whose tags cannot be loaded has no value here and is skipped without
                    // being queued or counted.
                    Tags = ID3Base.LoadFileTags(file);                    
                    if (Tags.HasValue)
                    {
                        // Data CDs are limited by bytes and audio CDs by seconds; any other burn
                        // format gets no capacity check. Example: 600 MB already queued plus a 120
                        // MB file is 720 MB, which reaches a 700 MB limit, so burn is set and this
                        // file and all after it are not added.
                        if (BurnCtr.pBurner.pBurnFormat == WMPBurnFormat.wmpbfDataCD)
                        {
                            if ((BurnCtr.pTotalSize + file.Length) >= BurnCtr.pBurner.pAvailableSpace)
                            {
                                burn = true;
                                break;
                            }
                        }
                        else if (BurnCtr.pBurner.pBurnFormat == WMPBurnFormat.wmpbfAudioCD)
                        {
                            // Same test in time units: 4500 s queued plus a 300 s track is 4800 s,
                            // which is at least a 4800 s limit, so the burn triggers.
                            if ((BurnCtr.pTotalDuration + Tags.Value.Duration) >= BurnCtr.pBurner.pAvailableTime)
                            {
                                burn = true;
                                break;
                            }
                        }

                        // Build the burn-list row for this file; it is only reached when the
                        // capacity test above did not break out.
                        biTemp = new BurnCtrl.BurnLVI();
                        biTemp.RipToCD = true;
                        biTemp.TrackName = file.Name;
                        biTemp.FilePath = file.FullName;
                        biTemp.FileSize = file.Length;
                        biTemp.iPodTrackId = null;
                        // Formatted once and used both in the tooltip's last line and in
                        // SizeString, so the two always match.
                        SizeArg = Helper.GetFileSizeString(file.Length);
                        biTemp.Duration = Tags.Value.Duration;
                        // Year is optional in the tags; without it the Year line of the tooltip
                        // shows an empty value.
                        string yearStr = string.Empty;
                        if (Tags.Value.Year.HasValue)
                        {
                            yearStr = Tags.Value.Year.Value.ToString();
                        }
                        // Multi-line tooltip of file name, album, artist, bitrate, genre, year,
                        // duration and size, each prefixed with its localized label.
                        biTemp.ToolTip = file.Name + Environment.NewLine +
                                            AuthorizationHelper.GetLabel(387) + ": " + Tags.Value.Album + Environment.NewLine +    /*Album*/
                                            AuthorizationHelper.GetLabel(388) + ": " + Tags.Value.Artist + Environment.NewLine +    /*Artist*/
                                            AuthorizationHelper.GetLabel(294) + ": " + Tags.Value.Bitrate + Environment.NewLine +    /*Bitrate*/ 
                                            AuthorizationHelper.GetLabel(389) + ": " + Tags.Value.Genre + Environment.NewLine +    /*Genre*/
                                            AuthorizationHelper.GetLabel(390) + ": " + yearStr + Environment.NewLine +    /*Year*/
                                            AuthorizationHelper.GetLabel(391) + ": " + Helper.GetTimeStringFromSeconds(Tags.Value.Duration) + Environment.NewLine +    /*Duration*/
                                            AuthorizationHelper.GetLabel(185) + ": " + SizeArg;
                        biTemp.SizeString = SizeArg;
                        fiBurnInfo.Add(biTemp);
                    }
                }
                // Nothing is sent to the burn control when every file was skipped or the first
                // file already overflowed.
                if (fiBurnInfo.Count > 0)
                {
                    // If the burn control rejects the batch, ripping is cancelled and whether to
                    // burn now depends on CanBurn(false); the return still goes through the
                    // finally block, which starts the burn when that result is true.
                    if (!BurnCtr.AddFiles(fiBurnInfo, false))
                    {
                        CDRipController.CancelAsync();
                        burn = BurnCtr.pBurner.CanBurn(false);
                        return;
                    }
                    // Shows the burn tab and then tells the burn control the batch is complete, in
                    // that order.
                    DisplayBurnTab(true);
                    BurnCtr.AddFilesComplete();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("d77519d1-8d23-49d0-a14b-1228af9d3f7d", ex);
            }
            finally
            {
                // Separate try so a failure while starting the burn is logged under its own id and
                // never escapes the event handler.
                try
                {
                    if (burn)
                    {
                        // Ripping is cancelled before the burn starts, so the worker stops
                        // producing files while the disc is written.
                        CDRipController.CancelAsync();
                        BurnCtr.StartBurn();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("23c14fef-73c8-4e22-9a11-aca412836151", ex);
                }
            }            
        }

        /// <summary>
        /// Clears the worker reference before CheckForPendingExitRequest, so that check runs with
        /// no rip worker recorded.
        /// </summary>
        private void CDRipController_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                CDRipController = null;
                CheckForPendingExitRequest();
            }
            catch (Exception ex)
            {
                Logger.LogException("64bbc168-4b7f-4d45-af4a-7086a610c9d3", ex);
            }
        }

        private void listViewRip_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Set on every click, not only right clicks, so contextMnuItem_Click can tell
                // which list the menu came from.
                ControlSelectedForEdit = listViewRip;
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    // The image list is rebuilt on each right click, and the order fixes the
                    // indexes used below: Play 0, Cancel 1, FinishCurrentAndStop 2, Restart 3,
                    // Remove 4, AddToFavorites 5, Edit 6, Customize 7, Locate 8.
                    imageList.Images.Clear();
                    imageList.Images.Add(Properties.Resources.Play);
                    imageList.Images.Add(Properties.Resources.Cancel);
                    imageList.Images.Add(Properties.Resources.FinishCurrentAndStop);
                    imageList.Images.Add(Properties.Resources.Restart);
                    imageList.Images.Add(Properties.Resources.Remove);
                    imageList.Images.Add(Properties.Resources.AddToFavorites);
                    imageList.Images.Add(Properties.Resources.Edit);
                    imageList.Images.Add(Properties.Resources.Customize);
                    imageList.Images.Add(Properties.Resources.Locate);

                    // Throws when no row is selected; the catch logs it and no menu is shown.
                    ListViewItem lviTmp = listViewRip.SelectedItems[0];
                    System.Windows.Forms.ContextMenu mnuContextMenu = new System.Windows.Forms.ContextMenu();
                    mnuContextMenu.Popup += new EventHandler(mnuContextMenu_Popup);
                    // This first item is filled by whichever status branch matches; each further
                    // item gets a fresh MenuItem.
                    System.Windows.Forms.MenuItem mnuItmTmp = new System.Windows.Forms.MenuItem();

                    // The Status column is compared with the Ripper.Status enum name. An active
                    // rip offers Play, Cancel and Finish Current + Stop.
                    if (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Ripping.ToString()) //Status
                    {
                        MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                        MenuExtender32x32.SetImageIndex(mnuItmTmp, 0);
                        mnuItmTmp.Text = AuthorizationHelper.GetLabel(156); //Play
                        mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);
                        mnuContextMenu.MenuItems.Add(mnuItmTmp);

                        mnuItmTmp = new System.Windows.Forms.MenuItem();
                        MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                        MenuExtender32x32.SetImageIndex(mnuItmTmp, 1);
                        mnuItmTmp.Text = AuthorizationHelper.GetLabel(199); //Cancel
                        mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);
                        mnuContextMenu.MenuItems.Add(mnuItmTmp);

                        mnuItmTmp = new System.Windows.Forms.MenuItem();
                        MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                        MenuExtender32x32.SetImageIndex(mnuItmTmp, 2);
                        mnuItmTmp.Text = AuthorizationHelper.GetLabel(198); //Finish Current + Stop
                        mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);
                        mnuContextMenu.MenuItems.Add(mnuItmTmp);
                    }
                    else if ((lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Cancelled.ToString()) || //Status
                        (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Finished.ToString()) || //Status
                        (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Error.ToString()) || //Status
                        (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == AuthorizationHelper.GetLabel(289)) || /*Incomplete*/
                        (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.FailedToConnect.ToString())) //Status
                    {
                        MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                        MenuExtender32x32.SetImageIndex(mnuItmTmp, 4);
                        mnuItmTmp.Text = AuthorizationHelper.GetLabel(161); //Remove
                        mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);
                        mnuContextMenu.MenuItems.Add(mnuItmTmp);

                        mnuItmTmp = new System.Windows.Forms.MenuItem();
                        MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                        MenuExtender32x32.SetImageIndex(mnuItmTmp, 3);
                        mnuItmTmp.Text = AuthorizationHelper.GetLabel(190); //Restart
                        mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);
                        mnuContextMenu.MenuItems.Add(mnuItmTmp);
                    }
                    else if ((lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.IPodFull.ToString())) /*Status*/
                    {
                        MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                        MenuExtender32x32.SetImageIndex(mnuItmTmp, 4);
                        mnuItmTmp.Text = AuthorizationHelper.GetLabel(161); //Remove
                        mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);
                        mnuContextMenu.MenuItems.Add(mnuItmTmp);
                    }
                    else if ((lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text != Ripper.Status.Saving.ToString()) &&
                            (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text != Ripper.Status.CopyingToIPod.ToString()))
                    {
                        // A ripper that is finishing can still be played, so Play is added ahead
                        // of Cancel.
                        if (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Finishing.ToString())
                        {
                            MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                            MenuExtender32x32.SetImageIndex(mnuItmTmp, 0);
                            mnuItmTmp.Text = AuthorizationHelper.GetLabel(156); //Play
                            mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);
                            mnuContextMenu.MenuItems.Add(mnuItmTmp);

                            mnuItmTmp = new System.Windows.Forms.MenuItem();
                        }

                        MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                        MenuExtender32x32.SetImageIndex(mnuItmTmp, 1);
                        mnuItmTmp.Text = AuthorizationHelper.GetLabel(199); //Cancel
                        mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);
                        mnuContextMenu.MenuItems.Add(mnuItmTmp);
                    }

                    // Locate Track appears only when the row has a FilePath column with a
                    // non-empty path whose directory exists on disk.
                    if (lviTmp.SubItems.ContainsKey(AuthorizationHelper.GetLabel(184))) /*FilePath*/
                    {
                        string tmp = lviTmp.SubItems[AuthorizationHelper.GetLabel(184)].Text; /*FilePath*/
                        if ((!string.IsNullOrEmpty(tmp)) && (Directory.Exists(Path.GetDirectoryName(tmp))))
                        {
                            mnuItmTmp = new System.Windows.Forms.MenuItem();
                            MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                            MenuExtender32x32.SetImageIndex(mnuItmTmp, 8);
                            mnuItmTmp.Text = AuthorizationHelper.GetLabel(429); //Locate Track
                            mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);
                            mnuContextMenu.MenuItems.Add(mnuItmTmp);
                        }
                    }               

                    // Add to Favorites and Edit Favorite are always offered, whatever the status.
                    mnuItmTmp = new System.Windows.Forms.MenuItem();
                    MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                    MenuExtender32x32.SetImageIndex(mnuItmTmp, 5);
                    mnuItmTmp.Text = AuthorizationHelper.GetLabel(188); //Add to Favorites
                    mnuContextMenu.MenuItems.Add(mnuItmTmp);
                    mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);

                    mnuItmTmp = new System.Windows.Forms.MenuItem();
                    MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                    MenuExtender32x32.SetImageIndex(mnuItmTmp, 6);
                    mnuItmTmp.Text = AuthorizationHelper.GetLabel(172); //Edit Favorite
                    mnuContextMenu.MenuItems.Add(mnuItmTmp);
                    mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);

                    // Customize Lists depends on the pEnableCustomizationForLists setting.
                    if (pEnableCustomizationForLists)
                    {
                        mnuItmTmp = new System.Windows.Forms.MenuItem();
                        MenuExtender32x32.SetExtEnable(mnuItmTmp, true);
                        MenuExtender32x32.SetImageIndex(mnuItmTmp, 7);
                        mnuItmTmp.Text = AuthorizationHelper.GetLabel(155); //Customize Lists
                        mnuContextMenu.MenuItems.Add(mnuItmTmp);
                        mnuItmTmp.Click += new System.EventHandler(contextMnuItem_Click);
                    }
                    // Shown at the click position relative to the list that raised the event.
                    mnuContextMenu.Show((Control)sender, e.Location);
                }                
            }
            catch (Exception ex)
            {
                Logger.LogException("5041778c-ce94-4410-877f-4034389a0dd9", ex);
            }
        }

        private void listViewRip_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Plays the first selected row; with nothing selected the index throws and the
                // catch logs it.
                System.Windows.Forms.ListViewItem selected = listViewRip.SelectedItems[0];
                PlayerCtr.LaunchRadioWMP(selected, true);
            }
            catch (Exception ex)
            {
                Logger.LogException("f30cb00f-a9fa-4d45-9794-7f9ecb3f0fbd", ex);
            }
        }

        /// <summary>
        /// Timer tick that sums pDownloadSpeedPerSecond over all rippers in DownloadList, formats
        /// the total as a size string for the speed label, then refreshes the ripper UI. Example:
        /// rippers at 16000 and 32000 give 48000 before formatting.
        /// </summary>
        private void RipDownloadSpeedTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                long GlobalDLSpeed = 0;
                foreach (string StationName in DownloadList.Keys)
                {
                    GlobalDLSpeed += DownloadList[StationName].pDownloadSpeedPerSecond;
                }

                lblDLSpeed.Text = AuthorizationHelper.GetMessage(616, Helper.GetFileSizeString(GlobalDLSpeed)); //Global Speed: {0}/sec
                this.UpdateRipperUI(false, null);
            }
            catch (Exception ex)
            {
                Logger.LogException("a75ca1f6-c87e-49a5-af96-71f797413ebe", ex);
            }
        }

        private void btnCancelAll_Click(object sender, EventArgs e)
        {
            try
            {
                // With no rippers the buttons are simply disabled below.
                if (DownloadList.Count > 0)
                {
                    bool noMsgs = false;
                    bool complete = false;
                    // CanCancelAllRippers can veto the cancel and sets noMsgs through its ref
                    // argument; a veto returns before the buttons are touched.
                    if (!CanCancelAllRippers(ref noMsgs, ref complete))
                    {
                        return;
                    }                        

                    foreach (System.Windows.Forms.ListViewItem lviTmp in listViewRip.Items)
                    {
                        // Only rows in an active or waiting state (Ripping, Initialized,
                        // Connected, Finishing, Pending) are cancelled; the row's Name is the
                        // ripper key.
                        if ((lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Ripping.ToString()) || //Status
                            (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Initialized.ToString()) || //Status
                            (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Connected.ToString()) || //Status
                            (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Finishing.ToString()) || //Status
                            (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Pending.ToString())) //Status
                        {
                            CancelRipper(lviTmp.Name, noMsgs);
                        }
                    }
                }
                btnFinishAll.Enabled = false;
                btnCancelAll.Enabled = false;
            }
            catch (Exception ex)
            {
                Logger.LogException("d89ed0c0-6950-4bb1-9a9d-e7ac74617b76", ex);
            }
        }

        private void btnFinishAll_Click(object sender, EventArgs e)
        {
            try
            {
                // Only rows that are actually ripping get pFinishCurrentAndStop, which is looked
                // up in DownloadList by the row's Name; other rows are left alone.
                if (DownloadList.Count > 0)
                {
                    foreach (System.Windows.Forms.ListViewItem lviTmp in listViewRip.Items)
                    {
                        if (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Ripping.ToString()) //Status
                        {
                            DownloadList[lviTmp.Name].pFinishCurrentAndStop = true;
                        }
                    }
                }
                btnFinishAll.Enabled = false;
            }
            catch (Exception ex)
            {
                Logger.LogException("ffea2d06-849f-4b01-bcd5-a74917677f5b", ex);
            }
        }

        /// <summary>
        /// Restarts every row whose status is Cancelled, Finished, Error or IPodFull, using the
        /// MinTrackSize, SmartReplace, BurnToCD and PlaylistName values stored in that row's
        /// columns.
        /// </summary>
        private void btnRestartAll_Click(object sender, EventArgs e)
        {
            try
            {
                bool anyItems = false;
                // addAll turns false at the first burn-to-CD row that cannot burn; from then on
                // burn rows are skipped while other rows are still restarted. Example: row A
                // (burn) with a burn running shows a warning and is skipped, row B (no burn)
                // restarts, and Restart All stays enabled.
                bool addAll = true;
                foreach (ListViewItem lviTmp in listViewRip.Items)
                {
                    if ((lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Cancelled.ToString()) || //Status
                        (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Finished.ToString()) || //Status
                        (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Error.ToString()) || //Status
                        (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.IPodFull.ToString())) //Status
                    {
                        anyItems = true;
                        // Matching rows are selected, including ones later skipped.
                        lviTmp.Selected = true;
                        // Convert throws on text that is not a number or a boolean, which ends the
                        // whole loop and is logged.
                        int minTrackSize = Convert.ToInt32(lviTmp.SubItems[AuthorizationHelper.GetLabel(191)].Text); /*MinTrackSize*/
                        bool smartReplace = Convert.ToBoolean(lviTmp.SubItems[AuthorizationHelper.GetLabel(195)].Text); /*SmartReplace*/
                        bool burnToCD = Convert.ToBoolean(lviTmp.SubItems[AuthorizationHelper.GetLabel(266)].Text); /*BurnToCD*/
                        if (addAll)
                        {
                            if (burnToCD)
                            {
                                // The warning is shown only once, because addAll is cleared right
                                // after it and this block no longer runs for later rows.
                                if (BurnCtr.pBurnInProgress)
                                {
                                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(159), AuthorizationHelper.GetLabel(160), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    addAll = false;
                                    continue;
                                }
                                else if (!BurnCtr.pBurner.CanBurn(true))
                                {
                                    addAll = false;
                                    continue;
                                }   
                            }
                        }
                        // A non-burn row always restarts; a burn row restarts only while addAll is
                        // still true.
                        if ((!burnToCD) || (addAll))
                        {
                            AddToDownloadList(lviTmp.Name, true, lviTmp.SubItems[AuthorizationHelper.GetLabel(197)].Text, burnToCD, minTrackSize, smartReplace); /*PlaylistName*/
                        }
                    }
                }
                // The button stays enabled when some burn rows were skipped, so they can be
                // restarted later.
                if (addAll)
                {
                    btnRestartAll.Enabled = false;
                }
                // Cancel All is re-enabled if any row qualified, even if some were skipped.
                if (anyItems)
                {
                    btnCancelAll.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("0d3f28fc-f50d-4a10-96a3-ce4e7db84f73", ex);
            }
        }

        /// <summary>
        /// Closes the rip tab. With rippers present the same cancel veto applies, and when not
        /// every ripper is complete the user must also confirm; then active rows are cancelled, the
        /// list is cleared and the tab hidden.
        /// </summary>
        private void btnCloseRipTab_Click(object sender, EventArgs e)
        {
            try
            {
                if (DownloadList.Count > 0)
                {
                    bool noMsgs = false;
                    bool complete = false;
                    if (!CanCancelAllRippers(ref noMsgs, ref complete))
                    {
                        return;
                    }

                    // complete comes back from CanCancelAllRippers; answering anything but Yes
                    // keeps the tab and rippers as they are.
                    if (!complete)
                    {
                        if (CustomMessageBox.Show(AuthorizationHelper.GetLabel(420), AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) //Do you wish to cancel all ripping sessions?
                        {
                            return;
                        }
                    }

                    foreach (System.Windows.Forms.ListViewItem lviTmp in listViewRip.Items)
                    {
                        if ((lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Ripping.ToString()) || //Status
                            (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Initialized.ToString()) || //Status
                            (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Connected.ToString()) || //Status
                            (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Finishing.ToString()) || //Status
                            (lviTmp.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Pending.ToString())) //Status
                        {
                            CancelRipper(lviTmp.Name, noMsgs);
                        }
                    }
                }
                // Reached directly when DownloadList is empty, so an idle tab closes without
                // questions.
                listViewRip.ClearItems();
                DisplayTab(tabRip, false);
            }
            catch (Exception ex)
            {
                Logger.LogException("04b7ff9c-3ee7-4412-8259-4ed5ff7d6cff", ex);
            }
        }

        /// <summary>
        /// Shared click handler for context menu items. The item is recognised by its visible text
        /// compared case-insensitively with localized labels, so menu text and these comparisons
        /// must use the same labels.
        /// </summary>
        private void contextMnuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Forces an immediate repaint of the form before the chosen action runs.
                Refresh();

                // Customize Lists is handled first, whatever tab is showing, and acts on whichever
                // control was last clicked if it supports customization.
                if (((System.Windows.Forms.MenuItem)sender).Text.ToLower() == AuthorizationHelper.GetLabel(155).ToLower()) /*Customize Lists*/
                {
                    if (ControlSelectedForEdit is IxlaNex.Controls.ICustomizableControl)
                    {
                        ((IxlaNex.Controls.ICustomizableControl)ControlSelectedForEdit).ShowCustomizationForm();
                    }
                }
                else
                {
                    // Every other choice goes to the handler of the tab now selected; a menu item
                    // clicked while another tab is showing does nothing.
                    if (mainTab.SelectedTab == tabRadio)
                    {
                        ProcessRadioTabEvent(sender);
                    }
                    else if (mainTab.SelectedTab == tabRip)
                    {
                        ProcessRipTabEvent(sender);
                    }
                    else if (mainTab.SelectedTab == tabIPod)
                    {
                        ProcessIPodTabEvent(sender);
                    }
                }
                // Cleared after every choice, so the next menu needs a fresh click on a list to
                // set it.
                ControlSelectedForEdit = null;
            }
            catch (Exception ex)
            {
                Logger.LogException("74122798-b891-4ca0-993f-42c2e7232912", ex);
            }
        }

        /// <summary>
        /// Carries out a context menu choice for the radio tab, acting on the first selected row of
        /// the list that was last clicked.
        /// </summary>
        private void ProcessRadioTabEvent(object sender)
        {
            try
            {
                System.Windows.Forms.MenuItem mnuItm = (System.Windows.Forms.MenuItem)sender;

                ExListView EListView;
                // Any control other than listViewRadio, including none, falls back to the radio
                // playlist list.
                if (ControlSelectedForEdit == this.listViewRadio)
                {
                    EListView = this.listViewRadio;
                }
                else
                {
                    EListView = this.lvRadioPlaylist;
                }

                if (mnuItm.Text.ToLower() == AuthorizationHelper.GetLabel(156).ToLower()) /*Play*/
                {
                    // Play runs only when one of the two radio lists was clicked, and reuses the
                    // double-click handler with that list as sender.
                    if (ControlSelectedForEdit == listViewRadio || ControlSelectedForEdit == lvRadioPlaylist)
                    {
                        listViewRadio_DoubleClick(EListView, null);
                    }
                }
                else if (mnuItm.Text.ToLower() == AuthorizationHelper.GetLabel(166).ToLower()) /*Rip*/
                {
                    // Ripping needs an internet connection and authorization; the row's Name is
                    // the key both for the stored station settings and for DownloadList.
                    if (!Helper.ConnectedToInternet(true) || !AuthorizeControlUsage())
                    {
                        return;
                    }
                    System.Windows.Forms.ListViewItem selectedItem = EListView.SelectedItems[0];
                    RipperSettings rs = CreateRipperSettings(RadioPlaylistStore.Instance[selectedItem.Name]);
                    // Starts a plain rip: not a restart, no iPod playlist and no burn.
                    AddToDownloadList(selectedItem.Name, false, null, false, rs.MinTrackSize, rs.SmartReplace);
                }
                else if (mnuItm.Text.ToLower() == AuthorizationHelper.GetLabel(407).ToLower()) /*Rip and Add to Burn List*/
                {
                    if (!Helper.ConnectedToInternet(true) || !AuthorizeControlUsage())
                    {
                        return;
                    }
                    // Burning while a burn runs or when the burner reports it cannot burn is
                    // refused before any ripper is added.
                    if (BurnCtr.pBurnInProgress)
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetLabel(159), AuthorizationHelper.GetLabel(160), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                    if (!BurnCtr.pBurner.CanBurn(true))
                    {
                        return;
                    }
                    System.Windows.Forms.ListViewItem selectedItem = EListView.SelectedItems[0];
                    RipperSettings rs = CreateRipperSettings(RadioPlaylistStore.Instance[selectedItem.Name]);
                    // Same rip as above but flagged for burning, followed by showing the burn tab
                    // and completing the burn list.
                    AddToDownloadList(selectedItem.Name, false, null, true, rs.MinTrackSize, rs.SmartReplace);
                    DisplayBurnTab(true);
                    BurnCtr.AddFilesComplete();                    
                }
                else if (mnuItm.Text.ToLower() == AuthorizationHelper.GetLabel(188).ToLower()) /*Add To Favorites*/
                {
                    System.Windows.Forms.ListViewItem selectedItem = EListView.SelectedItems[0];
                    string stationName = selectedItem.Text;
                    // The form is prefilled with the station's display text, the default ripper
                    // settings from the settings control and the genre found by the row's Name in
                    // the Shoutcast station list; periods are removed from the label for the
                    // window title.
                    AddToFavoriteForm addToFavForm = new AddToFavoriteForm(Properties.Resources.AddToFavorites, this);
                    /*Add To Favorites*/ addToFavForm.Text = AuthorizationHelper.GetLabel(188).Replace(".",string.Empty);
                    addToFavForm.pFavoriteName = stationName;
                    addToFavForm.pMinTrackSize = SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex;
                    addToFavForm.pSmartReplace = SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked;
                    addToFavForm.pOverrideDefaultRipperSettings = false;
                    addToFavForm.pGenre = ShoutcastSearcher.pStationList[selectedItem.Name].Genre;
                    
                    if (addToFavForm.ShowDialog() == DialogResult.OK)
                    {
                        FavoriteRadioStation frs = addToFavForm.pFRS;
                        // Unless the user chose to override, the default ripper settings are
                        // written into the result, so the saved favorite keeps the defaults in
                        // effect at that moment.
                        if (!frs.OverrideDefaultRipperSettings)
                        {
                            frs.MinTrackSize = SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex;
                            frs.SmartReplace = SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked;
                        }
                        frs.PlaylistFileId = ShoutcastSearcher.pStationList[selectedItem.Name].PlaylistFileId;
                        frs.OriginalStationName = stationName;
                        // The last played URL is saved only when this station has a ripper in
                        // DownloadList.
                        if (DownloadList.ContainsKey(selectedItem.Name))
                        {
                            frs.LastPlayedUrl = DownloadList[selectedItem.Name].pUrl;
                        }

                        RadioPlaylistStore.Instance.AddStation(RadioPlaylistStore.Instance.DefaultPlaylistSet, frs);
                    }
                }
                else if (mnuItm.Text.ToLower() == AuthorizationHelper.GetLabel(172).ToLower()) /*Edit Favorite*/
                {
                    // Editing changes the stored favorite object itself: after OK, six fields are
                    // copied from the form's result back onto it and it is saved to the default
                    // playlist set again.
                    System.Windows.Forms.ListViewItem selectedItem = EListView.SelectedItems[0];
                    FavoriteRadioStation frs = RadioPlaylistStore.Instance[selectedItem.Name];


                    AddToFavoriteForm addToFavForm = new AddToFavoriteForm(Properties.Resources.Edit, this);
                    addToFavForm.Text = AuthorizationHelper.GetLabel(173); /*Edit Favorites*/
                    addToFavForm.pFRS = frs;
                    // With no override the form shows the current default settings instead of the
                    // values stored on the favorite.
                    if (!frs.OverrideDefaultRipperSettings)
                    {
                        addToFavForm.pMinTrackSize = SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex;
                        addToFavForm.pSmartReplace = SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked;
                    }

                    if (addToFavForm.ShowDialog() == DialogResult.OK)
                    {
                        FavoriteRadioStation updatedFrs = addToFavForm.pFRS;
                        if (!updatedFrs.OverrideDefaultRipperSettings)
                        {
                            updatedFrs.MinTrackSize = SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex;
                            updatedFrs.SmartReplace = SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked;
                        }

                        frs.MinTrackSize = updatedFrs.MinTrackSize;
                        frs.OverrideDefaultRipperSettings = updatedFrs.OverrideDefaultRipperSettings;
                        frs.Rating = updatedFrs.Rating;
                        frs.SmartReplace = updatedFrs.SmartReplace;
                        frs.StationName = updatedFrs.StationName;
                        frs.Tags = updatedFrs.Tags;
                        RadioPlaylistStore.Instance.AddStation(RadioPlaylistStore.Instance.DefaultPlaylistSet, frs);
                    }
                }
                else if ((mnuItm.Parent.Name ?? string.Empty).ToLower() == AuthorizationHelper.GetLabel(167).ToLower()) /*Add To Playlist*/
                {
                    // Needs internet, authorization and a writable iPod before anything is queued.
                    if (!Helper.ConnectedToInternet(true) || !AuthorizeControlUsage() || !IPodWritable(true))
                    {
                        return;
                    }
                    System.Windows.Forms.ListViewItem selectedItem = EListView.SelectedItems[0];
                    string SelectedPlaylistName = mnuItm.Name;
                    bool NewPlaylist = false;
                    // Create New prompts for a name; NewName is checked against existing iPod
                    // playlists and a duplicate shows a message and stops.
                    if (SelectedPlaylistName.ToLower() == AuthorizationHelper.GetLabel(168).ToLower()) /*[ Create New Playlist ]*/
                    {
                        Forms.PromptForm pf = new PromptForm(this, AuthorizationHelper.GetLabel(169), AuthorizationHelper.GetLabel(170), string.Empty,Properties.Resources.CreatePlaylist); /*Playlist*/
                        // Cancelling the prompt leaves NewPlaylist false, so nothing is ripped.
                        if (pf.ShowDialog() == DialogResult.OK)
                        {
                            if (IPodHelper.Playlists.ContainsKey(NewName))
                            {
                                CustomMessageBox.Show(AuthorizationHelper.GetLabel(68), AuthorizationHelper.GetLabel(69), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); /*Duplicate Playlist*/
                                return;
                            }
                            NewPlaylist = true;
                            SelectedPlaylistName = NewName;
                        }
                    }
                    else
                    {
                        // For an existing playlist the flag is set too, since it only means the
                        // rip should go ahead into SelectedPlaylistName.
                        NewPlaylist = true;
                    }
                    if (NewPlaylist)
                    {
                        RipperSettings rs = CreateRipperSettings(RadioPlaylistStore.Instance[selectedItem.Name]);
                        AddToDownloadList(selectedItem.Name, false, SelectedPlaylistName, false, rs.MinTrackSize, rs.SmartReplace);
                    }
                }
                else if (mnuItm.Text.Equals(AuthorizationHelper.GetLabel(161), StringComparison.CurrentCultureIgnoreCase))//Remove
                {
                    System.Windows.Forms.ListViewItem selectedItem = EListView.SelectedItems[0];
                    string stationName = selectedItem.Name;
                    RadioPlaylistStore.Instance.RemoveStation(RadioPlaylistStore.Instance.DefaultPlaylistSet, stationName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a7a4a692-db18-4b3c-8d13-ed2e200a5eed", ex);
            }
        }
    }
}
