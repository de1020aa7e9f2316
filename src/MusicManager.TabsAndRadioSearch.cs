/*
 * Sets up and drives the main form's tab pages, list views, tray icon and radio station search.
 * Init methods configure list columns and image lists once, and SetupSettingsCtrl subscribes form
 * handlers to events of controls inside the settings control. The music explorer's search folder
 * comes from one of three settings text boxes, chosen by the pMusicFolderSearch and
 * pRipToFolderSearch flags, and LoadMusicList applies that choice before loading tracks. A radio
 * search runs in three steps: LaunchRadioSearch clears the list and calls
 * UpdateSearchStatus(false), ShoutcastSearcher fills pStationList, and UpdateRadioListView or
 * AddToRadioListView turn those stations into rows. Whether a search is running is read back from
 * the search button's text, and favorites are built from whichever row the user picked. Each
 * method catches its own exceptions and logs them under a fixed identifier, so a failure stops
 * that method but does not propagate.
 */
using IxlaNex.Controls;
using MusicManager.Forms;
using MusicManager.Classes;
using MusicManager.Objects;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using MusicManager.BackgroundWorkers;
using static MusicManager.BackgroundWorkers.ID3Base;

namespace MusicManager
{
    internal partial class MusicManager : ExForm
    {
        #region Design
        /// <summary>
        /// Configures the rip list with item numbering, three small images (indexes 0, 1 and 2 in
        /// the order added) and five columns with fixed widths. Initialize is called last, after
        /// all columns exist.
        /// </summary>
        private void InitRipList()
        {
            try
            {
                ImageList imageList = new ImageList();
                listViewRip.pListViewItemSorter.pListHasItemNumbering = true;
                listViewRip.View = View.Details;
                imageList.Images.Add(Properties.Resources.Burn);
                imageList.Images.Add(Properties.Resources.iPodRed);
                imageList.Images.Add(Properties.Resources.ServerBlack);
                listViewRip.SmallImageList = imageList;
                listViewRip.LabelEdit = false;
                listViewRip.CheckBoxes = false;
                listViewRip.FullRowSelect = true;
                listViewRip.Sorting = SortOrder.Ascending;
                listViewRip.Columns.Add(BackgroundWorkers.AuthorizationHelper.GetLabel(253), 380, HorizontalAlignment.Left);
                listViewRip.Columns.Add(BackgroundWorkers.AuthorizationHelper.GetLabel(185), 70, HorizontalAlignment.Center);
                listViewRip.Columns.Add(BackgroundWorkers.AuthorizationHelper.GetLabel(295), 70, HorizontalAlignment.Center);
                listViewRip.Columns.Add(BackgroundWorkers.AuthorizationHelper.GetLabel(293), 300, HorizontalAlignment.Left);
                listViewRip.Columns.Add(BackgroundWorkers.AuthorizationHelper.GetLabel(621), 200, HorizontalAlignment.Left);
                listViewRip.Initialize();
            }
            catch (Exception exc)
            {
                Logger.LogException("a13c9b24-6410-499b-aa6e-8b21e709b62a", exc);
            }
        }

        /// <summary>
        /// Configures the playlist list with two small images and a single column.
        /// pAutoResizeColumnIndex 0 points at that only column.
        /// </summary>
        private void InitPlaylistList()
        {
            try
            {
                ImageList imageList = new ImageList();
                lvPlaylist.pAutoResizeColumnIndex = 0;
                lvPlaylist.View = View.Details;
                imageList.Images.Add(Properties.Resources.iPodRed);
                imageList.Images.Add(Properties.Resources.iPodFolderWhite);
                lvPlaylist.SmallImageList = imageList;
                lvPlaylist.LabelEdit = false;
                lvPlaylist.CheckBoxes = false;
                lvPlaylist.FullRowSelect = true;
                lvPlaylist.Sorting = SortOrder.Ascending;
                lvPlaylist.Columns.Add(BackgroundWorkers.AuthorizationHelper.GetLabel(296), 96, HorizontalAlignment.Left);
                lvPlaylist.Initialize();
            }
            catch (Exception exc)
            {
                Logger.LogException("96f07e62-6259-41d0-9ca1-91d0ee78036b", exc);
            }
        }

