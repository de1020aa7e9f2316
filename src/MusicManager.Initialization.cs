/*
 * Builds the main window at startup and handles tab switching, local music search and the radio
 * station lists. Initialize wires up the background workers, timers and events, loads settings,
 * lists and child controls, and only then sets FormLoaded and enables mainTab; the subfolder
 * checkbox handler checks FormLoaded to ignore changes made during startup. The music-search
 * handlers disable the source controls when FileSearchStarted fires and enable them again when
 * FileSearchCompleted fires. The radio handlers build a context menu on right click, pass search,
 * sort and show-more requests to ShoutcastSearcher and refresh the list from its callbacks.
 * Stations are dragged into the favorites store, whose add, remove and modify events are
 * subscribed at the end of Initialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Xml.Serialization;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.Delegates;
using MusicManager.Extensions.System;
using MusicManager.Extensions.System.Windows.Forms;
using MusicManager.Forms;
using MusicManager.Objects;
using MusicManager.Properties;
using IxlaNex;
using IxlaNex.Controls;
using WMPLib;

namespace MusicManager
{
	internal partial class MusicManager : ExForm
	{
		/// <summary>
		/// The whole startup sequence runs inside one try. An exception at any step is logged and
		/// every later step is skipped, so FormLoaded and mainTab.Enabled are then never set to
		/// true.
		/// </summary>
		private void Initialize()
		{
			try
			{
				MemManager.RunWorkerAsync();
				// These two pages are appended, so they come after the tab pages the designer
				// already placed in mainTab.
				mainTab.TabPages.Add(tabRecorder);
				mainTab.TabPages.Add(tabRadio);
				AuthorizeHelper = new AuthorizationHelper(this);
				// The product version is set before RunWorkerAsync below, so the worker has it
				// from the start.
				AuthorizeHelper.pProductVersion = global::System.Windows.Forms.Application.ProductVersion;
				// 10000 ms means the connection check ticks every 10 seconds.
				ConnectionTimer.Interval = 10000;
				ConnectionTimer.Tick += ConnectionTimer_Tick;
				ConnectionTimer.StartSafe();
				// Both handlers are attached before RunWorkerAsync, so no progress report or
				// completion from the worker can fire before a handler is listening.
				AuthorizeHelper.ProgressChanged += AuthorizeHelper_ProgressChanged;
				AuthorizeHelper.RunWorkerCompleted += AuthorizeHelper_RunWorkerCompleted;
				AuthorizeHelper.RunWorkerAsync();
				tsmiCustomization.Image = Resources.Customize.ToBitmap();
				tsmiMessages.Image = Resources.Messages.ToBitmap();
				tsmiAll.Image = Resources.SideDot;
				tsmiEject.Image = Resources.Eject.ToBitmap();
				tsmiRestore.Image = Resources.Restore.ToBitmap();
				tsmiSettings.Image = Resources.Configure.ToBitmap();
				// Only the completion handler is attached here; this worker is not started in this
				// method.
				iPodHelper = new IPodHelper(this);
				iPodHelper.RunWorkerCompleted += iPodHelper_RunWorkerCompleted;
				InsertIPodPlaylistDel =
					InsertNewIPodPlaylist;
				MouseWheel += MusicManager_MouseWheel;
				// The speed timer ticks every 2 seconds once enabled, but it is left disabled here
				// and stays idle until something turns it on.
				RipDownloadSpeedTimer.Interval = 2000;
				RipDownloadSpeedTimer.Enabled = false;
				RipDownloadSpeedTimer.Tick += RipDownloadSpeedTimer_Tick;
				// This creates PlayerCtr, which PlayFavoriteOnStart and the radio double-click
				// handler later call into.
				InitializePlayerControl();
				DropHandler.RunWorkerCompleted += DropHandler_RunWorkerCompleted;
				HelpHostForm.CreateControl();
				RadioFilterCtr.SelectionChanged += RadioFilterCtr_SelectionChanged;
				RadioFilterCtr.SearchStatusChanged += RadioFilterCtr_SearchStatusChanged;
				F1Pressed += ExForm_HelpRequested;
				UpdatePlayFavoriteOnStartDropdown();
				UpdateSkinsMenu();
				SettingsCtr.pSoundRecorderCtrl.Initialize();
				// Settings are loaded after the favorite dropdown and skins menu are filled, and
				// before the lists and child controls are initialized.
				LoadAllSettings();
				InitPlaylistList();
				InitRadioList();
				InitRadioPlaylistConfigurationList();
				InitRadioPlaylistList();
				InitRipList();
				BurnCtr.Initialize(this);
				SplitTracksCtrl.Initialize(this);
				SoundRecorderCtr.Initialize(this);
				SetMusicExplorerParameters();
				MusicExplorerCtr.Initialize(this);
				LoadMusicList(false);
				LaunchRadioSearch(false);
				UpdateMMOnDisks();
				// FormLoaded becomes true only after the first LoadMusicList call. Any
				// CheckedChanged raised on chbSubfolders before this point is therefore ignored.
				FormLoaded = true;
				mainTab.Enabled = true;
				// Calibration is tried once here, then again whenever a tab is about to be
				// selected, and the timer below ticks every 500 ms.
				TryPerformPart1Calibration();
				ColorCalibrationTimer.Interval = 500;
				ColorCalibrationTimer.Tick += ColorCalibrationTimer_Tick;
				ColorCalibrationTimer.StartSafe();
				EnableMenuItems();
				// Store events are subscribed last, after the radio playlist lists have been
				// initialized.
				RadioPlaylistStore.Instance.OnStationRemoved += RadioPlaylistStore_OnStationRemoved;
				RadioPlaylistStore.Instance.OnStationAdded += RadioPlaylistStore_OnStationAdded;
				RadioPlaylistStore.Instance.OnStationModified += RadioPlaylistStore_OnStationModified;
			}
			catch (Exception ex)
			{
				Logger.LogException("c2b6f2f9-ae49-45b0-a4dd-706cc89dbeae", ex);
			}
		}

		/// <summary>
		/// Enables only one of two menu sets, chosen by the current skin. The Classic skin uses the
		/// tool-strip items (tsmi prefix), and every other skin uses the MenuItem set (mi prefix).
		/// The set that is not chosen is not touched here.
		/// </summary>
		private void EnableMenuItems()
		{
			try
			{
				if (SType == SkinType.Classic)
				{
					// The chained assignment gives every item in the chain the same value, true.
					tsmiReset.Enabled = tsmiCredentials.Enabled = tsmiTaskbar.Enabled = tsmiCredentials.Enabled =
						tsmiOpen.Enabled = tsmiTopmost.Enabled = tsHelp.Enabled = tsSkins.Enabled =
							tsmiViewHelp.Enabled = tsmiAboutMusicManager.Enabled = tsmiHomepage.Enabled = tsmiSetupOnDisk.Enabled
								= tsmiMusicManagerSettings.Enabled = true;
				}
				else
				{
					miReset.Enabled = miCredentials.Enabled = miOpen.Enabled = miTaskbar.Enabled = miHelp.Enabled =
						miSkins.Enabled = miViewHelp.Enabled = miAboutMusicManager.Enabled = miHomepage.Enabled =
						miSetupOnDisk.Enabled = miMusicManagerSettings.Enabled = true;
				}

			}
			catch (Exception exception)
			{
				Logger.LogException("e6ef4be9-6a6b-4291-9753-a7ee84c99ff5", exception);
			}
		}


		/// <summary>
		/// Starts the chosen favorite station only when all four conditions hold. If no station in
		/// the store has the selected name, nothing is played.
		/// </summary>
		private void PlayFavoriteOnStart()
		{
			try
			{
				// The && chain short-circuits, so SelectedItem.ToString() is reached only after
				// SelectedIndex has been checked to be above -1. An index of -1 means no selection
				// and a null SelectedItem.
				if (Classes.Helper.ConnectedToInternet(false) &&
				    SettingsCtr.pRadioPlayerCtrl.pChbPlayFavoriteRadioOnStart.Checked &&
				    SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.SelectedIndex > -1 &&
				    !string.IsNullOrEmpty(SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.SelectedItem.ToString()))
				{
					var RS =
						RadioPlaylistStore.Instance.GetStationByName(SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.SelectedItem.ToString());
					if (RS != null)
					{
						PlayerCtr.LaunchFavoriteWMP(RS);
					}
				}
			}
			catch (Exception exception)
			{
				Logger.LogException("9e5127fe-f36e-4e4e-8581-1ac3a65d10d9", exception);
			}
		}

		/// <summary>
		/// Creates one PlayerCtrl that fills tabPlayer and hands the same instance to
		/// MiniPlayerCtr, so the two switch events can move playback between the full and mini
		/// players.
		/// </summary>
		private void InitializePlayerControl()
		{
			try
			{
				PlayerCtr = new PlayerCtrl(this) { Dock = DockStyle.Fill };
				MiniPlayerCtr.Initialize(PlayerCtr);
				MiniPlayerCtr.SwitchToRegularPlayer += MiniPlayerCtr_SwitchToRegularPlayer;
				PlayerCtr.SwitchToMiniPlayer += PlayerCtr_SwitchToMiniPlayer;
				PlayerCtr.Initialize();
				// The control is excluded from skinning before it is added to tabPlayer.
				ExcludeFromSkinning(PlayerCtr);
				tabPlayer.Controls.Add(PlayerCtr);

				PlayerCtr.PlayerVisibilityChanged +=
					PlayerCtr_PlayerVisibilityChanged;
			}
			catch (Exception exception)
			{
				Logger.LogException("d32aa436-fcba-4d86-855e-fa1e440f6a19", exception);
			}
		}

		/// <summary>
		/// Moves keyboard focus to the main list of the selected tab when the tab strip is clicked.
		/// Tabs not named here, such as tabBurn and tabPlayer, get no focus change.
		/// </summary>
		private void mainTab_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				if (mainTab.SelectedTab == tabIPod)
				{
					lvPlaylist.Focus();
				}
				else if (mainTab.SelectedTab == tabMusic)
				{
					MusicExplorerCtr.pLV.Focus();
				}
				else if (mainTab.SelectedTab == tabRecorder)
				{
					SoundRecorderCtr.pLV.Focus();
				}
				else if (mainTab.SelectedTab == tabRadio)
				{
					listViewRadio.Focus();
				}
				else if (mainTab.SelectedTab == tabSplit)
				{
					SplitTracksCtrl.FocusControls();
				}

			}
			catch (Exception exception)
			{
				Logger.LogException("634250c3-5358-482c-a6b1-9c204657950b", exception);
			}
		}

		/// <summary>
		/// ResizeImpl runs on every tab change before any focus is set, and Refresh repaints at the
		/// end whichever tab was chosen.
		/// </summary>
		private void mainTab_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				ResizeImpl();
				if (mainTab.SelectedTab == tabBurn)
				{
					BurnCtr.FocusControls();
				}
				else if (mainTab.SelectedTab == tabPlayer)
				{
					Focus();
				}
				else if (mainTab.SelectedTab == tabRecorder)
				{
					// The stored flag defaults to false. The first time the recorder tab is opened
					// the tips are shown and the flag is saved as true, so later visits skip them.
					var tipsDisplayed = Convert.ToBoolean(Settings.GetValue("266e6519-49c4-4699-b2a0-f9d47996e67b", false));
					if (!tipsDisplayed)
					{
						SoundRecorderCtr.pViewTipsCtrl.ShowTips();
						Settings.SetValue("266e6519-49c4-4699-b2a0-f9d47996e67b", true);
					}

				}
				Refresh();
			}
			catch (Exception exception)
			{
				Logger.LogException("3e917b64-2b58-48aa-82a9-bc6b32afdded", exception);
			}
		}

		/// <summary>
		/// Selecting fires before the new tab is shown, so calibration is tried on every tab switch
		/// as well as at startup.
		/// </summary>
		private void mainTab_Selecting(object sender, TabControlCancelEventArgs e)
		{
			TryPerformPart1Calibration();
		}

		/// <summary>
		/// The count and size arguments are not used; the label text comes from
		/// MusicExplorerCtr.pTracksSummary.
		/// </summary>
		private void MusicExplorerCtr_MusicListChanged(object sender, int totalCount, long totalSize)
		{
			try
			{
				lblMusicInfo.Text = MusicExplorerCtr.pTracksSummary;
			}
			catch (Exception exception)
			{
				Logger.LogException("d77b58b8-f61a-4823-92f0-2bde73a4cf03", exception);
			}
		}

		private void MusicExplorerCtr_FindDuplicatesStatusChanged(object sender, bool duplicatesFound)
		{
			try
			{
				// The button text changes only when duplicates are found; otherwise it keeps its
				// current label.
				if (duplicatesFound)
				{
					btnFindLocalTracks.Text = AuthorizationHelper.GetLabel(74);
				}
			}
			catch (Exception exception)
			{
				Logger.LogException("35975e8f-b475-4dec-9ae9-fc476c89494d", exception);
			}
		}

		private void MusicExplorerCtr_FileSearchStarted(object sender)
		{
			try
			{
				// The source controls stay disabled while the search runs. FileSearchCompleted
				// turns them back on, both in its normal path and in its catch block.
				chbSubfolders.Enabled = lblMusicSource.Enabled = cmbMusicSource.Enabled = btnFindLocalTracks.Enabled =
					false;
				btnFindLocalTracks.Text = AuthorizationHelper.GetLabel(297);
			}
			catch (Exception exception)
			{
				Logger.LogException("ee09c845-8540-4511-90e4-1af3bd604fce", exception);
			}
		}

		private void MusicExplorerCtr_FileSearchCompleted(object sender, FileSearcher fs)
		{
			try
			{
				// The controls are enabled again before any other step, and the catch block
				// repeats this, so the controls come back on even if a later step throws.
				chbSubfolders.Enabled = lblMusicSource.Enabled = cmbMusicSource.Enabled = btnFindLocalTracks.Enabled =
					true;
				if (pMusicFolderSearch)
				{
					// The search path is copied into the settings folder box only in music-folder
					// mode and only if the directory still exists.
					if (Directory.Exists(fs.pSearchPath))
					{
						SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text = fs.pSearchPath;
						UpdateMusicTabTooltips();
					}
				}
				if (fs.pSearchMode == FileSearcher.SearchMode.ForSearchPath)
				{
					try
					{
						// The handler is detached while Checked is set in code, so this change
						// does not start another LoadMusicList. The finally block attaches it
						// again even if the assignment throws.
						chbSubfolders.CheckedChanged -=
							chbSubfolders_CheckedChanged;
						chbSubfolders.Checked = true;
					}
					finally
					{

						chbSubfolders.CheckedChanged +=
							chbSubfolders_CheckedChanged;
					}

					btnFindLocalTracks.Text = AuthorizationHelper.GetLabel(74);// "Show All Tracks";

					// After a path search that found no tracks, the user gets an information box
					// built with MusicExplorerCtr.pSearchPath.
					if (MusicExplorerCtr.pLV.Items.Count == 0)
					{
						CustomMessageBox.Show(AuthorizationHelper.GetMessage(96, MusicExplorerCtr.pSearchPath),
											  AuthorizationHelper.GetLabel(95), MessageBoxButtons.OK,
											  MessageBoxIcon.Information);
					}
				}
				else
				{
					btnFindLocalTracks.RestoreCustomText(AuthorizationHelper.GetLabel(288)); // "Find";
				}
			}
			catch (Exception exception)
			{
				chbSubfolders.Enabled = lblMusicSource.Enabled = cmbMusicSource.Enabled = btnFindLocalTracks.Enabled =
					true;
				btnFindLocalTracks.RestoreCustomText(AuthorizationHelper.GetLabel(288));
				// "Find";
				Logger.LogException("75092bfe-8a83-44ae-a09c-8375f6beda68", exception);
			}
		}

		/// <summary>
		/// Only the first matching mode runs, checked in this order: music folder, then rip folder,
		/// then record folder. Tooltips are refreshed in every case, including when no mode
		/// matches.
		/// </summary>
		private void cmbMusicSource_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (pMusicFolderSearch)
				{
					MusicFolderSearch();
				}
				else if (pRipToFolderSearch)
				{
					RipToFolderSearch();
				}
				else if (pRecordToFolderSearch)
				{
					RecordToFolderSearch();
				}
				UpdateMusicTabTooltips();
			}
			catch (Exception exception)
			{
				Logger.LogException("28ed7207-b9d5-43fc-b2da-aeb3fdb93777", exception);
			}
		}

		private void chbSubfolders_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				// Changes raised during startup, including those from loading settings, are
				// ignored until Initialize sets FormLoaded.
				if (!FormLoaded)
				{
					return;
				}

				LoadMusicList(true);
			}
			catch (Exception exception)
			{
				Logger.LogException("7b3bf33a-3185-4723-8cea-6dc71b9d933d", exception);
			}
		}

		private void tabMusic_Click(object sender, EventArgs e)
		{
			tabMusic.Focus();
		}

		private void btnFindLocalTracks_Click(object sender, EventArgs e)
		{
			try
			{
				// The button does two jobs. After a search-path search, whose completion labels it
				// with text 74, it calls LoadMusicList(true); in any other mode it toggles the
				// list view's search control.
				if (MusicExplorerCtr.pFileSearcher.pSearchMode == FileSearcher.SearchMode.ForSearchPath)
				{
					LoadMusicList(true);
				}
				else
				{
					MusicExplorerCtr.pLV.ToggleSearchControl(btnFindLocalTracks);
				}
			}
			catch (Exception exception)
			{
				Logger.LogException("7387bd9d-cadf-4f3f-bb7f-c666f231b474", exception);
			}
		}

		/// <summary>
		/// This handler is shared by the search-result list and lvRadioPlaylist, as the sender
		/// comparison further down shows. Any click records the sender for editing, but the context
		/// menu is built only on a right click and is rebuilt from scratch each time.
		/// </summary>
		private void listViewRadio_MouseClick(object sender, MouseEventArgs e)
		{
			try
			{
				ControlSelectedForEdit = (ExListView)sender;
				if (e.Button != MouseButtons.Right)
				{
					return;
				}
				// The image list is cleared and refilled in a fixed order, so the SetImageIndex
				// numbers below match it: 0 Play, 1 Rip, 2 iPod, 3 Add to Favorites, 5 Customize,
				// 7 Burn, 8 Server, 9 Remove, 10 Edit.
				imageList.Images.Clear();
				imageList.Images.Add(Resources.Play);
				imageList.Images.Add(Resources.Rip);
				imageList.Images.Add(Resources.iPodRed);
				imageList.Images.Add(Resources.AddToFavorites);
				imageList.Images.Add(Resources.iPodFolderWhite);
				imageList.Images.Add(Resources.Customize);
				imageList.Images.Add(Resources.CreatePlaylist);
				imageList.Images.Add(Resources.Burn);
				imageList.Images.Add(Resources.ServerBlack);
				imageList.Images.Add(Resources.Remove);
				imageList.Images.Add(Resources.Edit);

				var contextMenu = new ContextMenu();
				contextMenu.Popup += mnuContextMenu_Popup;

				var mnuPlay = new MenuItem();
				MenuExtender32x32.SetExtEnable(mnuPlay, true);
				MenuExtender32x32.SetImageIndex(mnuPlay, 0);
				mnuPlay.Text = AuthorizationHelper.GetLabel(156); // "Play";
				mnuPlay.Click += contextMnuItem_Click;
				contextMenu.MenuItems.Add(mnuPlay);

				// The Rip item has no click handler of its own and only holds the three rip
				// targets as a submenu. Each target's Name is its label text in lower case.
				var mnuRip = new MenuItem();
				MenuExtender32x32.SetExtEnable(mnuRip, true);
				MenuExtender32x32.SetImageIndex(mnuRip, 1);
				mnuRip.Text = AuthorizationHelper.GetLabel(431);
				mnuRip.Name = AuthorizationHelper.GetLabel(431).ToLower();

				var mnuRipToMusicFolder = new MenuItem();
				MenuExtender32x32.SetExtEnable(mnuRipToMusicFolder, true);
				MenuExtender32x32.SetImageIndex(mnuRipToMusicFolder, 8);
				mnuRipToMusicFolder.Text = AuthorizationHelper.GetLabel(166); // "Rip to Music Folder";
				mnuRipToMusicFolder.Name = AuthorizationHelper.GetLabel(166).ToLower();
				mnuRipToMusicFolder.Click += contextMnuItem_Click;
				mnuRip.MenuItems.Add(mnuRipToMusicFolder);

				var mnuRipToAudioCD = new MenuItem();
				MenuExtender32x32.SetExtEnable(mnuRipToAudioCD, true);
				MenuExtender32x32.SetImageIndex(mnuRipToAudioCD, 7);
				mnuRipToAudioCD.Text = AuthorizationHelper.GetLabel(407); // "Rip to Audio CD";
				mnuRipToAudioCD.Name = AuthorizationHelper.GetLabel(407).ToLower();
				mnuRipToAudioCD.Click += contextMnuItem_Click;
				mnuRip.MenuItems.Add(mnuRipToAudioCD);

				var mnuRipToIPod = new MenuItem();
				MenuExtender32x32.SetExtEnable(mnuRipToIPod, true);
				MenuExtender32x32.SetImageIndex(mnuRipToIPod, 2);
				mnuRipToIPod.Text = AuthorizationHelper.GetLabel(167); //"Rip to iPod";
				mnuRipToIPod.Name = AuthorizationHelper.GetLabel(167).ToLower();
				mnuRipToIPod.Click += contextMnuItem_Click;
				// When the iPod menu can be shown, one entry is added per iPod playlist. Each
				// entry's Name keeps the raw playlist key, while its Text gets the escaped form
				// for display.
				if(CanDisplayIPodMenu())
				{
					MenuItem mnuAddToIpodPlaylist = null;
				  

					// Small icons are indexed 0 folder, 1 create playlist and 2 iPod. The master
					// playlist gets the iPod icon and all other playlists get the folder icon.
					smallImageList.Images.Clear();
					smallImageList.Images.Add(Resources.iPodFolderWhite);
					smallImageList.Images.Add(Resources.CreatePlaylist);
					smallImageList.Images.Add(Resources.iPodRed);
					foreach (string key in IPodHelper.Playlists.Keys)
					{
						mnuAddToIpodPlaylist = new MenuItem();
						MenuExtender16x16.SetExtEnable(mnuAddToIpodPlaylist, true);
						if (IPodHelper.Playlists[key].Master)
						{
							MenuExtender16x16.SetImageIndex(mnuAddToIpodPlaylist, 2);
						}
						else
						{
							MenuExtender16x16.SetImageIndex(mnuAddToIpodPlaylist, 0);
						}
						mnuAddToIpodPlaylist.Name = key;
						mnuAddToIpodPlaylist.Text = Classes.Helper.EscapeMenuItemSpecialChars(key);
						mnuAddToIpodPlaylist.Click += contextMnuItem_Click;

						mnuRipToIPod.MenuItems.Add(mnuAddToIpodPlaylist);
					}

					// An item with text "-" and no image acts as a separator. The next item, "New
					// iPod playlist...", is marked as the default and uses its label as both Name
					// and Text.
					mnuAddToIpodPlaylist = new MenuItem();
					MenuExtender16x16.SetExtEnable(mnuAddToIpodPlaylist, true);
					MenuExtender16x16.SetImageIndex(mnuAddToIpodPlaylist, -1);
					mnuAddToIpodPlaylist.Text = "-";
					mnuRipToIPod.MenuItems.Add(mnuAddToIpodPlaylist);

					mnuAddToIpodPlaylist = new MenuItem();
					MenuExtender16x16.SetExtEnable(mnuAddToIpodPlaylist, true);
					MenuExtender16x16.SetImageIndex(mnuAddToIpodPlaylist, 1);
					mnuAddToIpodPlaylist.DefaultItem = true;
					mnuAddToIpodPlaylist.Name = mnuAddToIpodPlaylist.Text =
												AuthorizationHelper.GetLabel(168); //"New iPod playlist...";
					mnuAddToIpodPlaylist.Click += contextMnuItem_Click;
					mnuRipToIPod.MenuItems.Add(mnuAddToIpodPlaylist);
				}
				else
				{
					// Without the iPod menu, Rip to iPod is still added to the Rip submenu, but
					// disabled and with no children.
					mnuRipToIPod.Enabled = false;
				}
				mnuRip.MenuItems.Add(mnuRipToIPod);
				contextMenu.MenuItems.Add(mnuRip);

				// The same item becomes Remove, with icon 9 and a Properties item after it, in the
				// favorites list. In the search-result list it becomes Add to Favorites with icon
				// 3. All of these items go to contextMnuItem_Click.
				var mnuRemove = new MenuItem();
				mnuRemove.Click += contextMnuItem_Click;
				if (sender == lvRadioPlaylist)
				{
					MenuExtender32x32.SetExtEnable(mnuRemove, true);
					MenuExtender32x32.SetImageIndex(mnuRemove, 9);
					mnuRemove.Text = AuthorizationHelper.GetLabel(161); // "Remove";
					contextMenu.MenuItems.Add(mnuRemove);

					var mnuProperties = new MenuItem();
					mnuProperties.Click += contextMnuItem_Click;
					MenuExtender32x32.SetExtEnable(mnuProperties, true);
					MenuExtender32x32.SetImageIndex(mnuProperties, 10);
					mnuProperties.Text = AuthorizationHelper.GetLabel(172); // "Properties";
					contextMenu.MenuItems.Add(mnuProperties);
				}
				else
				{
					MenuExtender32x32.SetExtEnable(mnuRemove, true);
					MenuExtender32x32.SetImageIndex(mnuRemove, 3);
					mnuRemove.Text = AuthorizationHelper.GetLabel(188); // "Add to Favorites...";
					contextMenu.MenuItems.Add(mnuRemove);
				}

				if (pEnableCustomizationForLists)
				{
					var mnuCustomization = new MenuItem();
					MenuExtender32x32.SetExtEnable(mnuCustomization, true);
					MenuExtender32x32.SetImageIndex(mnuCustomization, 5);
					mnuCustomization.Text = AuthorizationHelper.GetLabel(155); // "Columns...";
					contextMenu.MenuItems.Add(mnuCustomization);
					mnuCustomization.Click += contextMnuItem_Click;
				}
				// The menu opens at the click point, given relative to the list that was clicked.
				contextMenu.Show((Control)sender, e.Location);
			}
			catch (Exception exception)
			{
				Logger.LogException("6aa961f2-c602-4f80-98fd-3b39b0a9d30d", exception);
			}
		}

		private void btnSearchRadio_Click(object sender, EventArgs e)
		{
			try
			{
				// The search button is a toggle: it cancels a search that is running and starts
				// one otherwise.
				if (RadioSearchInProgress())
				{
					CancelRadioSearch();
				}
				else
				{
					LaunchRadioSearch();
				}

			}
			catch (Exception exception)
			{
				Logger.LogException("db2011e2-a554-4b89-b730-c2a95f28535d", exception);
			}
		}

		private void btnShowMore_Click(object sender, EventArgs e)
		{
			try
			{
				if (!Classes.Helper.ConnectedToInternet(FormLoaded))
				{
					return;
				}

				// The search status is set to false before the extra page is requested;
				// ShoutcastSearcher_ShowMoreCompleted sets it back to true.
				UpdateSearchStatus(false);
				ShoutcastSearcher.ShowMore();
			}
			catch (Exception exception)
			{
				Logger.LogException("5bdc6631-d28e-458d-9dc2-24471bdd935c", exception);
			}
		}

		private void tabRadio_MouseClick(object sender, MouseEventArgs e)
		{
			tabRadio.Focus();
		}

		private void RadioFilterCtr_SelectionChanged(object sender, EventArgs e)
		{
			// Any filter change disables Show More. It is turned back on only when a search
			// completes and passes canShowMore, or when a re-sort finds more rows were shown.
			btnShowMore.Enabled = false;
		}

		private void RadioFilterCtr_SearchStatusChanged(object sender, EventArgs e)
		{
			// A change in search status from the filter control works like pressing the search
			// button, so it starts or cancels a search.
			btnSearchRadio_Click(sender, e);
		}

		private void listViewRadio_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				var lv = (ExListView)sender;
				// Nothing happens without an internet connection or without a selected item, and
				// only the first selected item is played.
				if (!Classes.Helper.ConnectedToInternet(true) || lv.SelectedItems.Count <= 0)
				{
					return;
				}

				if (lv == lvRadioPlaylist)
				{
					// Play from favorites store.
					var fs = RadioPlaylistStore.Instance[lv.SelectedItems[0].Name];
					PlayerCtr.LaunchFavoriteWMP(fs);
				}
				else
				{
					// Stream as Madam/Sir pleases
					PlayerCtr.LaunchRadioWMP(lv.SelectedItems[0], false);
				}
			}
			catch (Exception exception)
			{
				Logger.LogException("9fdea854-c79b-441a-9196-2a5ead7c2258", exception);
			}
		}

		private void listViewRadio_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			try
			{
				// Columns are matched by comparing each column's Name with localized labels, so a
				// column's Name must hold its label text. A click on any other column does
				// nothing.
				var clumnName = listViewRadio.Columns[e.Column].Name;
				if (clumnName == AuthorizationHelper.GetLabel(293)) // "Station";
				{
					ShoutcastSearcher.Sort(Classes.ShoutcastSearcher.RadioSortType.StationName);
				}
				else if (clumnName == AuthorizationHelper.GetLabel(294))
				{
					ShoutcastSearcher.Sort(Classes.ShoutcastSearcher.RadioSortType.BitRate); // "Bit rate";
				}
				else if (clumnName == AuthorizationHelper.GetLabel(389)) // "Genre";
				{
					ShoutcastSearcher.Sort(Classes.ShoutcastSearcher.RadioSortType.Genre);
				}
				else if (clumnName == AuthorizationHelper.GetLabel(348)) // "Listeners";
				{
					ShoutcastSearcher.Sort(Classes.ShoutcastSearcher.RadioSortType.Listeners);
				}
			}
			catch (Exception exception)
			{
				Logger.LogException("b0477829-d14e-4bcb-829f-29dd3ff69b14", exception);
			}
		}

		private void ShoutcastSearcher_SortOrderChanged(object sender,
														Dictionary<string, Classes.ShoutcastSearcher.RadioStation>
															stationList,
														Classes.ShoutcastSearcher.RadioSortType sortType)
		{
			try
			{
				// The count is taken before UpdateRadioListView replaces the rows. For example,
				// with 50 rows shown and 30 stations in the sorted list, Show More is enabled
				// again; otherwise its state is left as it was.
				var enableShowMore = listViewRadio.Items.Count > stationList.Count;
				UpdateRadioListView();
				if (enableShowMore)
				{
					btnShowMore.Enabled = true;
				}
			}
			catch (Exception exception)
			{
				Logger.LogException("9274370b-c529-4b87-b373-cfdb50b00d19", exception);
			}
		}

		private void ShoutcastSearcher_ShowMoreCompleted(object sender,
														 Dictionary<string, Classes.ShoutcastSearcher.RadioStation>
															 stationList, bool canShowMore)
		{
			try
			{
				// New stations are appended, then the last row is scrolled into view so the added
				// rows can be seen. The count check avoids indexing an empty list.
				AddToRadioListView(stationList);
				UpdateSearchStatus(true);
				btnShowMore.Enabled = canShowMore;
				if (listViewRadio.Items.Count > 0)
				{
					listViewRadio.Items[listViewRadio.Items.Count - 1].EnsureVisible();
				}
			}
			catch (Exception exception)
			{
				Logger.LogException("aae45094-6c74-48cc-9d94-4edeb3d70d53", exception);
			}
		}

		private void ShoutcastSearcher_DocumentCompleted(object sender,
														 Dictionary<string, Classes.ShoutcastSearcher.RadioStation> stationList,
														 Classes.ShoutcastSearcher.RadioSearchResult searchResult,
														 bool canShowMore)
		{
			try
			{
				UpdateRadioListViewColumns();
				UpdateRadioListView();
				UpdateSearchStatus(true);
				btnShowMore.Enabled = canShowMore;

				// The list and buttons are always refreshed, but warning and no-results boxes
				// appear only for a search the user started. Any other result shows no box.
				if (!UserTriggeredRadioSearch)
				{
					return;
				}

				if (searchResult == Classes.ShoutcastSearcher.RadioSearchResult.ShoutcastDown)
				{
					CustomMessageBox.Show(AuthorizationHelper.GetLabel(85), AuthorizationHelper.GetLabel(86),
										  MessageBoxButtons.OK,
										  MessageBoxIcon.Warning);
				}
				else if (searchResult == Classes.ShoutcastSearcher.RadioSearchResult.NoResults)
				{
					CustomMessageBox.Show(AuthorizationHelper.GetLabel(87), AuthorizationHelper.GetLabel(88),
										  MessageBoxButtons.OK,
										  MessageBoxIcon.Information);
				}
			}
			catch (Exception exception)
			{
				Logger.LogException("cc8216cd-5c98-4956-94c0-74ff2c3e46df", exception);
			}
		}

		private void listViewRadio_ItemDrag(object sender, ItemDragEventArgs e)
		{
			try
			{
				// Only a left-button drag starts. The data carries the favorite under its own type
				// and the source list's Name as text, and only a copy is offered.
				if (e.Button != MouseButtons.Left)
				{
					return;
				}

				var item = e.Item as ListViewItem;
				if (item == null)
				{
					return;
				}

				var dataObject = new DataObject();
				var favoriteStation = CreateFavorite(item);
				dataObject.SetData(typeof(FavoriteRadioStation), favoriteStation);
				dataObject.SetData(DataFormats.StringFormat, listViewRadio.Name);
				listViewRadio.DoDragDrop(dataObject, DragDropEffects.Copy);
			}
			catch (Exception exception)
			{
				Logger.LogException("db31b35b-f3dd-4540-873c-1a64c82fab66", exception);
			}
		}

		private void listViewRadio_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				// A drop is accepted only if the data holds a FavoriteRadioStation; anything else
				// shows the no-drop cursor.
				if (e.Data.GetDataPresent(typeof(FavoriteRadioStation)))
				{
					e.Effect = DragDropEffects.Copy;
				}
				else
				{
					e.Effect = DragDropEffects.None;
				}
			}
			catch (Exception exception)
			{
				Logger.LogException("14481689-2cf9-40a8-a3f0-f15cd56dd2f8", exception);
			}
		}

		private void lvRadioPlaylist_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				if (!e.Data.GetDataPresent(typeof(FavoriteRadioStation)))
				{
					return;
				}

				var favoriteStation = (FavoriteRadioStation)e.Data.GetData(typeof(FavoriteRadioStation));

				// A station whose PlaylistFileId is already a key in lvRadioPlaylist is ignored.
				// Otherwise it is added to the store's default playlist set, and the list view is
				// not changed here directly.
				if (lvRadioPlaylist.Items.ContainsKey(favoriteStation.PlaylistFileId))
				{
					return;
				}

				RadioPlaylistStore.Instance.AddStation(RadioPlaylistStore.Instance.DefaultPlaylistSet, favoriteStation);
			}
			catch (Exception exception)
			{
				Logger.LogException("f9623a88-e024-4724-88f2-a66abef6d780", exception);
			}
		}

		private void lvRadioPlaylist_ItemDrag(object sender, ItemDragEventArgs e)
		{
			try
			{
				if (e.Button != MouseButtons.Left)
				{
					return;
				}

				var item = e.Item as ListViewItem;
				if (item == null)
				{
					return;
				}

				// Builds the same kind of drag data as listViewRadio_ItemDrag, but names
				// lvRadioPlaylist as the source list.
				var dataObject = new DataObject();
				var favoriteStation = CreateFavorite(item);
				dataObject.SetData(typeof(FavoriteRadioStation), favoriteStation);
				dataObject.SetData(DataFormats.StringFormat, lvRadioPlaylist.Name);
				lvRadioPlaylist.DoDragDrop(dataObject, DragDropEffects.Copy);
			}
			catch (Exception exception)
			{
				Logger.LogException("13a26acb-df2e-4a76-b10d-7d589215bc32", exception);
			}
		}
	}
}
