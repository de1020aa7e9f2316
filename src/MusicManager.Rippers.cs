/*
 * Drives the rip list in the main form from the stream rippers' progress and completion events,
 * and locks or unlocks iPod playlists while rips target them. Active rippers sit in DownloadList
 * keyed by playlist file id, and the same id keys the rows of listViewRip. The completion handlers
 * remove the ripper from DownloadList before they touch the row, because LockIPodPlaylist will not
 * unlock a playlist that any remaining iPod ripper still targets. When a finished iPod rip keeps
 * its track, the row's final values are saved into extra sub-items and the row shows a copying
 * state. IPodRipController_ProgressChanged later restores those values and unlocks the playlist.
 * UpdateRipperUI works out the state of the Cancel, Finish and Restart buttons from the status
 * text in each row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using IxlaNex;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Extensions.System.Collections;
using MusicManager.Extensions.Custom;
using MusicManager.Classes;
using MusicManager.Extensions;
using MusicManager.Forms;

namespace MusicManager
{
	internal partial class MusicManager : ExForm
	{
		/// <summary>
		/// Handles completion for Finished, Cancelled and any status that has no handler of its
		/// own; saveOneTrack makes an iPod rip copy its track even when pMoveToLib is false.
		/// </summary>
		private void RipperFinished(global::MusicManager.BackgroundWorkers.Ripper sr, global::MusicManager.BackgroundWorkers.Ripper.Status status, bool saveOneTrack)
		{
			try
			{
				// Must come before any LockIPodPlaylist call here, because that method returns
				// early while this ripper is still in DownloadList, and the playlist would then
				// stay locked.
				this.DownloadList.Remove(sr.pPlaylistFileId);

				// If the row is gone there is nothing to show, but the finally block still
				// releases the playlist lock.
				if (!this.listViewRip.Items.ContainsKey(sr.pPlaylistFileId))
				{
					return;
				}
				ListViewItem lvi = this.listViewRip.Items[sr.pPlaylistFileId];
				string itemNumber = Helper.GetItemNumber(lvi.Text);

				if (sr.pRipToIPod)
				{
					// A copy to the iPod follows, so the row's final values are backed up first
					// and the row then shows CopyingToIPod. The playlist stays locked until the
					// iPod controller reports back.
					if (sr.pMoveToLib || saveOneTrack)
					{
						this.BackupCopyToIPodStuff(lvi, status, itemNumber, sr);
						status = global::MusicManager.BackgroundWorkers.Ripper.Status.CopyingToIPod;
					}
				}

				this.UpdateLviRipInfo(lvi, itemNumber, sr, status);
			}
			catch(Exception ex)
			{
				// On failure the lock is released whatever the flags say, so the playlist is not
				// left read-only.
				if (sr.pRipToIPod)
				{
					this.LockIPodPlaylist(sr.pPlaylist, false);
				}
				Logger.LogException("6a0237ba-4afa-4471-a975-39fe47279379", ex);
			}
			finally
			{
				// Unlocks only when no iPod copy follows; in the copy case
				// IPodRipController_ProgressChanged unlocks instead.
				if (sr.pRipToIPod && !sr.pMoveToLib && !saveOneTrack)
				{
					this.LockIPodPlaylist(sr.pPlaylist, false);
				}
			}
		}
		/// <summary>
		/// Writes size, status and tooltip. CopyingToIPod gets the label 278 text in a regular
		/// font, and every other status shows the current title in italics.
		/// </summary>
		private void UpdateLviRipInfo(ListViewItem lvi, string itemNumber, global::MusicManager.BackgroundWorkers.Ripper sr, global::MusicManager.BackgroundWorkers.Ripper.Status status)
		{
			try
			{
				lvi.SubItems[AuthorizationHelper.GetLabel(272)].Text = global::MusicManager.Classes.Helper.GetFileSizeString(sr.pProgress.DownloadedSize);
				lvi.SubItems[AuthorizationHelper.GetLabel(270)].Text = status.ToString();
				lvi.ToolTipText = AuthorizationHelper.GetMessage(279, sr.pProgress.CurrentTitle, sr.pStationName, sr.pBitRate, sr.pGenre, status.ToString(), this.GetRipToDestinationText(sr));

				if (status == global::MusicManager.BackgroundWorkers.Ripper.Status.CopyingToIPod)
				{
					lvi.Text = itemNumber + AuthorizationHelper.GetLabel(278);
					lvi.Font = new Font(this.listViewRip.Font, FontStyle.Regular);
				}
				else
				{
					lvi.Text = itemNumber + AuthorizationHelper.GetLabel(498) + sr.pProgress.CurrentTitle;
					lvi.Font = new Font(this.listViewRip.Font, FontStyle.Italic);
				}
			}
			catch(Exception ex)
			{
				Logger.LogException("7ae3e7e7-6ce2-4e50-bc13-c241fee2e6c6", ex);
			}
		}
		/// <summary>
		/// Saves the row's title, size, status and tooltip into the sub-items named by labels 271,
		/// 273, 274 and 275, so IPodRipController_ProgressChanged can put them back once the copy
		/// ends. RipperFinished calls this before UpdateLviRipInfo, so the saved tooltip and status
		/// still hold the ripper's own final state, not CopyingToIPod.
		/// </summary>
		private void BackupCopyToIPodStuff(ListViewItem lvi, global::MusicManager.BackgroundWorkers.Ripper.Status status, string itemNumber, global::MusicManager.BackgroundWorkers.Ripper sr)
		{
			try
			{
				// If the first backup sub-item exists, all four are treated as present and
				// overwritten in place rather than added a second time.
				if (lvi.SubItems.ContainsKey(AuthorizationHelper.GetLabel(271)))
				{
					lvi.SubItems[AuthorizationHelper.GetLabel(271)].Text = itemNumber + AuthorizationHelper.GetLabel(498) + sr.pProgress.CurrentTitle;
					lvi.SubItems[AuthorizationHelper.GetLabel(273)].Text = global::MusicManager.Classes.Helper.GetFileSizeString(sr.pProgress.DownloadedSize);
					lvi.SubItems[AuthorizationHelper.GetLabel(274)].Text = status.ToString();
					lvi.SubItems[AuthorizationHelper.GetLabel(275)].Text = lvi.ToolTipText;
				}
				else
				{
					ListViewItem.ListViewSubItem lviSub = new ListViewItem.ListViewSubItem();
					lviSub.Name = AuthorizationHelper.GetLabel(271);
					lviSub.Text = itemNumber + AuthorizationHelper.GetLabel(498) + sr.pProgress.CurrentTitle;
					lvi.SubItems.Add(lviSub);

					lviSub = new ListViewItem.ListViewSubItem();
					lviSub.Name = AuthorizationHelper.GetLabel(273);
					lviSub.Text = global::MusicManager.Classes.Helper.GetFileSizeString(sr.pProgress.DownloadedSize);
					lvi.SubItems.Add(lviSub);

					lviSub = new ListViewItem.ListViewSubItem();
					lviSub.Name = AuthorizationHelper.GetLabel(274);
					lviSub.Text = status.ToString(); ;
					lvi.SubItems.Add(lviSub);

					lviSub = new ListViewItem.ListViewSubItem();
					lviSub.Name = AuthorizationHelper.GetLabel(275);
					lviSub.Text = this.listViewRip.Items[sr.pPlaylistFileId].ToolTipText;
					lvi.SubItems.Add(lviSub);
				}
			}
			catch(Exception ex)
			{
				Logger.LogException("ce113859-3b40-4993-a018-e9b77019b7e3", ex);
			}
		}

		/// <summary>
		/// Handles a ripper that stopped with IPodFull. No copy follows, so the playlist is
		/// unlocked at once, after the ripper has left DownloadList.
		/// </summary>
		private void MaximumDownloadSizeReached(global::MusicManager.BackgroundWorkers.Ripper sr)
		{
			try
			{
				this.DownloadList.Remove(sr.pPlaylistFileId);
				if (sr.pRipToIPod)
				{
					this.LockIPodPlaylist(sr.pPlaylist, false);
				}

				if (!this.listViewRip.Items.ContainsKey(sr.pPlaylistFileId))
				{
					// The missing row is logged with the ripper's id; there is nothing to update.
					Logger.LogMessage(sr.pPlaylistFileId, "e402ab2e-2fff-4e3e-8a3c-c4377378babd");
					return;
				}
				string itemNumber = Helper.GetItemNumber(this.listViewRip.Items[sr.pPlaylistFileId].Text);

				if (sr.pProgress.Status == global::MusicManager.BackgroundWorkers.Ripper.Status.IPodFull)
				{
					// Stops the controller watching this station, so its progress handler does not
					// rewrite the row later.
					if (sr.pRipToIPod && this.IPodRipController != null)
					{
						this.IPodRipController.RemoveFromMonitorList(sr.pPlaylistFileId);
					}
					this.listViewRip.Items[sr.pPlaylistFileId].Text = itemNumber + AuthorizationHelper.GetLabel(276);
				}

				this.listViewRip.Items[sr.pPlaylistFileId].SubItems[AuthorizationHelper.GetLabel(272)].Text = global::MusicManager.Classes.Helper.GetFileSizeString(sr.pProgress.DownloadedSize);
				this.listViewRip.Items[sr.pPlaylistFileId].SubItems[AuthorizationHelper.GetLabel(270)].Text = sr.pProgress.Status.ToString();
				this.listViewRip.Items[sr.pPlaylistFileId].Font = new Font(this.listViewRip.Font, FontStyle.Italic);
				this.listViewRip.Items[sr.pPlaylistFileId].ToolTipText = AuthorizationHelper.GetMessage(279, sr.pProgress.CurrentTitle, sr.pStationName, sr.pBitRate, sr.pGenre, sr.pProgress.Status.ToString(), this.GetRipToDestinationText(sr));
			}
			catch (Exception ex)
			{
				if (sr.pRipToIPod)
				{
					this.LockIPodPlaylist(sr.pPlaylist, false);
				}
				Logger.LogException("72ae2898-e71e-46ef-9bb3-e4c7ebd6483c", ex);
			}
		}
		
		/// <summary>
		/// Sets ReadOnly on the IPodHelper playlist entry. For example, with two rippers targeting
		/// playlist A, the first to finish leaves A locked because the second is still in
		/// DownloadList, and only the second one's completion unlocks it.
		/// </summary>
		private void LockIPodPlaylist(string playlist, bool Lock)
		{
			global::MusicManager.BackgroundWorkers.IPodHelper.TrackListView trackListView;

			try
			{
				if (playlist == null)
				{
					return;
				}

				// Any iPod ripper left in DownloadList for this playlist blocks the change. This
				// applies to locking as well as unlocking.
				foreach (string key in this.DownloadList.Keys)
				{
					if (this.DownloadList[key].pRipToIPod && this.DownloadList[key].pPlaylist == playlist)
					{
						return;
					}
				}

				if (global::MusicManager.BackgroundWorkers.IPodHelper.Playlists.ContainsKey(playlist))
				{
					trackListView = global::MusicManager.BackgroundWorkers.IPodHelper.Playlists[playlist];
					trackListView.ReadOnly = Lock;
					global::MusicManager.BackgroundWorkers.IPodHelper.Playlists[playlist] = trackListView;
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("ebf3f1bf-baf3-40b6-a0f9-dfa68eae9df8", ex);
				// Waits 300 ms (a thread joining itself just times out) and tries once more
				// without the DownloadList check. Any error in the retry is ignored.
				try
				{
					Thread.CurrentThread.Join(300);
					if (global::MusicManager.BackgroundWorkers.IPodHelper.Playlists.ContainsKey(playlist))
					{
						trackListView = global::MusicManager.BackgroundWorkers.IPodHelper.Playlists[playlist];
						trackListView.ReadOnly = Lock;
						global::MusicManager.BackgroundWorkers.IPodHelper.Playlists[playlist] = trackListView;
					}
				}
				catch { }
			}
		}

		internal void CreateIPodTLV(string playlist)
		{
			try
			{
				// The playlist is inserted into the UI only when CreateTLV reports success.
				if (this.iPodHelper.CreateTLV(playlist))
				{
					this.InsertNewIPodPlaylist(playlist);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("00cb0629-ed59-4e12-8a58-c332c41276d4", ex);
			}
		}
		/// <summary>
		/// Uses the running ripper's own setting when one exists for the key; otherwise uses the
		/// current settings checkbox. Returns false if an exception is thrown.
		/// </summary>
		internal bool GetSmartReplaceStatus(string key)
		{
			try
			{
				if (this.DownloadList.ContainsKey(key))
				{
					return this.DownloadList[key].pSmartReplace;
				}
				else
				{
					return this.SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked;
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("ddf553e4-756d-4250-a5be-663698eebde9", ex);
			}
			return false;
		}
		/// <summary>
		/// Passing an item leaves that row out of the counts, and null counts every row. With
		/// skipRestart set, the Restart All button keeps its current state.
		/// </summary>
		private void UpdateRipperUI(bool skipRestart, ListViewItem item)
		{
			try
			{
				bool atLeastOneFinished = false;
				bool atLeastOneRipping = false;
				bool atLeastOneActive = false;

				foreach (ListViewItem current in this.listViewRip.Items)
				{
					if (item == null || (!(current == item)))
					{
						// Statuses are matched by the enum name text in the status sub-item, so
						// that sub-item must hold exactly Status.ToString(). A custom text there
						// would not count as any state.
						if (current.SubItems[AuthorizationHelper.GetLabel(270)].Text == global::MusicManager.BackgroundWorkers.Ripper.Status.Cancelled.ToString() ||
							current.SubItems[AuthorizationHelper.GetLabel(270)].Text == global::MusicManager.BackgroundWorkers.Ripper.Status.Finished.ToString() ||
							current.SubItems[AuthorizationHelper.GetLabel(270)].Text == global::MusicManager.BackgroundWorkers.Ripper.Status.Error.ToString() ||
							current.SubItems[AuthorizationHelper.GetLabel(270)].Text == global::MusicManager.BackgroundWorkers.Ripper.Status.FailedToConnect.ToString())
						{
							atLeastOneFinished = true;
						}

						if (current.SubItems[AuthorizationHelper.GetLabel(270)].Text ==
							global::MusicManager.BackgroundWorkers.Ripper.Status.Ripping.ToString())
						{
							atLeastOneRipping = true;
						}

						// Ripping counts as both ripping and active. The Finishing text set by
						// sr_ProgressChanged counts as active but not as ripping, so Finish All
						// turns off while Cancel All stays on.
						if (current.SubItems[AuthorizationHelper.GetLabel(270)].Text == global::MusicManager.BackgroundWorkers.Ripper.Status.Pending.ToString() ||
							current.SubItems[AuthorizationHelper.GetLabel(270)].Text == global::MusicManager.BackgroundWorkers.Ripper.Status.Ripping.ToString() ||
							current.SubItems[AuthorizationHelper.GetLabel(270)].Text == global::MusicManager.BackgroundWorkers.Ripper.Status.Initialized.ToString() ||
							current.SubItems[AuthorizationHelper.GetLabel(270)].Text == global::MusicManager.BackgroundWorkers.Ripper.Status.Connected.ToString() ||
							current.SubItems[AuthorizationHelper.GetLabel(270)].Text == global::MusicManager.BackgroundWorkers.Ripper.Status.Finishing.ToString())
						{
							atLeastOneActive = true;
						}
					}
				}
				this.btnCancelAll.Enabled = atLeastOneActive;
				this.btnFinishAll.Enabled = atLeastOneRipping;
				if (!skipRestart)
				{
					this.btnRestartAll.Enabled = atLeastOneFinished;
				}
				if (this.listViewRip.Items.Count == 0)
				{
					// With no rows left, the rip tab is hidden.
					this.DisplayTab(this.tabRip, false);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("c9fa3b89-db75-4f51-96a4-b2f703fa38f0", ex);
			}
		}
		private void UpdateRipTrackNumbers()
		{
			try
			{
				for (int i = 0; i < this.listViewRip.Items.Count; i++)
				{
					// Renumbers from 1 and keeps the text from the first "." onward; for example,
					// "7. Song" in the first row becomes "1. Song".
					this.listViewRip.Items[i].Text = Convert.ToString(i + 1) + this.listViewRip.Items[i].Text.Substring(this.listViewRip.Items[i].Text.IndexOf("."));
				}
			}
			catch(Exception ex)
			{
				Logger.LogException("70dd2131-273f-4958-883b-9d0d9937940f", ex);
			}
		}
		internal void UpdatePlaylistURLs(object userState)
		{
			try
			{
				// The type must match exactly; a subclass of FavoriteRadioStation is ignored.
				if (userState == null || userState.GetType() != typeof(global::MusicManager.Objects.FavoriteRadioStation))
				{
					return;
				}
				global::MusicManager.Objects.FavoriteRadioStation pl = (global::MusicManager.Objects.FavoriteRadioStation)userState;
				if (pl != null && RadioPlaylistStore.Instance.HasStation(pl.PlaylistFileId))
				{
					global::MusicManager.Objects.FavoriteRadioStation fav = RadioPlaylistStore.Instance[pl.PlaylistFileId];
					// Only non-empty values are copied, so a report that lacks a URL list or name
					// does not erase what the stored favorite already has.
					if (!string.IsNullOrEmpty(pl.LastPlayedUrl))
					{
						fav.LastPlayedUrl = pl.LastPlayedUrl;
					}
					if (pl.PlaylistUrLs != null && pl.PlaylistUrLs.Count > 0)
					{
						fav.PlaylistUrLs = pl.PlaylistUrLs;
					}
					if (!string.IsNullOrEmpty(pl.OriginalStationName))
					{
						fav.OriginalStationName = pl.OriginalStationName;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("c99076bc-bc2d-458c-8d73-2fc2d207b946", ex);
			}
		}
		private int GetRippersWithMinDownloadSizeCount()
		{
			int runningRippersMinTrackSizeReached = 0;
			try
			{
				foreach (string rsKey in this.DownloadList.Keys)
				{
					// The test is strict: a ripper whose size exactly equals its minimum track
					// size is not counted.
					if (this.DownloadList[rsKey].pProgress.DownloadedSize > this.DownloadList[rsKey].pMinTrackSize)
					{
						runningRippersMinTrackSizeReached += 1;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("cffbb782-eec1-42b5-b4e1-c1344eaa0393", ex);
			}
			return runningRippersMinTrackSizeReached;
		}
		private void CancelIPodRippers()
		{
			try
			{
				foreach (string st in this.DownloadList.Keys)
				{
					if (this.DownloadList[st].pRipToIPod)
					{
						// Passing false means partial tracks of these rippers are not kept.
						this.CancelRipper(st, false);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("28e07857-1c27-4b9b-a5bb-594460ce9b2a", ex);
			}
		}
		private void CleanUpIPodRipList()
		{
			try
			{
				this.CancelIPodRippers();
				List<ListViewItem> removeItemList = new List<ListViewItem>();
				foreach (ListViewItem item in this.listViewRip.Items)
				{
					// Matching rows are gathered first and removed afterwards, because removing
					// from Items during the foreach would break the enumeration.
					if (item.ImageIndex == 1)
					{
						removeItemList.Add(item);
					}
				}
				foreach (ListViewItem item in removeItemList)
				{
					this.listViewRip.Items.Remove(item);
				}
				this.UpdateRipperUI(false, null);
			}
			catch (Exception ex)
			{
				// Cancellation is tried again after a failure, so iPod rippers do not keep
				// running.
				this.CancelIPodRippers();
				Logger.LogException("8293c29d-aac7-4ac2-8366-eaf3f5b0de2d", ex);
			}
		}
		/// <summary>
		/// Destination order: the iPod playlist wins over CD, and CD wins over the plain rip path.
		/// </summary>
		private string GetRipToDestinationText(global::MusicManager.BackgroundWorkers.Ripper sr)
		{
			if (sr.pRipToIPod)
			{
				return AuthorizationHelper.GetMessage(619, sr.pPlaylist);
			}
			if (sr.pRipToCD)
			{
				return AuthorizationHelper.GetLabel(285);
			}
			return sr.pRipToPath;
		}
		/// <summary>
		/// Asks only when at least one ripper is past its minimum track size. Yes sets keepFiles,
		/// No cancels without keeping files, and Cancel returns false to stop. The prompt texts get
		/// "s" when the count is above one; for example, a count of 2 passes "s" and a count of 1
		/// passes an empty string.
		/// </summary>
		private bool CanCancelAllRippers(ref bool keepFiles, ref bool promptWasShown)
		{
			try
			{
				promptWasShown = false;
				keepFiles = false;
				int runningRippersMinTrackSizeReached = this.GetRippersWithMinDownloadSizeCount();
				DialogResult dr = DialogResult.No;
				if (runningRippersMinTrackSizeReached > 0)
				{
					promptWasShown = true;
					string s = string.Empty;
					if (runningRippersMinTrackSizeReached > 1)
					{
						s = "s";
					}

					dr = CustomMessageBox.Show(AuthorizationHelper.GetMessage(200, s), AuthorizationHelper.GetMessage(217, s), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				}
				if (dr == DialogResult.Cancel)
				{
					return false;
				}
				else if (dr == DialogResult.Yes)
				{
					keepFiles = true;
				}
				return true;
			}
			catch (Exception ex)
			{
				Logger.LogException("96fc525a-a82e-4447-a3c0-a47269b0e06f", ex);
			}
			// Reached only after an exception; cancelling then goes ahead with whatever keepFiles
			// was set to before the failure.
			return true;
		}
		private void TerminateAllRippers()
		{
			try
			{
                // The pool's exit raises RipperPool_Exited, which re-checks for a pending exit
                // request. Each listed ripper is then asked to cancel.
                RipperPool.Instance.Exit();
                DownloadList.ForEachValue(sr => sr.CancelAsync());

			}
			catch(Exception ex)
			{
				Logger.LogException("a20b2af3-ad70-4c35-b8ba-40a73cdaf7a2", ex);
			}
		}
		internal void CancelRipper(string key, bool savePartiallyDownloadedTrack)
		{
			try
			{
				// An unknown key is ignored.
				var value = DownloadList.GetValueOrDefault(key);
				if (value == null)
				{
					return;
				}

				// Must be set before CancelAsync, because the completion handler reads pMoveToLib
				// to decide whether the track is kept or copied to the iPod.
				value.pMoveToLib = savePartiallyDownloadedTrack;
				value.pMoveToLib = savePartiallyDownloadedTrack;
				value.CancelAsync();
			}
			catch (Exception ex)
			{
				Logger.LogException("68b0b7d1-5fc0-49a1-a031-dfe79ca0ff66", ex);
			}
		}
		void RipperPool_Exited(object sender, EventArgs e)
		{
			this.CheckForPendingExitRequest();
		}
		/// <summary>
		/// Sends each completion to the handler for its final status, then refreshes the buttons.
		/// The finally block lets a pending exit go ahead even if a handler throws.
		/// </summary>
		private void sr_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				global::MusicManager.BackgroundWorkers.Ripper sr = (global::MusicManager.BackgroundWorkers.Ripper)sender;
				switch (sr.pProgress.Status)
				{
					case global::MusicManager.BackgroundWorkers.Ripper.Status.Error:
						this.RipperFinishedError(sr);
						break;
					case global::MusicManager.BackgroundWorkers.Ripper.Status.Cancelled:
					case global::MusicManager.BackgroundWorkers.Ripper.Status.Finished:
						this.RipperFinished(sr, sr.pProgress.Status);
						break;
					case global::MusicManager.BackgroundWorkers.Ripper.Status.IPodFull:
						this.MaximumDownloadSizeReached(sr);
						break;
					default:
						this.RipperFinished(sr, sr.pProgress.Status);
						break;
				}
				this.UpdateRipperUI(false, null);
			}
			catch(Exception ex)
			{
				Logger.LogException("f50c1818-b8b2-4ce0-901e-db3622276f54", ex);
			}
			finally
			{
				this.CheckForPendingExitRequest();
			}
		}
		private void sr_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			try
			{
				global::MusicManager.BackgroundWorkers.Ripper sr = (global::MusicManager.BackgroundWorkers.Ripper)sender;
				// Reports from inactive rippers are ignored. If an exit is scheduled, the ripper
				// is cancelled instead of updating the row.
				if (!sr.IsActiveExt())
				{
					return;
				}

				if (this.ExitScheduled)
				{
					sr.CancelAsync();
					return;
				}
				ListViewItem lvi = this.listViewRip.Items[sr.pPlaylistFileId];
				string itemNumber = Helper.GetItemNumber(lvi.Text);
				switch (sr.pProgress.Status)
				{
					case global::MusicManager.BackgroundWorkers.Ripper.Status.Initialized:
						lvi.Text = itemNumber + AuthorizationHelper.GetLabel(283);
						lvi.SubItems[AuthorizationHelper.GetLabel(270)].Text = sr.pProgress.Status.ToString();
						lvi.ToolTipText = AuthorizationHelper.GetMessage(279, sr.pProgress.CurrentTitle, sr.pStationName, sr.pBitRate, sr.pGenre, sr.pProgress.Status.ToString(), this.GetRipToDestinationText(sr));
                        // The Initialized report carries the station in UserState so its URLs and
                        // name can be saved to the stored favorite.
                        UpdatePlaylistURLs(e.UserState);
						// True keeps Restart All as it is while a ripper starts up.
						this.UpdateRipperUI(true, null);
						break;
					case global::MusicManager.BackgroundWorkers.Ripper.Status.Connected:
						lvi.Text = itemNumber + AuthorizationHelper.GetLabel(284);
						lvi.SubItems[AuthorizationHelper.GetLabel(270)].Text = sr.pProgress.Status.ToString();
						lvi.ToolTipText = AuthorizationHelper.GetMessage(279, sr.pProgress.CurrentTitle, sr.pStationName, sr.pBitRate, sr.pGenre, sr.pProgress.Status.ToString(), this.GetRipToDestinationText(sr));
						break;
					case global::MusicManager.BackgroundWorkers.Ripper.Status.Ripping:
						string status = string.Empty;
						lvi.Text = itemNumber + AuthorizationHelper.GetLabel(498) + sr.pProgress.CurrentTitle;
						lvi.SubItems[AuthorizationHelper.GetLabel(272)].Text = global::MusicManager.Classes.Helper.GetFileSizeString(sr.pProgress.DownloadedSize);

						// A ripper told to finish the current track and stop shows Finishing
						// instead of Ripping.
						if (sr.pFinishCurrentAndStop)
						{
							status = global::MusicManager.BackgroundWorkers.Ripper.Status.Finishing.ToString();
						}
						else
						{
							status = sr.pProgress.Status.ToString();
							this.btnFinishAll.Enabled = true;
						}

						lvi.SubItems[AuthorizationHelper.GetLabel(270)].Text = status;
						// Only rips to a folder get a path sub-item, created the first time it is
						// needed. For example, rip path C:\Rips and title Song give C:\Rips\Song.
						if (!sr.pRipToCD && !sr.pRipToIPod)
						{
							if (!lvi.SubItems.ContainsKey(AuthorizationHelper.GetLabel(184)))
							{
								ListViewItem.ListViewSubItem lviSub = new ListViewItem.ListViewSubItem();
								lviSub.Name = AuthorizationHelper.GetLabel(184);
								lvi.SubItems.Add(lviSub);
							}
							lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text = Path.Combine(sr.pRipToPath, sr.pProgress.CurrentTitle);
						}

						lvi.ToolTipText = AuthorizationHelper.GetMessage(279, sr.pProgress.CurrentTitle, sr.pStationName, sr.pBitRate, sr.pGenre, status, this.GetRipToDestinationText(sr));
						break;
					case global::MusicManager.BackgroundWorkers.Ripper.Status.Saving:
						lvi.Text = itemNumber + AuthorizationHelper.GetLabel(286);
						lvi.SubItems[AuthorizationHelper.GetLabel(270)].Text = sr.pProgress.Status.ToString();
						lvi.ToolTipText = AuthorizationHelper.GetMessage(279, sr.pProgress.CurrentTitle, sr.pStationName, sr.pBitRate, sr.pGenre, sr.pProgress.Status.ToString(), this.GetRipToDestinationText(sr));
						break;
				}
			}
			catch(Exception ex)
			{
				Logger.LogException("d86ecbd0-3ac0-4251-bcac-896b12c30d6f", ex);
			}
		}
		/// <summary>
		/// Runs when the iPod controller reports on a monitored station. It puts back the row
		/// values saved by BackupCopyToIPodStuff and releases the playlist lock.
		/// </summary>
		private void IPodRipController_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Cast outside the try because the catch block also needs the station and playlist.
			RipToIPodController.MonitoredRipper mr = (RipToIPodController.MonitoredRipper)e.UserState;
			try
			{
				// A ripper for this station is still running, so the row and lock belong to it and
				// nothing changes here.
				if (this.DownloadList.ContainsKey(mr.RadioStation))
				{
					return;
				}
				this.IPodRipController.RemoveFromMonitorList(mr.RadioStation);

				if (this.listViewRip.Items.ContainsKey(mr.RadioStation))
				{
					if (this.listViewRip.Items[mr.RadioStation].SubItems.ContainsKey(AuthorizationHelper.GetLabel(271)))
					{
						string newToolTip = this.listViewRip.Items[mr.RadioStation].SubItems[AuthorizationHelper.GetLabel(275)].Text;
						// The saved tooltip carries the CopyingToIPod text; that text is replaced
						// with the saved final status, and the saved size is restored.
						newToolTip = newToolTip.Replace(global::MusicManager.BackgroundWorkers.Ripper.Status.CopyingToIPod.ToString(),
							this.listViewRip.Items[mr.RadioStation].SubItems[AuthorizationHelper.GetLabel(274)].Text);
						this.listViewRip.Items[mr.RadioStation].ToolTipText = newToolTip;
						this.listViewRip.Items[mr.RadioStation].SubItems[AuthorizationHelper.GetLabel(272)].Text = this.listViewRip.Items[mr.RadioStation].SubItems[AuthorizationHelper.GetLabel(273)].Text;
					}
					this.listViewRip.Items[mr.RadioStation].Font = new Font(this.listViewRip.Font, FontStyle.Italic);

					// When the iPod is full, the row shows the label 276 text and the IPodFull
					// status in place of the saved title and status.
					if (this.IPodRipController.pIPodFull)
					{
						string itemNumber = Helper.GetItemNumber(this.listViewRip.Items[mr.RadioStation].Text);
						this.listViewRip.Items[mr.RadioStation].Text = itemNumber + AuthorizationHelper.GetLabel(276);
						this.listViewRip.Items[mr.RadioStation].SubItems[AuthorizationHelper.GetLabel(270)].Text = global::MusicManager.BackgroundWorkers.Ripper.Status.IPodFull.ToString();
					}
					else
					{
						this.listViewRip.Items[mr.RadioStation].Font = new Font(this.listViewRip.Items[mr.RadioStation].Font, FontStyle.Italic);
						if (this.listViewRip.Items[mr.RadioStation].SubItems.ContainsKey(AuthorizationHelper.GetLabel(271)))
						{
							this.listViewRip.Items[mr.RadioStation].Text = this.listViewRip.Items[mr.RadioStation].SubItems[AuthorizationHelper.GetLabel(271)].Text;
							this.listViewRip.Items[mr.RadioStation].SubItems[AuthorizationHelper.GetLabel(270)].Text = this.listViewRip.Items[mr.RadioStation].SubItems[AuthorizationHelper.GetLabel(274)].Text;
						}
					}
				}

				// Unlocks only after the row is updated, then refreshes the buttons.
				this.LockIPodPlaylist(mr.Playlist, false);
				this.UpdateRipperUI(false, null);
			}
			catch (Exception ex)
			{
				Logger.LogException("ea3db4de-37d0-43ba-9787-0f3a088bec56", ex);
				try
				{
					Thread.CurrentThread.Join(300);
					// The retry after 300 ms unlocks only if no ripper for the station has
					// appeared in DownloadList in the meantime.
					if (!this.DownloadList.ContainsKey(mr.RadioStation))
					{
						this.LockIPodPlaylist(mr.Playlist, false);
					}
				}
				catch { }
			}
		}

		private void IPodRipController_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				// Clears the reference so MaximumDownloadSizeReached skips the controller, then
				// lets a pending exit go ahead.
				this.IPodRipController = null;
				this.CheckForPendingExitRequest();
			}
			catch(Exception ex)
			{
				Logger.LogException("e20a91b0-7fd6-42b3-9343-fb0aca42c5c7", ex);
			}
		}
	}
}