        /// <summary>
        /// Builds the tray icon's context menu and creates the icon hidden. Every item uses the
        /// same notifyMenuItem_Click handler, so that handler has to tell the items apart by
        /// sender.
        /// </summary>
        private void SetNotifyIcon()
        {
            try
            {
                // The image list is cleared first so the Exit image lands at index 0, which is the
                // index SetImageIndex assigns to the last menu item.
                smallImageList.Images.Clear();
                smallImageList.Images.Add(Properties.Resources.Exit);
                ContextMenu cm = new ContextMenu();
                MenuItem mi = new MenuItem();
                MenuExtender16x16.SetExtEnable(mi, true);
                mi.Index = 0;
                mi.Text = GetOpenMusicManagerText();
                mi.Click += new System.EventHandler(notifyMenuItem_Click);
                cm.MenuItems.Add(mi);
                // The middle item is added only when the stored database username differs from the
                // registered user name, so the menu has either two or three items.
                if (Settings.pDB.Username != pAuthorizationHelper.GetRegisteredUserName())
                {
                    mi = new MenuItem();
                    MenuExtender16x16.SetExtEnable(mi, true);
                    mi.Index = 1;
                    mi.Text = BackgroundWorkers.AuthorizationHelper.GetLabel(63);
                    mi.Click += new System.EventHandler(notifyMenuItem_Click);
                    cm.MenuItems.Add(mi);
                }
                mi = new MenuItem();
                MenuExtender16x16.SetExtEnable(mi, true);
                MenuExtender16x16.SetImageIndex(mi, 0);
                mi.Index = 3;
                mi.Text = BackgroundWorkers.AuthorizationHelper.GetLabel(292);
                mi.Click += new System.EventHandler(notifyMenuItem_Click);
                cm.MenuItems.Add(mi);
                // Creating the icon with the components container ties its disposal to the form's.
                // Visible stays false, so the icon does not show until other code sets it.
                NotifyIcon = new NotifyIcon(components);
                NotifyIcon.Icon = Properties.Resources.NotifyIcon;
                NotifyIcon.ContextMenu = cm;
                NotifyIcon.Text = this.Text;
                NotifyIcon.Visible = false;
                NotifyIcon.DoubleClick += new EventHandler(NotifyIcon_DoubleClick);
            }
            catch (Exception exc)
            {
                Logger.LogException("a9b39cc0-e9a1-4417-816e-3cc1991b52c1", exc);
            }
        }

        /// <summary>
        /// Subscribes form handlers to checkboxes, buttons and an event on the nested settings
        /// controls. Each call adds one more subscription per event, so calling this twice would
        /// make each handler run twice per event.
        /// </summary>
        private void SetupSettingsCtrl()
        {
            try
            {
                SettingsCtr.pRadioPlayerCtrl.pChbPlayFavoriteRadioOnStart.CheckedChanged += new System.EventHandler(chbPlayFavoriteRadioOnStart_CheckedChanged);
                SettingsCtr.pPlayerCtrl.pBtnBrowseMusicTabFolder.Click += new System.EventHandler(btnBrowseMusicTabFolder_Click);
                SettingsCtr.pPlayerCtrl.pChbExplorerIntegration.CheckedChanged += new System.EventHandler(chbExplorerIntegration_CheckedChanged);
                SettingsCtr.pRadioPlayerCtrl.pChbEnableShuffleRadio.CheckedChanged += new System.EventHandler(chbEnableShuffleRadio_CheckedChanged);
                SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.CheckedChanged += new System.EventHandler(chbEnableAdFree_CheckedChanged);
                SettingsCtr.pRadioPlayerCtrl.pChbEnableThumbDown.CheckedChanged += new System.EventHandler(chbEnableThumbDown_CheckedChanged);
                SettingsCtr.pRadioPlayerCtrl.pChbSaveFilteredFiles.CheckedChanged += new System.EventHandler(chbSaveFilteredFiles_CheckedChanged);
                SettingsCtr.pRadioPlayerCtrl.pBtnViewAdList.Click += new System.EventHandler(btnViewAdList_Click);
                SettingsCtr.pSoundRecorderCtrl.RecordToFolderChanged += new EventHandler(pSoundRecorderCtrl_RecordToFolderChanged);
                SettingsCtr.pStreamRipperCtrl.pBtnLibPath.Click += new System.EventHandler(btnLibPath_Click);
            }
            catch (Exception exc)
            {
                Logger.LogException("2beebbc5-f8d6-412e-8a8e-aa74924c91d4", exc);
            }
        }

