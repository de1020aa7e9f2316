/*
 * Resets the main form's settings and customization, builds the skins menu, and starts, tracks and
 * ends stream rippers. Skin names come from the .skf files under the skins folder and are shown in
 * either the ToolStrip menu or the classic MenuItem menu, depending on SType. The full reset
 * clears customization, then saved messages, then settings; it reloads settings, restores a
 * default skin and resets the player, in that order. AddToDownloadList is the single path that
 * builds a Ripper, picks its output folder (library, a temporary folder for iPod or CD rips,
 * watched by the matching controller) and adds a row for it. Running rippers are kept in
 * DownloadList under their playlist id, and the rip list rows use that same id as their key, so
 * the two are looked up together and must stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Media;
using System.Management;
using System.Web;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using MusicManager.Classes;
using MusicManager.Objects;
using MusicManager.BackgroundWorkers;
using MusicManager.Forms;
using MusicManager.Extensions.System.Windows.Forms;
using MusicManager.Extensions.System.IO;
using MusicManager.Extensions.Custom;
using IxlaNex.Controls;
using Microsoft.Win32;
using MusicManager.Controls;

namespace MusicManager
{
    partial class MusicManager : ExForm
    {
        #region UI

        /// <summary>
        /// Rebuilds the skins menu from scratch each time it is called, so older entries and
        /// handlers never pile up. Any failure is logged and leaves the menu partly built.
        /// </summary>
        private void UpdateSkinsMenu()
        {
            try
            {
                //get custom skins
                List<string> skinList = new List<string>();
                // The saved skin name is compared without regard to case against file names with
                // their extension removed. If no file matches, found stays false.
                string skinCurrentSkin = Convert.ToString(MusicManager.Settings.GetValue(AuthorizationHelper
                        .GetLabel(382), //"setting - MM UI theme"
                        AuthorizationHelper
                        .GetLabel(383))); //"Skin_MusicManager"
                bool found = false;

                // Searches subfolders as well. Two files with the same name in different folders
                // each add an entry with the same text.
                foreach (FileInfo file in ExtDirectoryInfo.GetFilesRecursive
                    (this.SkinsDirectory, "*.skf"))
                {
                    string skinName = Path.GetFileNameWithoutExtension(file.Name);

                    skinList.Add(skinName);

                    if (skinName.ToLower() == skinCurrentSkin.ToLower())
                    {
                        found = true;
                    }
                }

                skinList.Sort();

                // Classic mode fills the ToolStrip dropdown. Any other mode fills the MenuItem
                // menu in the else branch.
                if (SType == SkinType.Classic)
                {
                    // Layout: add-skin item, get-more-skins item, separator, the built-in entry,
                    // then one entry per custom skin in sorted order.
                    tsSkins.DropDownItems.Clear();
                    ToolStripMenuItem tsmiAddSkin = new ToolStripMenuItem();
                    tsmiAddSkin.Text = AuthorizationHelper.GetLabel(320);
                    tsmiAddSkin.MouseDown += new MouseEventHandler(tsmiAddSkin_MouseDown);
                    tsSkins.DropDownItems.Add(tsmiAddSkin);
                    ToolStripMenuItem tsmiGetMoreSkins = new ToolStripMenuItem();
                    tsmiGetMoreSkins.Text = AuthorizationHelper.GetLabel(321);
                    tsmiGetMoreSkins.MouseDown += new MouseEventHandler(tsmiGetMoreSkins_MouseDown);
                    tsSkins.DropDownItems.Add(tsmiGetMoreSkins);
                    tsSkins.DropDownItems.Add(new ToolStripSeparator());

                    ToolStripMenuItem tsmiSkin = new ToolStripMenuItem();
                    tsmiSkin.Text = AuthorizationHelper.GetLabel(319);
                    // In this branch the built-in entry is always checked and no custom entry is
                    // checked, whatever found says.
                    tsmiSkin.Checked = true;
                    ToolStripMenuItem tsmiCtxMenu = new ToolStripMenuItem();
                    tsmiCtxMenu.Text = AuthorizationHelper.GetLabel(324);
                    tsmiSkin.DropDownItems.Add(tsmiCtxMenu);
                    tsSkins.DropDownItems.Add(tsmiSkin);

                    foreach (string sName in skinList)
                    {
                        tsmiSkin = new ToolStripMenuItem();
                        tsmiSkin.Text = sName;

                        tsmiCtxMenu = new ToolStripMenuItem();
                        tsmiCtxMenu.Text = AuthorizationHelper.GetLabel(324);
                        tsmiCtxMenu.MouseDown += new MouseEventHandler(tsmiSkin_MouseDown);
                        tsmiSkin.DropDownItems.Add(tsmiCtxMenu);
                        //don't let them select the currently selected or MM skins for deletion
                        if (CanDeleteSkin(skinCurrentSkin, sName))
                        {
                            tsmiCtxMenu = new ToolStripMenuItem();
                            tsmiCtxMenu.Text = AuthorizationHelper.GetLabel(163);
                            tsmiCtxMenu.MouseDown += new MouseEventHandler(tsmiSkin_MouseDown);
                            tsmiSkin.DropDownItems.Add(tsmiCtxMenu);
                        }
                        tsSkins.DropDownItems.Add(tsmiSkin);
                    }//endforeach skin
                }
                else
                {
                    miSkins.MenuItems.Clear();
                    MenuItem miAddSkin = new MenuItem();
                    miAddSkin.Text = AuthorizationHelper.GetLabel(320);
                    miAddSkin.Click += new EventHandler(miAddSkin_Click);
                    miSkins.MenuItems.Add(miAddSkin);
                    MenuItem miGetMoreSkins = new MenuItem();
                    miGetMoreSkins.Text = AuthorizationHelper.GetLabel(321);
                    miGetMoreSkins.Click += new EventHandler(miGetMoreSkins_Click);
                    miSkins.MenuItems.Add(miGetMoreSkins);
                    miSkins.MenuItems.Add(new MenuItem("-"));

                    MenuItem miSkin = new MenuItem();
                    miSkin.Text = AuthorizationHelper.GetLabel(319);
                    // The built-in entry is checked only when the saved skin name matched no file
                    // on disk, which is how it falls back to being the active one.
                    if (found == false)
                    {
                        miSkin.Checked = true;
                    }
                    MenuItem miSkinCtxMenu = new MenuItem();
                    miSkinCtxMenu.Text = AuthorizationHelper.GetLabel(324);
                    miSkinCtxMenu.Click += new EventHandler(miClassic_Click);
                    miSkin.MenuItems.Add(miSkinCtxMenu);
                    miSkins.MenuItems.Add(miSkin);

                    foreach (string sName in skinList)
                    {
                        miSkin = new MenuItem();
                        // Checks the custom skin whose name matches the saved one, ignoring case.
                        // At most one entry matches unless two files share a name.
                        if (sName.ToLower() == skinCurrentSkin.ToLower())
                        {
                            miSkin.Checked = true;
                        }
                        miSkin.Text = sName;

                        miSkinCtxMenu = new MenuItem();
                        miSkinCtxMenu.Text = AuthorizationHelper.GetLabel(324);
                        miSkinCtxMenu.Click += new EventHandler(miSkin_Click);
                        miSkin.MenuItems.Add(miSkinCtxMenu);

                        //don't let them select the currently selected or MM skins for deletion
                        if (CanDeleteSkin(skinCurrentSkin, sName))
                        {
                            miSkinCtxMenu = new MenuItem();
                            miSkinCtxMenu.Text = AuthorizationHelper.GetLabel(163);
                            miSkinCtxMenu.Click += new EventHandler(miSkin_Click);
                            miSkin.MenuItems.Add(miSkinCtxMenu);
                        }
                        miSkins.MenuItems.Add(miSkin);
                    }//endforeach skin
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("94c4f24d-00c7-42bf-9ab1-1721ef7943b6", exc);
            }
        }

        /// <summary>
        /// Returns false for the skin in use and for both built-in skins, and also on any
        /// exception. Both names lose their extension and are lowercased first, so
        /// "Skins\\Dark.skf" as current and "dark" as target compare equal and give false.
        /// </summary>
        private bool CanDeleteSkin(string currentSkin, string skinToDelete)
        {
            try
            {
                currentSkin = Path.GetFileNameWithoutExtension(currentSkin).ToLower();
                skinToDelete = Path.GetFileNameWithoutExtension(skinToDelete).ToLower();

                // These are the default custom skin and the classic skin labels, lowercased so the
                // check ignores case.
                string mmSkin = AuthorizationHelper.GetLabel(383).ToLower();
                string classicSkin = AuthorizationHelper.GetLabel(319).ToLower();

                return currentSkin != skinToDelete && skinToDelete != mmSkin && skinToDelete != classicSkin;
            }
            catch (Exception exc)
            {
                Logger.LogException("110e3a04-27da-4be4-9017-f99b8949eb88", exc);
            }
            return false;
        }

        /// <summary>
        /// With prompt set, nothing is reset unless the user answers Yes. ResetSettings runs last
        /// because it reloads settings and reapplies the skin after the other resets.
        /// </summary>
        private void ResetAll(bool prompt)
        {
            try
            {
                if (prompt)
                {
                    if (CustomMessageBox.Show(AuthorizationHelper.GetLabel(228), AuthorizationHelper.GetLabel(47),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }
                }
                ResetAllCustomization();
                ResetMessages();
                ResetSettings();
            }
            catch (Exception exc)
            {
                Logger.LogException("699d7c4d-152d-452b-984d-63080e44074f", exc);
            }
        }

        /// <summary>
        /// Clears the form's saved customization, then resets list columns, restores the search
        /// button texts and removes the filters on the list views.
        /// </summary>
        private void ResetAllCustomization()
        {
            try
            {
                CustHelper.ResetAllCustomization(this);

                ResetColumnsCustomization();

                btnFindLocalTracks.RestoreCustomText(AuthorizationHelper.GetLabel(288));
                MusicExplorerCtr.pLV.RemoveFilter();
                SoundRecorderCtr.pAllRecordedTracksMusicExplorerCtr.pLV.RemoveFilter();
                SoundRecorderCtr.pRecentlyRecordedTracksMusicExplorerCtr.pLV.RemoveFilter();
                // The iPod button and filter are reset only while the iPod tab is shown and a
                // track list is selected. Otherwise they stay as they are.
                if (this.mainTab.TabPages.Contains(this.tabIPod))
                {
                    ExListView lv = GetSelectedTrackListView();
                    if (lv != null)
                    {
                        btnFindIPodTracks.RestoreCustomText(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerSearchPlaylistButtonLabel));
                        lv.RemoveFilter();
                    }
                }

                this.Refresh();
            }
            catch (Exception exc)
            {
                Logger.LogException("5c0d4ca2-31b7-4a74-9d00-48264c925ed5", exc);
            }
        }

        /// <summary>
        /// Forgets every "do not show again" choice, so those dialogs appear again, and stores
        /// false for the notification setting.
        /// </summary>
        private void ResetMessages()
        {
            try
            {
                MusicManager.Settings.pDB.DoNotShowDialogs.Clear();
                MusicManager.Settings.SetValue(
                    "266e6519-49c4-4699-b2a0-f9d47996e67b",//SET_NOTIFICATION
                    false);
            }
            catch (Exception exc)
            {
                Logger.LogException("c5dd4467-303b-4967-aede-1ac58f7cd864", exc);
            }
        }



        /// <summary>
        /// Applies the default custom skin, or the classic skin file if that one is not valid.
        /// ValidSkinFileName takes the name by ref and may rewrite it before it is used.
        /// </summary>
        private void ResetSkin()
        {
            try
            {
                string skin = AuthorizationHelper.GetLabel(383);//"Skins\\SkinMusicManager.skf"
                if (!ValidSkinFileName(ref skin))
                {
                    skin = AuthorizationHelper.GetLabel(617);//"Skins\\SkinClassic.skf"
                    // If neither file is valid the method returns before changing SType, the
                    // setting or the calibration state.
                    if (!ValidSkinFileName(ref skin))
                    {
                        // we got a problem.
                        return;
                    }
                }
                SType = SkinType.Custom;
                // Stores the name without its extension, the same form that UpdateSkinsMenu
                // compares with file names.
                MusicManager.Settings.SetValue(AuthorizationHelper.GetLabel(382), Path.GetFileNameWithoutExtension(skin));
                ApplySkin(skin, true);
                this.Refresh();
                // Both calibration flags are cleared before part 1 is run again, so calibration is
                // redone for the new skin.
                Calibrator.pPart1CalibrationPerformed = false;
                Calibrator.pPart2CalibrationPerformed = false;
                PerformPart1Calibration();
            }
            catch (Exception exc)
            {
                Logger.LogException("bca2701e-2909-4368-a037-1c8cc678b813", exc);
            }
        }

        /// <summary>
        /// Order matters: keys are dropped first, LoadAllSettings then reloads from what is left,
        /// and only after that are the skin and player reset, so their values are not overwritten
        /// by the reload.
        /// </summary>
        private void ResetSettings()
        {
            try
            {
                ResetSettingsImpl();
                LoadAllSettings();
                ResetSkin();
                ResetPlayer();
            }
            catch (Exception exc)
            {
                Logger.LogException("89b91622-c2f9-46f1-86f4-6904de7d0c53", exc);
            }
        }

        /// <summary>
        /// Raises the reset event for the wrapped controls, then removes every setting except the
        /// five kept keys: the rip library folder, the music tab folder, the recorder output
        /// folder, the skin name and the version.
        /// </summary>
        private void ResetSettingsImpl()
        {
            try
            {
                ExControlWrapper.FireResetSettingsEvent();

                //clear collection and save file
                List<string> removeKeys = new List<string>();
                // Keys are gathered in this loop and removed in the next one, so the settings
                // collection is not changed while its Keys are being enumerated.
                foreach (string key in MusicManager.Settings.pSettings.Keys)
                {
                    if (key != this.SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Name &&
                        key != this.SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Name &&
                        key != this.SettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Name &&
                        key != AuthorizationHelper.GetLabel(382) //"setting - MM UI theme"
                        && key != AuthorizationHelper.GetLabel(41)) //"current version"
                    {
                        removeKeys.Add(key);
                    }
                }
                foreach (string key in removeKeys)
                {
                    MusicManager.Settings.pSettings.Remove(key);
                }
                // Leaves the maximized state first so the default size applies to a normal window.
                if (this.WindowState == FormWindowState.Maximized)
                {
                    this.WindowState = FormWindowState.Normal;
                }
                this.Size = ComplexConstants.DefaultMMSize;
            }
            catch (Exception exc)
            {
                Logger.LogException("e61027db-baef-4ab0-b434-72401f54f91c", exc);
            }
        }

        /// <summary>
        /// Clears stored column layouts, then makes each ExListView found by Helper.GetControls
        /// reset and reload its columns so the screen shows the defaults.
        /// </summary>
        private void ResetColumnsCustomization()
        {
            try
            {
                #region reset columns for all
                MusicManager.Settings.ResetColumnCustomization();
                foreach (Control control in Helper.GetControls(this))
                {
                    if (control is ExListView)
                    {
                        ((ExListView)control).ResetColumnCustomization();
                        ((ExListView)control).LoadColumnsCustomization();
                    }
                }
                this.Refresh();
                #endregion 
            }
            catch (Exception exc)
            {
                Logger.LogException("71f3a8bb-f0b3-4afe-83f7-082011f57297", exc);
            }
        }

        /// <summary>
        /// pUseMiniPlayer is set to true even when the player tab is not present. The tab is hidden
        /// and the mini player shown only if the tab exists.
        /// </summary>
        private void ResetPlayer()
        {
            try
            {
                pUseMiniPlayer = true;
                if (!this.mainTab.TabPages.Contains(this.tabPlayer))
                {
                    return;
                }
                DisplayTab(this.tabPlayer, false);

                ShowMiniPlayer();
            }
            catch (Exception exc)
            {
                Logger.LogException("3a27dc1d-a37b-491f-ab5f-1bd8e3facf8c", exc);
            }
        }
        #endregion

        #region update notification
        /// <summary>
        /// Informs the user of a new update to MusicManager
        /// </summary>
        private void UpdateAvailable(bool optional)
        {
            // The connection timer is stopped while the prompt is open. It is started again only
            // when an optional update is declined.
            try
            {
                ExtTimer.StopSafe(this.ConnectionTimer);
                UpdatePromptForm f = new UpdatePromptForm(this, optional);
                if (optional)
                {
                    if (f.ShowDialog() == DialogResult.Yes)
                    {
                        ApplyUpdate(optional);
                    }
                    else
                    {
                        ExtTimer.StartSafe(this.ConnectionTimer);
                    }
                }
                else
                {
                    // For a required update the application is prepared for closing before the
                    // prompt. Declining then closes it, so the program cannot go on without the
                    // update.
                    PreCloseApplication();
                    if (f.ShowDialog() == DialogResult.Yes)
                    {
                        ApplyUpdate(optional);
                    }
                    else
                    {
                        CloseApplication();
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("52c603c3-0ec8-4c25-939f-528765530372", exc);
            }
        }

        #endregion

        #region authorization messages
        /// <summary>
        /// Prepares to close, tells the user which host name and IP address are using the program,
        /// then closes the application once the message is dismissed.
        /// </summary>
        private void InUseOnAnotherMachine(string hostName, string ip)
        {
            try
            {
                PreCloseApplication();
                CustomMessageBox.Show(AuthorizationHelper.GetMessage(5, hostName, ip), AuthorizationHelper.GetLabel(6),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                CloseApplication();
            }
            catch (Exception exc)
            {
                Logger.LogException("b2efeca0-8365-45c5-a5f9-6e96a74c1644", exc);
            }
        }

        /// <summary>
        /// Prompts the user to log in
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        private bool LoginActionPrompt(LoginForm.Mode mode)
        {
            // Returns false only when the dialog does not end with OK while the web service is
            // reported active. If the service is inactive, a cancelled login still returns true.
            LoginForm log = new LoginForm(this, mode);
            if (log.ShowDialog() != DialogResult.OK)
            {
                //this condition is only acceptable only if the servers are down
                if (AuthorizeHelper.pWebServiceActive == true)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The user is no longer authorized to use the program, we need to remove the suspect component\components
        /// </summary>
        private void NotAuthorized()
        {
            try
            {
                // The updater arguments are the label text followed directly by the folder of the
                // running executable, and they are set before CloseApplication is called.
                PreCloseApplication();

                UpdatorArguments = AuthorizationHelper.GetLabel(4);//"not authorized;"
                UpdatorArguments += Path.GetDirectoryName(Application.ExecutablePath);

                CloseApplication();
            }
            catch (Exception exc)
            {
                Logger.LogException("80b34731-a2dc-405a-9360-ad1eccb3e43f", exc);
            }
        }
        #endregion

        #region status
        //Hides the other features and cleans up for a TRIAL user
        private void EnforceTrialStatus()
        {
            // Cleans up the recorder, hides the rip tab, turns off the radio playlist in the
            // player and ends every running ripper.
            try
            {
                SoundRecorderCtr.CleanUp();
                DisplayTab(this.tabRip, false);
                PlayerCtr.EnableRadioPlaylist(false);
                TerminateAllRippers();
            }
            catch (Exception exc)
            {
                Logger.LogException("52f489a9-7ae0-4806-a0e2-1da4fffc2b1d", exc);
            }
        }
        #endregion

        #region ripping
        /// <summary>
        /// MinTrackSize holds the combo box index, not a size. AddToDownloadList converts it with
        /// MapMinTrackSize.
        /// </summary>
        private RipperSettings CreateRipperSettings()
        {
            return new RipperSettings
            {
                MinTrackSize = SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex,
                SmartReplace = SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked
            };
        }
        /// <summary>
        /// Starts from the global settings and replaces both values only when a station is given
        /// and OverrideDefaultRipperSettings is true. A null station leaves the global values.
        /// </summary>
        private RipperSettings CreateRipperSettings(FavoriteRadioStation frs)
        {
            RipperSettings rs = new RipperSettings();
            rs.MinTrackSize = SettingsCtr.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex;
            rs.SmartReplace = SettingsCtr.pStreamRipperCtrl.pChbSmartReplace.Checked;
            if (frs != null && frs.OverrideDefaultRipperSettings) // not a favorite: the global settings
            {
                rs.MinTrackSize = frs.MinTrackSize;
                rs.SmartReplace = frs.SmartReplace;
            }
            return rs;
        }

        /// <summary>
        /// Does nothing if a ripper for this id already runs. Otherwise it starts one with the
        /// global settings that rips to the library, then marks it to finish the current track and
        /// stop.
        /// </summary>
        internal void SaveOneTrack(string playlistFileId)
        {
            /*
             * to handle recorder only manual recording.
            */
            if (DownloadList.ContainsKey(playlistFileId) == false)
            {
                RipperSettings rs = CreateRipperSettings();
                AddToDownloadList(playlistFileId, false, null, false, rs.MinTrackSize, rs.SmartReplace);
                DownloadList[playlistFileId].pFinishCurrentAndStop = true;
                DownloadList[playlistFileId].pAdvancedRadioPlayer = true;
            }
        }

        /// <summary>
        /// If a ripper for the id already exists it is not duplicated. Its stop-after-current flag
        /// is cleared and its row is selected instead.
        /// </summary>
        private void AddToDownloadList(string playlistFileId, bool restart, string iPodPlaylist, bool ripToCD,
            int minTrackSize, bool smartReplace)
        {
            try
            {
                if (DownloadList.ContainsKey(playlistFileId) == true)
                {
                    DownloadList[playlistFileId].pFinishCurrentAndStop = false;
                    SelectRipper(playlistFileId);
                    return;
                }

                // An id that is in neither station list is only logged. The ripper is still
                // started.
                if (!restart && ShoutcastSearcher.pStationList.ContainsKey(playlistFileId) == false &&
                    RadioPlaylistStore.Instance.HasStation(playlistFileId) == false)
                {
                    Logger.LogMessage(playlistFileId, "e5afbfbb-f857-4d52-a2b1-dbf9c2698ac4");
                }

                // Drops an old row with the same key so UpdateLVI can add a fresh one. On restart
                // the selected row is reused instead.
                if (!restart && this.listViewRip.Items.ContainsKey(playlistFileId) == true)
                {
                    this.listViewRip.Items.RemoveByKey(playlistFileId);
                }

                Ripper sr = null;
                // A station from the radio playlist store is passed in whole. Any other id is
                // passed as a plain string.
                if (RadioPlaylistStore.Instance.HasStation(playlistFileId))
                {
                    sr = new Ripper(TempRipperPath, RadioPlaylistStore.Instance[playlistFileId]);
                }
                else
                {
                    sr = new Ripper(TempRipperPath, playlistFileId);
                }

                // On restart the id is read back from the selected row's playlist-link subitem, so
                // a row must be selected when restart is true.
                if (restart == true)
                {
                    ListViewItem restartLVI = this.listViewRip.SelectedItems[0];
                    playlistFileId = restartLVI.SubItems[AuthorizationHelper.GetLabel(196)].Text; //"playlist link"
                }
                else if (string.IsNullOrEmpty(playlistFileId))
                {
                    playlistFileId = ShoutcastSearcher.pStationList[playlistFileId].PlaylistFileId;
                }

                // Converts the stored combo index into the value the ripper uses.
                sr.pMinTrackSize = SettingsCtr.pStreamRipperCtrl.MapMinTrackSize(minTrackSize, true);
                sr.pSmartReplace = smartReplace;
                sr.pRipToCD = ripToCD;

                UpdateLVI(restart, iPodPlaylist, playlistFileId, ripToCD, minTrackSize, smartReplace);

                // iPod rips go to a new folder under TempRipperPath named by a fresh GUID, for
                // example TempRipperPath + "<guid>" + the separator. The controller is told the
                // ripper's id, playlist and folder so it can watch that folder.
                if (!string.IsNullOrEmpty(iPodPlaylist))
                {
                    CreateIPodTLV(iPodPlaylist);
                    // The iPod playlist stays locked until the ripper fails, where
                    // RipperFinishedError unlocks it.
                    LockIPodPlaylist(iPodPlaylist, true);
                    LaunchIPodRipController();

                    sr.pLibPath = TempRipperPath + Guid.NewGuid().ToString() + Path.DirectorySeparatorChar;
                    sr.pPlaylist = iPodPlaylist;
                    sr.pRipToIPod = true;

                    this.IPodRipController.AddToMonitorList(sr.pPlaylistFileId, sr.pPlaylist, sr.pLibPath);
                }
                else if (ripToCD)
                {
                    // CD rips also get their own GUID folder. The controller is given the Ripper
                    // itself rather than just its folder.
                    LaunchCDRipController();

                    sr.pLibPath = TempRipperPath + Guid.NewGuid().ToString() + Path.DirectorySeparatorChar;

                    this.CDRipController.AddToMonitorList(sr.pPlaylistFileId, sr);
                }
                else
                {
                    sr.pLibPath = SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text;
                }

                // Handlers are attached and the ripper is added to DownloadList before
                // RunWorkerAsync, so any early progress or completion finds it there.
                sr.ProgressChanged += new ProgressChangedEventHandler(sr_ProgressChanged);
                sr.RunWorkerCompleted += new RunWorkerCompletedEventHandler(sr_RunWorkerCompleted);
                DownloadList.Add(playlistFileId, sr);
                sr.RunWorkerAsync();

                ExtTimer.StartSafe(this.RipDownloadSpeedTimer);
                this.UpdateRipTrackNumbers();
                DisplayTab(this.tabRip, true);
                // The burn tab is only shown again here for a restarted CD rip.
                if (restart == true && sr.pRipToCD == true)
                {
                    DisplayBurnTab(true);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("52bf9cd3-b979-4f34-9c3b-b51622030476", exc);
            }
        }


        /// <summary>
        /// A fresh controller is created only after the old one has exited, so its handlers are
        /// attached once per instance. An existing controller is started only when it is not
        /// already running.
        /// </summary>
        private void LaunchIPodRipController()
        {
            try
            {
                if (Helper.BackgroundWorkerExited(this.IPodRipController) == true)
                {
                    this.IPodRipController = new RipToIPodController(this);
                    this.IPodRipController.ProgressChanged += new ProgressChangedEventHandler(IPodRipController_ProgressChanged);
                    this.IPodRipController.RunWorkerCompleted += new RunWorkerCompletedEventHandler(IPodRipController_RunWorkerCompleted);
                }
                if (this.IPodRipController.IsBusy == false)
                {
                    this.IPodRipController.RunWorkerAsync();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("64185f82-c469-476c-9917-13d39fbd656e", exc);
            }
        }

        /// <summary>
        /// Same pattern as the iPod controller: replace it once it has exited, then start it if it
        /// is idle.
        /// </summary>
        private void LaunchCDRipController()
        {
            try
            {
                if (Helper.BackgroundWorkerExited(this.CDRipController) == true)
                {
                    this.CDRipController = new RipToCDController(this);
                    this.CDRipController.ProgressChanged += new ProgressChangedEventHandler(CDRipController_ProgressChanged);
                    this.CDRipController.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CDRipController_RunWorkerCompleted);
                }
                if (this.CDRipController.IsBusy == false)
                {
                    this.CDRipController.RunWorkerAsync();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("c73c1e86-4769-4e07-a80e-c527d37baa79", exc);
            }
        }

        /// <summary>
        /// True as soon as one ripper that rips to CD is still active. Returns false when there are
        /// none and also when the check throws.
        /// </summary>
        internal bool HaveRipToCDRippers()
        {
            try
            {
                foreach (string key in DownloadList.Keys)
                {
                    if (DownloadList[key].pRipToCD == true && DownloadList[key].IsActiveExt() == true)
                    {
                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("bb449a81-52a5-4f8d-90fe-e1284dde30b7", exc);
            }
            return false;
        }

        /// <summary>
        /// A null controller is skipped. Otherwise cancellation is only requested, and the
        /// controller decides when to stop.
        /// </summary>
        internal void CancelRipToCD()
        {
            try
            {
                if (this.CDRipController == null)
                {
                    return;
                }
                this.CDRipController.CancelAsync();
            }
            catch (Exception exc)
            {
                Logger.LogException("fecbff59-0766-46b4-9aba-7f043ae351e7", exc);
            }
        }

        /// <summary>
        /// Does nothing when no row has this key. Otherwise it switches to the rip tab, focuses the
        /// list and selects the row, scrolling it into view.
        /// </summary>
        internal void SelectRipper(string key)
        {
            try
            {
                if (!this.listViewRip.Items.ContainsKey(key))
                {
                    return;
                }
                mainTab.SelectedTab = this.tabRip;
                this.listViewRip.Focus();
                this.listViewRip.Items[key].Selected = true;
                this.listViewRip.Items[key].EnsureVisible();
            }
            catch (Exception exc)
            {
                Logger.LogException("16615a13-e272-4f6c-8dc1-8cf1e329f1c6", exc);
            }
        }

        private void UpdateLVI(bool restart, string iPodPlaylist, string playlistFileId, bool ripToCD,
            int minTrackSize, bool smartReplace)
        {
            try
            {
                // The location text is the CD label, the iPod message with the playlist name, or
                // the library folder, checked in that order.
                ListViewItem lvi = null;
                string location = string.Empty;
                if (ripToCD)
                {
                    location = AuthorizationHelper.GetLabel(285); //"Ripping to Audio CD"
                }
                else if (!string.IsNullOrEmpty(iPodPlaylist))
                {
                    location = AuthorizationHelper.GetMessage(619, iPodPlaylist);// "Ripping to iTunes playlist\nDo not save this playlist in your iTunes Library.";
                }
                else
                {
                    location = this.SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text;
                }

                // A restart rewrites the selected row in place. The station name, minimum size and
                // smart-replace subitems keep their old text, and the tooltip is not changed.
                if (restart == true)
                {
                    lvi = this.listViewRip.SelectedItems[0];

                    // Keeps the row's number prefix and replaces only the text after it.
                    string itemNum = Helper.GetItemNumber(lvi.Text);
                    lvi.Text = itemNum + AuthorizationHelper.GetLabel(281); //"Creating playlist..."
                    lvi.Font = this.listViewRip.Font;
                    lvi.SubItems[AuthorizationHelper.GetLabel(272)].Text = AuthorizationHelper
                        .GetLabel(282); //"Retry to Determine Status"
                    lvi.SubItems[AuthorizationHelper.GetLabel(270)].Text = Ripper.Status.Pending.ToString();
                    lvi.SubItems[AuthorizationHelper.GetLabel(197)].Text = iPodPlaylist;
                    lvi.SubItems[AuthorizationHelper.GetLabel(266)].Text = ripToCD.ToString();
                    lvi.SubItems[AuthorizationHelper.GetLabel(621)].Text = location;
                    // Image index 0 marks a CD rip, 1 an iPod rip and 2 a library rip. The new-row
                    // branch uses the same choice.
                    if (ripToCD)
                    {
                        lvi.ImageIndex = 0;
                    }
                    else if (!string.IsNullOrEmpty(iPodPlaylist))
                    {
                        lvi.ImageIndex = 1;
                    }
                    else
                    {
                        lvi.ImageIndex = 2;
                    }
                }
                else
                {
                    // New rows are numbered by count, so with three rows already listed the new
                    // text starts with "4".
                    lvi = new ListViewItem(Convert.ToString(this.listViewRip.Items.Count + 1) +
                        AuthorizationHelper.GetLabel(281));//"Creating playlist..."

                    // The row key is the playlist id, the same key DownloadList uses, so both can
                    // be found from one id.
                    lvi.Name = playlistFileId;

                    if (ripToCD)
                    {
                        lvi.ImageIndex = 0;
                    }
                    else if (!string.IsNullOrEmpty(iPodPlaylist))
                    {
                        lvi.ImageIndex = 1;
                    }
                    else
                    {
                        lvi.ImageIndex = 2;
                    }

                    // Each subitem is given a Name because other code reads them back by name, as
                    // AddToDownloadList does with the playlist-link subitem.
                    ListViewItem.ListViewSubItem lvsi =
                        new ListViewItem.ListViewSubItem();
                    lvsi.Name = AuthorizationHelper.GetLabel(272);
                    lvsi.Text = AuthorizationHelper.GetLabel(282); //"Retry to Determine Status"
                    lvi.SubItems.Add(lvsi);

                    lvsi =
                        new ListViewItem.ListViewSubItem();
                    lvsi.Name = AuthorizationHelper.GetLabel(270);
                    lvsi.Text = Ripper.Status.Pending.ToString();
                    lvi.SubItems.Add(lvsi);

                    string stationName = string.Empty;
                    // The station name comes from the search results first, then the radio
                    // playlist store, and stays empty if neither has the id.
                    if (ShoutcastSearcher.pStationList.ContainsKey(playlistFileId))
                    {
                        stationName = ShoutcastSearcher.pStationList[playlistFileId].StationName;
                    }
                    else if (RadioPlaylistStore.Instance.HasStation(playlistFileId))
                    {
                        stationName = RadioPlaylistStore.Instance[playlistFileId].StationName;
                    }
                    lvsi =
                        new ListViewItem.ListViewSubItem();
                    lvsi.Name = AuthorizationHelper.GetLabel(193);
                    lvsi.Text = stationName;
                    lvi.SubItems.Add(lvsi);

                    lvsi =
                        new ListViewItem.ListViewSubItem();
                    lvsi.Name = AuthorizationHelper.GetLabel(621);
                    lvsi.Text = location;
                    lvi.SubItems.Add(lvsi);

                    lvsi =
                        new ListViewItem.ListViewSubItem();
                    lvsi.Name = AuthorizationHelper.GetLabel(197);
                    lvsi.Text = iPodPlaylist;
                    lvi.SubItems.Add(lvsi);

                    lvsi =
                        new ListViewItem.ListViewSubItem();
                    lvsi.Name = AuthorizationHelper.GetLabel(196);
                    lvsi.Text = playlistFileId;
                    lvi.SubItems.Add(lvsi);

                    lvsi =
                        new ListViewItem.ListViewSubItem();
                    lvsi.Name = AuthorizationHelper.GetLabel(266);
                    lvsi.Text = ripToCD.ToString();
                    lvi.SubItems.Add(lvsi);

                    lvsi =
                        new ListViewItem.ListViewSubItem();
                    lvsi.Name = AuthorizationHelper.GetLabel(191);
                    lvsi.Text = minTrackSize.ToString();
                    lvi.SubItems.Add(lvsi);

                    lvsi =
                        new ListViewItem.ListViewSubItem();
                    lvsi.Name = AuthorizationHelper.GetLabel(195);
                    lvsi.Text = smartReplace.ToString();
                    lvi.SubItems.Add(lvsi);

                    lvi.ToolTipText = AuthorizationHelper.GetMessage(280, stationName, location);

                    this.listViewRip.Items.Add(lvi);

                    UpdateRipperUI(false, null);
                    UpdateRipLVScrollbar(true);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("358540da-21ee-477f-adfc-050d112a2796", exc);
            }
        }

        /// <summary>
        /// Removes the failed ripper from DownloadList and the iPod monitor list. If no row with
        /// its id exists it logs the id and returns, and the finally block still runs.
        /// </summary>
        private void RipperFinishedError(Ripper sr)
        {
            try
            {
                DownloadList.Remove(sr.pPlaylistFileId);
                if (sr.pRipToIPod == true)
                {
                    this.IPodRipController.RemoveFromMonitorList(sr.pPlaylistFileId);
                }
                if (!this.listViewRip.Items.ContainsKey(sr.pPlaylistFileId))
                {
                    Logger.LogMessage(sr.pPlaylistFileId, "e5c9927f-dc83-4b0a-907c-ea5cbc921dd1");
                    return;
                }

                //handle listview
                this.listViewRip.Items[sr.pPlaylistFileId].Text = Helper.GetItemNumber(this.listViewRip.Items[sr.pPlaylistFileId].Text)
                    + AuthorizationHelper.GetLabel(498) //". "
                    + sr.pProgress.ErrorMessage;
                this.listViewRip.Items[sr.pPlaylistFileId].SubItems[AuthorizationHelper.GetLabel(270)].Text = sr.pProgress.Status.ToString();

                // A struck-out font marks the row as failed. UpdateLVI restores the list's normal
                // font when the row is restarted.
                this.listViewRip.Items[sr.pPlaylistFileId].Font =
                    new System.Drawing.Font(this.listViewRip.Font, System.Drawing.FontStyle.Strikeout);

                this.listViewRip.Items[sr.pPlaylistFileId].ToolTipText = AuthorizationHelper.GetMessage(279, sr.pProgress.CurrentTitle, sr.pStationName, sr.pBitRate,
                sr.pGenre, sr.pProgress.Status.ToString(), GetRipToDestinationText(sr));
            }
            catch (Exception exc)
            {
                Logger.LogException("ed8a14fa-e7a6-4750-9f3f-7fa915eb089c", exc);
            }
            finally
            {
                // Runs even after the early return or an exception, so an iPod playlist locked in
                // AddToDownloadList is always unlocked once its ripper fails.
                if (sr.pRipToIPod == true)
                {
                    LockIPodPlaylist(sr.pPlaylist, false);
                }
            }
        }
        /// <summary>
        /// Forwards to the three-argument overload with false as its last argument.
        /// </summary>
        private void RipperFinished(Ripper sr, Ripper.Status status)
        {
            RipperFinished(sr, status, false);
        }
        #endregion
    }
}
