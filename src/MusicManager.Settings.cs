/*
 * Links the main form's player to the rest of the window, and saves and restores its settings.
 * NavigateToNowPlaying branches on the player's playback mode. It finds the list row for what is
 * playing, then switches tab, focuses and selects it, or for favourites only shows a message. The
 * mini player, burn tab and iPod menu helpers add and remove controls and fix up the layout by
 * hand or by docking, depending on the skin type. LoadAllSettings and SaveAllSettings read and
 * write the same keys through Settings, most of them named after the control they belong to. Every
 * method catches its own exceptions and logs them with a fixed identifier instead of passing them
 * on.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;
using Microsoft.Win32;
using WMPLib;
using TagLib;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.Extensions.Custom;
using MusicManager.Forms;

namespace MusicManager
{
    partial class MusicManager : ExForm
    {
        /// <summary>
        /// Shows the entry for the media now playing, chosen by PlayerCtr.pCurrentPlaybackMode. The
        /// guard below runs before any mode branch, so the radio and favourite branches also run
        /// only when the current media's sourceURL names an existing file.
        /// </summary>
        internal void NavigateToNowPlaying()
        {
            try
            {
                if (PlayerCtr.pWMP.currentMedia == null || !System.IO.File.Exists(PlayerCtr.pWMP.currentMedia.sourceURL)) { return; }
                FileInfo file = new FileInfo(PlayerCtr.pWMP.currentMedia.sourceURL);
                // Lowercased so the row search below matches regardless of case, because the
                // column text is lowercased too.
                string path = file.FullName.ToLower();
                    
                if (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.Music)
                {
                    #region Music
                    MusicExplorerCtrl musicExplorerCtr = null;
                    TabPage tabPage = null;

                    // The first explorer reporting pWMPSource wins, checked in this order: music
                    // tab, all recorded tracks, recently recorded tracks. The recorder branches
                    // also bring their sub-view to the front before a row is selected in it.
                    if (MusicExplorerCtr.pWMPSource)
                    {
                        musicExplorerCtr = MusicExplorerCtr;
                        tabPage = tabMusic;
                    }
                    else if (SoundRecorderCtr.pAllRecordedTracksMusicExplorerCtr.pWMPSource)
                    {
                        musicExplorerCtr = SoundRecorderCtr.pAllRecordedTracksMusicExplorerCtr;
                        tabPage = tabRecorder;
                        SoundRecorderCtr.DisplayAllRecordedTracksCtr();
                    }
                    else if (SoundRecorderCtr.pRecentlyRecordedTracksMusicExplorerCtr.pWMPSource)
                    {
                        musicExplorerCtr = SoundRecorderCtr.pRecentlyRecordedTracksMusicExplorerCtr;
                        tabPage = tabRecorder;
                        SoundRecorderCtr.DisplayRecentlyRecordedTracksCtr();
                    }

                    // The old selection is cleared first so that only the matched row ends up
                    // selected. If no row matches, the list is left with nothing selected and the
                    // tab is not switched.
                    musicExplorerCtr.pLV.SelectedItems.Clear();
                    foreach (ListViewItem item in musicExplorerCtr.pLV.Items)
                    {
                        // The subitem is looked up by the text GetLabel(184) returns. The iPod
                        // branch below compares against that same column.
                        if (item.SubItems[AuthorizationHelper.GetLabel(184)].Text.ToLower() == path)
                        {
                            // The tab is switched, and the list focused, only once a matching row
                            // has been found.
                            mainTab.SelectedTab = tabPage;
                            musicExplorerCtr.pLV.Focus();
                            item.Selected = true;
                            item.EnsureVisible();
                            break;
                        }
                    }
                    #endregion
                }
                else if (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.IPod)
                {
                    #region IPod
                    // Only acts when the device monitor reports a compatible device and the iPod
                    // tab is currently on mainTab.
                    if (!iPodMonitor.pCompatible || !mainTab.TabPages.Contains(tabIPod)) { return; }
                    if (PlayerCtr.pWMP.currentPlaylist == null) { return; }

                    // The playlist row key is the WMP playlist name. For iPhone/iTouch devices it
                    // is the helper's current playlist name instead. Either way it must be a key
                    // in lvPlaylist, or the method stops.
                    string key = PlayerCtr.pWMP.currentPlaylist.name;
                    bool iPhone = iPodMonitor.pIPhoneITouch;
                    if (iPhone) { key = PlayerCtr.pIPodWMPHelper.pCurrentPlaylist.Name; }

                    if (!lvPlaylist.Items.ContainsKey(key)) { return; }
                    mainTab.SelectedTab = tabIPod;
                    lvPlaylist.Focus();
                    lvPlaylist.Items[key].Selected = true;
                    lvPlaylist.Items[key].EnsureVisible();
                    
                    // Selecting the playlist row comes first, because GetSelectedTrackListView
                    // returns the track list for the current selection. A null result ends the
                    // navigation with only the playlist selected.
                    ExListView lv = GetSelectedTrackListView();
                    if (lv == null) { return; }
                    lv.Focus();
                    lv.SelectedItems.Clear();

                    if (iPhone)
                    {
                        // iPhone/iTouch tracks are found by a stored row index instead of a
                        // search. An index outside lv.Items makes the indexer throw, which the
                        // catch block logs.
                        lv.Items[PlayerCtr.pIPodWMPHelper.pListViewTrackIndex].Selected = true;
                        lv.Items[PlayerCtr.pIPodWMPHelper.pListViewTrackIndex].EnsureVisible();

                        ControlSelectedForEdit = lv;
                        UpdateIPodUI(false);
                    }
                    else
                    {
                        // Other devices match the current item's sourceURL against the path
                        // column, ignoring case under the current culture, and stop at the first
                        // hit.
                        string sourceURL = PlayerCtr.pWMP.Ctlcontrols.currentItem.sourceURL;
                        foreach (ListViewItem item in lv.Items)
                        {
                            if (item.SubItems[AuthorizationHelper.GetLabel(184)].Text.Equals(sourceURL, StringComparison.CurrentCultureIgnoreCase))
                            {
                                item.Selected = true;
                                item.EnsureVisible();

                                // The edit target and the iPod UI are updated only when a track
                                // row was actually selected.
                                ControlSelectedForEdit = lv;
                                UpdateIPodUI(false);
                                break;
                            }
                        }
                    }
                    #endregion
                }
                else if (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.Radio)
                {
                    #region Radio
                    // Radio mode navigates only while the current ripper reports IsRippingExt. It
                    // finds the station row by the ripper's pPlaylistFileId.
                    if (!PlayerCtr.pCurrentWMPRipper.IsRippingExt()) { return; }

                    if (!listViewRadio.Items.ContainsKey(PlayerCtr.pCurrentWMPRipper.pPlaylistFileId))
                    {
                        // A station missing from listViewRadio produces message 620 naming the
                        // station, instead of a silent return.
                        CustomMessageBox.Show(AuthorizationHelper.GetMessage(620, PlayerCtr.pCurrentWMPRipper.pStationName), AuthorizationHelper.GetLabel(255), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    mainTab.SelectedTab = tabRadio;
                    listViewRadio.Focus();
                    listViewRadio.Items[PlayerCtr.pCurrentWMPRipper.pPlaylistFileId].Selected = true;
                    listViewRadio.Items[PlayerCtr.pCurrentWMPRipper.pPlaylistFileId].EnsureVisible();
                    #endregion
                }
                else if (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.SimpleRadio)
                {
                    #region SimpleRadio
                    // SimpleRadio looks the row up by the WMP helper's pKey rather than a ripper
                    // id. It shows the same message when the key is missing.
                    if (!listViewRadio.Items.ContainsKey(PlayerCtr.pWMPHelper.pKey))
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetMessage(620, PlayerCtr.pWMPHelper.pStationName), AuthorizationHelper.GetLabel(255), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    mainTab.SelectedTab = tabRadio;
                    listViewRadio.Focus();
                    listViewRadio.Items[PlayerCtr.pWMPHelper.pKey].Selected = true;
                    listViewRadio.Items[PlayerCtr.pWMPHelper.pKey].EnsureVisible();
                    #endregion
                }
                else if (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.Favorite)
                {
                    #region Favorite
                    // Favourite mode has no list to navigate. It only shows message 265 naming the
                    // station, and only while ripping with a non-empty station name.
                    if (!PlayerCtr.pCurrentWMPRipper.IsRippingExt() || PlayerCtr.pCurrentWMPRipper.pFRS == null ||
                        String.IsNullOrEmpty(PlayerCtr.pCurrentWMPRipper.pFRS.StationName)) { return; }
                    CustomMessageBox.Show(AuthorizationHelper.GetMessage(265, PlayerCtr.pCurrentWMPRipper.pFRS.StationName),
                                            AuthorizationHelper.GetLabel(255), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    #endregion
                }
                else if (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.SimpleFavorite)
                {
                    #region SimpleFavorite
                    // SimpleFavorite gets the station name from RadioPlaylistStore by the helper's
                    // playlist file id. An id the store does not hold leaves the name empty, so no
                    // message appears.
                    if (String.IsNullOrEmpty(PlayerCtr.pWMPHelper.pPlaylistFileId)) { return; }
                    string stationName = String.Empty;
                    if (RadioPlaylistStore.Instance.HasStation(PlayerCtr.pWMPHelper.pPlaylistFileId))
                    {
                        stationName = RadioPlaylistStore.Instance[PlayerCtr.pWMPHelper.pPlaylistFileId].StationName;
                    }
                    if (!String.IsNullOrEmpty(stationName))
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetMessage(265, stationName),
                                                AuthorizationHelper.GetLabel(255), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("406d5beb-ef8a-433b-a74e-9103da4b0b4d", ex);
            }
        }

        /// <summary>
        /// Writes the ripper's saved radio text back onto its station rows. It then clears
        /// pRadioText and resets pRadioPlayerAction to None. The overload catches its own
        /// exceptions, so the reset happens even if the write fails. A second call finds empty text
        /// and changes nothing.
        /// </summary>
        internal void PutBackRadioText(BackgroundWorkers.Ripper sr)
        {
            try
            {
                PutBackRadioText(sr.pPlaylistFileId, sr.pRadioText);
                sr.pRadioText = String.Empty;
                sr.pRadioPlayerAction = AdvancedRadioPlayerAction.None;
            }
            catch (Exception ex)
            {
                Logger.LogException("61b3b21b-f07f-4c41-aa87-38b7544a045d", ex);
            }
        }

        /// <summary>
        /// Sets the row text in both lvRadioPlaylist and listViewRadio for the given key. A list
        /// that lacks the key is skipped. An empty or null key or text leaves both lists untouched.
        /// </summary>
        internal void PutBackRadioText(string key, string radioText)
        {
            try
            {
                if (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(radioText)) { return; }

                if (lvRadioPlaylist.Items.ContainsKey(key))
                {
                    lvRadioPlaylist.Items[key].Text = radioText;
                }

                if (listViewRadio.Items.ContainsKey(key))
                {
                    listViewRadio.Items[key].Text = radioText;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("5e316a4a-94c4-4b2d-a7c1-d053d144b04e", ex);
            }
        }

        /// <summary>
        /// The Contains check makes repeated calls do nothing. With the custom skin, docking places
        /// the mini player above the tabs. Otherwise the layout is set by hand: the tab control
        /// shrinks by the mini player's height, the mini player goes just under the menu strip, and
        /// the tabs move below it. Example: menu strip at Y=0 with height 24 and a mini player 60
        /// high puts the mini player at Y=24 and the tabs at Y=84, 60 pixels shorter.
        /// </summary>
        private void ShowMiniPlayer()
        {
            try
            {
                if (Controls.Contains(MiniPlayerCtr)) { return; }

                if (MusicManager.SType == SkinType.Custom)
                {
                    MiniPlayerCtr.Dock = DockStyle.Top;
                    mainTab.Dock = DockStyle.Fill;
                }
                else
                {
                    MiniPlayerCtr.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    mainTab.Height -= MiniPlayerCtr.Height;
                    MiniPlayerCtr.Width = mainTab.Width;
                    MiniPlayerCtr.Location = new Point(mainTab.Location.X, menuStrip.Location.Y + menuStrip.Height);
                    mainTab.Location = new Point(mainTab.Location.X, menuStrip.Location.Y + menuStrip.Height + MiniPlayerCtr.Height);
                }

                Controls.Add(MiniPlayerCtr);
                MiniPlayerCtr.Visible = true;
                Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogException("a9242639-3e24-402a-a8f5-1b849ec10d75", ex);
            }
        }

        private void HideMiniPlayer()
        {
            try
            {
                // Returns early when the mini player is not on the form, so the tab height is
                // never enlarged twice.
                if (!Controls.Contains(MiniPlayerCtr)) { return; }

                MiniPlayerCtr.Visible = false;
                Controls.Remove(MiniPlayerCtr);
                if (MusicManager.SType == SkinType.Custom)
                {
                    mainTab.Dock = DockStyle.Fill;
                }
                else
                {
                    // Undoes the manual layout from ShowMiniPlayer: the tabs go back to just under
                    // the menu strip at X=0 and regain the mini player's height.
                    mainTab.Location = new Point(0, menuStrip.Location.Y + menuStrip.Height);
                    mainTab.Height += MiniPlayerCtr.Height;
                }
                Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogException("6f02e01c-23d5-44c4-899c-49a907e568fa", ex);
            }
        }

        /// <summary>
        /// pUseMiniPlayer decides whether the player appears as the mini player above the tabs or
        /// as the Player tab. Both paths are routed through the matching show/hide helper.
        /// </summary>
        private void UpdatePlayerVisibility(bool visible)
        {
            try
            {
                if (visible)
                {
                    if (pUseMiniPlayer) { ShowMiniPlayer(); }
                    else { DisplayTab(tabPlayer, true); }
                }
                else
                {
                    if (pUseMiniPlayer) { HideMiniPlayer(); }
                    else { DisplayTab(tabPlayer, false); }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("172f0818-0630-4011-9350-4f6cb877789b", ex);
            }
        }

        /// <summary>
        /// Checks whether tabBurn is on mainTab before DisplayTab changes that. The track list is
        /// then initialised only when the tab was absent before this call and is now being shown.
        /// </summary>
        internal void DisplayBurnTab(bool show)
        {
            try
            {
                bool firstTimeDisplayed = !mainTab.TabPages.Contains(tabBurn);

                DisplayTab(tabBurn, show);

                if (show && firstTimeDisplayed) { BurnCtr.InitTrackListView(); }
            }
            catch (Exception ex)
            {
                Logger.LogException("fd491186-017f-4951-bd97-b99dd88c76a7", ex);
            }
        }

        /// <summary>
        /// Answers false without asking BurnCtr while the burn tab is not shown, and also false
        /// when an exception is logged.
        /// </summary>
        internal bool FileInUseByBurner(FileInfo fi)
        {
            try
            {
                if (!mainTab.TabPages.Contains(tabBurn)) { return false; }
                return BurnCtr.FileInUse(fi);
            }
            catch (Exception ex)
            {
                Logger.LogException("0e10fb6e-7438-4ac1-a63f-c2a9d5f9b464", ex);
            }
            return false;
        }

        /// <summary>
        /// Asks BurnCtr about a track by id. The result is false when the tab guard fails or an
        /// exception is logged.
        /// </summary>
        internal bool FileInUseByBurner(int trackId)
        {
            try
            {
                if (!mainTab.TabPages.Contains(tabIPod)) { return false; }
                return BurnCtr.FileInUse(trackId);
            }
            catch (Exception ex)
            {
                Logger.LogException("b2a09e11-9565-453e-aa5a-f715eaf0fc14", ex);
            }
            return false;
        }

        /// <summary>
        /// Keys are lowercased here and in DoNotShowAgain, so keys differing only in case count as
        /// the same dialog. The default answer is true, also when an exception is logged, for
        /// example a null key failing at ToLower.
        /// </summary>
        internal static bool CanMessageBeShown(string key)
        {
            try
            {
                key = key.ToLower();
                if (Settings.pDB.DoNotShowDialogs.Contains(key)) { return false; }
            }
            catch (Exception ex)
            {
                Logger.LogException("bcffefae-d580-4274-807d-38563049adee", ex);
            }
            return true;
        }

        /// <summary>
        /// Adds the lowercased key to the stored list only if it is not already there, so the list
        /// holds no duplicates. A null key throws at ToLower and is logged, and nothing is added.
        /// </summary>
        internal static void DoNotShowAgain(string key)
        {
            try
            {
                key = key.ToLower();
                if (!Settings.pDB.DoNotShowDialogs.Contains(key)) { Settings.pDB.DoNotShowDialogs.Add(key); }
            }
            catch (Exception ex)
            {
                Logger.LogException("078e0692-6aec-4d7c-8504-c1fe57f92293", ex);
            }
        }

        /// <summary>
        /// Reads every stored value with a default used when nothing is stored, and converts it
        /// into the control state. All reads share one try block, so one failed conversion skips
        /// every assignment after it. The load event fires last, so the other wrapped controls load
        /// after these values are in place.
        /// </summary>
        private void LoadAllSettings()
        {
            try
            {
                #region MusicManager
                // One stored value sets both the menu check mark and the form's TopMost.
                TopMost = tsmiTopmost.Checked = Convert.ToBoolean(Settings.GetValue(tsmiTopmost.Name, false));
                // Size keys are the form's Name joined with a label text. SaveAllSettings writes
                // the same two keys.
                Width = Convert.ToInt32(Settings.GetValue(Name + AuthorizationHelper.GetLabel(490), ComplexConstants.DefaultMMSize.Width));
                Height = Convert.ToInt32(Settings.GetValue(Name + AuthorizationHelper.GetLabel(491), ComplexConstants.DefaultMMSize.Height));
                #endregion

                #region PlayerCtrl
                chbSubfolders.Checked = Convert.ToBoolean(Settings.GetValue(chbSubfolders.Name, true));
                #endregion

                #region RadioFilterCtrl
                // Combo indexes go through Helper.SetSelectedIndex with the stored index and a
                // fallback of 0.
                Helper.SetSelectedIndex(RadioFilterCtr.pCmbGenre, Convert.ToInt32(Settings.GetValue(RadioFilterCtr.pCmbGenre.Name, 0)), 0);

                Helper.SetSelectedIndex(RadioFilterCtr.pCmbSubGenre, Convert.ToInt32(Settings.GetValue(RadioFilterCtr.pCmbSubGenre.Name, 0)), 0);

                RadioFilterCtr.pTxtKeyword.Text = Convert.ToString(Settings.GetValue(RadioFilterCtr.pTxtKeyword.Name, AuthorizationHelper.GetLabel(427)));

                RadioFilterCtr.pRdbSearchByKeyword.Checked = Convert.ToBoolean(Settings.GetValue(RadioFilterCtr.pRdbSearchByKeyword.Name, false));
                // Only the keyword button's state is stored. The genre button is set to its
                // opposite, so exactly one of the two ends up checked.
                RadioFilterCtr.pRdbSearchByGenre.Checked = !RadioFilterCtr.pRdbSearchByKeyword.Checked;
                #endregion

                #region SettingsCtrl
                // Both library folders default to the same folder under the user's My Music joined
                // with Paths.DefaultMusicPath.
                string defaultMusicPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Paths.DefaultMusicPath);

                SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text = Convert.ToString(Settings.GetValue(SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Name, defaultMusicPath));

                SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text = Convert.ToString(Settings.GetValue(
                                                                    SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Name, defaultMusicPath));
                
                // Runs after both path text boxes are filled, so it checks the loaded values
                // rather than the designer's.
                EnsureMusicPathsAreValid();
                
                Helper.SetSelectedIndex(SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize,
                                        Convert.ToInt32(Settings.GetValue(SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.Name, 5)), 5);

                SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked =
                    Convert.ToBoolean(Settings.GetValue(SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Name, true));

                // Explorer integration reflects what Helper reports now, not a stored value.
                // SaveAllSettings does not write it.
                SettingsCtr.pPlayerCtrl.pChbExplorerIntegration.Checked = Helper.ShellExtensionInstalled();
                SettingsCtr.pPlayerCtrl.pChbExplorerIntegration.Enabled = Helper.RunningInstalledVersion();

                SettingsCtr.pRadioPlayerCtrl.pChbPlayFavoriteRadioOnStart.Checked =
                    Convert.ToBoolean(Settings.GetValue(SettingsCtr.pRadioPlayerCtrl.pChbPlayFavoriteRadioOnStart.Name, false));

                // The favourite-on-start combo defaults to -1 when the radio store is empty and to
                // 0 otherwise. This value is both the default and the fallback. Example: three
                // stored stations and no saved value select index 0.
                int setFavIndex = -1;
                if (RadioPlaylistStore.Instance.Count > 0) { setFavIndex = 0; }

                Helper.SetSelectedIndex(SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart,
                                        Convert.ToInt32(Settings.GetValue(SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.Name, setFavIndex)), setFavIndex);

                // Each box is checked only when the stored preference is true and the store holds
                // at least two stations. Ad-free defaults to false and thumb-down to true.
                // Example: one station with thumb-down stored as true leaves thumb-down unchecked.
                bool wantAdFree = false;
                bool wantThumbDown = false;
                bool needAdFreeThumbDown = false;
                if (Settings != null && RadioPlaylistStore.Instance.Count >= 2) { needAdFreeThumbDown = true; }
                wantAdFree = Convert.ToBoolean(Settings.GetValue(SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.Name, false));
                wantThumbDown = Convert.ToBoolean(Settings.GetValue(SettingsCtr.pRadioPlayerCtrl.pChbEnableThumbDown.Name, true));
                SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.Checked = wantAdFree && needAdFreeThumbDown;
                SettingsCtr.pRadioPlayerCtrl.pChbEnableThumbDown.Checked = wantThumbDown && needAdFreeThumbDown;
                // The radio playlist is enabled unless GetTrialExpired(false) reports true.
                PlayerCtr.EnableRadioPlaylist(!AuthorizeHelper.GetTrialExpired(false));

                // Copies the checkbox states, as they are at this step, into form fields that
                // other code reads.
                SaveFilteredFiles = SettingsCtr.pRadioPlayerCtrl.pChbSaveFilteredFiles.Checked;
                AdFreeEnabled = SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.Checked;
                ThumbDownEnabled = SettingsCtr.pRadioPlayerCtrl.pChbEnableThumbDown.Checked;

                SettingsCtr.pRadioPlayerCtrl.pRdbStay.Checked = Convert.ToBoolean(Settings.GetValue(SettingsCtr.pRadioPlayerCtrl.pRdbStay.Name, false));
                // Only the stay button is stored. Return is set to its opposite.
                SettingsCtr.pRadioPlayerCtrl.pRdbReturn.Checked = !SettingsCtr.pRadioPlayerCtrl.pRdbStay.Checked;

                // Each settings panel's expanded flag is stored under the panel control's own
                // Name.
                SettingsCtr.pPlayerSettingsExpanded =
                    Convert.ToBoolean(Settings.GetValue(SettingsCtr.pPlayerCtrl.Name, false));
                SettingsCtr.pRadioPlayerSettingsExpanded =
                    Convert.ToBoolean(Settings.GetValue(SettingsCtr.pRadioPlayerCtrl.Name, false));
                SettingsCtr.pSoundRecorderSettingsExpanded =
                    Convert.ToBoolean(Settings.GetValue(SettingsCtr.pSoundRecorderCtrl.Name, false));
                SettingsCtr.pStreamRipperSettingsExpanded =
                    Convert.ToBoolean(Settings.GetValue(SettingsCtr.pStreamRipperCtrl.Name, false));
                SettingsCtr.pRadioPlayerCtrl.pChbEnableShuffleRadio.Checked =
                    Convert.ToBoolean(Settings.GetValue(AuthorizationHelper.GetLabel(496), false));
                SettingsCtr.pRadioPlayerCtrl.pChbSaveFilteredFiles.Checked =
                    Convert.ToBoolean(Settings.GetValue(SettingsCtr.pRadioPlayerCtrl.pChbSaveFilteredFiles.Name, false));

                #endregion

                #region ScIPod
                // Splitter position defaults to 125 when not stored.
                scIPod.SplitterDistance = Convert.ToInt32(Settings.GetValue(AuthorizationHelper.GetLabel(492), 125));
                #endregion

                #region Player Control
                PlayerCtr.pVolume = Convert.ToInt32(Settings.GetValue(AuthorizationHelper.GetLabel(493), 50));//50% volume
                PlayerCtr.ShowVisualization(Convert.ToBoolean(Settings.GetValue(AuthorizationHelper.GetLabel(494), true)));
                #endregion

                // Tooltips are updated after the music folder paths have been loaded.
                UpdateMusicTabTooltips();

                ExControlWrapper.FireLoadSettingsEvent();
            }
            catch (Exception ex)
            {
                Logger.LogException("de35ab25-479c-42ca-9c7e-c8ebac16a6b5", ex);
            }
        }

        /// <summary>
        /// Fires the save event first, then writes each value under the key LoadAllSettings reads
        /// it from. The single try block means a failure stops every later write.
        /// </summary>
        private void SaveAllSettings()
        {
            try
            {
                #region Fire Event
                ExControlWrapper.FireSaveSettingsEvent();
                #endregion

                #region PlayerCtrl
                Settings.SetValue(chbSubfolders.Name, chbSubfolders.Checked);
                #endregion

                #region RadioFilterCtrl
                Settings.SetValue(tsmiTopmost.Name, tsmiTopmost.Checked);

                // Combos are saved as SelectedIndex, which can be -1 when nothing is selected.
                // That value comes back through Helper.SetSelectedIndex on the next load.
                Settings.SetValue(RadioFilterCtr.pCmbGenre.Name, RadioFilterCtr.pCmbGenre.SelectedIndex);

                Settings.SetValue(RadioFilterCtr.pCmbSubGenre.Name, RadioFilterCtr.pCmbSubGenre.SelectedIndex);

                Settings.SetValue(RadioFilterCtr.pTxtKeyword.Name, RadioFilterCtr.pTxtKeyword.Text);

                Settings.SetValue(RadioFilterCtr.pRdbSearchByKeyword.Name, RadioFilterCtr.pRdbSearchByKeyword.Checked);

                Settings.SetValue(SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Name, SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text);

                Settings.SetValue(SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Name, SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text);

                Settings.SetValue(SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.Name, SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex);

                Settings.SetValue(SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Name, SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked);

                Settings.SetValue(SettingsCtr.pRadioPlayerCtrl.pChbPlayFavoriteRadioOnStart.Name, SettingsCtr.pRadioPlayerCtrl.pChbPlayFavoriteRadioOnStart.Checked);

                Settings.SetValue(SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.Name, SettingsCtr.pRadioPlayerCtrl.pCmbPlayFavOnStart.SelectedIndex);

                Settings.SetValue(SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.Name, SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.Checked);

                Settings.SetValue(SettingsCtr.pRadioPlayerCtrl.pRdbStay.Name, SettingsCtr.pRadioPlayerCtrl.pRdbStay.Checked);

                Settings.SetValue(SettingsCtr.pPlayerCtrl.Name, SettingsCtr.pPlayerSettingsExpanded);
                Settings.SetValue(SettingsCtr.pRadioPlayerCtrl.Name, SettingsCtr.pRadioPlayerSettingsExpanded);
                Settings.SetValue(SettingsCtr.pSoundRecorderCtrl.Name, SettingsCtr.pSoundRecorderSettingsExpanded);
                Settings.SetValue(SettingsCtr.pStreamRipperCtrl.Name, SettingsCtr.pStreamRipperSettingsExpanded);

                Settings.SetValue(AuthorizationHelper.GetLabel(496), SettingsCtr.pRadioPlayerCtrl.pChbEnableShuffleRadio.Checked);

                Settings.SetValue(SettingsCtr.pRadioPlayerCtrl.pChbEnableThumbDown.Name, SettingsCtr.pRadioPlayerCtrl.pChbEnableThumbDown.Checked);
                Settings.SetValue(SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.Name, SettingsCtr.pRadioPlayerCtrl.pChbEnableAdFree.Checked);
                Settings.SetValue(SettingsCtr.pRadioPlayerCtrl.pChbSaveFilteredFiles.Name, SettingsCtr.pRadioPlayerCtrl.pChbSaveFilteredFiles.Checked);

                // Saves the current width and height under the same Name-based keys the load
                // reads.
                Settings.SetValue(Name + AuthorizationHelper.GetLabel(490), Width);
                Settings.SetValue(Name + AuthorizationHelper.GetLabel(491), Height);
                #endregion

                #region ScIPod
                Settings.SetValue(AuthorizationHelper.GetLabel(492), scIPod.SplitterDistance);
                #endregion

                #region Player Ctr
                // Visualization and volume are read back with defaults of shown and 50.
                Settings.SetValue(AuthorizationHelper.GetLabel(494), PlayerCtr.pVisualizationShown);
                Settings.SetValue(AuthorizationHelper.GetLabel(493), PlayerCtr.pVolume);
                #endregion
            }
            catch (Exception ex)
            {
                Logger.LogException("1a0fd07e-f5a8-4741-bed8-4dae69e7ce14", ex);
            }
        }

        /// <summary>
        /// Does nothing until the form has loaded, or once it is disposed. The classic skin uses
        /// the ToolStrip menu; other skins use the MenuItem menu. Enabled comes from
        /// CanDisplayIPodMenu.
        /// </summary>
        private void UpdateIPodMenu()
        {
            try
            {
                if (!FormLoaded) { return; }
                if (this.IsDisposed) { return; }

                if (SType == SkinType.Classic)
                {
                    tsmIPod.Enabled = CanDisplayIPodMenu();
                    if (tsmIPod.Enabled)
                    {
                        // Eject and Restore are handled as a pair: added only when both are
                        // absent, and removed only when both are present.
                        if (!tsmIPod.DropDownItems.Contains(tsmiEject) && !tsmIPod.DropDownItems.Contains(tsmiRestore))
                        {
                            tsmIPod.DropDownItems.Add(tsmiEject);
                            tsmIPod.DropDownItems.Add(tsmiRestore);
                        }
                    }
                    else
                    {
                        if (tsmIPod.DropDownItems.Contains(tsmiEject) && tsmIPod.DropDownItems.Contains(tsmiRestore))
                        {
                            tsmIPod.DropDownItems.Remove(tsmiEject);
                            tsmIPod.DropDownItems.Remove(tsmiRestore);
                        }
                    }
                }
                else
                {
                    miIPod.Enabled = CanDisplayIPodMenu();
                    if (miIPod.Enabled)
                    {
                        if (!miIPod.MenuItems.Contains(miEject) && !miIPod.MenuItems.Contains(miRestore))
                        {
                            miIPod.MenuItems.Add(miEject);
                            miIPod.MenuItems.Add(miRestore);
                        }
                    }
                    else
                    {
                        if (miIPod.MenuItems.Contains(miEject) && miIPod.MenuItems.Contains(miRestore))
                        {
                            miIPod.MenuItems.Remove(miEject);
                            miIPod.MenuItems.Remove(miRestore);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("0dc3b02e-ab6a-40f7-a032-97d6d3ae8151", ex);
            }
        }
    }
}