        /// <summary>
        /// Builds the label for the menu item that opens the window. For example, if the custom
        /// text is null or the default title, the result is the label plus " Music Manager"; if the
        /// custom text is "Studio", the result is the label plus " Studio".
        /// </summary>
        private string GetOpenMusicManagerText()
        {
            string customTitle = CustHelper.GetCustomText(this);
            if (customTitle == null || customTitle == "IxlaNex Music Manager")
                return BackgroundWorkers.AuthorizationHelper.GetLabel(291) + " Music Manager";

            return BackgroundWorkers.AuthorizationHelper.GetLabel(291) + " " + customTitle;
        }
        #endregion
        #region Browsing
        /// <summary>
        /// Shows the shared folder dialog starting at currentPath and returns the chosen folder. On
        /// cancel or on an exception it returns currentPath unchanged, so callers can assign the
        /// result without checking it.
        /// </summary>
        private string BrowseToFolder(string currentPath)
        {
            try
            {
                // Reset clears any state left on the shared dialog by an earlier use before the
                // new starting path is set.
                FolderBrowser.Reset();
                FolderBrowser.SelectedPath = currentPath;
                if (FolderBrowser.ShowDialog(this) == DialogResult.OK)
                {
                    return FolderBrowser.SelectedPath;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("63260f74-c078-4539-bf59-2c16011b7f00", exc);
            }
            return currentPath;
        }
        #endregion
        #region Main Tab
        /// <summary>
        /// Removes a tab page or inserts it at a fixed spot relative to the other optional pages.
        /// Hiding or showing a page that is already in that state does nothing.
        /// </summary>
        private void DisplayTab(TabPage tab, bool show)
        {
            try
            {
                if (!show)
                {
                    if (mainTab.TabPages.Contains(tab))
                    {
                        if (tab.Contains(ActiveControl)) ActiveControl = mainTab; // Mono: removing the page of the active control can leave the selected index past the last page
                        mainTab.TabPages.Remove(tab);
                    }
                }
                else
                {
                    if (!mainTab.TabPages.Contains(tab))
                    {
                        // The anchor page starts as tabRadio and moves further along the chain
                        // Rip, IPod, Burn, depending on which of those pages are present. tabSplit
                        // anchors on tabMusic, and tabRip keeps tabRadio through the empty branch.
                        int i = 0;
                        TabPage before = tabRadio;
                        if (tab == tabSplit)
                        {
                            before = tabMusic;
                        }
                        else if (tab == tabRip)
                        {
                        }
                        else if (tab == tabIPod)
                        {
                            if (mainTab.TabPages.Contains(tabRip))
                            {
                                before = tabRip;
                            }
                        }
                        else if (tab == tabBurn)
                        {
                            if (mainTab.TabPages.Contains(tabIPod))
                            {
                                before = tabIPod;
                            }
                            else if (mainTab.TabPages.Contains(tabRip))
                            {
                                before = tabRip;
                            }
                        }
                        else if (tab == tabPlayer)
                        {
                            if (mainTab.TabPages.Contains(tabBurn))
                            {
                                before = tabBurn;
                            }
                            else if (mainTab.TabPages.Contains(tabIPod))
                            {
                                before = tabIPod;
                            }
                            else if (mainTab.TabPages.Contains(tabRip))
                            {
                                before = tabRip;
                            }
                        }
                        // i counts pages up to and including the anchor, so the new page goes
                        // directly after it. For example, with pages [Music, Radio, Rip] and
                        // anchor Radio, the loop stops at i = 2 and the page is inserted between
                        // Radio and Rip. If the anchor is missing, i equals the page count and the
                        // page is appended.
                        foreach (TabPage installedTab in mainTab.TabPages)
                        {
                            ++i;
                            if (installedTab == before)
                                break;
                        }
                        // The page is hidden before insertion; it becomes visible when the tab
                        // control shows it as the selected page.
                        tab.Visible = false;
                        mainTab.TabPages.Insert(i, tab);
                        // Of the pages handled here, only Rip and Burn take the selection when
                        // they are added.
                        if (NeedToSelectTab(tab))
                        {
                            mainTab.SelectedTab = tab;
                        }
                        this.Refresh();
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("7f2230d4-1876-4ce6-90e1-0adff0aa84be", exc);
            }
        }

        /// <summary>
        /// Lists the pages that should be brought to front when DisplayTab adds them.
        /// </summary>
        private bool NeedToSelectTab(TabPage tab)
        {
            return tab == tabRip || tab == tabBurn;
        }
        #endregion
        #region Music Tab
        /// <summary>
        /// Points the music explorer at one folder. pMusicFolderSearch takes priority over
        /// pRipToFolderSearch, and when neither flag is set the recorder output folder is used.
        /// Each folder is paired with its own label.
        /// </summary>
        private void SetMusicExplorerParameters()
        {
            try
            {
                if (pMusicFolderSearch) //wether from tab or command line
                {
                    MusicExplorerCtr.SetSearchPath(SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text, BackgroundWorkers.AuthorizationHelper.GetLabel(269));
                }
                else if (pRipToFolderSearch)
                {
                    MusicExplorerCtr.SetSearchPath(SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text, BackgroundWorkers.AuthorizationHelper.GetLabel(65));
                }
                else //Record Tab
                {
                    MusicExplorerCtr.SetSearchPath(SettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text, BackgroundWorkers.AuthorizationHelper.GetLabel(367));
                }
                // Subfolder inclusion follows the checkbox, and all file system event kinds are
                // monitored so the list can react to changes on disk.
                MusicExplorerCtr.pIncludeSubfolders = chbSubfolders.Checked;
                MusicExplorerCtr.pMonitoredFileSystemEvents = IxlaNex.Controls.MusicExplorerCtrl.FileSystemEvents.All;
            }
            catch (Exception exc)
            {
                Logger.LogException("53b7a1bf-7c01-4d3a-9eb9-dc37101438dc", exc);
            }
        }

        /// <summary>
        /// Applies the current search parameters, then loads tracks; promptForTagWriting is passed
        /// straight to LoadTracks.
        /// </summary>
        private void LoadMusicList(bool promptForTagWriting)
        {
            try
            {
                SetMusicExplorerParameters();
                // The search path has already been set at this point, so setting
                // pMusicFolderSearch for command-line arguments only changes the folder chosen by
                // later calls to SetMusicExplorerParameters.
                if (MusicExplorerCtr.pFileSearcher.pCommandLineArguments != null)
                {
                    pMusicFolderSearch = true;
                }
                MusicExplorerCtr.LoadTracks(promptForTagWriting);
            }
            catch (Exception exc)
            {
                Logger.LogException("198197e1-9811-4907-b21f-31132b0d8a12", exc);
            }
        }

        /// <summary>
        /// Replaces any settings folder that does not exist with a default folder under the user's
        /// Music folder and creates that folder. Returns true without changes when all three
        /// folders already exist, and false if an exception is thrown.
        /// </summary>
        internal bool EnsureMusicPathsAreValid()
        {
            try
            {
                if (!Directory.Exists(SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text) ||
                    !Directory.Exists(SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text) ||
                    !Directory.Exists(SettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text))
                {
                    // The rip library and the music tab share one default folder; the recorder
                    // gets a separate one, computed further down.
                    string defaultMusicPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Paths.DefaultMusicPath);
                    if (!Directory.Exists(SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text))
                    {
                        Helper.EnsureDirectoryExists(new DirectoryInfo(defaultMusicPath));
                        SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text = defaultMusicPath;
                    }
                    if (!Directory.Exists(SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text))
                    {
                        Helper.EnsureDirectoryExists(new DirectoryInfo(defaultMusicPath));
                        SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text = defaultMusicPath;
                    }
                    defaultMusicPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Paths.DefaultSoundRecorderPath);
                    if (!Directory.Exists(SettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text))
                    {
                        Helper.EnsureDirectoryExists(new DirectoryInfo(defaultMusicPath));
                        SettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text = defaultMusicPath;
                    }
                    // Only the rip library and music tab folders decide the result; the recorder
                    // folder is repaired but not checked here.
                    return Directory.Exists(SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text) && Directory.Exists(SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text);
                }
                return true;
            }
            catch (Exception exc)
            {
                Logger.LogException("7d732717-0c15-42eb-96a7-d8c2396dacc7", exc);
            }
            return false;
        }

        /// <summary>
        /// Sets the music tab folder as the search path. Tracks are loaded only after the form has
        /// loaded and only when there are no command-line arguments, so an explicit file list is
        /// not replaced.
        /// </summary>
        private void MusicFolderSearch()
        {
            try
            {
                MusicExplorerCtr.SetSearchPath(SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text, BackgroundWorkers.AuthorizationHelper.GetLabel(269));
                if (!FormLoaded)
                    return;
                else if (MusicExplorerCtr.pFileSearcher.pCommandLineArguments != null)
                    return;
                // LoadMusicList re-derives the path from the flags, so the flags must already
                // select the music tab for this folder to be the one loaded.
                LoadMusicList(true);
            }
            catch (Exception exc)
            {
                Logger.LogException("116d9f20-21a9-4cbb-a591-7387f3fdd53f", exc);
            }
        }

        /// <summary>
        /// Same pattern as MusicFolderSearch for the rip library folder, but without the
        /// command-line check.
        /// </summary>
        private void RipToFolderSearch()
        {
            try
            {
                MusicExplorerCtr.SetSearchPath(SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text, BackgroundWorkers.AuthorizationHelper.GetLabel(65));
                if (!FormLoaded)
                    return;
                LoadMusicList(true);
            }
            catch (Exception exc)
            {
                Logger.LogException("bd8f44a5-384a-4b40-a714-82da72d19bd5", exc);
            }
        }

        /// <summary>
        /// Same pattern for the recorder output folder; before the form has loaded only the path is
        /// set.
        /// </summary>
        private void RecordToFolderSearch()
        {
            try
            {
                MusicExplorerCtr.SetSearchPath(SettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text, BackgroundWorkers.AuthorizationHelper.GetLabel(367));
                if (!FormLoaded)
                    return;
                LoadMusicList(true);
            }
            catch (Exception exc)
            {
                Logger.LogException("bd8f44a5-384a-4b40-a714-82da72d19bd5", exc);
            }
        }
        #endregion

        /// <summary>
        /// Shows or hides the split tab using DisplayTab's placement rule, which puts it right
        /// after tabMusic.
        /// </summary>
        internal void DisplaySplitTab(bool show)
        {
            try
            {
                DisplayTab(tabSplit, show);
            }
            catch (Exception exc)
            {
                Logger.LogException("25531de6-6fb4-4a66-8f45-0e3e85084ad3", exc);
            }
        }

        #region Radio
        /// <summary>
        /// A search counts as running while the search button shows the text that
        /// UpdateSearchStatus(false) assigns, so changing that text elsewhere changes this result.
        /// </summary>
        private bool RadioSearchInProgress()
        {
            return btnSearchRadio.Text == BackgroundWorkers.AuthorizationHelper.GetLabel(400);
        }

        /// <summary>
        /// Stops the searcher, restores the button text and redraws the list from whatever stations
        /// pStationList already holds. UpdateSearchStatus(true) runs last, so its enabled states
        /// are the ones that remain.
        /// </summary>
        private void CancelRadioSearch()
        {
            try
            {
                ShoutcastSearcher.CancelSearch();
                btnSearchRadio.RestoreCustomText(BackgroundWorkers.AuthorizationHelper.GetLabel(622));
                btnShowMore.Enabled = false;
                UpdateRadioListView();
                UpdateSearchStatus(true);
            }
            catch (Exception exc)
            {
                Logger.LogException("e261591d-7788-46c1-830e-c09917d4159d", exc);
            }
        }

        /// <summary>
        /// Parameterless form of the search, treated as started by the user.
        /// </summary>
        private void LaunchRadioSearch()
        {
            LaunchRadioSearch(true);
        }

        /// <summary>
        /// Does nothing, including no UI change, when there is no internet connection. Otherwise it
        /// resets the UI, records whether the user started the search, and searches by the filter's
        /// keyword and genre.
        /// </summary>
        private void LaunchRadioSearch(bool userTriggered)
        {
            try
            {
                if (!Helper.ConnectedToInternet(FormLoaded))
                    return;
                InitUiForRadioSearch();
                UserTriggeredRadioSearch = userTriggered;
                ShoutcastSearcher.Search(RadioFilterCtr.pKeyword, RadioFilterCtr.pGenre);
            }
            catch (Exception exc)
            {
                Logger.LogException("bb4e94ee-4b87-4ded-bc06-46ec9d4fe34f", exc);
            }
        }

        /// <summary>
        /// Clears the radio list and its sort arrow before new results arrive. Focus and the
        /// scrollbar update happen only while the radio tab is selected. UpdateSearchStatus(false)
        /// then switches the buttons into the searching state that RadioSearchInProgress detects.
        /// </summary>
        private void InitUiForRadioSearch()
        {
            try
            {
                listViewRadio.RemoveSortArrow();
                listViewRadio.ClearItems();
                if (mainTab.SelectedTab == tabRadio)
                {
                    tabRadio.Focus();
                    UpdateRadioLVScrollbar(false);
                }
                UpdateSearchStatus(false);
            }
            catch (Exception exc)
            {
                Logger.LogException("7838cad1-3da6-4950-a3e3-5629d0bfffc4", exc);
            }
        }

        /// <summary>
        /// Keeps the genre column in line with the search type: it is removed for genre searches
        /// and restored from saved column settings for other searches. Column customization is
        /// saved after each change.
        /// </summary>
        private void UpdateRadioListViewColumns()
        {
            try
            {
                if (ShoutcastSearcher.pSearchType == ShoutcastSearcher.RadioSearchType.Genre)
                {
                    if (listViewRadio.Columns.ContainsKey(BackgroundWorkers.AuthorizationHelper.GetLabel(389)))
                    {
                        int genreColumnIndex = listViewRadio.Columns.IndexOfKey(BackgroundWorkers.AuthorizationHelper.GetLabel(389));
                        listViewRadio.Columns.RemoveByKey(BackgroundWorkers.AuthorizationHelper.GetLabel(389));
                        listViewRadio.SaveColumnCustomization();
                    }
                }
                else
                {
                    if (!listViewRadio.Columns.ContainsKey(BackgroundWorkers.AuthorizationHelper.GetLabel(389)))
                    {
                        // Index, display order and width come from Settings.pColumnInfos, keyed by
                        // the list's unique ID and then by the column label.
                        int index = Settings.pColumnInfos[listViewRadio.pUniqueID][BackgroundWorkers.AuthorizationHelper.GetLabel(389)].Index;
                        int displayIndex = Settings.pColumnInfos[listViewRadio.pUniqueID][BackgroundWorkers.AuthorizationHelper.GetLabel(389)].DisplayIndex;
                        int width = Settings.pColumnInfos[listViewRadio.pUniqueID][BackgroundWorkers.AuthorizationHelper.GetLabel(389)].Width;
                        ColumnHeader col = new ColumnHeader();
                        // Text and Name are both set to the label, because ContainsKey, IndexOfKey
                        // and RemoveByKey match on Name.
                        col.Text = col.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(389);
                        col.TextAlign = HorizontalAlignment.Left;
                        col.Width = width;
                        listViewRadio.Columns.Insert(index, col);
                        listViewRadio.Columns[index].DisplayIndex = displayIndex;
                        listViewRadio.SaveColumnCustomization();
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("ff2e5b6a-2743-4692-88e9-2d1d64e9517d", exc);
            }
        }

        /// <summary>
        /// Rebuilds the whole list from pStationList and adds every row in one AddRange call. An
        /// empty station list leaves the list cleared and skips the scrollbar update.
        /// </summary>
        private void UpdateRadioListView()
        {
            try
            {
                listViewRadio.ClearItems();
                if (ShoutcastSearcher.pStationList.Count == 0)
                    return;
                bool searchByGenre = ShoutcastSearcher.pSearchType == ShoutcastSearcher.RadioSearchType.Genre;
                int i = 1;
                // The array is sized to the station count and filled at i - 1 in key order, so
                // every slot is filled before AddRange.
                ListViewItem[] arLviStations = new ListViewItem[ShoutcastSearcher.pStationList.Count];
                foreach (string id in ShoutcastSearcher.pStationList.Keys)
                {
                    ShoutcastSearcher.RadioStation rs = ShoutcastSearcher.pStationList[id];
                    ListViewItem lviStation = new ListViewItem(rs.StationName);
                    lviStation.Name = id;
                    // The tooltip combines name, now playing, genre, listeners and bitrate through
                    // message 499.
                    lviStation.ToolTipText = BackgroundWorkers.AuthorizationHelper.GetMessage(499,rs.StationName, rs.NowPlaying, rs.Genre, rs.Listeners.ToString(), rs.BitRate.ToString());
                    
                    ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
                    // Sub-item order depends on the search type: for keyword searches it is genre,
                    // listeners, bitrate; for genre searches it is listeners, bitrate, genre. For
                    // example, a keyword result with 120 listeners at 128 gives sub-items "Rock",
                    // "120", "128" after the name. Each sub-item is named with its column label so
                    // CreateFavorite can read it by key.
                    if (!searchByGenre)
                    {
                        lvsi.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(389);
                        lvsi.Text = rs.Genre;
                        lviStation.SubItems.Add(lvsi);
                    }
                    lvsi = new ListViewItem.ListViewSubItem();
                    lvsi.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(348);
                    lvsi.Text = rs.Listeners.ToString();
                    lviStation.SubItems.Add(lvsi);
                    lvsi = new ListViewItem.ListViewSubItem();
                    lvsi.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(294);
                    lvsi.Text = rs.BitRate.ToString();
                    lviStation.SubItems.Add(lvsi);
                    if (searchByGenre)
                    {
                        lvsi = new ListViewItem.ListViewSubItem();
                        lvsi.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(389);
                        lvsi.Text = rs.Genre;
                        lviStation.SubItems.Add(lvsi);
                    }
                    arLviStations[i - 1] = lviStation;
                    ++i;
                }
                listViewRadio.AddRange(arLviStations);
                UpdateRadioLVScrollbar(true);
            }
            catch (Exception exc)
            {
                Logger.LogException("8058990b-4f40-495d-9b36-8b88e88c63bf", exc);
            }
        }

        /// <summary>
        /// Appends a batch of stations to the rows already shown, without clearing them and with no
        /// duplicate check. Rows are built the same way as in UpdateRadioListView, so the two
        /// methods must be changed together.
        /// </summary>
        private void AddToRadioListView(Dictionary<string, ShoutcastSearcher.RadioStation> stationList)
        {
            try
            {
                if (stationList.Count == 0)
                    return;
                bool searchByGenre = ShoutcastSearcher.pSearchType == ShoutcastSearcher.RadioSearchType.Genre ? true : false;
                foreach (string id in stationList.Keys)
                {
                    ShoutcastSearcher.RadioStation rs = stationList[id];
                    ListViewItem lviStation = new ListViewItem(rs.StationName);
                    lviStation.Name = id;
                    lviStation.ToolTipText = BackgroundWorkers.AuthorizationHelper.GetMessage(499,rs.StationName, rs.NowPlaying, rs.Genre, rs.Listeners.ToString(), rs.BitRate.ToString());
                    
                    ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
                    if (!searchByGenre)
                    {
                        lvsi.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(389);
                        lvsi.Text = rs.Genre;
                        lviStation.SubItems.Add(lvsi);
                    }
                    lvsi = new ListViewItem.ListViewSubItem();
                    lvsi.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(348);
                    lvsi.Text = rs.Listeners.ToString();
                    lviStation.SubItems.Add(lvsi);
                    lvsi = new ListViewItem.ListViewSubItem();
                    lvsi.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(294);
                    lvsi.Text = rs.BitRate.ToString();
                    lviStation.SubItems.Add(lvsi);
                    if (searchByGenre)
                    {
                        lvsi = new ListViewItem.ListViewSubItem();
                        lvsi.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(389);
                        lvsi.Text = rs.Genre;
                        lviStation.SubItems.Add(lvsi);
                    }

                    listViewRadio.Items.Add(lviStation);
                }
                UpdateRadioLVScrollbar(true);
            }
            catch (Exception exc)
            {
                Logger.LogException("9525230b-2255-41cb-8cd6-95676d3f2f44", exc);
            }
        }

        /// <summary>
        /// With done true, restores both button texts, enables the search button and re-enables
        /// filter editing and the show-more button. With done false, sets the texts
        /// RadioSearchInProgress checks for and disables filter editing and show-more. The search
        /// button's enabled state is not changed in that case.
        /// </summary>
        private void UpdateSearchStatus(bool done)
        {
            try
            {
                if (done)
                {
                    btnSearchRadio.RestoreCustomText(BackgroundWorkers.AuthorizationHelper.GetLabel(622));
                    btnSearchRadio.Enabled = true;
                    btnShowMore.RestoreCustomText(BackgroundWorkers.AuthorizationHelper.GetLabel(315));
                }
                else
                {
                    btnSearchRadio.Text = BackgroundWorkers.AuthorizationHelper.GetLabel(400);
                    btnShowMore.Text = BackgroundWorkers.AuthorizationHelper.GetLabel(297);
                }

                RadioFilterCtr.pEnableFields = done;
                btnShowMore.Enabled = done;
            }
            catch (Exception exc)
            {
                Logger.LogException("3aba5de6-bc79-4056-ad0d-faa4bed1f325", exc);
            }
        }

        /// <summary>
        /// Builds a playlist row keyed by the station's playlist file id. Genre and bitrate
        /// sub-items are always added and left empty when Tags has no value, so CreateFavorite can
        /// still find them by key.
        /// </summary>
        private ListViewItem CreateRadioPlaylistLvi(FavoriteRadioStation station)
        {
            ListViewItem lviStation = new ListViewItem(station.StationName);
            lviStation.Name = station.PlaylistFileId;

            ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(389);
            if (station.Tags != null)
                lvsi.Text = station.Tags.Value.Genre;
            lviStation.SubItems.Add(lvsi);

            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = BackgroundWorkers.AuthorizationHelper.GetLabel(294);
            if (station.Tags != null)
                lvsi.Text = station.Tags.Value.Bitrate.ToString();
            lviStation.SubItems.Add(lvsi);

            return lviStation;
        }

        /// <summary>
        /// The set name is used as both display text and key, so rows for two sets with the same
        /// name share a key.
        /// </summary>
        private ListViewItem CreateRadioPlaylistSetLvi(PlaylistSet playlistSet)
        {
            ListViewItem lviStation = new ListViewItem(playlistSet.Name);
            lviStation.Name = playlistSet.Name;
            return lviStation;
        }

        /// <summary>
        /// Turns a list row into a favorite. The station name comes from the current search results
        /// first, then from the saved playlist store, and otherwise from the row text.
        /// </summary>
        private FavoriteRadioStation CreateFavorite(ListViewItem lvi)
        {
            string stationName = null;
            if (ShoutcastSearcher.pStationList.ContainsKey(lvi.Name))
                stationName = ShoutcastSearcher.pStationList[lvi.Name].StationName;
            else if (RadioPlaylistStore.Instance.HasStation(lvi.Name))
                stationName = RadioPlaylistStore.Instance[lvi.Name].StationName;
            else
                stationName = lvi.Text;

            // SubItems[key] needs sub-items named with the bitrate and genre labels, which every
            // row built in this class has. An empty bitrate becomes 0; "128" becomes 128u. Any
            // other text that is not an unsigned number makes uint.Parse throw to the caller,
            // because this method has no catch.
            return new FavoriteRadioStation
            {
                Tags = new ID3Tags
                {
                    Bitrate = string.IsNullOrEmpty(lvi.SubItems[BackgroundWorkers.AuthorizationHelper.GetLabel(294)].Text) ? 0u : uint.Parse(lvi.SubItems[BackgroundWorkers.AuthorizationHelper.GetLabel(294)].Text),
                    Genre = lvi.SubItems[BackgroundWorkers.AuthorizationHelper.GetLabel(389)].Text
                },
                PlaylistFileId = lvi.Name,
                StationName = stationName,
                MinTrackSize = SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex,
                SmartReplace = SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked,
                OverrideDefaultRipperSettings = false
            };
        }

        /// <summary>
        /// Refills the play-on-start dropdown from the playlist store and keeps the previous
        /// choice. The choice is matched by playlist file id rather than by list position, so it
        /// survives reordering.
        /// </summary>
        private void UpdatePlayFavoriteOnStartDropdown()
        {
            try
            {
                string playlistFileIdOfCurrentFavoriteToStart = null;
                FavoriteRadioStation fris;
                if (SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.SelectedItem != null)
                {
                    fris = RadioPlaylistStore.Instance.GetStationByName(SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.SelectedItem.ToString());
                    if (fris != null)
                        playlistFileIdOfCurrentFavoriteToStart = fris.PlaylistFileId;
                }

                SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.Items.Clear();
                int i = 0;
                bool found = false;
                // i counts the stations before the match, compared without regard to case. For
                // example, with a store of A, B, C and B selected before, i stops at 1 and B is
                // selected again. If no station matches, the dropdown is left with no selection.
                foreach (FavoriteRadioStation fr in RadioPlaylistStore.Instance)
                {
                    if (playlistFileIdOfCurrentFavoriteToStart != null && !found)
                    {
                        if (fr.PlaylistFileId.Equals(playlistFileIdOfCurrentFavoriteToStart, StringComparison.CurrentCultureIgnoreCase))
                            found = true;
                        else
                        {
                            ++i;
                        }
                    }
                    SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.Items.Add(fr.StationName);
                }
                if (found)
                    SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.SelectedIndex = i;
            }
            catch (Exception exc)
            {
                Logger.LogException("d372efbf-1734-462a-aaaa-129afcd8492d", exc);
            }
        }
        #endregion

        /// <summary>
        /// While the player tab is selected, switches to the music tab if Windows reports a running
        /// screen saver.
        /// </summary>
        internal void CheckIfScreenSaverIsRunning()
        {
            try
            {
                if (mainTab.SelectedTab == tabPlayer)
                {
                    int retValue = -1;
                    int sysRetVal = 1;

                    //Ask the system if the screen saver is running
                    sysRetVal = SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref retValue, 0);

                    // SystemParametersInfo returns nonzero on success and sets retValue to nonzero
                    // while a screen saver is running, so both values have to be nonzero.
                    if (sysRetVal != 0 && retValue != 0)
                    {
                        mainTab.SelectedTab = tabMusic;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("cdab6f93-c560-4f86-8669-d45af1bb3071", exc);
            }
        }       
    }
}
