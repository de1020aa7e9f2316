/*
 * Handles the main form's keyboard shortcuts, mouse-wheel volume, resizing and visibility, and
 * builds the device tab's playlist list and status line. Key presses are routed by the selected
 * tab and by which list view or text box has focus, and every key still goes on to the base form
 * handler. Resizing flows from SizeChanged or ResizeEnd into ResizeImpl, which lays out only the
 * selected tab and records the form size in OriginalWidth and OriginalHeight, so a later event
 * with an unchanged size does nothing. Ejecting the device cancels the background workers,
 * notifies open device forms and hides the tab. LoadIPodUI and InsertNewIPodPlaylist add one
 * lvPlaylist entry and one track list view in scIPod.Panel2 for each playlist in
 * IPodHelper.Playlists, and UpdateIPodUI writes either playlist totals or a sum over the selected
 * tracks into lblInfo. Nearly every method logs exceptions and returns its default value instead
 * of rethrowing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

using Microsoft.Win32;
using Microsoft.VisualBasic.FileIO;

using WMPLib;


using SharePodLib;
using SharePodLib.Parsers.iTunesDB;
using IxlaNex.Controls;

using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Forms;
using MusicManager.Extensions.Sharepod;
using MusicManager.Extensions.System;

namespace MusicManager
{
    partial class MusicManager
    {
        #region Events

        #region Custom form events

        /// <summary>
        /// Runs before normal key handling for the form. Each case acts on the selected tab and the
        /// focused control. The cases break rather than return, so a handled key still reaches
        /// base.ProcessDialogKey at the end, just like an unhandled one.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Any exception from a shortcut action is logged, and the key is still passed to the
            // base handler below.
            try
            {
                // Add handling of extra shortcut keys
                switch (keyData)
                {
                    // Plain Delete removes the selection from the list that owns focus on the
                    // active tab, passing false. Shift+Delete below makes the same calls with
                    // true. On the music and recorder tabs nothing is deleted unless that tab's
                    // list view has focus.
                    case Keys.Delete:
                        if (tabMusic.Equals(mainTab.SelectedTab))
                        {
                            if (!MusicExplorerCtr.pLV.Focused)
                                return base.ProcessDialogKey(keyData); // no handling needed

                            MusicExplorerCtr.DeleteSelectedTracks(false);
                        }
                        else if (tabRecorder.Equals(mainTab.SelectedTab))
                        {
                            if (!SoundRecorderCtr.pLV.Focused)
                                return base.ProcessDialogKey(keyData); // no handling needed

                            SoundRecorderCtr.pMusicExplorerCtr.DeleteSelectedTracks(false);
                        }
                        else if (tabIPod.Equals(mainTab.SelectedTab))
                        {
                            // On the device tab and the split tab, the deletion runs without a
                            // focus check.
                            DeleteSelectedIPodItems();
                        }
                        else if (mainTab.SelectedTab == tabSplit)
                        {
                            SplitTracksCtrl.DeleteSelectedItem(false);
                        }
                        break;
                    // Ctrl+F moves the track lists to the item that is playing now.
                    case Keys.F | Keys.Control:
                        {
                            // Navigate to currently playing track!!
                            NavigateToNowPlaying();
                            break;
                        }
                    case Keys.A | Keys.Control:
                        {
                            // Ctrl+A selects all only on the device tab, and only when
                            // ControlSelectedForEdit is set and is not the playlist list
                            // lvPlaylist.
                            if (!mainTab.SelectedTab.Equals(tabIPod) || ControlSelectedForEdit == null ||
                                ControlSelectedForEdit.Equals(lvPlaylist)) return base.ProcessDialogKey(keyData); // no handling needed
                            
                            // The cast expects ControlSelectedForEdit to be an ExListView. Any
                            // other control type throws, and the catch below logs it.
                            ExListView ctl = (ExListView)(ControlSelectedForEdit);
                            ctl.Focus();
                            foreach (ListViewItem lviT in ctl.Items)
                            {
                                lviT.Selected = true;
                            }                            
                            // Passing false makes the status line sum the duration and size of the
                            // newly selected tracks instead of showing the playlist totals.
                            UpdateIPodUI(false);
                            break;
                        }
                    case Keys.O | Keys.Control:
                        {
                            // Ctrl+O reuses the Open menu handler, with a null sender.
                            tsmiOpen_Click(null, new EventArgs());
                            break;
                        }
                    // Uses the same routing as plain Delete but passes true. Here the focus test
                    // is part of each condition, so an unfocused list falls through to break.
                    case Keys.Delete | Keys.Shift:
                        {
                            if (tabMusic.Equals(mainTab.SelectedTab) && MusicExplorerCtr.pLV.Focused)
                                MusicExplorerCtr.DeleteSelectedTracks(true);
                            else if (tabRecorder.Equals(mainTab.SelectedTab) && SoundRecorderCtr.pLV.Focused)
                                SoundRecorderCtr.pMusicExplorerCtr.DeleteSelectedTracks(true);
                            else if (tabIPod.Equals(mainTab.SelectedTab))
                                DeleteSelectedIPodItems();
                            else if (tabSplit.Equals(mainTab.SelectedTab))
                                SplitTracksCtrl.DeleteSelectedItem(true);
                            break;
                        }
                    // Ctrl+R calls ResetAll(false).
                    case Keys.R | Keys.Control:
                        {
                            ResetAll(false);
                            break;
                        }
                    // X skips to the next track only when no list view or text box has focus, so
                    // typing and list navigation keep the key. The key is ignored in the radio and
                    // favorite simple modes and in any state other than playing.
                    case Keys.X:
                        {
                            if(!ListViewFocused() && !TextBoxFocused())
                            {
                                if ((PlayerCtr.pCurrentPlaybackMode != PlayerCtrl.PlaybackMode.SimpleRadio) && (PlayerCtr.pCurrentPlaybackMode != PlayerCtrl.PlaybackMode.SimpleFavorite))
                                    if (PlayerCtr.pWMP.playState == WMPPlayState.wmppsPlaying)
                                        PlayerCtr.SetAction(PlayerCtrl.Action.Next);
                            }
                            break;
                        }
                    // Z works like X but moves to the previous track, under the same conditions.
                    case Keys.Z:
                        {
                            if (!ListViewFocused() && !TextBoxFocused())
                            {
                                if ((PlayerCtr.pCurrentPlaybackMode != PlayerCtrl.PlaybackMode.SimpleRadio) && (PlayerCtr.pCurrentPlaybackMode != PlayerCtrl.PlaybackMode.SimpleFavorite))
                                    if (PlayerCtr.pWMP.playState == WMPPlayState.wmppsPlaying)
                                        PlayerCtr.SetAction(PlayerCtrl.Action.Previous);
                            }
                            break;
                        }
                    // Space toggles playback: paused, ready or stopped starts play, and playing
                    // pauses. Other WMP play states are left alone.
                    case Keys.Space:
                        {
                            if (!TextBoxFocused()) // restricts when spacebar is used to toggle the textbox edit mode
                            {
                                if (PlayerCtr.pWMP.playState == WMPPlayState.wmppsPaused
                                    || PlayerCtr.pWMP.playState == WMPPlayState.wmppsReady
                                    || PlayerCtr.pWMP.playState == WMPPlayState.wmppsStopped)
                                    PlayerCtr.SetAction(PlayerCtrl.Action.Play);
                                else if (PlayerCtr.pWMP.playState == WMPPlayState.wmppsPlaying)
                                    PlayerCtr.SetAction(PlayerCtrl.Action.Pause);
                            }
                            break;
                        }
                    case Keys.Return:
                        {
                            // Return starts a radio search unless one is already running.
                            if (mainTab.SelectedTab.Equals(tabRadio))
                            {
                                if (RadioSearchInProgress()) return base.ProcessDialogKey(keyData); // no handling needed

                                LaunchRadioSearch();
                            }
                            else if (mainTab.SelectedTab.Equals(tabMusic))
                            {
                                // On the music tab, Return reloads the local track list only when
                                // the find button is enabled and no cell is being edited in place,
                                // so the Enter that ends an edit does not also reload.
                                if (btnFindLocalTracks.Enabled && !MusicExplorerCtr.pInPlaceEditInProgress)
                                    LoadMusicList(true);
                            }
                            else if (mainTab.SelectedTab.Equals(tabRecorder))
                            {
                                // On the recorder tab, Return reloads only when the all-recordings
                                // explorer is visible and not editing.
                                if (SoundRecorderCtr.pAllRecordedTracksMusicExplorerCtr.Visible && !SoundRecorderCtr.pAllRecordedTracksMusicExplorerCtr.pInPlaceEditInProgress)
                                    SoundRecorderCtr.pAllRecordedTracksMusicExplorerCtr.LoadTracks(true);
                            }
                            break;
                        }
                    case Keys.L | Keys.Control:
                        {                            
                            // Ctrl+L opens the application's log folder.
                            Helper.OpenFolder(Paths.AppDataLogs);
                            break;
                        }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("6c2a9b49-23f2-487d-9518-092834c7c25f", exc);
            }

            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Each wheel event moves the volume by a fixed 3 in the wheel's direction, whatever the
        /// size of Delta. A Delta of 0 counts as downward. Any limits on the result are left to the
        /// pVolume setter.
        /// </summary>
        private void MusicManager_MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Delta > 0)
                    PlayerCtr.pVolume += 3;
                else
                    PlayerCtr.pVolume -= 3;
            }
            catch (Exception exc)
            {
                Logger.LogException("d5d744a6-364c-4336-93d0-1d92b00fe0ae", exc);
            }
        }

        /// <summary>
        /// Reports whether any of the form's track-related list views has focus, including the
        /// track list of the selected device playlist from GetSelectedTrackListView. Errors are
        /// logged and treated as not focused.
        /// </summary>
        private bool ListViewFocused()
        {
            try
            {
                if (MusicExplorerCtr.pLV.Focused || SoundRecorderCtr.pLV.Focused || listViewRadio.Focused || listViewRip.Focused || lvPlaylist.Focused)
                    return true;

                ExListView lv = GetSelectedTrackListView();
                if (lv != null && lv.Focused) return true;
            }
            catch (Exception exc)
            {
                Logger.LogException("651f2b30-fc6f-4fcf-b741-04823932a444", exc);
            }
            return false;
        }

        /// <summary>
        /// Walks every control returned by Helper.GetControls and answers for the first focused one
        /// it finds: true only if that control is a TextBox. With no focused control, or on an
        /// error, it returns false.
        /// </summary>
        private bool TextBoxFocused()
        {
            try
            {
                foreach (Control ctl in Helper.GetControls(this))
                {
                    if (ctl.Focused)
                        return (ctl is TextBox);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("f7fc3dca-3ab7-4042-aa87-078a09b9e7ff", exc);
            }
            return false;
        }

        /// <summary>
        /// Returns false only when the form has loaded, the authorization web service is active and
        /// the trial has expired; in that case it first enforces the trial state and notifies the
        /// user. Before loading, with the service inactive, or when a check throws, it returns
        /// true.
        /// </summary>
        internal bool AuthorizeControlUsage()
        {
            try
            {
                if (FormLoaded && AuthorizeHelper.pWebServiceActive)
                {
                    if (AuthorizeHelper.GetTrialExpired(false))
                    {
                        EnforceTrialStatus();
                        AuthorizeHelper.TrialExpiredNotify();
                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("7749cd78-360e-4af2-957c-69432b353ddc", exc);
            }
            return true;
        }

        /// <summary>
        /// Does nothing until FormLoaded is set, so visibility changes during startup leave the
        /// title and size alone.
        /// </summary>
        private void MusicManager_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                if (!FormLoaded)
                    return;

                // Showing the form restores the title saved when it was last hidden.
                if (this.Visible)
                {
                    this.Text = FormTextBeforeMinimizeToTaskBar;
                }
                else
                {
                    // Hiding pins the form to its current size by setting both size limits to it.
                    // It then saves the title so it can be restored and shows a fixed title
                    // instead.
                    this.MinimumSize = this.MaximumSize = this.Size;
                    FormTextBeforeMinimizeToTaskBar = this.Text; // Store original name
                    this.Text = "IxlaNex Music Manager";
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("5508f995-3072-4f9a-87aa-bd30cd896352", exc);
            }
        }

        /// <summary>
        /// Hides the drop target window when the form is minimized. Outside an interactive
        /// drag-resize, or when called with a null sender, it runs the ResizeEnd logic right away
        /// and repaints. During a drag, the ResizeEnd event does that work once the drag finishes.
        /// </summary>
        private void MusicManager_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.WindowState == FormWindowState.Minimized)
                    HideDropTargetWindow();

                if (sender == null || !ResizeStarted)
                {
                    MusicManager_ResizeEnd(null, null);
                    this.Refresh();                    
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("a461e5e7-fc61-475b-8ff6-14b114d8648b", exc);
            }
        }

        /// <summary>
        /// Marks the start of a drag-resize so SizeChanged leaves the layout work to ResizeEnd.
        /// </summary>
        private void MusicManager_ResizeBegin(object sender, EventArgs e)
        {
            ResizeStarted = true;
        }

        /// <summary>
        /// Clears the drag flag and refreshes the progress bars on every call. It lays out the
        /// visible tab only when the size has really changed.
        /// </summary>
        private void MusicManager_ResizeEnd(object sender, EventArgs e)
        {
            try
            {
                ResizeStarted = false;
                MusicExplorerCtr.UpdateProgressBarState();
                SoundRecorderCtr.pMusicExplorerCtr.UpdateProgressBarState();
                UpdateIPodTabProgressBar();
                 
                // Compares against the size stored after the last layout. For example, with
                // 800x600 stored, an event that leaves the form at 800x600 returns here without
                // doing any work.
                if (OriginalWidth == this.Width && OriginalHeight == this.Height)
                    return; // every other WM_MOVE comes here from SizeChanged event! We do not want this!
               
                if (this.WindowState == FormWindowState.Minimized)
                    return;

                if (listViewRadio.Columns.Count <= 0 || listViewRip.Columns.Count <= 0) 
                    return; // the listview gets initialized later for the music manager version

                ResizeImpl();

                // The size is stored only after a full layout, so the early returns above keep the
                // old size as the reference.
                OriginalWidth = this.Width;
                OriginalHeight = this.Height;
            }
            catch (Exception exc)
            {
                Logger.LogException("7e534779-c7c1-49f1-bd0a-7ce2172ff572", exc);
            }            
        }

        /// <summary>
        /// Resizes only the controls of the selected tab: the radio scroll state and playlist
        /// column, the rip scroll state, or the device playlist column. Other tabs get no work
        /// here.
        /// </summary>
        private void ResizeImpl()
        {
            try
            {
                if (mainTab.SelectedTab.Equals(tabRadio))
                {
                    UpdateRadioLVScrollbar(false);
                    ResizeRadioPlaylist();
                }
                else if (mainTab.SelectedTab.Equals(tabRip))                
                    UpdateRipLVScrollbar(false);                
                else if (mainTab.SelectedTab.Equals(tabIPod))
                    ResizeIPod();
            }
            catch (Exception exc)
            {
                Logger.LogException("0ccfbe4b-723c-4912-b1ff-b6b4c52b9db6", exc);
            }
        }

        /// <summary>
        /// ResizeImpl passes resizeBakImage as false, and then only the column check runs. The list
        /// view's customization is reapplied only when the flag is true.
        /// </summary>
        private void UpdateRadioLVScrollbar(bool resizeBakImage)
        {
            try
            {
                if (listViewRadio.Columns.Count <= 0)
                    return; // the listview gets initialized later for the music manager version

                if (resizeBakImage)
                    listViewRadio.ApplyCustomization(); // this ends up bumping the height of the backimage too large, causing freezes                
            }
            catch (Exception exc)
            {
                Logger.LogException("efeda06f-c980-419e-9a12-9d7e61c737db", exc);
            }
        }

        /// <summary>
        /// Same as the radio version, for the rip list view.
        /// </summary>
        private void UpdateRipLVScrollbar(bool resizeBakImage)
        {
            try
            {
                if (listViewRip.Columns.Count <= 0)
                    return; // the listview gets initialized later for the music manager version

                if (resizeBakImage)
                    listViewRip.ApplyCustomization(); // this ends up bumping the height of the backimage too large, causing freezes
            }
            catch (Exception exc)
            {
                Logger.LogException("119ee90c-5fdf-49b1-bd39-eb7ee0b22bce", exc);
            }
        }

        /// <summary>
        /// Moves focus to the radio list view on every visibility change, whether it is being shown
        /// or hidden.
        /// </summary>
        private void listViewRadio_VisibleChanged(object sender, EventArgs e)
        {
            listViewRadio.Focus();
        }

        /// <summary>
        /// Same focus move, for the rip list view.
        /// </summary>
        private void listViewRip_VisibleChanged(object sender, EventArgs e)
        {
            listViewRip.Focus();
        }

        private void lvPlaylist_VisibleChanged(object sender, EventArgs e)
        {
            // Same focus move, for the device playlist list.
            lvPlaylist.Focus();
        }

        /// <summary>
        /// Stretches the single playlist column to fill the left splitter panel. It skips the work
        /// when the device is not compatible, the tab is not selected or there are no playlists.
        /// </summary>
        private void ResizeIPod()
        {
            try
            {
                if (!iPodMonitor.pCompatible || !mainTab.SelectedTab.Equals(tabIPod) || lvPlaylist.Items.Count == 0)
                    return;

                int scrollBarWidth = (lvPlaylist.pVerticalScrollBarVisible) ? SystemInformation.VerticalScrollBarWidth : 0;
                // Width is the panel width minus a 4-pixel margin, minus the scroll bar when it is
                // shown. For example, a 220-pixel panel gives 199 with a 17-pixel scroll bar and
                // 216 without one.
                lvPlaylist.Columns[0].Width = scIPod.Panel1.Width - 4 - scrollBarWidth;
            }
            catch (Exception exc)
            {
                Logger.LogException("bf08f6d8-7f1c-4208-91e0-7941c532df54", exc);
            }
        }

        /// <summary>
        /// Does the same column fit for the radio playlist list in scRadioPlaylist, skipped until
        /// the list has columns.
        /// </summary>
        private void ResizeRadioPlaylist()
        {
            try
            {
                if (lvRadioPlaylistConfiguration.Columns.Count == 0)
                    return;

                int scrollBarWidth = (lvRadioPlaylistConfiguration.pVerticalScrollBarVisible) ? SystemInformation.VerticalScrollBarWidth : 0;
                lvRadioPlaylistConfiguration.Columns[0].Width = scRadioPlaylist.Panel1.Width - 4 - scrollBarWidth;
            }
            catch (Exception exc)
            {
                Logger.LogException("22a94884-f226-4648-ac82-b1dd08d25810", exc);
            }
        }

        #endregion

        #region iPod Events

        /// <summary>
        /// Stops or restarts device-change notifications for this window. Does nothing when
        /// iPodMonitor.pIPhoneITouch is set.
        /// </summary>
        private void ListenForIPodDeviceChange(bool stop)
        {
            try
            {
                if (iPodMonitor.pIPhoneITouch)
                    return;

                // Stopping clears the monitor flag, records the stop and unregisters the
                // notifications.
                if (stop)
                {
                    iPodMonitor.pListenForDeviceChanges = false;
                    StoppedListeningForIPodDeviceChanges = true;
                    Device.StopListeningForDeviceChanges();
                }
                else
                {
                    // Start listening to iPod device events
                    if (StoppedListeningForIPodDeviceChanges)
                    {
                        // Registers again only if this method recorded a stop, so a start request
                        // with no earlier stop registers nothing. The window Handle is where the
                        // notifications are delivered.
                        iPodMonitor.pListenForDeviceChanges = true;
                        Device.ListenForDeviceChanges(this.Handle);
                    }
                    // Cleared after a start, so the next start request does nothing until another
                    // stop.
                    StoppedListeningForIPodDeviceChanges = false;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("031be431-b2d7-443b-ad5f-238cfba78786", exc);
            }
        }

        /// <summary>
        /// Tears down everything tied to the removed device. It cancels the track copier and the
        /// background workers, notifies open device forms, hides the tab, and removes device tracks
        /// from the burn list and the player. If an exception happens partway, the catch still
        /// clears the rip list.
        /// </summary>
        private void IPodEjected()
        {
            try
            {
                if (TrackCopier != null)
                    TrackCopier.CancelAsync();

                HideFindIPodTracksControl();
                StopDragDropMonitoring();
                CloseIPodForms();

                // pIPodWMPHelper and IPodRipController may be null, hence the null-conditional
                // calls; TrackCopier is checked explicitly above.
                PlayerCtr.pIPodWMPHelper?.CancelAsync();
                UpdateIPodMenu();

                iPodHelper.CancelAsync(); 
                IPodRipController?.CancelAsync();

                DisplayTab(tabIPod, false);
                CleanUpIPodRipList();
                BurnCtr.RemoveIPodTracks();
                PlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.IPod);
            }
            catch (Exception exc)
            {
                Logger.LogException("a19b1d81-259c-4efd-a852-3d93fd0b2961", exc);
                CleanUpIPodRipList();
            }
        }

        /// <summary>
        /// Collects at most one open instance of each of the three device form types, keeping the
        /// last one found in Application.OpenForms. It calls IPodEjected on each one afterwards.
        /// </summary>
        private void CloseIPodForms()
        {
            try
            {
                AddTracksForm addForm = null;
                CopyTracksForm copyForm = null;
                RestoreIPodForm restoreForm = null;

                foreach (Form frm in Application.OpenForms)
                {
                    if (frm is AddTracksForm)
                        addForm = (AddTracksForm)frm;
                    else if (frm is CopyTracksForm)
                        copyForm = (CopyTracksForm)frm;
                    else if (frm is RestoreIPodForm)
                        restoreForm = (RestoreIPodForm)frm;
                }

                // Notifying after the loop avoids changing Application.OpenForms while it is being
                // enumerated, in case a form closes itself.
                if (addForm != null)
                    addForm.IPodEjected();

                if (copyForm != null)
                    copyForm.IPodEjected();

                if (restoreForm != null)
                    restoreForm.IPodEjected();
            }
            catch (Exception exc)
            {
                Logger.LogException("89d641b5-7237-4493-86ec-9431457ec57b", exc);
            }
        }

        /// <summary>
        /// Answers whether the device can be written to, optionally asking the user. An
        /// incompatible device gives false and a writable one gives true. Otherwise it returns
        /// false when no prompt is wanted.
        /// </summary>
        internal bool IPodWritable(bool showPrompt)
        {
            try
            {
                if (!iPodMonitor.pCompatible)
                    return false;

                if (IPodHelper.iPod.IsWritable)
                    return true;

                if (!showPrompt)
                    return false;

                // When the iPod gets mounted with Microsoft driver firmware v1.3.21, the iPod is mounted as read-only.
                IPodNotWritableForm notWritableForm = new IPodNotWritableForm(this);
                // Accepting the dialog marks the device writable for later calls. Cancelling, or
                // an exception, returns false.
                if (notWritableForm.ShowDialog() == DialogResult.OK)
                {
                    IPodHelper.iPod.IsWritable = true;
                    return true;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("ccf9530a-c50f-4257-89fb-ac5844c59fb4", exc);
            }
            return false;
        }

        /// <summary>
        /// Starts a full device reload on the iPodHelper worker and returns true. Returns false
        /// while the worker is still busy, since it cannot run twice at once.
        /// </summary>
        private bool ReloadIPod()
        {
            try
            {
                if (!iPodHelper.IsBusy)
                {
                    HideFindIPodTracksControl();
                    // The action must be set before RunWorkerAsync so the worker runs a load.
                    iPodHelper.pAction = IPodHelper.iPodAction.LoadIPod;
                    iPodHelper.RunWorkerAsync();
                    return true;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("1937a71c-4dcd-4a99-85fa-fc41eb0a2678", exc);
                CleanUpIPodRipList();
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the device tab from IPodHelper.Playlists. It clears the playlist list and the
        /// track panel, then adds one lvPlaylist entry and one track list view for each playlist.
        /// Afterwards it shows the tab, refreshes the status line and menu, and fits the column. An
        /// exception clears the rip list.
        /// </summary>
        private void LoadIPodUI()
        {
            try
            {
                lvPlaylist.ClearItems();
                scIPod.Panel2.Controls.Clear();

                foreach (var item in IPodHelper.Playlists.Keys)
                {                    
                    Playlist pl = ExtIPod.GetPlaylistByName(IPodHelper.iPod, item);
                    ListViewItem lvi = new ListViewItem(item);
                    // The master playlist gets image 0 and is handed to the sorter as pTopItem.
                    // Its named sub-item holds the label text itself, which is exactly what
                    // IsMaster tests later.
                    if (IPodHelper.Playlists[item].Master)
                    {
                        lvi.ImageIndex = 0;
                        lvPlaylist.pListViewItemSorter.pTopItem = item;
                        ListViewItem.ListViewSubItem mlvsi = new ListViewItem.ListViewSubItem();
                        mlvsi.Text = mlvsi.Name  = AuthorizationHelper.GetLabel(403); // master
                        lvi.SubItems.Add(mlvsi);
                        lvi.ToolTipText = AuthorizationHelper.GetLabel(486) + Environment.NewLine + AuthorizationHelper.GetLabel(371) + pl.TrackCount +
                            Environment.NewLine + AuthorizationHelper.GetLabel(185) + ": " + Helper.FixSharepodSizeSummary(pl.SizeSummary) +
                            Environment.NewLine + AuthorizationHelper.GetLabel(391) + ": " + pl.LengthSummary;
                    }
                    else
                    {
                        // Other playlists get image 1 and the same named sub-item with empty text,
                        // so IsMaster returns false for them. Their tooltip begins with the
                        // playlist name.
                        lvi.ImageIndex = 1;
                        ListViewItem.ListViewSubItem mlvsi = new ListViewItem.ListViewSubItem();
                        mlvsi.Text = String.Empty;
                        mlvsi.Name = AuthorizationHelper.GetLabel(403);
                        lvi.SubItems.Add(mlvsi);
                        lvi.ToolTipText = item + Environment.NewLine + AuthorizationHelper.GetLabel(371) + pl.TrackCount +
                            Environment.NewLine + AuthorizationHelper.GetLabel(185) + ": " + Helper.FixSharepodSizeSummary(pl.SizeSummary) +
                            Environment.NewLine + AuthorizationHelper.GetLabel(391) + ": " + pl.LengthSummary;
                    }
                    // Name is the playlist key used by lookups such as lvPlaylist.Items[playlist]
                    // and SelectedItems[0].Name.
                    lvi.Name = item;
                    lvPlaylist.Items.Add(lvi);
                    // All track lists share Panel2. Only the master's list is shown at first; the
                    // rest are hidden.
                    scIPod.Panel2.Controls.Add(IPodHelper.Playlists[item].LV);
                    IPodHelper.Playlists[item].LV.ApplyCustomization();
                    if (IPodHelper.Playlists[item].Master)
                        IPodHelper.Playlists[item].LV.Show();
                    else IPodHelper.Playlists[item].LV.Hide();
                    SetUpTrackLVEvents(IPodHelper.Playlists[item].LV);
                }

                DisplayTab(tabIPod, true);

                UpdateIPodUI(true);
                UpdateIPodMenu();
                ResizeIPod();
            }
            catch (Exception exc)
            {
                Logger.LogException("0bf9acbc-0a11-4dc9-8feb-3f079a7b6c38", exc);
                CleanUpIPodRipList();
            }
        }

        /// <summary>
        /// Returns false when the device is not connected or pIPhoneITouch is set. Otherwise
        /// Helper.RunningMusicManagerFromDisk decides whether the program runs from the device's
        /// drive letter. Errors give false.
        /// </summary>
        private bool RunningMusicManagerFromIPod()
        {
            if (iPodMonitor.pConnected == false || iPodMonitor.pIPhoneITouch == true) return false;
            try
            {
                return Helper.RunningMusicManagerFromDisk(IPodHelper.pDriveLetter);
            }
            catch (Exception exc)
            {
                Logger.LogException("0d04899b-b12f-438e-9c5a-a1725f639bd0", exc);
            }
            return false;
        }

        /// <summary>
        /// Adds a non-master entry for a playlist that must already exist in IPodHelper.Playlists,
        /// using the same sub-item layout as LoadIPodUI. It then makes the new entry the only
        /// selection and scrolls to it.
        /// </summary>
        private void InsertNewIPodPlaylist(string playlist)
        {
            try
            {
                ListViewItem lvi = new ListViewItem(playlist);
                lvi.Name = playlist;
                lvi.ImageIndex = 1;
                ListViewItem.ListViewSubItem sli = new ListViewItem.ListViewSubItem();
                sli.Name = AuthorizationHelper.GetLabel(403);
                sli.Text = String.Empty;
                lvi.SubItems.Add(sli);
                // Resets the first entry's caption to its Name.
                lvPlaylist.Items[0].Text = lvPlaylist.Items[0].Name;
                lvPlaylist.Items.Add(lvi);
                scIPod.Panel2.Controls.Add(IPodHelper.Playlists[playlist].LV);
                SetUpTrackLVEvents(IPodHelper.Playlists[playlist].LV);
                // Clears every selection so the new entry ends up as the only one selected.
                foreach (ListViewItem currLvi in lvPlaylist.Items)
                    currLvi.Selected = false;
                lvPlaylist.Items[lvi.Index].Selected = true;
                lvPlaylist.Items[lvi.Index].EnsureVisible();
                EnableIPodUI(true);
            }
            catch (Exception exc)
            {
                Logger.LogException("386c35fb-6b89-4618-84b5-2b3e804c828c", exc);
            }
        }

        /// <summary>
        /// Wires up the shared track-list handlers. Each call adds them again, so it should run
        /// once per list view.
        /// </summary>
        private void SetUpTrackLVEvents(ExListView lv)
        {
            lv.MouseClick += new MouseEventHandler(LV_MouseClick);
            lv.DoubleClick += new EventHandler(LV_DoubleClick);
            lv.ItemDrag += new ItemDragEventHandler(LV_ItemDrag);
            lv.DragOver += new DragEventHandler(LV_DragOver);
            lv.DragDrop += new DragEventHandler(LV_DragDrop);
            lv.FileDropToExplorer += new ExListView.FileDropToExplorerHandler(LV_FileDropToExplorer);
            lv.SearchStatusChanged += new ExListView.SearchStatusEventHandler(LV_SearchStatusChanged);

            lv.SubItemClicked += new SubItemEventHandler(LV_SubItemClicked);
            lv.SubItemEndEditing += new SubItemEndEditingEventHandler(LV_SubItemEndEditing);
        }

        #region UpdateIPodUI Methods

        /// <summary>
        /// Refreshes the status line for a changed playlist only when that playlist is selected and
        /// the user is not focused on an item in its track list. This keeps a selection summary
        /// from being replaced by the playlist totals.
        /// </summary>
        internal void UpdateIPodUI(string playlistName)
        {
            try
            {
                if (lvPlaylist.SelectedItems.Count == 0 || lvPlaylist.SelectedItems[0].Name != playlistName)
                    return;

                var focusedLv = GetSelectedTrackListView();
                if (focusedLv != null && focusedLv.Focused && focusedLv.FocusedItem != null)
                    return;

                UpdateIPodUI(true);
            }
            catch (Exception exc)
            {
                Logger.LogException("350d884a-8dcd-468b-abb7-4efda24f4e2d", exc);
            }
        }

        /// <summary>
        /// Rebuilds the tooltip of one playlist entry from the current track count, size and
        /// length, using the same layout as LoadIPodUI. The master's first line is a fixed label;
        /// the others start with the playlist name.
        /// </summary>
        internal void UpdatePlaylistTooltip(string playlist)
        {
            try
            {
                ListViewItem lvi = lvPlaylist.Items[playlist];
                Playlist pl = ExtIPod.GetPlaylistByName(IPodHelper.iPod, playlist);
                if (pl.IsMaster)
                {
                    lvi.ToolTipText = AuthorizationHelper.GetLabel(486) + Environment.NewLine + AuthorizationHelper.GetLabel(371) + pl.TrackCount +
                        Environment.NewLine + AuthorizationHelper.GetLabel(185) + ": " + Helper.FixSharepodSizeSummary(pl.SizeSummary) +
                        Environment.NewLine + AuthorizationHelper.GetLabel(391) + ": " + pl.LengthSummary;
                }
                else
                {
                    lvi.ToolTipText = playlist + Environment.NewLine + AuthorizationHelper.GetLabel(371) + pl.TrackCount +
                        Environment.NewLine + AuthorizationHelper.GetLabel(185) + ": " + Helper.FixSharepodSizeSummary(pl.SizeSummary) +
                        Environment.NewLine + AuthorizationHelper.GetLabel(391) + ": " + pl.LengthSummary;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("698c48df-9842-48a7-906d-e89fc5d33644", exc);
            }
        }

        /// <summary>
        /// Writes the free space and a status summary for the selected playlist, first selecting
        /// the first entry if nothing is selected. True shows the playlist totals; false sums the
        /// selected tracks.
        /// </summary>
        private void UpdateIPodUI(bool playlistSelected)
        {
            try
            {
                if (lvPlaylist.Items.Count == 0) return;
                string selectedPlaylist = String.Empty, labelStatus = String.Empty;
                // This selection happens before the compatibility check, so it also happens for an
                // incompatible device.
                if (lvPlaylist.SelectedItems.Count == 0)
                {
                    // Select first list item
                    lvPlaylist.Items[0].Selected = true;
                    selectedPlaylist = lvPlaylist.Items[0].Name;
                }
                else
                    selectedPlaylist = lvPlaylist.SelectedItems[0].Name;
                
                if (!iPodMonitor.pCompatible)
                   return;
                
                if (!IPodHelper.Playlists.ContainsKey(selectedPlaylist))
                    return;
                
                lblAvailableSize.Text = "Free: " + Helper.GetFileSizeString(IPodHelper.iPod.FileSystem.AvailableFreeSpace);
                // Places the free-space label 5 pixels left of the tips control. For example, tips
                // at X=600 and a 120-pixel label give X=475.
                lblAvailableSize.Location = new Point(viewIPodTabTipsCtrl.Location.X - lblAvailableSize.Width - 5, lblAvailableSize.Location.Y);

                if (playlistSelected)
                {
                    Playlist pl = ExtIPod.GetPlaylistByName(IPodHelper.iPod, selectedPlaylist);
                    // A name with no matching playlist leaves lblInfo unchanged.
                    if (pl == null) return;
                    labelStatus = AuthorizationHelper.GetLabel(371) + pl.TrackCount;
                    labelStatus += "  " + AuthorizationHelper.GetLabel(391) + ": " + pl.LengthSummary;
                    labelStatus += AuthorizationHelper.GetLabel(372) + Helper.FixSharepodSizeSummary(pl.SizeSummary);
                    lblInfo.Text = labelStatus;
                }
                else
                {
                    ExListView lv = IPodHelper.Playlists[selectedPlaylist].LV;
                    uint duration = 0;
                    long size = 0;
                    int count = 0;
                    // Reads each selected row's duration in seconds and size in bytes from its
                    // named sub-items. Non-numeric text throws, and the label keeps its old text.
                    foreach (ListViewItem lvi in lv.SelectedItems)
                    {
                        duration += Convert.ToUInt32(lvi.SubItems[AuthorizationHelper.GetLabel(391)].Text); // duration in seconds
                        size += Convert.ToInt64(lvi.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerSizeColumnRealValue)].Text); // size in Bytes
                        count++;
                    }
                    // With two or more tracks the count is shown too. For example, 200 s + 180 s
                    // and 4,000,000 + 3,500,000 bytes give count 2, 380 seconds and 7,500,000
                    // bytes. With one or no track selected, only duration and size are shown, and
                    // both are 0 when none is selected.
                    if (count > 1)
                    {
                        labelStatus = AuthorizationHelper.GetLabel(371) + count;
                        labelStatus += " " + AuthorizationHelper.GetLabel(391) + ": " + Helper.GetTimeStringFromSeconds(duration);
                        labelStatus += AuthorizationHelper.GetLabel(372) + Helper.GetFileSizeString(size);
                        lblInfo.Text = labelStatus;
                    }            
                    else
                    {
                        labelStatus = AuthorizationHelper.GetLabel(391) + ": " + Helper.GetTimeStringFromSeconds(duration);
                        labelStatus += AuthorizationHelper.GetLabel(372) + Helper.GetFileSizeString(size);
                        lblInfo.Text = labelStatus;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("d208116e-745e-4c6d-a51e-ef83133d9066", exc);
            }
        }

        /// <summary>
        /// Detects the master entry by its named sub-item holding the label text itself. A missing
        /// sub-item throws and gives false.
        /// </summary>
        private bool IsMaster(ListViewItem lvi)
        {
            try
            {
                return lvi.SubItems[AuthorizationHelper.GetLabel(403)].Text == AuthorizationHelper.GetLabel(403);
            }
            catch (Exception exc)
            {
                Logger.LogException("fb9bbe40-56bf-4498-b8d9-89d806146e67", exc);
            }
            return false;
        }

        /// <summary>
        /// Refreshes the first entry's tooltip, then the selected entry's unless it is the master.
        /// An empty list throws on Items[0], and the error is logged.
        /// </summary>
        private void UpdateToolTips()
        {
            try
            {
                ListViewItem lvi = lvPlaylist.Items[0];
                UpdatePlaylistTooltip(lvi.Name);
                if (lvPlaylist.SelectedItems.Count == 0) return;
                lvi = lvPlaylist.SelectedItems[0];
                if (IsMaster(lvi)) return;
                UpdatePlaylistTooltip(lvi.Name);
            }
            catch (Exception exc)
            {
                Logger.LogException("34a98c02-a2d5-4693-9e17-0fb93ed6a896", exc);
            }
        }

        #endregion

        #endregion
        
        #endregion
    }
}
