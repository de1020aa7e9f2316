/*
 * Event handlers for the iPod tab of the main form. They build the playlist context menu and
 * handle drag and drop between the playlist list, the track list views and Explorer. They also
 * start track copies to and from the device through the TrackCopier background worker and show or
 * hide the drop target window. Each copy start sets NeededIPodTabProgressBarState to Shown and
 * calls UpdateIPodTabProgressBar, which compares it with CurrentIPodTabProgressBarState so the
 * layout changes only once per switch. TrackCopier_ProgressChanged moves the bar, and
 * TrackCopier_RunWorkerCompleted hides it and opens the copy summary. The bold font on an
 * lvPlaylist item marks the current drop target, and ResetLVIsFont clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ErrorLogger;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.Extensions.Sharepod;
using MusicManager.Extensions.System;
using MusicManager.Extensions.System.IO;
using MusicManager.Extensions.System.Windows.Forms;
using MusicManager.Forms;
using MusicManager.Properties;
using SharePodLib.Parsers.iTunesDB;
using Helper = MusicManager.Classes.Helper;

namespace MusicManager
{
    internal partial class MusicManager : ExForm
    {
        #region Event Handlers

        /// <summary>
        /// Builds a new context menu on each right click, with items that depend on whether the
        /// clicked playlist is the master one and whether it has tracks. For example, an empty
        /// non-master playlist gets only Add tracks, Edit info (with the editor and Remove entries)
        /// and, if enabled, Customize. Any exception, including one from an empty selection, is
        /// logged instead of being raised.
        /// </summary>
        private void lvPlaylist_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                // Left clicks also land here, so the edit target and the iPod toolbar state are
                // updated before the right-button check stops them from opening a menu.
                ControlSelectedForEdit = lvPlaylist;
                UpdateIPodUI(true);
                if (e.Button != MouseButtons.Right) return;

                // The order of these images sets the indices that SetImageIndex uses below: 0
                // play, 1 add tracks, 2 copy to PC, 3 create playlist, 4 burn, 5 remove, 6 delete,
                // 7 customize, 8 edit, 9 tags. Inserting or reordering an image shifts every menu
                // icon after it.
                imageList.Images.Clear();
                imageList.Images.Add(Resources.Play);
                imageList.Images.Add(Resources.iPodAddTracks);
                imageList.Images.Add(Resources.ServerBlack);
                imageList.Images.Add(Resources.CreatePlaylist);
                imageList.Images.Add(Resources.Burn);
                imageList.Images.Add(Resources.Remove);
                imageList.Images.Add(Resources.Delete);
                imageList.Images.Add(Resources.Customize);
                imageList.Images.Add(Resources.Edit);
                imageList.Images.Add(Resources.EditTags);

                // Only the first selected item counts; a multi-selection is judged by its first
                // playlist.
                bool isItMaster = false;
                if (((ExListView)sender).SelectedItems.Count > 0 && IsMaster(((ExListView)sender).SelectedItems[0]))
                    isItMaster = true;

                // Looks up the playlist's track list view by the item's Name. This relies on the
                // lvPlaylist item name being the key into IPodHelper.Playlists.
                bool isEmptyPlaylist = IPodHelper.Playlists[lvPlaylist.SelectedItems[0].Name].LV.Items.Count == 0;

                ContextMenu contextMenu = new ContextMenu();
                // Every item below shares contextMnuItem_Click as its Click handler.
                contextMenu.Popup += mnuContextMenu_Popup;

                MenuItem mnuItem = new MenuItem();
                MenuExtender32x32.SetExtEnable(mnuItem, true);
                MenuExtender32x32.SetImageIndex(mnuItem, 0);
                mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextPlayLabel); //Play
                mnuItem.Click += contextMnuItem_Click;
                // The Play item is created in every case but added only when the playlist has
                // tracks.
                if (!isEmptyPlaylist)
                    contextMenu.MenuItems.Add(mnuItem);

                // Copy and create playlist is offered only from the master playlist.
                if (isItMaster)
                {
                    mnuItem = new MenuItem();
                    MenuExtender32x32.SetExtEnable(mnuItem, true);
                    MenuExtender32x32.SetImageIndex(mnuItem, 3);
                    mnuItem.Text = AuthorizationHelper.GetLabel(169); //Copy & Create playlist
                    mnuItem.Click += contextMnuItem_Click;
                    contextMenu.MenuItems.Add(mnuItem);
                }

                mnuItem = new MenuItem();
                MenuExtender32x32.SetExtEnable(mnuItem, true);
                MenuExtender32x32.SetImageIndex(mnuItem, 1);
                mnuItem.Text = AuthorizationHelper.GetLabel(202); //Add tracks
                mnuItem.Click += contextMnuItem_Click;
                contextMenu.MenuItems.Add(mnuItem);

                // Copy to PC and Burn need at least one track to act on.
                if (!isEmptyPlaylist)
                {
                    mnuItem = new MenuItem();
                    MenuExtender32x32.SetExtEnable(mnuItem, true);
                    MenuExtender32x32.SetImageIndex(mnuItem, 2);
                    mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextSendTransferQueueLabel); //Copy to PC
                    mnuItem.Click += contextMnuItem_Click;
                    contextMenu.MenuItems.Add(mnuItem);

                    mnuItem = new MenuItem();
                    MenuExtender32x32.SetExtEnable(mnuItem, true);
                    MenuExtender32x32.SetImageIndex(mnuItem, 4);
                    mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextSendToBurnerLabel); //Burn audio CD
                    mnuItem.Click += contextMnuItem_Click;
                    contextMenu.MenuItems.Add(mnuItem);
                }

                // mnuItem now points to the Edit info item, so the Add calls below attach submenu
                // entries to it rather than to the top-level menu.
                mnuItem = new MenuItem();
                MenuExtender32x32.SetExtEnable(mnuItem, true);
                MenuExtender32x32.SetImageIndex(mnuItem, 8);
                mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerEditMenu); //Edit info
                mnuItem.Click += contextMnuItem_Click;
                contextMenu.MenuItems.Add(mnuItem);

                MenuItem subItem = new MenuItem();
                MenuExtender32x32.SetExtEnable(subItem, true);
                MenuExtender32x32.SetImageIndex(subItem, 9);
                subItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextEditTags); //Launch editor
                subItem.Click += contextMnuItem_Click;
                mnuItem.MenuItems.Add(subItem);

                subItem = new MenuItem();

                // The master playlist gets no Remove or Delete entry. Delete also needs a
                // non-empty playlist, while Remove is offered even when the playlist is empty.
                if (!isItMaster)
                {
                    subItem = new MenuItem();
                    MenuExtender32x32.SetExtEnable(subItem, true);
                    MenuExtender32x32.SetImageIndex(subItem, 5); //Remove
                    subItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerRemoveFromPlaylistContextMenuItemLabel);
                    mnuItem.MenuItems.Add(subItem);
                    subItem.Click += contextMnuItem_Click;

                    if (!isEmptyPlaylist)
                    {
                        subItem = new MenuItem();
                        MenuExtender32x32.SetExtEnable(subItem, true);
                        MenuExtender32x32.SetImageIndex(subItem, 6); //Delete
                        subItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextDeleteLabel);
                        subItem.Click += contextMnuItem_Click;
                        mnuItem.MenuItems.Add(subItem);
                    }
                }


                if (pEnableCustomizationForLists)
                {
                    mnuItem = new MenuItem();
                    MenuExtender32x32.SetExtEnable(mnuItem, true);
                    MenuExtender32x32.SetImageIndex(mnuItem, 7); //Customize
                    mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextCustomize);
                    contextMenu.MenuItems.Add(mnuItem);
                    mnuItem.Click += contextMnuItem_Click;
                }

                // Shows the menu at the click point in the coordinates of the list that raised the
                // event.
                contextMenu.Show((Control)sender, e.Location);
            }
            catch (Exception ex) { Logger.LogException("35f9969e-c1dd-43b8-8b34-0642bf805a92", ex); }
        }

        private void scIPod_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // Keeps the dependent layout in step with the new splitter position.
            ResizeImpl();
        }

        /// <summary>
        /// Uses the playlist selected in lvPlaylist, not the double-clicked track, and hands its
        /// name to the player; with no playlist selected nothing happens.
        /// </summary>
        private void LV_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                if (lvPlaylist.SelectedItems.Count == 0)
                    return;
                string playlistName = lvPlaylist.SelectedItems[0].Name;

                PlayerCtr.LaunchIPodTrackWMP(playlistName);
            }
            catch (Exception ex) { Logger.LogException("058b2ff3-eb1a-425e-a95f-ab94bf89f118", ex); }
        }

        private void lvPlaylist_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                if (lvPlaylist.SelectedItems.Count == 0)
                    return;
                string playlistName = lvPlaylist.SelectedItems[0].Name;

                // Plays the whole selected playlist, while the handler above is used for the track
                // lists.
                PlayerCtr.LaunchIPodPlaylistWMP(playlistName);
            }
            catch (Exception ex) { Logger.LogException("d251bec6-28e1-40c9-bd04-f53eb3bbdcce", ex); }
        }

        private void btnFindIPodTracks_Click(object sender, EventArgs e)
        {
            try
            {
                // Acts on the track list view currently shown; with none selected the button click
                // does nothing.
                ExListView selectedTrackListView = GetSelectedTrackListView();
                if (selectedTrackListView == null)
                    return;            

                selectedTrackListView.ToggleSearchControl(btnFindIPodTracks);
            }
            catch (Exception ex) { Logger.LogException("63f880be-4a7a-4429-a059-d6904a1da46d", ex); }
        }

        /// <summary>
        /// Recomputes the status line from the rows currently in the list after a search changes
        /// them. Duration and size are read from subitems keyed by their column labels. For
        /// example, two rows of 200 and 185 seconds give 385 seconds to GetTimeStringFromSeconds. A
        /// non-numeric cell makes Convert throw, so the exception is logged and the label keeps its
        /// old text.
        /// </summary>
        private void LV_SearchStatusChanged(object sender)
        {
            try
            {
                ExListView lv = (ExListView) sender;
                uint totalSeconds = 0;
                long totalFileSize = 0;
                int counter = 0;
                foreach (ListViewItem item in lv.Items)
                {
                    totalSeconds += Convert.ToUInt32(item.SubItems[AuthorizationHelper.GetLabel(391)].Text);
                    totalFileSize += Convert.ToInt64(item.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerSizeColumnRealValue)].Text);
                    counter++;
                }

                lblInfo.Text = AuthorizationHelper.GetLabel(371) + counter + "  " + AuthorizationHelper.GetLabel(391) + ": " + Helper.GetTimeStringFromSeconds(totalSeconds) + AuthorizationHelper.GetLabel(372) + Helper.GetFileSizeString(totalFileSize);
            }
            catch (Exception ex) { Logger.LogException("483af0e5-92f3-4bf1-a313-3d830f53ac22", ex); }
        }

        /// <summary>
        /// There is no catch here, so a save failure propagates after finally has restored the
        /// button text and re-enabled it.
        /// </summary>
        private void btnSaveIPod_Click(object sender, EventArgs e)
        {
            try
            {
                btnSaveIPod.Enabled = false;
                btnSaveIPod.Text = AuthorizationHelper.GetLabel(297); //Saving...
                IPodHelper.SaveIPodChangesWithBlockingMessage();
            }
            finally
            {
                btnSaveIPod.RestoreCustomText(AuthorizationHelper.GetLabel(18)); //Save now
                btnSaveIPod.Enabled = true;
            }
        }

        /// <summary>
        /// Adds the tracks selected in the source playlist's list view to the destination playlist
        /// while holding the IPodUI access lock. The destination list view is then re-synced and
        /// the tooltip of its lvPlaylist entry is rebuilt with the new track count, size and
        /// length. If the lock cannot be obtained, the method returns without changing anything.
        /// </summary>
        private void LaunchCopyFromPlaylist(string sourcePlaylist, string destinationPlaylist)
        {
            bool lockTaken = false;
            try
            {
                // lockTaken is set only after access is granted, so finally releases only a lock
                // this call holds. An early return or an exception then never releases someone
                // else's lock.
                if (IPodHelper.ObtainIPodAccessWithBlockingMessage(IPodHelper.AccessType.IPodUI))
                    lockTaken = true;
                else
                    return;

                ExListView playlistCtr = IPodHelper.Playlists[sourcePlaylist].LV;
                Playlist dest = IPodHelper.iPod.GetPlaylistByName(destinationPlaylist);
                foreach (ListViewItem item in playlistCtr.SelectedItems)
                {
                    // Each track list item's Name holds the numeric track id that is used to look
                    // the track up on the device.
                    Track found = IPodHelper.iPod.Tracks.FindById(Convert.ToInt32(item.Name));
                    dest.AddTrack(found);
                }
                iPodHelper.SyncListView(destinationPlaylist, false);

                lvPlaylist.Items[destinationPlaylist].ToolTipText = destinationPlaylist + Environment.NewLine + AuthorizationHelper.GetLabel(371) + dest.TrackCount.ToString() + Environment.NewLine + AuthorizationHelper.GetLabel(185) + ": " + Helper.FixSharepodSizeSummary(dest.SizeSummary)
                    + Environment.NewLine + AuthorizationHelper.GetLabel(391) + ": " + dest.LengthSummary;
            }
            catch (Exception ex) { Logger.LogException("5497ce71-4b0a-446b-8a37-9771230a540f", ex); }
            finally
            {
                if (lockTaken) IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.IPodUI);
            }
        }

        private void ResetLVIsFont()
        {
            try
            {
                foreach (ListViewItem item in lvPlaylist.Items)
                {
                    item.Font = lvPlaylist.Font;
                }
            }
            catch (Exception ex) { Logger.LogException("305597f5-204f-4d88-8290-f95eb90bb204", ex); }
        }

        /// <summary>
        /// Shows or hides the copy progress controls and resizes scIPod to make room for them. The
        /// early returns leave CurrentIPodTabProgressBarState unchanged, so a later call retries
        /// the switch. Comparing Current with Needed keeps repeated calls from shrinking or growing
        /// the splitter twice.
        /// </summary>
        private void UpdateIPodTabProgressBar()
        {
            try
            {
                if (WindowState == FormWindowState.Minimized) return;
                if (!mainTab.TabPages.Contains(tabIPod) || scIPod.Height == 0) return;

                // An idle or absent copier always forces Hidden, whatever state was requested.
                if (TrackCopier == null || !TrackCopier.IsBusy)
                    NeededIPodTabProgressBarState = ProgressBarState.Hidden;

                if (CurrentIPodTabProgressBarState == NeededIPodTabProgressBarState) return;

                if (NeededIPodTabProgressBarState == ProgressBarState.Shown)
                {
                    btnStopCopyingTracks.Visible = prgCopyingTracks.Visible = lblCopyingTracks.Visible = true;
                    btnStopCopyingTracks.Enabled = true;
                    btnStopCopyingTracks.Text = AuthorizationHelper.GetLabel(400); //Stop copying
                    // The bar fills the splitter width minus the stop button and a 5-pixel gap.
                    prgCopyingTracks.Width = scIPod.Width - btnStopCopyingTracks.Width - 5;

                    // Shrinks the content by the height of the bar plus a label and 3 pixels; the
                    // Hidden branch adds the space back.
                    scIPod.Height -= prgCopyingTracks.Height + lblWriteTagsProgress.Height + 3;
                }
                else
                {
                    btnStopCopyingTracks.Visible = prgCopyingTracks.Visible = lblCopyingTracks.Visible = false;

                    scIPod.Height += prgCopyingTracks.Height + lblCopyingTracks.Height + 3;
                    prgCopyingTracks.Value = 0;
                    lblWriteTagsProgress.Text = AuthorizationHelper.GetMessage(604, prgCopyingTracks.Value.ToString()); //%1% of copying tracks finished
                }

                CurrentIPodTabProgressBarState = NeededIPodTabProgressBarState;
            }
            catch (Exception ex) { Logger.LogException("48b0569b-0a2f-4281-8aa6-fd0efd394c17", ex); }
        }

        /// <summary>
        /// Starts copying files dropped from Explorer into the given playlist. If the worker is
        /// running, the progress bar is shown. If the copier did not start and reports nothing to
        /// copy, the summary dialog opens right away.
        /// </summary>
        private void CopyTracksToIPod(Array files, Playlist destinationPlaylist)
        {
            try
            {
                TrackCopier.CopyTracksToIPod(files, destinationPlaylist);
                if (TrackCopier.IsBusy)
                {
                    NeededIPodTabProgressBarState = ProgressBarState.Shown;
                    UpdateIPodTabProgressBar();
                }
                else if (TrackCopier.pNothingToCopy)
                {
                    DisplayIPodCopyInfoMessage();
                }
            }
            catch (Exception ex) { Logger.LogException("18cd5a30-362b-4dd9-9f8e-cec65683fe8c", ex); }
        }

        /// <summary>
        /// Used for paths that the drop handler hands over. The destination is the playlist whose
        /// name matches the track list view currently selected; with no list view selected nothing
        /// is copied.
        /// </summary>
        private void CopyTracksToIPod(List<string> files)
        {
            try
            {
                ListView lv = GetSelectedTrackListView();
                if (lv == null) return;
                Playlist destinationPlaylist = IPodHelper.iPod.GetPlaylistByName(lv.Name);
                TrackCopier.CopyTracksToIPod(files.ToArray(), destinationPlaylist);
                if (TrackCopier.IsBusy)
                {
                    NeededIPodTabProgressBarState = ProgressBarState.Shown;
                    UpdateIPodTabProgressBar();
                }
                else if (TrackCopier.pNothingToCopy)
                {
                    DisplayIPodCopyInfoMessage();
                }
            }
            catch (Exception ex) { Logger.LogException("5824ffc4-f3e7-42e5-a24c-02410aab33f5", ex); }
        }

        /// <summary>
        /// Starts copying device tracks into destinationFolder. When that folder's full path starts
        /// with the desktop path (compared case-insensitively), the shell is notified first. The
        /// progress bar appears only if the worker actually started.
        /// </summary>
        private void CopyTracksFromIPod(List<Track> tracks, string destinationFolder)
        {
            try
            {
                DirectoryInfo desktopFolder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                DirectoryInfo destinationFolderInfo = new DirectoryInfo(destinationFolder);

                if (destinationFolderInfo.FullName.ToLower().StartsWith(desktopFolder.FullName.ToLower()))
                    WinAPI.SHChangeNotify(0x8000000, 0, 0, 0);

                TrackCopier.CopyTracksFromIPod(tracks, new DirectoryInfo(destinationFolder));
                if (TrackCopier.IsBusy)
                {
                    NeededIPodTabProgressBarState = ProgressBarState.Shown;
                    UpdateIPodTabProgressBar();
                }
            }
            catch (Exception ex) { Logger.LogException("18cd5a30-362b-4dd9-9f8e-cec65683fe8c", ex); }
        }

        /// <summary>
        /// Closes the drop target window, then opens a modal summary built from the counters
        /// TrackCopier collected for the last run, with the total size formatted as a file size
        /// string.
        /// </summary>
        private void DisplayIPodCopyInfoMessage()
        {
            try
            {
                HideDropTargetWindow();
                new IPodCopyInfoForm(this)
                {
                    pTotalCopiedSize = Helper.GetFileSizeString(TrackCopier.pTotalCopiedSize),
                    pSuccessfullyCopiedTracksCount = TrackCopier.pSuccessfullyCopiedTracksCount.ToString(),
                    pSkippedDuplicateTracksCount = TrackCopier.pSkippedDuplicateTracksCount.ToString(),
                    pSkippedUnsupportedTracksCount = TrackCopier.pSkippedUnsupportedTracksCount.ToString(),
                    pFailedToCopyTracksCount = TrackCopier.pFailedToCopyTracksCount.ToString()
                }.ShowDialog();
            }
            catch (Exception ex) { Logger.LogException("2436cb9d-4b03-4de5-881d-5210ddde3c39", ex); }
        }

        /// <summary>
        /// While a copy runs, the user must confirm the stop; answering No leaves everything as it
        /// was. Once confirmed, or when no copy is running, the button is disabled and both labels
        /// switch to their stopping texts.
        /// </summary>
        private void btnStopCopyingTracks_Click(object sender, EventArgs e)
        {
            try
            {
                if (TrackCopier == null) return;

                if (TrackCopier.IsBusy)
                {
                    if (CustomMessageBox.Show(AuthorizationHelper.GetLabel(603), AuthorizationHelper.GetLabel(47),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        return;

                    TrackCopier.CancelAsync();
                }

                btnStopCopyingTracks.Enabled = false;
                btnStopCopyingTracks.Text = AuthorizationHelper.GetLabel(401); //Stopping...
                lblCopyingTracks.Text = AuthorizationHelper.GetLabel(402); //Copying stopped...
            }
            catch (Exception ex) { Logger.LogException("e886a88e-0be1-4777-b96b-8c3128de8fe1", ex); }
        }

        #region iPod playlists events

        /// <summary>
        /// Drags a whole playlist out of lvPlaylist. The data carries every track of the playlist
        /// plus the Playlist object itself. The drop into Explorer uses the Playlist to create a
        /// folder named after it. The drag-over handlers use its presence to accept this drag over
        /// lvPlaylist and refuse it over the track lists.
        /// </summary>
        private void lvPlaylist_ItemDrag(object sender, ItemDragEventArgs e)
        {
            //No additional checks needed, since item dragging isn't possible when UI is blocked

            try
            {
                if (e.Button != MouseButtons.Left) return;

                // The dragged playlist is taken from the first selected item, looked up by its
                // name.
                Playlist pl = IPodHelper.iPod.GetPlaylistByName(lvPlaylist.SelectedItems[0].Name);
                List<Track> tr = new List<Track>();
                foreach (Track trFound in pl.Tracks)
                    tr.Add(trFound);

                DataObject dataToDropOutside = new DataObject();
                dataToDropOutside.SetData(typeof(List<Track>), tr);
                dataToDropOutside.SetData(typeof(Playlist), pl);

                lvPlaylist.DoDropToExplorer(dataToDropOutside, DragDropEffects.Copy);
            }
            catch (Exception ex) { Logger.LogException("87e4da5f-ecde-45d1-a352-197dc70775d3", ex); }
        }

        /// <summary>
        /// Handles three kinds of drops on a playlist entry. A playlist dragged from lvPlaylist
        /// carries List&lt;Track&gt; without a string and is ignored. Tracks dragged from a track
        /// list carry the source list view name as a string and are copied between playlists. File
        /// paths from Explorer are copied onto the device into the playlist under the cursor.
        /// </summary>
        private void lvPlaylist_DragDrop(object sender, DragEventArgs e)
        {
            //No additional checks needed, since drop isn't possible when UI is blocked
            
            try
            {
                // Drops end the hover highlight, so the bold font set during drag over is removed
                // first.
                ResetLVIsFont();
                if (e.Data.GetDataPresent(typeof(List<Track>)) && !e.Data.GetDataPresent(DataFormats.StringFormat))
                    e.Effect = DragDropEffects.None;
                else
                {
                    Point pt = lvPlaylist.PointToClient(new Point(e.X, e.Y));
                    // Screen coordinates from the event are converted to client coordinates before
                    // hit testing; a drop on empty space does nothing.
                    ListViewItem item = lvPlaylist.HitTest(pt.X, pt.Y).Item;
                    if (item == null)
                        return;
                    else
                    {
                        if (e.Data.GetDataPresent(DataFormats.StringFormat))
                        {
                            object fileDataObj = e.Data.GetData(DataFormats.StringFormat);
                            // A playlist-to-playlist copy is refused with a message while
                            // TrackCopier is busy copying files to the device.
                            if (TrackCopier != null && TrackCopier.IsBusy &&
                                TrackCopier.pCopyMode == iPodTrackCopier.Mode.CopyToIPod)
                            {
                                CustomMessageBox.Show(AuthorizationHelper.GetLabel(331), AuthorizationHelper.GetLabel(152),
                                                      MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return;
                            }

                            string sourcePlaylist = fileDataObj.ToString();
                            string dest = item.Name;

                            // Copying a playlist onto itself or into the master playlist is
                            // skipped.
                            if (sourcePlaylist == dest || IsMaster(item))
                                return;

                            LaunchCopyFromPlaylist(sourcePlaylist, dest);
                        }
                        else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                        {
                            Array tracks = (Array)e.Data.GetData(DataFormats.FileDrop);
                            CopyTracksToIPod(tracks,
                                             IPodHelper.iPod.GetPlaylistByName(item.Name));
                        }
                    }
                }
            }
            catch (Exception ex) { Logger.LogException("10a92bbb-46f3-460c-bec4-6f9e6601a9a5", ex); }
        }

        /// <summary>
        /// Chooses the drag effect and highlights the target entry with a bold, underlined font.
        /// Only one entry is highlighted at a time, because the fonts are reset before a new target
        /// is marked.
        /// </summary>
        private void lvPlaylist_DragOver(object sender, DragEventArgs e)
        {
            //No additional checks needed, since drop isn't possible when UI is blocked
                                
            try
            {
                Point pt = lvPlaylist.PointToClient(new Point(e.X, e.Y));
                ListViewItem item = lvPlaylist.HitTest(pt.X, pt.Y).Item;

                // An entry that is already bold is the current target, so the effect already
                // chosen is kept without rebuilding fonts on every mouse move.
                if (item != null && item.Font.Bold)
                    return;

                // A whole playlist dragged from lvPlaylist shows Copy anywhere and skips the font
                // reset and highlighting.
                if (e.Data.GetDataPresent(typeof(Playlist)))
                {
                    e.Effect = DragDropEffects.Copy;
                    return;
                }

                ResetLVIsFont();
                if (item == null)
                    e.Effect = DragDropEffects.None;
                else if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    object fileDataObj = e.Data.GetData(DataFormats.StringFormat);
                    string sourcePlaylist = fileDataObj.ToString();

                    // The same checks as the drop handler apply here: the source playlist itself
                    // and the master entry show no effect.
                    if (sourcePlaylist == item.Name || IsMaster(item))
                        e.Effect = DragDropEffects.None;
                    else
                    {
                        e.Effect = DragDropEffects.Copy;
                        item.Font = new System.Drawing.Font(item.Font,
                                                            System.Drawing.FontStyle.Bold |
                                                            System.Drawing.FontStyle.Underline);
                    }
                }
                else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    e.Effect = DragDropEffects.Copy;
                    // File drops from Explorer are accepted on any entry under the cursor,
                    // including the master one.
                    item.Font = new System.Drawing.Font(item.Font,
                                                        System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
                }
                else
                {
                    // Any other data format is refused.
                    e.Effect = DragDropEffects.None;
                    return;
                }
            }
            catch (Exception ex) { Logger.LogException("9305af3a-b9cd-4d19-9b8e-07b150a0a9be", ex); }
        }

        private void lvPlaylist_DragLeave(object sender, EventArgs e)
        {
            // Leaving the list removes any drop highlight that drag over set.
            ResetLVIsFont();
        }

        #endregion

        /// <summary>
        /// Drags selected tracks out of a track list view. The string part is the list view's name,
        /// which lvPlaylist's drop handler uses as the source playlist name. The List&lt;Track&gt;
        /// part is used when the drop lands in Explorer. A track whose id lookup throws is logged
        /// and left out, so the remaining tracks still go.
        /// </summary>
        private void LV_ItemDrag(object sender, ItemDragEventArgs e)
        {
            //No additional checks needed, since item dragging isn't possible when UI is blocked

            try
            {
                if (e.Button != MouseButtons.Left) return;

                ExListView lv = (ExListView)sender;
                // No drag starts while the list view is still processing a selection.
                if (lv.pSelectionInProcess) return;

                DataObject dataToDropOutside = new DataObject(DataFormats.StringFormat, lv.Name);

                List<Track> tracks = new List<Track>();
                foreach (ListViewItem item in lv.SelectedItems)
                {
                    try
                    {
                        tracks.Add(IPodHelper.iPod.Tracks.FindById(Convert.ToInt32(item.Name)));
                    }
                    catch (Exception exTrackLookup)
                    {
                        Logger.LogException("1fe14510-6596-45bc-8f56-5a17dba035f1", exTrackLookup);
                    }
                }

                dataToDropOutside.SetData(typeof(List<Track>), tracks);

                lv.DoDropToExplorer(dataToDropOutside, DragDropEffects.Copy);
            }
            catch (Exception ex) { Logger.LogException("8e9b3284-0bc4-4d06-b163-c3967470e6da", ex); }
        }

        /// <summary>
        /// A whole playlist cannot be dropped on a track list, but track drags and file drops show
        /// Copy. For any other data the effect is left as it was.
        /// </summary>
        private void LV_DragOver(object sender, DragEventArgs e)
        {
            //No additional checks needed, since drop isn't possible when UI is blocked

            try
            {
                //Don't allow playlist copy to iPod Tracks tab
                if (e.Data.GetDataPresent(typeof(Playlist)))
                    e.Effect = DragDropEffects.None;
                else if (e.Data.GetDataPresent(DataFormats.StringFormat) || e.Data.GetDataPresent(DataFormats.FileDrop))
                    e.Effect = DragDropEffects.Copy;
            }
            catch (Exception ex) { Logger.LogException("80a0b504-732b-4bf4-8ce4-67609aee451b", ex); }
        }

        /// <summary>
        /// Accepts only pure file drops. Track drags from a list view also carry a string and are
        /// ignored here. The files go to the playlist whose name matches the receiving list view.
        /// </summary>
        private void LV_DragDrop(object sender, DragEventArgs e)
        {
            //No additional checks needed, since drop isn't possible when UI is blocked

            try
            {
                if (!e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.StringFormat))
                    return;

                ExListView lv = (ExListView)sender;

                Array tracks = (Array)e.Data.GetData(DataFormats.FileDrop);
                CopyTracksToIPod(tracks, IPodHelper.iPod.GetPlaylistByName(lv.Name));
            }
            catch (Exception ex) { Logger.LogException("5c9b6db6-daa3-4584-8b08-141f1a161454", ex); }
        }

        /// <summary>
        /// May run off the UI thread, so it re-enters itself through Invoke before touching any
        /// controls. When the dropped data includes a Playlist, the copy goes into a subfolder of
        /// destinationFolder named after the playlist with illegal file system characters removed.
        /// For example, D:\Music and playlist P become D:\Music\P, and the folder is created if
        /// needed.
        /// </summary>
        private void LV_FileDropToExplorer(DataObject dropData, string destinationFolder)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new LV_FileDropToExplorerHandler(LV_FileDropToExplorer), new object[] { dropData, destinationFolder });
                    return;
                }

                List<Track> tracks = (List<Track>)dropData.GetData(typeof(List<Track>));

                Playlist playlist = null;
                if (dropData.GetDataPresent(typeof(Playlist)))
                {
                    playlist = (Playlist)dropData.GetData(typeof(Playlist));
                    string safePlaylistName = playlist.Name.RemoveIllegalFileSystemCharacters();
                    destinationFolder = Path.Combine(destinationFolder, safePlaylistName);
                    DirectoryInfo dir = new DirectoryInfo(destinationFolder);
                    dir = dir.EnsureDirectoryExists(true);
                    // The full path of the directory that EnsureDirectoryExists returns becomes
                    // the copy target.
                    destinationFolder = dir.FullName;
                }

                CopyTracksFromIPod(tracks, destinationFolder);
            }
            catch (Exception ex) { Logger.LogException("7b5b544a-2b9f-4d9e-8f3c-7021863388ac", ex); }
        }

        /// <summary>
        /// Marshals to the UI thread, then checks for a pending exit request first. If the
        /// application is exiting, the progress bar and summary are skipped. Otherwise the bar is
        /// hidden and the copy summary is shown.
        /// </summary>
        private void TrackCopier_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new TrackCopier_RunWorkerCompletedHandler(TrackCopier_RunWorkerCompleted), new object[] { sender, e });
                    return;
                }

                CheckForPendingExitRequest();
                if (ExitScheduled) return;

                NeededIPodTabProgressBarState = ProgressBarState.Hidden;
                UpdateIPodTabProgressBar();

                DisplayIPodCopyInfoMessage();
            }
            catch (Exception ex) { Logger.LogException("ee36f964-68bd-45c4-b2f8-51bfa9e83528", ex); }
        }

        /// <summary>
        /// Marshals to the UI thread and shows the reported percentage on the bar and its label. A
        /// percentage outside the bar's Minimum–Maximum range makes the Value setter throw, and
        /// that exception is logged.
        /// </summary>
        private void TrackCopier_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new TrackCopier_ProgressChangedHandler(TrackCopier_ProgressChanged), new object[] { sender, e });
                    return;
                }

                prgCopyingTracks.Value = e.ProgressPercentage;
                lblCopyingTracks.Text = AuthorizationHelper.GetMessage(604, e.ProgressPercentage.ToString()); //%1% of copying tracks finished
            }
            catch (Exception ex) { Logger.LogException("390907d2-0de8-4fa1-9191-cdb7faf8de1d", ex); }
        }

        /// <summary>
        /// Runs on each progress report of the drop handler's background worker and decides whether
        /// the drop target window should be visible. The window is hidden whenever another form is
        /// open, a resize is in progress, the iPod tab is not active, or this form is hidden or
        /// minimized. A non-null UserState carries dropped file paths instead, which are copied
        /// into the selected track list.
        /// </summary>
        private void DropHandler_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                //Background worker was established in the context of another thread and UI was invalidated in the meantime or app is closing
                if (Helper.BackgroundWorkerExited((BackgroundWorker)sender) ||
                    Application.OpenForms.Count > 1 || ResizeStarted || mainTab.SelectedTab != tabIPod || !Visible ||
                    WindowState == FormWindowState.Minimized)
                {
                    HideDropTargetWindow();
                    return;
                }

                if (e.UserState != null) //Track copying
                {
                    CopyTracksToIPod((List<string>) e.UserState);
                    return;
                }

                // When no window lies under the cursor, the drop target is shown.
                IntPtr hWnd = Helper.WindowFromPoint(Cursor.Position);
                if (hWnd == IntPtr.Zero)
                {
                    ShowDropTargetWindow();
                    return;
                }

                //Cursor is in drop window that was recently hidden by click 
                hWnd = WinAPI.GetAncestor(hWnd, 2);
                // The handle under the cursor is reduced to its root ancestor before being
                // compared with the drop target window and this form's handle.
                if (hWnd == DropHandler.pDropTargetWindowHandle && !DropHandler.pMousePressed)
                {
                    HideDropTargetWindow();
                    return;
                }

                // Over another application's window the drop target is shown. Over this form it is
                // hidden unless the mouse button is held, in which case its visibility stays as it
                // is.
                if (hWnd != Handle)
                {
                    ShowDropTargetWindow();
                }
                else if (!DropHandler.pMousePressed)
                {
                    HideDropTargetWindow();
                }
            }
            catch (Exception ex) { Logger.LogException("12e821c4-ad6e-4420-a1d2-06f67a94277f", ex); }
        }
        #endregion
    }
}
