/*
 * Handles the iPod tab's context menu by matching the clicked menu item's text, ignoring case,
 * against localized labels. Finding duplicates and playing run straight away. Every other command
 * first takes iPod UI access through IPodHelper. Sending to the burner or the transfer queue is
 * done in place. Device changes are handed to the iPodHelper background worker as an action plus
 * an argument string. The finally block releases UI access only while iPodHelper.pAccessObtained
 * is still false, so a command that started the worker leaves access held. Helpers find the
 * selected playlist's track view, load the tallest artwork of one selected track, and rename a
 * track in the Windows Media Player temp copy and its current playlist.
 */
namespace MusicManager
{
    using System;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Resources;
    using Microsoft.Win32;
    using System.Management;

    using WMPLib;
    using IxlaNex.Controls;
	using global::MusicManager.Forms;
    using global::MusicManager.Classes;
    using global::MusicManager.Controls;
    using global::MusicManager.BackgroundWorkers;
	using SharePodLib.Parsers.Artwork;
	using global::MusicManager.Extensions.Sharepod;
	using SharePodLib.Parsers.iTunesDB;

    internal partial class MusicManager : ExForm
    {
        #region Miscellaneous_Private_Methods
		    /// <summary>
		    /// Chooses the command from mi.Text, and chooses playlist-level or track-level work
		    /// from whether ControlSelectedForEdit is lvPlaylist. Early returns before access is
		    /// taken release nothing. Returns after access is taken still pass through the finally
		    /// block.
		    /// </summary>
		    private void ProcessIPodTabEvent(object sender)
		    {
            // Set only when this call took UI access, so that finally never releases access this
            // call did not obtain.
            bool bUIAccessObtained = false;
			      try
			      {
                MenuItem mi = sender as MenuItem;
                if (this.lvPlaylist.SelectedItems.Count == 0)
                    return;
                // The first selected playlist row is remembered in EditedIPodPlaylist; later
                // branches use its Name as the playlist key and overwrite its Text with a status
                // label while the worker runs.
                EditedIPodPlaylist = this.lvPlaylist.SelectedItems[0];
                // Later branches index IPodHelper.Playlists by EditedIPodPlaylist.Name without
                // further checks, so a name missing from the dictionary must stop the call here.
                if (this.iPodMonitor.pCompatible == false ||
                    this.lvPlaylist.SelectedItems.Count == 0 || IPodHelper.Playlists.ContainsKey(EditedIPodPlaylist.Name) == false)
                        return;
				// Finding duplicates applies only to a track view, not the playlist list, and is
				// handled before any iPod access is requested; the button text changes only when
				// FindDuplicates returns true.
				if (ControlSelectedForEdit != lvPlaylist && mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerFindDuplicatesMenu).ToLower())
				{
					ExListView lv = this.GetSelectedTrackListView();
					if (lv.FindDuplicates(AuthorizationHelper.GetMessage(123, lv.Name)) == true)
					{
						this.btnFindIPodTracks.Text = AuthorizationHelper.GetLabel(74);
					}
					return;
				}
				else if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextPlayLabel).ToLower())
				{
					// Play reuses the double-click handlers. A track view is played only when its
					// control name equals the selected playlist's name, ignoring case, so a view
					// belonging to another playlist is ignored.
					if (ControlSelectedForEdit == lvPlaylist)
						lvPlaylist_DoubleClick(lvPlaylist, new EventArgs());
					else
					{
						if (ControlSelectedForEdit.Name.ToLower() == this.EditedIPodPlaylist.Name.ToLower())
							LV_DoubleClick(ControlSelectedForEdit, new EventArgs());
					}
					return;
				}
                else if (IPodHelper.ObtainIPodAccessWithBlockingMessage(IPodHelper.AccessType.IPodUI))
                    bUIAccessObtained = true;
				else
					return;
				// Every command reaching this point holds UI access. If
				// ObtainIPodAccessWithBlockingMessage returned false, the call has already ended
				// with nothing to release.
				if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextSendTransferQueueLabel).ToLower() || mi.Text.ToLower().Contains(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextSendToBurnerLabel).ToLower()))
				{
					// Exactly one of the two collections gets filled: the whole track list when
					// the playlist list has focus, otherwise only the selected rows. This lets the
					// emptiness check below cover both cases.
					ListView.ListViewItemCollection lvItems = null;
					ListView.SelectedListViewItemCollection selectedListViewItems = null;
					ExListView lv = GetSelectedTrackListView();
					if (ControlSelectedForEdit == lvPlaylist)
					{
                        lvItems = lv.Items;
						UpdateIPodUI(true);
					}
					else
					{
                        selectedListViewItems = lv.SelectedItems;
						UpdateIPodUI(false);
					}
					if ((lvItems == null || lvItems.Count == 0) && (selectedListViewItems == null || selectedListViewItems.Count == 0))
						return;
					if (mi.Text.ToLower().Contains(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextSendToBurnerLabel).ToLower()))
					{
						// A second burn cannot be queued while BurnCtr reports one in progress.
						if (BurnCtr.pBurnInProgress == true)
						{
							CustomMessageBox.Show(AuthorizationHelper.GetLabel(159), AuthorizationHelper.GetLabel(160), MessageBoxButtons.OK, MessageBoxIcon.Warning);
							return;
						}
						// Selected rows take priority over the full list; each row is converted
						// with ConstructIPodBurnLVI.
						List<BurnCtrl.BurnLVI> burnLVIS = new List<BurnCtrl.BurnLVI>();
						if (selectedListViewItems != null && selectedListViewItems.Count > 0)
						{
							foreach (ListViewItem lvi in selectedListViewItems)
							{
                                burnLVIS.Add(ConstructIPodBurnLVI(lvi));
							}
						}
						else
						{
							foreach (ListViewItem lvi in lvItems)
							{
                                burnLVIS.Add(ConstructIPodBurnLVI(lvi));
							}
						}
						// If AddFiles rejects the list, the burn tab is not shown.
						// AddFilesComplete is called only after the tab is displayed.
						if (this.BurnCtr.AddFiles(burnLVIS, true) == false)
							return;
						DisplayBurnTab(true);
						this.BurnCtr.AddFilesComplete();
					}
					else
					{
						try
						{
							// CopyTracksForm receives both collections, one of them null. The
							// dialog is shown only when the constructor did not set Cancelled.
							// Because no worker is started here, finally releases the UI access.
							CopyTracksForm ctFrm = new CopyTracksForm(this, lvItems, selectedListViewItems);
							if (ctFrm.Cancelled == false)
							{
								ctFrm.ShowDialog();
                                this.Refresh();
							}
						}
						catch (Exception err)
						{
							Visible = true;
							Logger.LogException("52c563b0-813a-491c-9fa6-d781e2a3ada2", err);
						}
					}
				}
				else
				{
					// Playlist-level commands act on EditedIPodPlaylist as a whole.
					if (ControlSelectedForEdit == lvPlaylist)
					{
                        if (IPodWritable(true) == false)
                            return;
						// Remove, edit tags and delete are refused for a playlist marked ReadOnly;
						// the other playlist commands are not checked against this flag.
						if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerRemoveFromPlaylistContextMenuItemLabel).ToLower() || mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextEditTags).ToLower() || mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextDeleteLabel).ToLower())
						{
							if (IPodHelper.Playlists[EditedIPodPlaylist.Name].ReadOnly == true)
							{
								CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerIPodPlaylistReadOnlyText), AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerReadOnlyDialogTitle), MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}
						}
						// Opens AddTracksForm for this playlist; cancelling the file prompt ends
						// the call before the dialog appears. UpdateIPodUI(true) runs after the
						// dialog closes or after a logged exception.
						if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(202).ToLower())
						{
							if (IPodWritable(true) == false)
								return;
							try
							{
								AddTracksForm atFrm = new AddTracksForm(EditedIPodPlaylist.Name, this);
								if (atFrm.PromptForFiles() == DialogResult.Cancel)
									return;
								atFrm.ShowDialog();
                                this.Refresh();
							}
							catch (Exception err)
							{
								Visible = true;
								Logger.LogException("b7ddec53-a600-4f5f-8247-5f045791886a", err);
							}
							UpdateIPodUI(true);						
						}
						else if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerRemoveFromPlaylistContextMenuItemLabel).ToLower())
						{
							// The name is captured before the row's Text becomes a status label,
							// and the worker receives the name rather than the row. Sequence:
							// close the player's copy of the playlist, mark the row, prepare the
							// list for deletion, set the action, start the worker, then mark
							// access as handed over and disable the UI.
							string sPlaylistName = EditedIPodPlaylist.Name;
							if (CustomMessageBox.Show(AuthorizationHelper.GetMessage(201, sPlaylistName), AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
							{
                                this.PlayerCtr.CloseWMP(ExtIPod.GetPlaylistByName(IPodHelper.iPod, sPlaylistName));
								EditedIPodPlaylist.Text = AuthorizationHelper.GetLabel(203);
								lvPlaylist.PrepareDelete();
								iPodHelper.pAction = IPodHelper.iPodAction.RemovePlaylist;
								iPodHelper.RunWorkerAsync(sPlaylistName);
                                iPodHelper.pAccessObtained = true;
								EnableIPodUI(false);
							}
						}
						else if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextDeleteLabel).ToLower())
						{
                            // Before asking for confirmation, and only when the burn tab is
                            // present, each track of the device playlist is checked with
                            // FileInUseByBurner using its Id as an Int32; the first track in use
                            // stops the delete.
                            Playlist playlistAtiPod = ExtIPod.GetPlaylistByName(IPodHelper.iPod, EditedIPodPlaylist.Name);
                            if (this.mainTab.Contains(this.tabBurn) == true && playlistAtiPod != null)
                            {
                                foreach (Track iPodTrack in playlistAtiPod.Tracks)
                                {
                                    // Prevent Removal of a File that is In Use
                                    if (FileInUseByBurner(Convert.ToInt32(iPodTrack.Id)) == true)
                                    {
                                        CustomMessageBox.Show(AuthorizationHelper.GetMessage(424, iPodTrack.GetTrackNameWithExtension()), AuthorizationHelper.GetLabel(421), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                        return;
                                    }
                                }
                            }
							if (CustomMessageBox.Show(AuthorizationHelper.GetMessage(205, EditedIPodPlaylist.Name, EditedIPodPlaylist.Name), AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
							{
								EditedIPodPlaylist.Text = AuthorizationHelper.GetLabel(206);
								lvPlaylist.PrepareDelete();
                                // Unlike the remove branch, the player is closed by playback mode
                                // here rather than by playlist.
                                this.PlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.IPod);
								iPodHelper.pAction = IPodHelper.iPodAction.DeletePlaylist;
								iPodHelper.RunWorkerAsync(EditedIPodPlaylist.Name);
                                iPodHelper.pAccessObtained = true;
								EnableIPodUI(false);
							}
						}
						else if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(169).ToLower())
						{
							// After OK, the name that is checked and sent to the worker is this
							// form's NewName member, not a value read from pFrm. A name that is
							// already a key in IPodHelper.Playlists is rejected before the worker
							// starts.
							PromptForm pFrm = new PromptForm(this, AuthorizationHelper.GetLabel(169), AuthorizationHelper.GetLabel(170), string.Empty, global::MusicManager.Properties.Resources.CreatePlaylist);
							if (pFrm.ShowDialog() == DialogResult.OK)
							{
								if (IPodHelper.Playlists.ContainsKey(NewName) == true)
								{
									CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerPlaylistAlreadyExistsText), AuthorizationHelper.GetLabel(69), MessageBoxButtons.OK, MessageBoxIcon.Warning);
									return;
								}
								EditedIPodPlaylist.Text = AuthorizationHelper.GetLabel(207);
								iPodHelper.pAction = IPodHelper.iPodAction.CreatePlaylist;
								iPodHelper.RunWorkerAsync(this.NewName);
                                iPodHelper.pAccessObtained = true;
								EnableIPodUI(false);
							}
						}
                        else if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextEditTags).ToLower())
                        {
                            
                            // The form receives the number of rows in the playlist's own list view
                            // together with the playlist name.
                            IPodTrackPropertiesForm ipodtPropertiesForm = new IPodTrackPropertiesForm(this, IPodHelper.Playlists[EditedIPodPlaylist.Name].LV.Items.Count, EditedIPodPlaylist.Name, true);

                            #region TAG_LOAD
                            // Fields are prefilled only when the playlist holds exactly one track.
                            // Subitems are looked up by localized column names. A year such as
                            // "1999" becomes 1999 through Convert.ToInt16, and non-numeric text
                            // throws into the outer catch. FindLargestArtworkImage returns an
                            // image only if that one row is also selected.
                            if (IPodHelper.Playlists[EditedIPodPlaylist.Name].LV.Items.Count == 1)
                            {
                                ipodtPropertiesForm.pArtworkImage = FindLargestArtworkImage(IPodHelper.Playlists[EditedIPodPlaylist.Name].LV);
                                ListViewItem mediaLVI = IPodHelper.Playlists[EditedIPodPlaylist.Name].LV.Items[0];
                                ID3Base.ID3Tags id3Tags = new ID3Base.ID3Tags ( );
                                id3Tags.Artist = mediaLVI.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerArtistColumn)].Text;
                                id3Tags.Album = mediaLVI.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerAlbumColumn)].Text;
                                id3Tags.Genre = mediaLVI.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerGenreColumn)].Text;
                                string yearStr = mediaLVI.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerYearColumn)].Text;
                                if ( !String.IsNullOrEmpty(yearStr) )
                                    id3Tags.Year = Convert.ToInt16(yearStr);
                                ipodtPropertiesForm.pTags = id3Tags;
                            }
                            #endregion TAG_LOAD

                            #region FORM_SUBMITTED
                            // Cancelling, or submitting with no name change, no artwork change and
                            // null tags, ends without starting the worker, so finally releases
                            // access.
                            if (ipodtPropertiesForm.ShowDialog() != DialogResult.OK)
                                return;
                            if (ipodtPropertiesForm.pItemNameChanged == false &&
                                ipodtPropertiesForm.pArtworkImageChanged == false &&
                                ipodtPropertiesForm.pTags == null)
                                return;
                            #endregion

                            // The edited values are bundled into pTrackProperties before
                            // RunWorkerAsync, so they are in place when the worker starts with the
                            // playlist name.
                            IPodHelper.IPodTrackProperties iPodTrackProperties = new IPodHelper.IPodTrackProperties();
                            iPodTrackProperties.ChangeItemName = ipodtPropertiesForm.pItemNameChanged;
                            iPodTrackProperties.ChangeArtworkImage = ipodtPropertiesForm.pArtworkImageChanged;
                            iPodTrackProperties.ArtworkImage = ipodtPropertiesForm.pArtworkImage;
                            iPodTrackProperties.ID3Tags = ipodtPropertiesForm.pTags;
                            iPodTrackProperties.NewItemName = ipodtPropertiesForm.pNewItemName;
                            iPodHelper.pTrackProperties = iPodTrackProperties;
                            iPodHelper.pAction = IPodHelper.iPodAction.UpdatePlaylistProperties;
                            iPodHelper.RunWorkerAsync(EditedIPodPlaylist.Name);
                            iPodHelper.pAccessObtained = true;
                            EditedIPodPlaylist.Text = AuthorizationHelper.GetLabel(297);
                            EnableIPodUI(false);
                        }
					}
					else
					{
						// Track-level commands act on the selected rows of the selected playlist's
						// track view, and stop when that view is missing or has no selection.
						ExListView lv = GetSelectedTrackListView();
						if (lv == null || lv.SelectedItems.Count == 0)
							return;
						if (IPodWritable(true) == false)
							return;
						if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerRemoveFromPlaylistContextMenuItemLabel).ToLower())
						{
							string message = string.Empty;
							// With one row the message names that file, using Path.GetFileName on
							// the subitem keyed by label 187; with more rows it shows the count,
							// so 3 selected rows pass "3".
							int tracksCount = lv.SelectedItems.Count;
							if (tracksCount == 1)
							{
								message = AuthorizationHelper.GetMessage(208, System.IO.Path.GetFileName(lv.SelectedItems[0].SubItems[AuthorizationHelper.GetLabel(187)].Text), EditedIPodPlaylist.Text);
							}
							else
							{
								message = AuthorizationHelper.GetMessage(209, tracksCount.ToString(), EditedIPodPlaylist.Text);
							}
							if (CustomMessageBox.Show(message, AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
							{
                                this.PlayerCtr.CloseWMP(ExtIPod.GetPlaylistByName(IPodHelper.iPod, lv.Name));
								EditedIPodPlaylist.Text = AuthorizationHelper.GetLabel(203);
								lv.PrepareDelete();
								// The worker argument is the playlist name, the separator "@#%#@",
								// then each row Name followed by a comma. For playlist "Road" with
								// rows named 12 and 40 this gives "Road@#%#@12,40,".
								string selectedTracks = EditedIPodPlaylist.Name + "@#%#@";
								foreach (ListViewItem lvi in lv.SelectedItems)
								{
									selectedTracks += lvi.Name + ",";
								}
								iPodHelper.pAction = IPodHelper.iPodAction.RemoveTracks;
								iPodHelper.RunWorkerAsync(selectedTracks);
                                iPodHelper.pAccessObtained = true;
								EnableIPodUI(false);
							}											
						}
						else if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextEditTags).ToLower())
						{
							string trackLabel = string.Empty;
							// The first selected row is always read. trackLabel is filled only for
							// a single selection and stays empty otherwise.
							ListViewItem mediaLVI = lv.SelectedItems[0];
							if (lv.SelectedItems.Count == 1)
								trackLabel = mediaLVI.SubItems[AuthorizationHelper.GetLabel(187)].Text;
							IPodTrackPropertiesForm ipodtPropertiesForm = new IPodTrackPropertiesForm(this, lv.SelectedItems.Count, trackLabel, false);
							
							#region TAG_LOAD
							// Tags are prefilled from the columns only for one track; with several
							// rows pTags starts as null.
							if (lv.SelectedItems.Count == 1)
							{
								ID3Base.ID3Tags id3Tags = new ID3Base.ID3Tags ( );
								id3Tags.Artist = mediaLVI.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerArtistColumn)].Text;
								id3Tags.Album = mediaLVI.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerAlbumColumn)].Text;
								id3Tags.Genre = mediaLVI.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerGenreColumn)].Text;
								string yearStr = mediaLVI.SubItems[AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerYearColumn)].Text;
								if ( !String.IsNullOrEmpty(yearStr) )
                                    id3Tags.Year = Convert.ToInt16(yearStr);
								ipodtPropertiesForm.pTags = id3Tags;
							}
							else
								ipodtPropertiesForm.pTags = null;
							// Artwork comes back only when exactly one row is selected, otherwise
							// null.
							ipodtPropertiesForm.pArtworkImage = FindLargestArtworkImage(lv);
							#endregion TAG_LOAD

							#region FORM_SUBMITTED
                            if (ipodtPropertiesForm.ShowDialog() != DialogResult.OK)
                                return;
							if (ipodtPropertiesForm.pItemNameChanged == false &&
                                ipodtPropertiesForm.pArtworkImageChanged == false &&
                                ipodtPropertiesForm.pTags == null)
								return;
							// A rename is refused while the burner uses the first row's track.
							// Otherwise the player's copy is closed and the WMP temp copy and
							// playlist are updated. PrepareRename then receives the row text with
							// trackLabel replaced, so "Song A" renamed to "Song B" becomes "Song
							// B".
							if (ipodtPropertiesForm.pItemNameChanged == true)
							{
                                // Prevent Removal of a File that is In Use (Player)
								if (FileInUseByBurner(Convert.ToInt32(mediaLVI.Name)) == true)
								{
									CustomMessageBox.Show(AuthorizationHelper.GetLabel(425), AuthorizationHelper.GetLabel(421), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									return;
								}
                                this.PlayerCtr.CloseWMP(IPodHelper.iPod.Tracks.FindById(Convert.ToInt32(mediaLVI.Name)));
								UpdateWMPPlaylistTrackName(lv.Name, mediaLVI, ipodtPropertiesForm.pNewItemName);
								lv.PrepareRename(mediaLVI.Text.Replace(trackLabel, ipodtPropertiesForm.pNewItemName));
							}
							else if (ipodtPropertiesForm.pTags != null)
							{
								// A tag change without a rename prepares the list with
								// PrepareDelete instead of PrepareRename.
								lv.PrepareDelete();
							}
							#endregion FORM_SUBMITTED

							// Here the argument is only the row names with trailing commas, with
							// no playlist prefix, for example "12,40,".
							string selectedTracks = string.Empty;
							foreach (ListViewItem lvi in lv.SelectedItems)
							{
								selectedTracks += lvi.Name + ",";
							}
                            IPodHelper.IPodTrackProperties iPodTrackProperties = new IPodHelper.IPodTrackProperties();
							iPodTrackProperties.ChangeItemName = ipodtPropertiesForm.pItemNameChanged;
							iPodTrackProperties.ChangeArtworkImage = ipodtPropertiesForm.pArtworkImageChanged;
							iPodTrackProperties.ArtworkImage = ipodtPropertiesForm.pArtworkImage;
							iPodTrackProperties.ID3Tags = ipodtPropertiesForm.pTags;
							iPodTrackProperties.NewItemName = ipodtPropertiesForm.pNewItemName;
							iPodHelper.pTrackProperties = iPodTrackProperties;
							iPodHelper.pAction = IPodHelper.iPodAction.UpdateTracksProperties;
							iPodHelper.RunWorkerAsync(selectedTracks);
                            iPodHelper.pAccessObtained = true;
							EditedIPodPlaylist.Text = AuthorizationHelper.GetLabel(297);
							EnableIPodUI(false);
						}
						else if (mi.Text.ToLower() == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerContextDeleteLabel).ToLower())
						{
                            // Prevent Removal of a File that is In Use (Player)
                            foreach (ListViewItem mediaLVI in lv.SelectedItems)
                            {
                                // Every selected row is checked before confirmation; the first one
                                // in use by the burner ends the delete with a message naming that
                                // row.
                                if (FileInUseByBurner(Convert.ToInt32(mediaLVI.Name)) == true)
                                {
                                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(424, mediaLVI.Text), AuthorizationHelper.GetLabel(421), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    return;
                                }
                            }
                            string message = string.Empty;
							int tracksCount = lv.SelectedItems.Count;
							if (tracksCount == 1)
							{
								// One row names its file; several rows pass the count to the
								// message.
								message = AuthorizationHelper.GetMessage(171, System.IO.Path.GetFileName(lv.SelectedItems[0].SubItems[AuthorizationHelper.GetLabel(187)].Text));
							}
							else
							{
								message = AuthorizationHelper.GetMessage(210, tracksCount.ToString());
							}
							if (CustomMessageBox.Show(message, AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
							{
                                this.PlayerCtr.CloseWMP(ExtIPod.GetPlaylistByName(IPodHelper.iPod, lv.Name));
								EditedIPodPlaylist.Text = AuthorizationHelper.GetLabel(206);
								lv.PrepareDelete();
								// The argument uses the same comma-terminated format as for tag
								// updates.
								string selectedTracks = string.Empty;
								foreach (ListViewItem lvi in lv.SelectedItems)
								{
									selectedTracks += lvi.Name + ",";
								}
								iPodHelper.pAction = IPodHelper.iPodAction.DeleteTracks;
								iPodHelper.RunWorkerAsync(selectedTracks);
                                iPodHelper.pAccessObtained = true;
								EnableIPodUI(false);
							}											
						}
					}
				}
			}
			catch (Exception err)
			{
				// Any exception is logged, the iPod UI is re-enabled and RestoreLVIText is called;
				// the finally block still decides whether access is released.
				Logger.LogException("394b9bb8-c9c3-4030-be3d-88b44de9beba", err);
				EnableIPodUI(true);
				RestoreLVIText();
			}
            finally
            {
                // pAccessObtained is set to true right after each RunWorkerAsync call. When it is
                // still false, no worker took the access, and access is released only if this call
                // obtained it.
                if (iPodHelper.pAccessObtained == false)
                {
                    if (bUIAccessObtained == true)
                        IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.IPodUI);
                }
            }
		}
		/// <summary>
		/// Only acts when a WMP helper exists and the monitor reports pIPhoneITouch. The old file
		/// name is the name subitem plus the extension of the path subitem, so "Song A" with
		/// "x.mp3" gives "Song A.mp3". TrackRenamed receives the old and new names and returns the
		/// new path. Errors are logged and swallowed.
		/// </summary>
		private void UpdateWMPPlaylistTrackName(string selectedPlaylistName, ListViewItem lvi, string newTrackName)
		{
			try
			{
				if (PlayerCtr.pIPodWMPHelper == null || this.iPodMonitor.pIPhoneITouch == false)
                    return;
                //Determine iPod - Playlist - Track and update its name
				Playlist playlistAtiPod = ExtIPod.GetPlaylistByName(IPodHelper.iPod, selectedPlaylistName);
				Track trackAtiPod = ExtIPod.GetTrackById(IPodHelper.iPod, playlistAtiPod, Convert.ToInt32(lvi.Name));
				string sTrackExt = System.IO.Path.GetExtension(lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text);
				string trackName = lvi.SubItems[AuthorizationHelper.GetLabel(187)].Text + sTrackExt;
                string sPathWMP = System.IO.Path.Combine (PlayerCtr.pIPodWMPHelper.pTempDirectory, trackName);
				string trackPath = PlayerCtr.pIPodWMPHelper.TrackRenamed(trackAtiPod, trackName, newTrackName + sTrackExt);
                // The temp copy is renamed in every mode, but the live WMP playlist is touched
                // only during iPod playback.
                if (PlayerCtr.pCurrentPlaybackMode != PlayerCtrl.PlaybackMode.IPod)
                    return;
                // The old temp path is looked up in the current playlist. Its item is removed and
                // new media for the renamed path is inserted at the same index, so playlist order
                // is kept.
                int? iPlaylistIdx = PlayerCtr.TrackIndexFromTrackPath (sPathWMP);
                if (iPlaylistIdx.HasValue == true)
                {
                    IWMPMedia wmpMedia = PlayerCtr.pWMP.currentPlaylist[iPlaylistIdx.Value];
                    PlayerCtr.pWMP.currentPlaylist.removeItem (wmpMedia);
                    wmpMedia = PlayerCtr.pWMP.newMedia(trackPath);
                    PlayerCtr.pWMP.currentPlaylist.insertItem(iPlaylistIdx.Value, wmpMedia);
                }
			}
            catch (Exception err)
            {
                Logger.LogException("4f6f3bcf-82bd-4923-8d5e-cea80a905754", err);
            }
		}
        /// <summary>
        /// Returns the first control in scIPod.Panel2 whose name matches the selected playlist
        /// row's name, ignoring case. It returns null when nothing is selected or nothing matches.
        /// A matching control that is not an ExListView throws on the cast, which is logged, and
        /// null is returned.
        /// </summary>
        private ExListView GetSelectedTrackListView()
		{
            try
            {
				if (this.lvPlaylist.SelectedItems.Count == 0)
					return null;
				string sPlaylistNameAtIpod = this.lvPlaylist.SelectedItems[0].Name.ToLower();
                foreach (Control ctrl in this.scIPod.Panel2.Controls)
                {
                    if (ctrl.Name.ToLower() == sPlaylistNameAtIpod)
                            return (ExListView)ctrl;
                }
            }
            catch (Exception err)
            {
                Logger.LogException("baab4e50-0833-4e8d-97d8-5f7f682c2ba6", err);
            }
            return null;
		}
		/// <summary>
		/// Works only for exactly one selected row, whose Name is the track id. Among that track's
		/// artwork formats the tallest wins, and ties keep the earlier one: heights 56, 140 and 320
		/// pick 320. Returns null when there is no artwork or on a logged error.
		/// </summary>
		private Image FindLargestArtworkImage(ExListView lv)
		{
			try
			{
				if (lv.SelectedItems.Count != 1)
					return null;
				ListViewItem lvi = lv.SelectedItems[0];
                Track iPodTrack = IPodHelper.iPod.Tracks.FindById(Convert.ToInt32(lvi.Name));
				IPodImageFormat largestIPodImageFormat = null;
				foreach (IPodImageFormat iPodImageFormat in iPodTrack.Artwork)
				{
					if (largestIPodImageFormat == null || iPodImageFormat.Height > largestIPodImageFormat.Height)
					{
						largestIPodImageFormat = iPodImageFormat;
					}
				}
				if (largestIPodImageFormat != null)
				{
					return largestIPodImageFormat.LoadFromFile();
				}
			}
			catch (Exception err)
            {
                Logger.LogException("fb2dff7b-ecb4-4a44-8151-e70e960656a4", err);
            }
			return null;
		}
        #endregion MISC
    }
}
