/*
 * Runs the iPod tab of the main form. It refreshes the track list views after background iPod
 * operations, renames playlists and tracks, edits tags in place, builds the track context menu and
 * switches the shown playlist. The shared state is IPodHelper.Playlists, which maps each playlist
 * name to a TrackListView holding that playlist's ExListView (LV), together with
 * EditedIPodPlaylist and iPodHelper's pAction and pItemsToUpdate. A background operation sets
 * pAction, and on completion iPodHelper_RunWorkerCompleted dispatches on it, often through
 * FinishIPodTracksUpdate. Its finally then releases iPod access and re-enables the UI. The
 * synchronous edit methods take IPodUI access through ObtainIPodAccessWithBlockingMessage and
 * release it in their finally only when they actually obtained it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MusicManager.Controls;
using IxlaNex.Controls;
using MusicManager.Forms;
using SharePodLib.Parsers.iTunesDB;
using MusicManager.Classes;
using Logger = ErrorLogger.Logger;
using Point = System.Drawing.Point;
using MusicManager.BackgroundWorkers;

namespace MusicManager
{
    internal partial class MusicManager : ExForm
    {
        /// <summary>
        /// Walks pItemsToUpdate (playlist name to track ids) and updates each playlist that still
        /// exists in IPodHelper.Playlists. For the two property-update actions it rebuilds each
        /// listed row from the iPod's current Track. For any other action, such as DeleteTracks or
        /// DeletePlaylist, it removes the row. Names missing from Playlists are ignored.
        /// </summary>
        private void FinishIPodTracksUpdate()
        {
            try
            {
                foreach (String playlistName in iPodHelper.pItemsToUpdate.Keys)
                    if (IPodHelper.Playlists.ContainsKey(playlistName))
                    {
                        IPodHelper.TrackListView tlv = IPodHelper.Playlists[playlistName];
                        // Every path in this file that changes a view's rows also sets WMPPlaylist
                        // to null, so the player playlist for that view is reset whenever its rows
                        // change.
                        tlv.WMPPlaylist = null;
                        foreach (Int32 trackId in iPodHelper.pItemsToUpdate[playlistName])
                            try
                            {
                                // Rows are keyed by the track id as a string. A track listed for a
                                // playlist that has no row in that view is skipped. The per-track
                                // try means one failing track does not stop the rest.
                                if (!tlv.LV.Items.ContainsKey(trackId.ToString())) continue;
                                if (iPodHelper.pAction == IPodHelper.iPodAction.UpdateTracksProperties || iPodHelper.pAction == IPodHelper.iPodAction.UpdatePlaylistProperties)
                                {
                                    // ReplaceItem swaps the rebuilt row in under the same key, so
                                    // the row shows the values the background operation wrote to
                                    // the Track.
                                    Track track = IPodHelper.iPod.Tracks.FindById(trackId);
                                    var trackLvi = iPodHelper.CreateNewTrackListViewItem(track);
                                    tlv.LV.ReplaceItem(trackLvi, trackId.ToString());
                                }
                                else
                                    tlv.LV.RemoveItem(trackId.ToString());
                            }
                            catch (Exception x)
                            {
                                Logger.LogException("0a8111c6-f684-4d9c-9e25-33a407ec4b24", x);
                            }

                        // Writing the entry back keeps the WMPPlaylist change even if
                        // TrackListView is a value type, because the local would then be a copy.
                        IPodHelper.Playlists[playlistName] = tlv;
                    }
            }
            catch (Exception x)
            {
                Logger.LogException("55d7bcfc-ddf8-44a1-acf1-933509f102db", x);
            }
        }

        /// <summary>
        /// Maps a track row to a burner entry by reading sub-items keyed by their column labels.
        /// TrackName is the text of one column plus the extension of the FilePath column's text, so
        /// "Intro" with path "F:\x\AB12.mp3" gives "Intro.mp3". The Convert calls throw on
        /// non-numeric text. The id comes from the row's Name.
        /// </summary>
        private BurnCtrl.BurnLVI ConstructIPodBurnLVI(ListViewItem lvi)
        {
            return new BurnCtrl.BurnLVI
                       {
                           TrackName = lvi.SubItems[AuthorizationHelper.GetLabel(187)].Text + Path.GetExtension(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text),
                           FilePath = lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text,
                           FileSize = Convert.ToInt64(lvi.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerSizeColumnRealValue)].Text),
                           SizeString = lvi.SubItems[AuthorizationHelper.GetLabel(186)].Text,
                           iPodTrackId = Convert.ToInt32(lvi.Name),
                           Duration = Convert.ToUInt32(lvi.SubItems[AuthorizationHelper.GetLabel(391)].Text),
                           ToolTip = lvi.ToolTipText,
                           RipToCD = false
                       };
        }

        /// <summary>
        /// Playlist rows carry the playlist name as their Name, which is also the Playlists key.
        /// This puts Text back to Name on any row where the two differ.
        /// iPodHelper_RunWorkerCompleted calls it in its finally after every background operation.
        /// </summary>
        private void RestoreLVIText()
        {
            try
            {
                foreach (ListViewItem lvi in lvPlaylist.Items)
                    if (lvi.Name != lvi.Text)
                        lvi.Text = lvi.Name;
            }
            catch (Exception x)
            {
                Logger.LogException("7f31e36c-ba29-4fb4-aa8a-824e49377686", x);
            }
        }

        /// <summary>
        /// Acts only on the iPod tab. It picks the focused list as the edit target, then passes a
        /// MenuItem carrying the lowercased delete label to ProcessIPodTabEvent, so keyboard
        /// deletion goes through the same handler that takes menu items.
        /// </summary>
        private void DeleteSelectedIPodItems()
        {
            try
            {
                if (this.mainTab.SelectedTab != this.tabIPod) return;
                if (this.lvPlaylist.Focused)
                {
                    // Only the first selected playlist is checked. If it is the master playlist,
                    // nothing is deleted.
                    if (this.lvPlaylist.SelectedItems.Count > 0 && IsMaster(this.lvPlaylist.SelectedItems[0])) return;
                    this.ControlSelectedForEdit = this.lvPlaylist;
                }
                else
                {
                    var lv = this.GetSelectedTrackListView();
                    // When neither the playlist list nor the shown track list has focus, nothing
                    // is deleted.
                    if (lv == null || !lv.Focused) return;
                    this.ControlSelectedForEdit = lv;
                }
                this.ProcessIPodTabEvent(new MenuItem(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextDeleteLabel).ToLower()));
            }
            catch (Exception x)
            {
                Logger.LogException("0b571d15-8334-44d9-82a8-c196b85e31d0", x);
            }
        }

        /// <summary>
        /// Clears the filter on every playlist's view, not only the visible one, and resets the
        /// find button's text. lvPlaylist_SelectedIndexChanged calls it so a newly shown playlist
        /// never appears filtered.
        /// </summary>
        private void HideFindIPodTracksControl()
        {
            try
            {
                foreach (String key in IPodHelper.Playlists.Keys)
                    IPodHelper.Playlists[key].LV.RemoveFilter();

                this.btnFindIPodTracks.RestoreCustomText(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerSearchPlaylistButtonLabel));
            }
            catch (Exception x)
            {
                Logger.LogException("12b71d25-02d5-4bdb-b23c-ddd7a8bc9f4e", x);
            }
        }

        /// <summary>
        /// The iPod menu needs all three: a compatible iPod, an enabled iPod split container, and
        /// the iPod tab still present in mainTab.
        /// </summary>
        internal bool CanDisplayIPodMenu()
        {
            return this.iPodMonitor.pCompatible && this.scIPod.Enabled && this.mainTab.TabPages.Contains(this.tabIPod);
        }

        /// <summary>
        /// Checks run in this order: compatibility and existence, then access (which may block with
        /// a message), then the read-only refusal, then the duplicate-name refusal. After that
        /// iPodHelper renames the playlist and the row is updated. EditedIPodPlaylist is set even
        /// when the method then returns false.
        /// </summary>
        private bool RenameIPodPlaylist(ListViewItem selectedPlaylist, String newName)
        {
            Boolean iPodUIAccesObtained = false;
            try
            {
                this.EditedIPodPlaylist = selectedPlaylist;
                // The row's Name is the key into Playlists, so a row with no matching entry is
                // refused.
                if (!this.iPodMonitor.pCompatible || !IPodHelper.Playlists.ContainsKey(selectedPlaylist.Name)) return false;
                iPodUIAccesObtained = IPodHelper.ObtainIPodAccessWithBlockingMessage(IPodHelper.AccessType.IPodUI);
                if (!iPodUIAccesObtained) return false;
                if (IPodHelper.Playlists[selectedPlaylist.Name].ReadOnly)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerIPodPlaylistReadOnlyText), AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerReadOnlyDialogTitle), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // A name already in use is refused. Renaming a playlist to its current name also
                // lands here, because that key exists.
                if (IPodHelper.Playlists.ContainsKey(newName))
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerPlaylistAlreadyExistsText), AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerCantCompleteRequestedActionDialogTitle), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                this.iPodHelper.RenamePlaylist(selectedPlaylist.Name, newName);

                // Replace substitutes every occurrence of the old name in the tooltip, so "Rock:
                // 12 tracks" renamed to "Pop" becomes "Pop: 12 tracks".
                this.EditedIPodPlaylist.ToolTipText = this.EditedIPodPlaylist.ToolTipText.Replace(this.EditedIPodPlaylist.Name, newName);
                this.EditedIPodPlaylist.Name = newName;
                this.EditedIPodPlaylist.Text = newName;
                // This lookup uses the new name, so it depends on RenamePlaylist having re-keyed
                // Playlists. For the master playlist the sorter's pTopItem is moved to the new
                // name as well.
                if (IPodHelper.Playlists[this.EditedIPodPlaylist.Name].Master)
                    this.lvPlaylist.pListViewItemSorter.pTopItem = this.EditedIPodPlaylist.Name;
                return true;
            }
            catch (Exception x)
            {
                Logger.LogException("8d94c4b1-5333-49b8-b21e-abacf87d4918", x);
                return false;
            }
            finally
            {
                if (iPodUIAccesObtained)
                    IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.IPodUI);
            }
        }

        /// <summary>
        /// A track row's owning ListView is named after its playlist key. The rename is allowed
        /// only when the first selected playlist row is that same playlist. After the title
        /// changes, the row is rebuilt in every playlist view containing the track, since one track
        /// can appear in several playlists.
        /// </summary>
        private bool RenameIPodTrack(ListViewItem lvi, String newName)
        {
            Boolean iPodUIAccesObtained = false;
            try
            {
                String playlistName = lvi.ListView.Name;
                if (!this.iPodMonitor.pCompatible || !IPodHelper.Playlists.ContainsKey(playlistName)) return false;
                // With no playlist selected this indexer throws, and the catch turns that into
                // false.
                this.EditedIPodPlaylist = this.lvPlaylist.SelectedItems[0];
                if (this.EditedIPodPlaylist.Name != playlistName) return false;
                iPodUIAccesObtained = IPodHelper.ObtainIPodAccessWithBlockingMessage(IPodHelper.AccessType.IPodUI);
                if (!iPodUIAccesObtained) return false;
                if (IPodHelper.Playlists[playlistName].ReadOnly)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerIPodPlaylistReadOnlyText), AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerReadOnlyDialogTitle), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // A track whose id the burner is using is refused before anything is changed.
                if (this.FileInUseByBurner(Convert.ToInt32(lvi.Name)))
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerCantModifyTrackInUseByCDBurnerText), AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerCantRenameTrackDialogTitle), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // The player is closed for this track and the WMP playlist entry renamed before
                // Title is set. A missing track then returns false after those two steps have
                // already run.
                this.PlayerCtr.CloseWMP(IPodHelper.iPod.Tracks.FindById(Convert.ToInt32(lvi.Name)));
                UpdateWMPPlaylistTrackName(playlistName, lvi, newName);
                Track track = IPodHelper.iPod.Tracks.FindById(Convert.ToInt32(lvi.Name));
                if (track == null) return false;
                track.Title = newName;

                // Every playlist is scanned, not just the current one, so all views holding this
                // track show the new title.
                foreach (String key in IPodHelper.Playlists.Keys)
                {
                    IPodHelper.TrackListView tlv = IPodHelper.Playlists[key];
                    if (tlv.LV.Items.ContainsKey(lvi.Name))
                    {
                        tlv.WMPPlaylist = null;
                        var trackLvi = iPodHelper.CreateNewTrackListViewItem(track);
                        tlv.LV.ReplaceItem(trackLvi, lvi.Name);
                    }
                }

                return true;
            }
            catch (Exception x)
            {
                Logger.LogException("34ace8c0-ec7e-41ec-994b-b6f84f9e2574", x);
                return false;
            }
            finally
            {
                if (iPodUIAccesObtained)
                    IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.IPodUI);
            }
        }

        /// <summary>
        /// Key is a column header label. Album, artist, genre and year map to Track fields. Any
        /// other key leaves the track unchanged but still rebuilds its rows and returns true. The
        /// guards and access handling match RenameIPodTrack, without the burner and player steps.
        /// </summary>
        private bool SetIPodTrackTag(ListViewItem lvi, String key, String newName)
        {
            Boolean iPodUIAccesObtained = false;
            try
            {
                String playlistName = lvi.ListView.Name;
                if (!this.iPodMonitor.pCompatible || !IPodHelper.Playlists.ContainsKey(playlistName)) return false;
                this.EditedIPodPlaylist = this.lvPlaylist.SelectedItems[0];
                if (this.EditedIPodPlaylist.Name != playlistName) return false;
                iPodUIAccesObtained = IPodHelper.ObtainIPodAccessWithBlockingMessage(IPodHelper.AccessType.IPodUI);
                if (!iPodUIAccesObtained) return false;
                if (IPodHelper.Playlists[playlistName].ReadOnly)
                {
                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerIPodPlaylistReadOnlyText), AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerReadOnlyDialogTitle), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                Track track = IPodHelper.iPod.Tracks.FindById(Convert.ToInt32(lvi.Name));
                if (track == null) return false;
                if (key == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerAlbumColumn))
                    track.Album = newName;
                else if (key == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerArtistColumn))
                    track.Artist = newName;
                else if (key == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerGenreColumn))
                    track.Genre = newName;
                else if (key == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerYearColumn))
                {
                    // An empty entry clears the year to 0. "1999" sets 1999. Text that is not an
                    // unsigned number, such as "abc" or "-5", fails TryParse and leaves the year
                    // as it was.
                    if (String.IsNullOrEmpty(newName))
                        track.Year = 0;
                    else
                    {
                        UInt32 year = 1900;
                        if (UInt32.TryParse(newName, out year))
                            track.Year = year;
                    }
                }

                // Rows are rebuilt in every playlist view that holds the track, so the new tag
                // shows everywhere.
                foreach (String playlistKey in IPodHelper.Playlists.Keys)
                {
                    IPodHelper.TrackListView tlv = IPodHelper.Playlists[playlistKey];
                    if (tlv.LV.Items.ContainsKey(lvi.Name))
                    {
                        tlv.WMPPlaylist = null;
                        var trackLvi = iPodHelper.CreateNewTrackListViewItem(track);
                        tlv.LV.ReplaceItem(trackLvi, lvi.Name);
                    }
                }
                return true;
            }
            catch (Exception x)
            {
                Logger.LogException("c0914fc3-4972-4ac5-bbfb-e47bbf4a5fde", x);
                return false;
            }
            finally
            {
                if (iPodUIAccesObtained)
                    IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.IPodUI);
            }
        }

        /// <summary>
        /// Toggles the iPod split container and the find and save buttons together.
        /// iPodHelper_RunWorkerCompleted calls it with true in its finally after every operation.
        /// </summary>
        private void EnableIPodUI(Boolean enable)
        {
            this.scIPod.Enabled = enable;
            this.btnFindIPodTracks.Enabled = enable;
            this.btnSaveIPod.Enabled = enable;
        }

        /// <summary>
        /// Only the first report is handled while pProgressChangeRecieved is true. IPodEjected
        /// always runs first to tear down the current state. A connected iPod then gets drag-drop
        /// monitoring and a reload, while a disconnect clears Playlists and stops device-change
        /// listening.
        /// </summary>
        private void iPodMonitor_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (this.iPodMonitor.pProgressChangeRecieved) return;
                this.iPodMonitor.pProgressChangeRecieved = true;

                this.IPodEjected();

                if (this.iPodMonitor.pConnected)
                {
                    StartDragDropMonitoring();
                    this.ReloadIPod();
                }
                else
                {
                    IPodHelper.Playlists.Clear();
                    ListenForIPodDeviceChange(false);
                }
            }
            catch (Exception x)
            {
                Logger.LogException("bf366504-eeba-4133-a97b-179afc2beade", x);
                // On any failure the iPod rip list is cleaned up as well as logged.
                this.CleanUpIPodRipList();
            }

        }

        /// <summary>
        /// Dispatches on the iPodHelper.pAction that just finished and updates the UI to match.
        /// Whatever branch runs, including early returns, the finally releases access, restores row
        /// text and re-enables the UI.
        /// </summary>
        private void iPodHelper_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If the iPod disconnected during the operation, no branch runs, but the finally
                // below still does.
                if (!this.iPodMonitor.pConnected) return;
                if (this.iPodHelper.pAction == IPodHelper.iPodAction.LoadIPod)
                {
                    // A locked iPod and an incompatible one with no loaded database each get only
                    // a message. Otherwise the UI is built, closing iTunes is offered, and the
                    // iPod is marked writable.
                    if (this.iPodMonitor.pLoadStatus == IPodMonitor.IPodLoadStatus.Locked)
                    {
                        CustomMessageBox.Show(this.iPodMonitor.pIPodLockedExceptionText, AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManageriPodInUseDialogTitle), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (!this.iPodMonitor.pCompatible && IPodHelper.iPod == null)
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerUnsupportedIPodText), AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerUnsupportedContentText), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        LoadIPodUI();
                        // The question is asked only when iTunes is running, because the &&
                        // short-circuits, and iTunes is closed only on Yes.
                        if (Helper.iTunesIsRunning() && CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManageriTunesRunningForIPodMessage), AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManageriTunesRunningForIPodDialogTitle), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            Helper.CloseITunes();
                        IPodWritable(true);
                    }
                }
                else if (this.iPodHelper.pAction == IPodHelper.iPodAction.CreatePlaylist)
                {
                    // The new playlist's name comes from NewName, which was set before the
                    // operation started.
                    this.InsertNewIPodPlaylist(this.NewName);
                    UpdateIPodUI(true);
                }
                else if (this.iPodHelper.pAction == IPodHelper.iPodAction.RemovePlaylist)
                {
                    this.lvPlaylist.Items.Remove(this.EditedIPodPlaylist);
                    // Only the first visible control in Panel2, the shown track view, is removed.
                    // The break also stops the foreach before the modified collection is
                    // enumerated again, which would throw.
                    foreach (Control c in this.scIPod.Panel2.Controls) if (c.Visible) { this.scIPod.Panel2.Controls.Remove(c); break; }
                    this.lvPlaylist.Finish();
                    UpdateIPodUI(true);
                }
                else if (iPodHelper.pAction == IPodHelper.iPodAction.DeletePlaylist)
                {
                    this.lvPlaylist.Items.Remove(this.EditedIPodPlaylist);
                    // DeletePlaylist also runs FinishIPodTracksUpdate, which removes the
                    // playlist's tracks from the other playlists' views.
                    this.FinishIPodTracksUpdate();
                    foreach (Control c in this.scIPod.Panel2.Controls) if (c.Visible) { this.scIPod.Panel2.Controls.Remove(c); break; }
                    this.lvPlaylist.Finish();
                    UpdateIPodUI(true);
                }
                else if (this.iPodHelper.pAction == IPodHelper.iPodAction.RemoveTracks)
                {
                    // RemoveTracks changes only the shown playlist. Its selected rows are dropped,
                    // and its WMPPlaylist is reset and written back.
                    var lv = this.GetSelectedTrackListView();
                    if (lv == null) return;
                    foreach (ListViewItem lvi in lv.SelectedItems)
                    {
                        lv.Items.Remove(lvi);
                    }
                    IPodHelper.TrackListView tlv = IPodHelper.Playlists[lvPlaylist.SelectedItems[0].Name];
                    tlv.WMPPlaylist = null;
                    IPodHelper.Playlists[lvPlaylist.SelectedItems[0].Name] = tlv;
                    lv.Finish();
                    this.UpdateToolTips();
                    UpdateIPodUI(true);
                }
                else if (iPodHelper.pAction == IPodHelper.iPodAction.DeleteTracks)
                {
                    // DeleteTracks is not a property-update action, so FinishIPodTracksUpdate
                    // removes the rows from every affected playlist view.
                    this.FinishIPodTracksUpdate();
                    IxlaNex.Controls.ExListView lv = GetSelectedTrackListView();
                    lv.Finish();
                    this.UpdateToolTips();
                    UpdateIPodUI(true);
                }
                else if (iPodHelper.pAction == IPodHelper.iPodAction.UpdateTracksProperties)
                {
                    // The views are refreshed only when tags or a new name were actually supplied.
                    if (this.iPodHelper.pTrackProperties.ID3Tags != null || !String.IsNullOrEmpty(this.iPodHelper.pTrackProperties.NewItemName))
                    {
                        this.FinishIPodTracksUpdate();
                        var lv = GetSelectedTrackListView();
                        lv.Finish();
                    }
                }
                else if (iPodHelper.pAction == IPodHelper.iPodAction.UpdatePlaylistProperties)
                {

                    // A new playlist name updates the row the same way RenameIPodPlaylist does:
                    // the tooltip, Name, Text and the master's top-item pin.
                    if (!String.IsNullOrEmpty(this.iPodHelper.pTrackProperties.NewItemName))
                    {
                        this.EditedIPodPlaylist.ToolTipText = this.EditedIPodPlaylist.ToolTipText.Replace(this.EditedIPodPlaylist.Name, this.iPodHelper.pTrackProperties.NewItemName);
                        this.EditedIPodPlaylist.Name = this.iPodHelper.pTrackProperties.NewItemName;
                        this.EditedIPodPlaylist.Text = this.iPodHelper.pTrackProperties.NewItemName;
                        if (IPodHelper.Playlists[this.EditedIPodPlaylist.Name].Master)
                            this.lvPlaylist.pListViewItemSorter.pTopItem = this.EditedIPodPlaylist.Name;
                    }

                    if (this.iPodHelper.pTrackProperties.ID3Tags != null)
                    {
                        this.FinishIPodTracksUpdate();
                        var lv = GetSelectedTrackListView();
                        lv.Finish();
                    }
                }


            }
            catch (Exception x)
            {
                Logger.LogException("a68ef0c2-cf57-4c7f-802c-884aa29b7823", x);
            }
            finally
            {
                try
                {
                    // Access taken for the background operation is released once, and the flag is
                    // cleared so a later completion does not release it again.
                    if (this.iPodHelper.pAccessObtained)
                    {
                        IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.IPodUI);
                        this.iPodHelper.pAccessObtained = false;
                    }
                    // The nested try keeps a failure in this cleanup from escaping the event
                    // handler.
                    this.RestoreLVIText();
                    EnableIPodUI(true);
                    if (this.mainTab.SelectedTab == this.tabIPod)
                        this.Refresh();
                }
                catch (Exception x)
                {
                    Logger.LogException("fd1e7b51-68b3-4152-9690-7bef83893d71", x);
                }
            }
        }

        /// <summary>
        /// Any click makes this list the edit target and refreshes the iPod UI. A right click also
        /// builds a new context menu. Every item goes to contextMnuItem_Click and differs only by
        /// Text and image.
        /// </summary>
        private void LV_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                ExListView lv = (ExListView)sender;
                this.ControlSelectedForEdit = lv;
                this.UpdateIPodUI(false);
                if (e == null || e.Button != MouseButtons.Right) return;

                // The image list is rebuilt on each right click. The SetImageIndex values below
                // are positions in this add order, so 0 is Play, 4 is Delete and 8 is
                // FindDuplicates.
                this.imageList.Images.Clear();
                this.imageList.Images.Add(Properties.Resources.Play);
                this.imageList.Images.Add(Properties.Resources.ServerBlack);
                this.imageList.Images.Add(Properties.Resources.Burn);
                this.imageList.Images.Add(Properties.Resources.Remove);
                this.imageList.Images.Add(Properties.Resources.Delete);
                this.imageList.Images.Add(Properties.Resources.Customize);
                this.imageList.Images.Add(Properties.Resources.Edit);
                this.imageList.Images.Add(Properties.Resources.EditTags);
                this.imageList.Images.Add(Properties.Resources.FindDuplicates);

                var contextMenu = new ContextMenu();
                contextMenu.Popup += new EventHandler(this.mnuContextMenu_Popup);
                var mnuItem = new MenuItem();
                // Play is offered only when exactly one track is selected.
                if (lv.SelectedItems.Count == 1)
                {
                    MenuExtender32x32.SetExtEnable(mnuItem, true);
                    MenuExtender32x32.SetImageIndex(mnuItem, 0);
                    mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextPlayLabel);
                    mnuItem.Click += new EventHandler(this.contextMnuItem_Click);
                    contextMenu.MenuItems.Add(mnuItem);
                    mnuItem = new MenuItem();
                }

                MenuExtender32x32.SetExtEnable(mnuItem, true);
                MenuExtender32x32.SetImageIndex(mnuItem, 1);
                mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextSendTransferQueueLabel);
                mnuItem.Click += new EventHandler(this.contextMnuItem_Click);
                contextMenu.MenuItems.Add(mnuItem);
                mnuItem = new MenuItem();
                MenuExtender32x32.SetExtEnable(mnuItem, true);
                MenuExtender32x32.SetImageIndex(mnuItem, 2);
                // One selected row gives "1 track" and three give "3 tracks". The size is summed
                // from the raw-value size column and then formatted by Helper.GetFileSizeString.
                String itemsText = lv.SelectedItems.Count + " track";
                if (lv.SelectedItems.Count > 1) itemsText += "s";
                Double totalKbytes = 0;
                foreach (ListViewItem lvi in lv.SelectedItems)
                    totalKbytes += Convert.ToDouble(lvi.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerSizeColumnRealValue)].Text);
                mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextSendToBurnerLabel) + " " + itemsText + " (" + Helper.GetFileSizeString(totalKbytes) + ")";
                contextMenu.MenuItems.Add(mnuItem);
                mnuItem.Click += new EventHandler(this.contextMnuItem_Click);
                mnuItem = new MenuItem();

                MenuExtender32x32.SetExtEnable(mnuItem, true);
                MenuExtender32x32.SetImageIndex(mnuItem, 6);
                mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerEditMenu);
                {
                    MenuItem mnuItemSub = new MenuItem();
                    MenuExtender32x32.SetExtEnable(mnuItemSub, true);
                    MenuExtender32x32.SetImageIndex(mnuItemSub, 7);
                    mnuItemSub.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextEditTags);
                    mnuItemSub.Click += new EventHandler(this.contextMnuItem_Click);
                    mnuItem.MenuItems.Add(mnuItemSub);

                    mnuItemSub = new MenuItem();
                    // Remove-from-playlist is added only when the selected playlist's row has
                    // empty text in the master-playlist column. Otherwise the Edit submenu holds
                    // just tags and delete.
                    if (this.lvPlaylist.SelectedItems.Count > 0 && this.lvPlaylist.SelectedItems[0].SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerMasterPlaylistColumn)].Text == String.Empty)
                    {
                        MenuExtender32x32.SetExtEnable(mnuItemSub, true);
                        MenuExtender32x32.SetImageIndex(mnuItemSub, 3);
                        mnuItemSub.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerRemoveFromPlaylistContextMenuItemLabel);
                        mnuItemSub.Click += new EventHandler(this.contextMnuItem_Click);
                        mnuItem.MenuItems.Add(mnuItemSub);

                        mnuItemSub = new MenuItem();
                    }
                    MenuExtender32x32.SetExtEnable(mnuItemSub, true);
                    MenuExtender32x32.SetImageIndex(mnuItemSub, 4);
                    mnuItemSub.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextDeleteLabel);
                    mnuItem.MenuItems.Add(mnuItemSub);
                    mnuItemSub.Click += new EventHandler(this.contextMnuItem_Click);

                    contextMenu.MenuItems.Add(mnuItem);
                }

                // Find Duplicates is hidden while the list is already showing a duplicates filter.
                if (lv.pFilterState != ExListView.FilterState.Duplicates) //Hide on dup search
                {
                    mnuItem = new MenuItem();
                    MenuExtender32x32.SetExtEnable(mnuItem, true);
                    MenuExtender32x32.SetImageIndex(mnuItem, 8);
                    mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerFindDuplicatesMenu);
                    mnuItem.Click += new EventHandler(this.contextMnuItem_Click);
                    contextMenu.MenuItems.Add(mnuItem);
                }

                if (this.pEnableCustomizationForLists)
                {
                    mnuItem = new MenuItem();
                    MenuExtender32x32.SetExtEnable(mnuItem, true);
                    MenuExtender32x32.SetImageIndex(mnuItem, 5);
                    mnuItem.Text = AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextCustomize);
                    mnuItem.Click += new EventHandler(this.contextMnuItem_Click);
                    contextMenu.MenuItems.Add(mnuItem);
                }
                contextMenu.Show((Control)sender, e.Location);
            }
            catch (Exception x)
            {
                Logger.LogException("39427914-75c7-43f9-9db6-2336ddf75c5d", x);
            }
        }

        /// <summary>
        /// Switches the shown track view to the selected playlist. Nothing happens with no
        /// selection or while iPodHelper is busy. Every control in Panel2 is hidden, and the
        /// visible list view saves its column customization first.
        /// </summary>
        private void lvPlaylist_SelectedIndexChanged(object sender, EventArgs e)
        {
            var loadingLabel = new ExLabel();
            try
            {
                if (this.lvPlaylist.SelectedItems.Count <= 0 || iPodHelper.IsBusy) return;
                this.HideFindIPodTracksControl();
                this.ControlSelectedForEdit = this.lvPlaylist;
                String key = this.lvPlaylist.SelectedItems[0].Name;
                if (!IPodHelper.Playlists.ContainsKey(key)) return;
                foreach (Control c in this.scIPod.Panel2.Controls)
                {
                    if (c.Visible && c is ExListView)
                        ((ExListView)c).SaveColumnCustomization();
                    c.Hide();
                }

                Boolean initialized = IPodHelper.Playlists[key].Initialized;
                if (!initialized)
                {
                    // A Size of 0 by 0 means no minimum or maximum limit in WinForms, so the label
                    // can size to its text.
                    loadingLabel.MinimumSize = new System.Drawing.Size(0, 0);
                    loadingLabel.MaximumSize = new System.Drawing.Size(0, 0);
                    loadingLabel.Text = "Loading tracks...";
                    loadingLabel.Font = new Font(loadingLabel.Font.FontFamily, 10);
                    this.scIPod.Panel2.Controls.Add(loadingLabel);
                    // Centers the label horizontally. A 600-pixel panel and a 120-pixel label give
                    // x = 300 - 60 = 240. The top edge sits at half the panel height.
                    loadingLabel.Location = new Point((this.scIPod.Panel2.Width / 2) - (loadingLabel.Width / 2), this.scIPod.Panel2.Height / 2);
                    // The refresh paints the loading label before Show runs for a view that has
                    // never been shown.
                    this.scIPod.Panel2.Refresh();
                }
                IPodHelper.Playlists[key].LV.LoadColumnsCustomization();
                IPodHelper.Playlists[key].LV.Show();
                if (!initialized)
                    this.scIPod.Panel2.Controls.Remove(loadingLabel);
                this.ResizeIPod();
                // Initialized is set through a copy that is written back, so the loading label
                // appears only the first time a playlist is shown.
                IPodHelper.TrackListView tlvStruct = IPodHelper.Playlists[key];
                tlvStruct.Initialized = true;
                IPodHelper.Playlists[key] = tlvStruct;
                this.scIPod.Panel2.Refresh();
                this.UpdateIPodUI(true);
            }
            catch (Exception x)
            {
                Logger.LogException("61ad5284-0d33-4c8b-80d2-904a568b4c9f", x);
                // If showing the view fails, the loading label is removed here so it does not stay
                // in the panel.
                if (this.scIPod.Panel2.Controls.Contains(loadingLabel))
                    this.scIPod.Panel2.Controls.Remove(loadingLabel);
            }
        }
    }
}
