/*
 * Handles the main form's events for the radio favorites lists, the player and mini-player switch,
 * the settings checkboxes, the tray icon and the options menu, and runs the shutdown sequence. The
 * radio list handlers keep lvRadioPlaylist in step with RadioPlaylistStore by keying list items on
 * each station's PlaylistFileId. When station counts drop, they also clear settings that need
 * favorites. Closing runs under ExitAccessSemaphore together with CheckForPendingExitRequest.
 * FormClosing can defer the exit by setting ExitScheduled, and a later call to
 * CheckForPendingExitRequest closes the form once all background work is idle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using Cryptography;
using IFLogger = IxlaNex.Logging.Logger;

using MusicManager.BackgroundWorkers;
using MusicManager.Controls;
using MusicManager.Classes;
using MusicManager.Forms;
using MusicManager.Objects;
using MusicManager.Extensions;
using MusicManager.Extensions.Custom;
using MusicManager.Extensions.System.Collections;
using MusicManager.Extensions.System.Windows.Forms;

namespace MusicManager
{
    partial class MusicManager : ExForm
    {

        #region Form Events

        /// <summary>
        /// Accepts a drag only when the payload carries a FavoriteRadioStation object and shows the
        /// Copy cursor for it. Any other data gets None, so the drop is refused.
        /// </summary>
        private void lvRadioPlaylist_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(typeof(global::MusicManager.Objects.FavoriteRadioStation)))
                {
                    e.Effect = DragDropEffects.Copy;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown, so a malformed payload cannot break
                // the drag operation.
                IFLogger.LogException("8070386c-7294-4a87-8456-18c5bf54de83", ex);
            }
        }

        /// <summary>
        /// A drop onto listViewRadio removes the dragged station from the default playlist set.
        /// This handler changes only the store; lvRadioPlaylist is updated by
        /// RadioPlaylistStore_OnStationRemoved when that notification arrives.
        /// </summary>
        private void listViewRadio_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (!e.Data.GetDataPresent(typeof(global::MusicManager.Objects.FavoriteRadioStation)))
                {
                    return;
                }
                // The drag source is expected to put its control name in the string format next to
                // the station object. If no string is present, GetData returns null and the name
                // test below fails, so the removal still goes ahead.
                string ControlName = (string)e.Data.GetData(DataFormats.StringFormat);
                // A drag that started in listViewRadio and ends there must not remove anything.
                if (this.listViewRadio.Name == ControlName)
                {
                    return; //prevent the drag and drop from the same view
                }
                global::MusicManager.Objects.FavoriteRadioStation rPlaylist = (global::MusicManager.Objects.FavoriteRadioStation)e.Data.GetData(typeof(global::MusicManager.Objects.FavoriteRadioStation));
                // Removal is keyed on PlaylistFileId, which is the same key the store handlers
                // below use to find list items.
                RadioPlaylistStore.Instance.RemoveStation(RadioPlaylistStore.Instance.DefaultPlaylistSet, rPlaylist.PlaylistFileId);
            }
            catch (Exception ex)
            {
                IFLogger.LogException("53b86256-6978-4a5f-a28f-950d660548b0", ex);
            }
        }

        /// <summary>
        /// Adds the new station only when no item with its PlaylistFileId key is present, so a
        /// repeated notification does not create a duplicate row.
        /// </summary>
        private void RadioPlaylistStore_OnStationAdded(object sender, global::MusicManager.Objects.FavoriteRadioStation radioStation, global::MusicManager.Objects.PlaylistSet playlistSet)
        {
            try
            {
                if (!this.lvRadioPlaylist.Items.ContainsKey(radioStation.PlaylistFileId))
                {
                    ListViewItem item = CreateRadioPlaylistLvi(radioStation);
                    this.lvRadioPlaylist.Items.Add(item);
                }
                // The start-up favorite dropdown is rebuilt even when the list already held the
                // item, so it always reflects the store.
                UpdatePlayFavoriteOnStartDropdown();
            }
            catch (Exception ex)
            {
                IFLogger.LogException("1f7fdc9e-d233-4f25-8610-8fa4b23dc43a", ex);
            }
        }

        /// <summary>
        /// Removes the station's row and then clears settings that need a minimum number of
        /// favorites.
        /// </summary>
        private void RadioPlaylistStore_OnStationRemoved(object sender, global::MusicManager.Objects.FavoriteRadioStation radioStation, global::MusicManager.Objects.PlaylistSet playlistSet)
        {
            try
            {
                if (this.lvRadioPlaylist.Items.ContainsKey(radioStation.PlaylistFileId))
                {
                    this.lvRadioPlaylist.Items.RemoveByKey(radioStation.PlaylistFileId);
                }
                // With no stations left, play-favorite-on-start has nothing to play, so it is
                // unchecked.
                if (RadioPlaylistStore.Instance.Count == 0)
                {
                    SettingsCtr.pRadioPlayerCtrl.pChbPlayFavoriteRadioOnStart.Checked = false;
                }
                // Shuffle, thumb-down, save-filtered and ad-free need at least two stations. Going
                // from 2 stations to 1 clears these four but leaves play-on-start alone; going
                // from 1 to 0 clears all five.
                if (RadioPlaylistStore.Instance.Count < 2)
                {
                    SettingsCtr.pRadioPlayerCtrl.pChbEnableShuffleRadio.Checked = false;
                    SettingsCtr.pRadioPlayerCtrl.pChbEnableThumbDown.Checked = false;
                    SettingsCtr.pRadioPlayerCtrl.pChbSaveFilteredFiles.Checked = false;
                    SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.Checked = false;
                }
                UpdatePlayFavoriteOnStartDropdown();
            }
            catch (Exception ex)
            {
                IFLogger.LogException("f83e942c-b44c-421f-aea3-c23f245bfaf0", ex);
            }
        }

        /// <summary>
        /// Rebuilds the row of a changed station at the same position. A station that is not shown
        /// in the current view is ignored apart from the dropdown refresh.
        /// </summary>
        private void RadioPlaylistStore_OnStationModified(object sender, global::MusicManager.Objects.FavoriteRadioStation radioStation, global::MusicManager.Objects.PlaylistSet playlistSet)
        {
            try
            {
                if (this.lvRadioPlaylist.Items.ContainsKey(radioStation.PlaylistFileId))
                {
                    // The index must be read before RemoveByKey, because the key no longer
                    // resolves afterwards. For example, a row at position 3 is rebuilt and
                    // reinserted at position 3, so the visible order does not change.
                    int index = this.lvRadioPlaylist.Items[radioStation.PlaylistFileId].Index;
                    ListViewItem item = CreateRadioPlaylistLvi(radioStation);
                    this.lvRadioPlaylist.Items.RemoveByKey(radioStation.PlaylistFileId);
                    this.lvRadioPlaylist.Items.Insert(index, item);
                }
                UpdatePlayFavoriteOnStartDropdown();
            }
            catch (Exception ex)
            {
                IFLogger.LogException("f1d48666-a4cc-48dd-87c1-5ccc5a529d02", ex);
            }
        }

        /// <summary>
        /// Fills lvRadioPlaylist with the stations of the playlist set selected in the
        /// configuration list.
        /// </summary>
        private void lvRadioPlaylistConfiguration_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The layout is recalculated even when the selection became empty.
                this.ResizeRadioPlaylist();
                if (this.lvRadioPlaylistConfiguration.SelectedItems.Count == 0)
                {
                    return;
                }
                // Only the first selected item is used, and its Name is the key passed to
                // GetPlaylist.
                ListViewItem SelectedItem = this.lvRadioPlaylistConfiguration.SelectedItems[0];
                global::MusicManager.Objects.PlaylistSet playlistSet = RadioPlaylistStore.Instance.GetPlaylist(SelectedItem.Name);
                IList<global::MusicManager.Objects.FavoriteRadioStation> lStations = RadioPlaylistStore.Instance.GetStations(playlistSet);

                // All rows are built before the list is cleared, so if building one throws, the
                // old contents stay on screen.
                ListViewItem[] lvItems = lStations.Select<global::MusicManager.Objects.FavoriteRadioStation, ListViewItem>((rStation) =>
                {
                    return CreateRadioPlaylistLvi(rStation);
                }).ToArray<ListViewItem>();
                // Clear followed by AddRange replaces the whole view in one batch instead of
                // adding rows one by one.
                this.lvRadioPlaylist.Items.Clear();
                this.lvRadioPlaylist.Items.AddRange(lvItems);
            }
            catch (Exception ex)
            {
                IFLogger.LogException("d85d5555-91d1-4233-9d3e-ac7b3eba91e0", ex);
            }
        }

        /// <summary>
        /// Moving the splitter reruns the same layout used when the selection changes.
        /// </summary>
        private void scRadioPlaylist_SplitterMoved(object sender, SplitterEventArgs e)
        {
            this.ResizeRadioPlaylist();
        }

        #endregion

        #region Event handlers

        private void PlayerCtr_PlayerVisibilityChanged(object sender, bool visible)
        {
            UpdatePlayerVisibility(visible);
        }

        /// <summary>
        /// The flag is set first, then the mini player is hidden, and then the player tab is shown
        /// and selected. Refresh repaints at once so the switch is visible immediately.
        /// </summary>
        private void MiniPlayerCtr_SwitchToRegularPlayer(object sender, EventArgs e)
        {
            try
            {
                pUseMiniPlayer = false;
                HideMiniPlayer();
                DisplayTab(tabPlayer, true);
                mainTab.SelectedTab = tabPlayer;
                this.Refresh();
            }
            catch (Exception ex)
            {
                IFLogger.LogException("3bd1b3ec-8f32-4300-a8ce-b632aee5a3fe", ex);
            }
        }

        /// <summary>
        /// Mirror of the switch above: the player tab is hidden before the mini player is shown.
        /// </summary>
        private void PlayerCtr_SwitchToMiniPlayer(object sender, EventArgs e)
        {
            try
            {
                pUseMiniPlayer = true;
                DisplayTab(tabPlayer, false);
                ShowMiniPlayer();
                this.Refresh();
            }
            catch (Exception ex)
            {
                IFLogger.LogException("5b97ea0c-e238-42f5-8ef8-eb53d35f8ac7", ex);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Shows a warning when a favorites-based feature is turned on with fewer than two favorite
        /// stations. The function text is passed into message 130. It only warns and unchecks
        /// nothing, so the caller still applies the setting.
        /// </summary>
        internal void EnsureFavoritesExist(string function)
        {
            try
            {
                // Before the form has loaded, settings being restored at start-up must not raise
                // dialogs.
                if (!FormLoaded)
                {
                    return;
                }
                if (RadioPlaylistStore.Instance.Count >= 2)
                {
                    return;
                }
                CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetMessage(130, function), BackgroundWorkers.AuthorizationHelper.GetLabel(131), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                IFLogger.LogException("fdbd6be8-a3a1-43fd-91df-2f144529b037", ex);
            }
        }

        /// <summary>
        /// Lets the user pick the rip library folder, starting the folder browser at the current
        /// path.
        /// </summary>
        private void btnLibPath_Click(object sender, EventArgs e)
        {
            try
            {
                // The old path is kept so that a reload happens only on a real change.
                string oldPath = SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text;
                SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text = BrowseToFolder(SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text);
                // Tooltips are refreshed whatever the outcome, since they show the current folder
                // text.
                UpdateMusicTabTooltips();
                if (!pRipToFolderSearch)
                {
                    return;
                }
                // The music list is reloaded only when rip-folder search is on, the path changed
                // and the new folder exists. Choosing the same folder again does not trigger a
                // rescan.
                if (SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text != oldPath && Directory.Exists(SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text))
                {
                    LoadMusicList(false);
                }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("2c5c5ae9-5250-4b90-9624-fcaf4ca55cd6", ex);
            }
        }

        /// <summary>
        /// Same flow as btnLibPath_Click, but for the music tab folder, and gated by
        /// pMusicFolderSearch instead of pRipToFolderSearch.
        /// </summary>
        private void btnBrowseMusicTabFolder_Click(object sender, EventArgs e)
        {
            try
            {
                string oldPath = SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text;
                SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text = BrowseToFolder(SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text);
                UpdateMusicTabTooltips();
                if (!pMusicFolderSearch)
                {
                    return;
                }
                if (SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text != oldPath && Directory.Exists(SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text))
                {
                    LoadMusicList(false);
                }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("af806325-3596-4a0d-bc67-75d536710652", ex);
            }
        }

        /// <summary>
        /// A changed recording folder matters only when that folder is part of the music search. No
        /// path comparison is made here; the list is simply reloaded.
        /// </summary>
        private void pSoundRecorderCtrl_RecordToFolderChanged(object sender, EventArgs e)
        {
            try
            {
                if (!pRecordToFolderSearch)
                {
                    return;
                }
                LoadMusicList(false);
            }
            catch (Exception ex)
            {
                IFLogger.LogException("19e3979f-9020-4444-9da0-2a417ba8559f", ex);
            }
        }

        #region Settings Screen Control events

        /// <summary>
        /// Keeps the start-up favorite combo's enabled state consistent with the checkbox and
        /// refuses to check the box when there are no favorites.
        /// </summary>
        private void chbPlayFavoriteRadioOnStart_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (SettingsCtr.pRadioPlayerCtrl.pChbPlayFavoriteRadioOnStart.Checked)
                {
                    if (RadioPlaylistStore.Instance.Count == 0)
                    {
                        // Setting Checked back to false raises CheckedChanged again, and that pass
                        // takes the else branch, which disables the combo.
                        SettingsCtr.pRadioPlayerCtrl.pChbPlayFavoriteRadioOnStart.Checked = false;
                        if (FormLoaded)
                        {
                            // The information box appears only after load, so a restored setting
                            // at start-up is reverted silently.
                            CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(130), BackgroundWorkers.AuthorizationHelper.GetLabel(131), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.Enabled = true;
                    }
                }
                else
                {
                    SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.Enabled = false;
                }

                // When the combo becomes enabled while the settings screen is visible, it is
                // focused and dropped open so the user picks a station right away. Otherwise any
                // open dropdown is closed.
                if (SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.Enabled)
                {
                    if (SettingsCtr.Visible)
                    {
                        SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.Focus();
                        SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.DroppedDown = true;
                    }
                }
                else
                {
                    SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.DroppedDown = false;
                }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("218cf08b6d-2682-414b-957a-028b8fe6cd4e", ex);
            }
        }

        /// <summary>
        /// Registers or unregisters the shell extension when the user toggles explorer integration.
        /// EnableExplorerIntegration holds the state last applied.
        /// </summary>
        private void chbExplorerIntegration_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Returns early before load, or when the checkbox already matches the applied
                // state. This stops programmatic resets from registering or unregistering again.
                if (!FormLoaded || SettingsCtr.pPlayerCtrl.pChbExplorerIntegration.Checked == EnableExplorerIntegration)
                {
                    return;
                }
                // FormLoaded is known to be true here because of the guard above.
                if (FormLoaded && SettingsCtr.pPlayerCtrl.pChbExplorerIntegration.Checked)
                {
                    InstallAction.RegisterShellExtension(Paths.ProgramFilesBin);
                }
                else if (FormLoaded && !SettingsCtr.pPlayerCtrl.pChbExplorerIntegration.Checked)
                {
                    // Turning integration off asks for confirmation first. On Yes, the extension
                    // is unregistered and its registry entries are removed.
                    if (CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(162), BackgroundWorkers.AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        InstallAction.UnRegisterShellExtension(Paths.ProgramFilesBin);
                        InstallAction.RemoveShellExtensionFromRegistry();
                    }
                    else //if user selects No
                    {
                        // Setting Checked to true re-enters this handler.
                        // EnableExplorerIntegration is still true at that moment, so the inner
                        // call returns at the guard and only its finally runs. The outer finally
                        // then stores true again.
                        SettingsCtr.pPlayerCtrl.pChbExplorerIntegration.Checked = true; //in the finally block it will again set the member Variable EnableExplorerIntegration =true requiredd as well
                    }
                }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("b6bf723d-cbee-44e6-b559-c2f39f833872", ex);
            }
            finally
            {
                // Runs on every path, including the early return, so the applied flag always ends
                // up equal to the checkbox.
                EnableExplorerIntegration = SettingsCtr.pPlayerCtrl.pChbExplorerIntegration.Checked;
            }
        }

        private void chbSaveFilteredFiles_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // The flag is stored before the message is shown, so it is set even if the dialog
                // fails.
                SaveFilteredFiles = SettingsCtr.pRadioPlayerCtrl.pChbSaveFilteredFiles.Checked;
                if (FormLoaded && SettingsCtr.pRadioPlayerCtrl.pChbSaveFilteredFiles.Checked)
                {
                    // After load, checking the box tells the user which folder will receive the
                    // filtered files.
                    CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetMessage(134, AdsDatabase.FilteredFolderName), BackgroundWorkers.AuthorizationHelper.GetLabel(135), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("b33631c8-4be6-4da5-b6d6-061ebfb3cb5e", ex);
            }
        }

        /// <summary>
        /// Ad-free is applied even with too few favorites; EnsureFavoritesExist only warns.
        /// </summary>
        private void chbEnableAdFree_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.Checked)
                {
                    EnsureFavoritesExist(BackgroundWorkers.AuthorizationHelper.GetLabel(495));
                }
                AdFreeEnabled = SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.Checked;
            }
            catch (Exception ex)
            {
                IFLogger.LogException("bb406e87-e202-405c-b76b-af1865cefd8b", ex);
            }
        }

        /// <summary>
        /// Same pattern as ad-free, with the thumb-down label passed into the warning.
        /// </summary>
        private void chbEnableThumbDown_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (SettingsCtr.pRadioPlayerCtrl.pChbEnableThumbDown.Checked)
                {
                    EnsureFavoritesExist(BackgroundWorkers.AuthorizationHelper.GetLabel(660));
                }
                ThumbDownEnabled = SettingsCtr.pRadioPlayerCtrl.pChbEnableThumbDown.Checked;
            }
            catch (Exception ex)
            {
                IFLogger.LogException("1d83e920-8f08-4501-b2f8-ffd4c24383a0", ex);
            }
        }

        /// <summary>
        /// Same pattern as ad-free, but the shuffle state is handed straight to the player control
        /// instead of being stored in a field.
        /// </summary>
        private void chbEnableShuffleRadio_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (SettingsCtr.pRadioPlayerCtrl.pChbEnableShuffleRadio.Checked)
                {
                    EnsureFavoritesExist(BackgroundWorkers.AuthorizationHelper.GetLabel(665));
                }
                PlayerCtr.UpdateRadioShuffle(SettingsCtr.pRadioPlayerCtrl.pChbEnableShuffleRadio.Checked);
            }
            catch (Exception ex)
            {
                IFLogger.LogException("4f2d7292-1594-4e8a-ac19-34d53b4a5550", ex);
            }
        }

        /// <summary>
        /// Opens the ad database editor modally and repaints the form after it closes.
        /// </summary>
        private void btnViewAdList_Click(object sender, EventArgs e)
        {
            try
            {
                EditADsDBForm form = new EditADsDBForm(this);
                form.ShowDialog();
                this.Refresh();
            }
            catch (Exception ex)
            {
                IFLogger.LogException("a458bbd6-71ce-48a8-ab06-c7a1b820f2e3", ex);
            }
        }

        #endregion

        #endregion

        #region Form Events

        /// <summary>
        /// Help tooltips are set up on Shown, after the form is first displayed, rather than during
        /// load.
        /// </summary>
        private void MusicManager_Shown(object sender, EventArgs e)
        {
            InitHelpTooltips();
        }

        /// <summary>
        /// Runs the close sequence while holding ExitAccessSemaphore. In order, it asks about an
        /// active recording, a running track copy, a burn and active rippers. A No to any of them
        /// cancels the close. When downloads remain, the close is cancelled but the exit is
        /// scheduled, and CheckForPendingExitRequest later calls Close again.
        /// </summary>
        private void MusicManager_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Starts from ExitScheduled, so a Close arriving after an exit was already scheduled
            // keeps it scheduled.
            bool ExitRequested = ExitScheduled;
            try
            {
                // Every return below still reaches finally, which releases the semaphore.
                ExitAccessSemaphore.WaitOne();
                // If the loader never allowed launch, there is nothing to shut down and the form
                // closes as requested.
                if (!MMLoader.pOKToLaunch)
                {
                    return;
                }

                // The close is refused while the loader is still working.
                if (MMLoader.IsBusy)
                {
                    e.Cancel = true;
                    return;
                }

                DialogResult result;

                if (SoundRecorderCtr.pRecordingInProgress)
                {
                    result = CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(641), BackgroundWorkers.AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        SoundRecorderCtr.Stop();
                    }
                }

                // result is reset before each section, so an earlier Yes cannot carry into the
                // next check.
                result = DialogResult.Cancel;
                string msg;
                if (TrackCopier != null && TrackCopier.IsBusy)
                {
                    msg = BackgroundWorkers.AuthorizationHelper.GetLabel(113);
                    // The message is chosen by copy direction: label 112 for copying to the iPod,
                    // label 113 otherwise.
                    if (TrackCopier.pCopyMode == BackgroundWorkers.iPodTrackCopier.Mode.CopyToIPod)
                    {
                        msg = BackgroundWorkers.AuthorizationHelper.GetLabel(112);
                    }
                    result = CustomMessageBox.Show(msg, BackgroundWorkers.AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // Progress updates are unsubscribed before cancelling, so no more progress
                    // reaches the closing form.
                    TrackCopier.ProgressChanged -= new ProgressChangedEventHandler(this.TrackCopier_ProgressChanged);
                    TrackCopier.CancelAsync();
                }

                result = DialogResult.Cancel;
                if (BurnCtr.pBurnInProgress)
                {
                    msg = BackgroundWorkers.AuthorizationHelper.GetLabel(83);
                    result = CustomMessageBox.Show(msg, BackgroundWorkers.AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                    BurnCtr.Cancel();
                }

                result = DialogResult.Cancel;
                int rCount = 0;
                // Rippers are counted only on the first pass; once an exit is scheduled, the user
                // is not asked again.
                if (!ExitScheduled)
                {
                    rCount = GetRippersWithMinDownloadSizeCount();
                }
                if (rCount > 0)
                {
                    // With rippers counted, the close is always cancelled here. The form stays
                    // open until those downloads finish or are stopped.
                    e.Cancel = true;
                    if (PromptWhenExiting)
                    {
                        string ps = string.Empty;
                        // ps is a plural suffix for the message text. For example, a count of 2
                        // passes "s" and a count of 1 passes an empty string.
                        if (rCount > 1)
                        {
                            ps = "s";
                        }
                        if (rCount > 0 && mainTab.TabPages.Contains(tabRip))
                        {
                            mainTab.SelectedTab = tabRip;
                        }
                        if (rCount > 0)
                        {
                            result = CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetMessage(200, ps), BackgroundWorkers.AuthorizationHelper.GetMessage(217, ps), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        }
                        else
                        {
                            result = CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetMessage(607, ps), BackgroundWorkers.AuthorizationHelper.GetMessage(217, ps), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        }
                        // On Cancel nothing is scheduled: ExitRequested is still false, so finally
                        // leaves ExitScheduled false.
                        if (result == DialogResult.Cancel)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    // With no counted rippers but downloads still listed, result becomes No so
                    // those downloads are not moved to the library.
                    if (DownloadList.Keys.Count > 0)
                    {
                        result = DialogResult.No;
                    }
                }
                if (!ExitScheduled)
                {
                    // A No answer, or running without prompts, marks every pending download not to
                    // be moved into the library.
                    if (result == DialogResult.No || !PromptWhenExiting)
                    {
                        foreach (string stationUrl in DownloadList.Keys)
                        {
                            DownloadList[stationUrl].pMoveToLib = false;
                        }
                    }
                }
                if (!ExitScheduled)
                {
                    // Any answer other than Cancel, or running without prompts, requests the exit.
                    // The form may close now only if no downloads remain; otherwise e.Cancel stays
                    // true and finally sets ExitScheduled. For example, with two rippers and a Yes
                    // answer, rippers are terminated, the form stays open but hidden, and a later
                    // CheckForPendingExitRequest closes it.
                    if (result != DialogResult.Cancel || !PromptWhenExiting)
                    {
                        ExitRequested = true;
                        if (DownloadList.Count == 0)
                        {
                            e.Cancel = false;
                        }
                        TerminateAllRippers();
                    }
                }
                // ExitScheduled changes only in finally, so this returns only on a later pass. By
                // then cleanup has already run, e.Cancel is normally false, and the form actually
                // closes.
                if (ExitScheduled)
                {
                    return;
                }
                RipperPool.Instance.Exit();
                SoundRecorderCtr.CleanUp();
                MusicExplorerCtr.CleanUp();
                // From here on, ExitRequested means the close is deferred. If the player cannot
                // exit yet, the close is cancelled and retried later through
                // CheckForPendingExitRequest.
                if (!ExitRequested)
                {
                    ExitRequested = !PlayerCtr.CanExit();
                }
                e.Cancel = ExitRequested;
                PlayerCtr.Exit();
                SplitTracksCtrl.Exit();
                if (!ExitRequested)
                {
                    // A busy drop handler defers the close in the same way.
                    ExitRequested = DropHandler.IsBusy;
                }
                e.Cancel = ExitRequested;
                StopDragDropMonitoring();
                SaveAllSettings();

                // The window is hidden, and removed from the taskbar, before the remaining saves,
                // so a deferred exit finishes without a visible form.
                this.Visible = false;
                this.ShowInTaskbar = false;

                AdsDB.Save();
                // A failure here must not stop the rest of shutdown, so it is ignored.
                try
                {
                    SharePodLib.Device.StopListeningForDeviceChanges();
                }
                catch
                { }

                // iPod changes are saved only for a compatible, writable device. The lock is
                // released even if the save failed.
                if (iPodMonitor.pCompatible)
                {
                    if (IPodWritable(false))
                    {
                        try
                        {
                            IPodHelper.iPod.SaveChanges();
                        }
                        catch (Exception ex)
                        {
                            IFLogger.LogException("22d8aa26-6fe7-463f-9aeb-2eb26bbb80af", ex);
                        }
                    }
                    try
                    {
                        IPodHelper.iPod.ReleaseLock();
                    }
                    catch { }
                }
                // Remaining workers and timers are cancelled with null checks. Any exception is
                // swallowed so the finally still runs.
                try
                {
                    if (TrackCopier != null)
                    {
                        TrackCopier.CancelAsync();
                    }
                    if (this.RipDownloadSpeedTimer != null)
                    {
                        this.RipDownloadSpeedTimer.StopSafe();
                    }
                    MemManager.CancelAsync();
                    AuthorizeHelper.CancelAsync();
                    this.ConnectionTimer.StopSafe();
                    iPodMonitor.StopMonitoring();
                    if (IPodRipController != null)
                    {
                        IPodRipController.CancelAsync();
                    }
                    if (CDRipController != null)
                    {
                        this.CDRipController.CancelAsync();
                    }
                }
                catch
                { }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("08861e93-9dd3-4856-a8aa-9eb9bf4c0035", ex);
            }
            finally
            {
                // Stores whether the exit is deferred for CheckForPendingExitRequest, then
                // releases the semaphore on every path.
                ExitScheduled = ExitRequested;
                ExitAccessSemaphore.Release();
            }
        }

        /// <summary>
        /// Saves customization data and decides whether to start the updater and whether the temp
        /// folder may be deleted.
        /// </summary>
        private void MusicManager_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                CustHelper.Save();
                // For an auto-repair that this run did not itself start, the updater is launched
                // with a fixed leading token, the web service URL, the encrypted ClassName, the
                // executable's folder and ClassName. The parts after the token are joined by the
                // same separator string. The method then returns without setting
                // CanDeleteTempFolder.
                if (ApplicationStart.LaunchAutoRepair && !ApplicationStart.LaunchedByAutoRepair)
                {
                    UpdatorArguments = "{A1CB52D3-78A2-4426-8592-5044FF0B4FCD}";
                    UpdatorArguments += Settings.pDB.WebServiceUrl;
                    UpdatorArguments += "@#%#@" + Cryption.Encrypt(ClassName, Helper.Get128Bytes(ClassName));
                    UpdatorArguments += "@#%#@" + Path.GetDirectoryName(Application.ExecutablePath);
                    UpdatorArguments += "@#%#@" + ClassName + "@#%#@";
                    LaunchUpdator();
                    return;
                }

                if (!MMLoader.pOKToLaunch)
                {
                    return;
                }

                // Updater arguments prepared elsewhere start the updater, and the temp folder is
                // kept for it; otherwise the temp folder may be deleted.
                if (!string.IsNullOrEmpty(UpdatorArguments))
                {
                    LaunchUpdator();
                    CanDeleteTempFolder = false;
                }
                else
                {
                    CanDeleteTempFolder = true;
                }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("c5ef4d64-2245-4aa5-b16a-30f4bd977912", ex);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Called to finish a deferred exit. It returns true only when it has called Close.
        /// </summary>
        internal bool CheckForPendingExitRequest()
        {
            bool retVal = false;
            try
            {
                // Takes the same semaphore as FormClosing, so the two never interleave.
                ExitAccessSemaphore.WaitOne();
                if (ExitScheduled)
                {
                    // Rippers that are no longer active are dropped from DownloadList, so the
                    // count reaches zero as downloads finish.
                    DownloadList.RemoveAll((global::MusicManager.BackgroundWorkers.Ripper sr) =>
                    {
                        return !sr.IsActiveExt();
                    });
                }
                // Closes only when no downloads remain, the iPod rip, CD rip and track copy
                // workers are absent or idle, the player can exit, the drop handler is idle and
                // the ripper pool has exited.
                if (ExitScheduled && DownloadList.Count == 0)
                {
                    if (IPodRipController == null || !IPodRipController.IsBusy)
                    {
                        if (CDRipController == null || !CDRipController.IsBusy)
                        {
                            if (this.TrackCopier == null || !this.TrackCopier.IsBusy)
                            {
                                if (PlayerCtr.CanExit() && !DropHandler.IsBusy && RipperPool.Instance.HasExited())
                                {
                                    ExitAccessSemaphore.Release(); //Needed to release before closing the Form so that no other call to exit on CheckForPendingExitRequest() dont queue up incase of Teminate Process on 1st Exit request
                                    // retVal is set before Close so finally does not release the
                                    // semaphore a second time; FormClosing, raised by Close, waits
                                    // on it too.
                                    retVal = true;
                                    this.Close();
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("31c09604-1f4e-4eb3-b8fe-c141794feb5b", ex);
            }
            finally
            {
                if (!retVal)
                {
                    ExitAccessSemaphore.Release();
                }
            }
            return false;
        }

        /// <summary>
        /// A restart request is handled as a normal application close.
        /// </summary>
        private void ApplicationStart_RestartRequested(object sender, EventArgs e)
        {
            CloseApplication();
        }

        /// <summary>
        /// Tray menu items are told apart by their Text, so each item's text must exactly match the
        /// label it is compared with here.
        /// </summary>
        private void notifyMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (((MenuItem)sender).Text == GetOpenMusicManagerText())
                {
                    NotifyIcon_DoubleClick(sender, e);
                }
                else if (((MenuItem)sender).Text == BackgroundWorkers.AuthorizationHelper.GetLabel(63))
                {
                    // After confirmation, the saved password is cleared before the application
                    // closes.
                    if (CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(46), BackgroundWorkers.AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        Settings.SetPassword(string.Empty, false);
                        CloseApplication();
                    }
                }
                else if (((MenuItem)sender).Text == BackgroundWorkers.AuthorizationHelper.GetLabel(292))
                {
                    // Goes through Close, so FormClosing's prompts and deferral apply as usual.
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("c0435d0a-68d5-4113-8cb2-66fa8ee4bf4b", ex);
            }
        }

        /// <summary>
        /// Brings the form back from the tray: the icon is hidden, and the form is shown in the
        /// taskbar, made visible and activated.
        /// </summary>
        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                this.NotifyIcon.Visible = false;
                this.ShowInTaskbar = true;
                this.Visible = true;
                this.Activate();
            }
            catch (Exception ex)
            {
                IFLogger.LogException("a370ce86-247e-4952-9de3-d4942675284f", ex);
            }
        }

        private void tsOptions_DropDownOpening(object sender, EventArgs e)
        {
            try
            {
                // The iPod menu is rebuilt on each opening, so it reflects the current device
                // state.
                UpdateIPodMenu();
            }
            catch (Exception ex)
            {
                IFLogger.LogException("9f06e7eb-1faf-44c3-a838-30f56fd5efa8", ex);
            }
        }

        /// <summary>
        /// Reuses the music folder browse handler, and if the folder changed to one that exists,
        /// turns on music folder search and switches to the music tab.
        /// </summary>
        private void tsmiOpen_Click(object sender, EventArgs e)
        {
            try
            {
                string oldPath = SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text;
                btnBrowseMusicTabFolder_Click(sender, e);
                if (SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text != oldPath && Directory.Exists(SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text))
                {
                    // The flag is set after the browse handler returns, so that handler's own
                    // reload runs only if the flag was already on.
                    pMusicFolderSearch = true;
                    mainTab.SelectedTab = tabMusic;
                }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("edd55bfa-5e7f-42ac-bc52-89002be090fc", ex);
            }
        }

        private void tsmiTopmost_Click(object sender, EventArgs e)
        {
            try
            {
                // Toggles TopMost and copies the new value to the menu check mark in one chained
                // assignment.
                this.tsmiTopmost.Checked = this.TopMost = !this.TopMost;
            }
            catch (Exception ex)
            {
                IFLogger.LogException("04f794bd-8089-45a8-a007-b9436a9248e8", ex);
            }
        }

        /// <summary>
        /// Restores the iPod through RestoreIPodForm while holding iPod UI access. Before the
        /// dialog opens, it stops iPod ripping, with the user's consent, and stops iPod playback.
        /// </summary>
        private void tsmiRestore_Click(object sender, EventArgs e)
        {
            bool IPodUISemaphoreObtained = false;
            try
            {
                IPodUISemaphoreObtained = IPodHelper.ObtainIPodAccessWithBlockingMessage(IPodHelper.AccessType.IPodUI);
                if (!IPodUISemaphoreObtained)
                {
                    return;
                }
                // A running iPod rip must be cancelled first; if the user declines, nothing is
                // restored.
                if (!global::MusicManager.Classes.Helper.BackgroundWorkerExited(IPodRipController))
                {
                    DialogResult result = CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(145), BackgroundWorkers.AuthorizationHelper.GetLabel(146), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        IPodRipController.CancelAsync();
                        CancelIPodRippers();
                    }
                    else
                    {
                        return;
                    }
                }
                if (PlayerCtr.pIPodWMPHelper != null)
                {
                    PlayerCtr.pIPodWMPHelper.CancelAsync();
                }
                // iPod playback is closed so the device is not in use while it is restored.
                PlayerCtr.CloseWMP(global::MusicManager.Controls.PlayerCtrl.PlaybackMode.IPod);

                RestoreIPodForm form = new RestoreIPodForm(this);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // After a successful restore, the iPod tab is hidden and the device reloaded.
                    // Whether access was obtained is kept in iPodHelper.pAccessObtained.
                    DisplayTab(tabIPod, false);
                    iPodHelper.pAccessObtained = ReloadIPod();
                }
            }
            catch (Exception ex)
            {
                IFLogger.LogException("d8963119-2ee4-4b7a-acf0-29f552b8f7e6", ex);
            }
            finally
            {
                // UI access is released only when this method obtained it and pAccessObtained is
                // false. When the reload obtained access, the UI access is left held.
                if (!iPodHelper.pAccessObtained)
                {
                    if (IPodUISemaphoreObtained)
                    {
                        IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.IPodUI);
                    }
                }
            }
        }

        private void tsmiCustomization_Click(object sender, EventArgs e)
        {
            try
            {
                // Customizations are reset only after an explicit Yes.
                DialogResult dResult = CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(225), BackgroundWorkers.AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dResult != DialogResult.Yes)
                {
                    return;
                }
                ResetAllCustomization();
            }
            catch (Exception ex)
            {
                IFLogger.LogException("10172670-0b41-4f01-a4a7-9e5ac13d6825", ex);
            }
        }

        #endregion
    }

}
