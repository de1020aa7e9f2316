/*
 * Handles the context-menu commands of the rip list by comparing the clicked menu item's caption
 * against localized labels and running the matching branch. Each branch reads its settings from
 * named subitems of the first selected row. Where a ripper exists, it is found in DownloadList by
 * that row's Name, which links a list row to its running ripper. Any exception from a branch, such
 * as indexing SelectedItems when no row is selected, is caught and logged so the menu handler
 * never throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using IxlaNex.Controls;
using MusicManager.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Forms;
using MusicManager.Objects;
using MusicManager.Properties;
using ErrorLogger;

namespace MusicManager
{
	partial class MusicManager
	{

		#region Ripper Handling

		private void ProcessRipTabEvent(object sender)
		{
			try
			{
				MenuItem mnu = (MenuItem)sender;
				// Captions are compared lower-cased on both sides, so dispatch does not depend on
				// the case of the localized label text.
				if (mnu.Text.ToLower() == AuthorizationHelper.GetLabel(156).ToLower())		// Play
				{
					// Playback only runs when the rip list is the control currently selected for
					// editing, and it reuses the double-click handler with null arguments.
					if (ControlSelectedForEdit == listViewRip)
						listViewRip_MouseDoubleClick(null, null);
				}
				else if (mnu.Text.ToLower() == AuthorizationHelper.GetLabel(161).ToLower())	//"delete item"
				{
					listViewRip.Items.Remove(listViewRip.SelectedItems[0]);
					// After removal, the UI, the scrollbar and the track numbering are refreshed
					// in this order so that the remaining rows are renumbered without gaps.
					UpdateRipperUI(false, null);
					UpdateRipLVScrollbar(true);
					UpdateRipTrackNumbers();
				}
				else if (mnu.Text.ToLower() == AuthorizationHelper.GetLabel(190).ToLower())		//"Rip This station again"
				{
					var selItem = listViewRip.SelectedItems[0];
					int minTrackSize = Convert.ToInt32(selItem.SubItems[AuthorizationHelper.GetLabel(191)].Text);
					bool smartReplace = Convert.ToBoolean(selItem.SubItems[AuthorizationHelper.GetLabel(195)].Text);
					bool burn = Convert.ToBoolean(selItem.SubItems[AuthorizationHelper.GetLabel(266)].Text);
					// The burn checks run before anything is queued, so returning here leaves the
					// row and the download list unchanged.
					if (burn)	//Lets make sure we can burn if the user selected to do so
					{
						if (BurnCtr.pBurnInProgress)
						{
							CustomMessageBox.Show(AuthorizationHelper.GetLabel(159), AuthorizationHelper.GetLabel(160), MessageBoxButtons.OK, MessageBoxIcon.Warning);
							return;
						}
						else if (!BurnCtr.pBurner.CanBurn(true))
						{
							return;
						}
					}
					UpdateRipperUI(false, selItem);
					// The row is re-queued under its same Name key with the settings read above,
					// which makes the rip start again with the row's stored options.
					AddToDownloadList(selItem.Name, true, selItem.SubItems[AuthorizationHelper.GetLabel(197)].Text, burn, minTrackSize, smartReplace);
				}
				else if (mnu.Text.ToLower() == AuthorizationHelper.GetLabel(198).ToLower())
				{
					var selItem = listViewRip.SelectedItems[0];
					if (!DownloadList.ContainsKey(selItem.Name)) return;
					// The finish-all button stays enabled only if a row other than the selected
					// one is still Ripping, because the selected ripper is about to stop.
					bool enableFinishAll = false;
					foreach (ListViewItem itm in listViewRip.Items)
					{
						if (selItem == itm) continue;
						if (itm.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Ripping.ToString())
						{
							enableFinishAll = true;
							break;
						}
					}
					btnFinishAll.Enabled = enableFinishAll;
					// Setting this flag does not stop the ripper immediately; it is asked to
					// finish its current track and then stop.
					DownloadList[selItem.Name].pFinishCurrentAndStop = true;
				}
				else if (mnu.Text.ToLower() == AuthorizationHelper.GetLabel(199).ToLower())		//"Cancel"
				{
					var selItem = listViewRip.SelectedItems[0];
					if (!DownloadList.ContainsKey(selItem.Name)) return;
					// The result defaults to No, so a partial track at or below the minimum size
					// is discarded without asking. For example, with a minimum of 1000 and 600
					// downloaded, no prompt appears and the partial track is dropped.
					DialogResult dr = DialogResult.No;
					if (DownloadList[selItem.Name].pProgress.DownloadedSize > DownloadList[selItem.Name].pMinTrackSize)
					{
						dr = CustomMessageBox.Show(AuthorizationHelper.GetMessage(200, String.Empty),//"Keep the partially ripped track?",
							AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
					}
					// Choosing Cancel in the prompt aborts the whole command and leaves the ripper
					// running. Yes keeps the partial track, and No discards it.
					if (dr == DialogResult.Cancel) return;

					UpdateRipperUI(false, selItem);
					CancelRipper(selItem.Name, dr == DialogResult.Yes);
				}
				else if (mnu.Text.ToLower() == AuthorizationHelper.GetLabel(172).ToLower()) //Edit rip properties
				{
					var selItem = listViewRip.SelectedItems[0];
					AddToFavoriteForm frmAtf = new AddToFavoriteForm(Resources.Edit, this);
					frmAtf.SwitchToEditMode();
					frmAtf.pFavoriteName = selItem.SubItems[AuthorizationHelper.GetLabel(193)].Text;
					frmAtf.pMinTrackSize = Convert.ToInt32(selItem.SubItems[AuthorizationHelper.GetLabel(191)].Text);
					frmAtf.pSmartReplace = Convert.ToBoolean(selItem.SubItems[AuthorizationHelper.GetLabel(195)].Text);
					if (frmAtf.ShowDialog() == DialogResult.OK)
					{
						// The row keeps the raw value from the form.
						selItem.SubItems[AuthorizationHelper.GetLabel(191)].Text = frmAtf.pMinTrackSize.ToString();
						selItem.SubItems[AuthorizationHelper.GetLabel(195)].Text = frmAtf.pSmartReplace.ToString();
						if ((selItem.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Pending.ToString()
							|| selItem.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Initialized.ToString()
							|| selItem.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Connected.ToString()
							|| selItem.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Ripping.ToString()
							|| selItem.SubItems[AuthorizationHelper.GetLabel(270)].Text == Ripper.Status.Finishing.ToString())
							&& DownloadList.ContainsKey(selItem.Name))
						{
							Ripper ripper = DownloadList[selItem.Name];
							// The running ripper instead gets the value passed through
							// MapMinTrackSize. The running ripper is only updated while its status
							// shows it is still active.
							ripper.pMinTrackSize = SettingsCtr.pStreamRipperCtrl.MapMinTrackSize(frmAtf.pMinTrackSize, true);
							ripper.pSmartReplace = frmAtf.pSmartReplace;
							DownloadList[selItem.Name] = ripper;
						}
					}
				}
				else if (mnu.Text.ToLower() == AuthorizationHelper.GetLabel(188).ToLower()) //Add to favorite
				{
					var selItem = listViewRip.SelectedItems[0];
					string stName = selItem.SubItems[AuthorizationHelper.GetLabel(193)].Text;
					AddToFavoriteForm frmAtf = new AddToFavoriteForm(Resources.AddToFavorites, this);
					frmAtf.pOverrideDefaultRipperSettings = false;
					frmAtf.Text = AuthorizationHelper.GetLabel(188).Replace(".", String.Empty);
					frmAtf.pFavoriteName = stName;
					frmAtf.pMinTrackSize = Convert.ToInt32(selItem.SubItems[AuthorizationHelper.GetLabel(191)].Text);
					frmAtf.pSmartReplace = Convert.ToBoolean(selItem.SubItems[AuthorizationHelper.GetLabel(195)].Text);
					if(DownloadList.ContainsKey(selItem.Name))
						frmAtf.pGenre = DownloadList[selItem.Name].pGenre;
					if (frmAtf.ShowDialog() == DialogResult.OK)
					{
						FavoriteRadioStation frsNew = frmAtf.pFRS;
						if (!frsNew.OverrideDefaultRipperSettings)
						{
							// When the favorite does not override the defaults, it takes the
							// current ripper settings, storing the combo's selected index as its
							// minimum track size.
							frsNew.MinTrackSize = SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex;
							frsNew.SmartReplace = SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked;
						}
						frsNew.PlaylistFileId = selItem.SubItems[AuthorizationHelper.GetLabel(196)].Text;
						frsNew.OriginalStationName = stName;
						if (DownloadList.ContainsKey(selItem.Name))
							frsNew.LastPlayedUrl = DownloadList[selItem.Name].pUrl;

						RadioPlaylistStore.Instance.AddStation(
							RadioPlaylistStore.Instance.DefaultPlaylistSet,
							frsNew);
					}
				}
				else if (mnu.Text == AuthorizationHelper.GetLabel(429)) //Browse folder
				{
					var selItem = listViewRip.SelectedItems[0];
					string path = selItem.SubItems[AuthorizationHelper.GetLabel(184)].Text;
					// An existing file is shown in its folder. Otherwise the directory part of the
					// stored path is opened instead.
					if (File.Exists(path))
						Helper.LocateOnDisk(path);
					else
					{
						path = System.IO.Path.GetDirectoryName(path);
						Helper.OpenFolder(path);
					}
				}
			} catch (Exception ex) { Logger.LogException("70f3c3ed-2164-4a4f-a552-27b2fc77bbbd", ex); }
		}

		#endregion

	}
}
