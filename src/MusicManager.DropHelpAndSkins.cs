/*
 * Connects the main form to a background drop handler that shows an overlay drop window over the
 * iPod panel, and handles in-place editing of the iPod playlist and track list views. It also
 * reacts to a re-login result, shuts the application down, picks help topics, builds argument
 * strings for an external updater executable, and chooses a skin at startup. Activation changes
 * drive the overlay: ShowDropTargetWindow starts the worker on its first call and places the
 * window on a later call. Editing goes from a sub-item click, which picks an edit control by
 * column key, to an end-edit handler that renames or re-tags, while Tab moves to the next editable
 * column. ApplyUpdate and LaunchWMPSetup fill the shared static UpdatorArguments, which
 * LaunchUpdator reads when it starts the copied updater.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using WMPLib;
using AxWMPLib;
using MusicManager.Classes;
using MusicManager.BackgroundWorkers;
using MusicManager.Extensions.System.Windows.Forms;
using MusicManager.Extensions.System.IO;
using MusicManager.Extensions.System;
using MusicManager.Forms;
using MusicManager.Properties;
using MusicManager.Controls;
using IxlaNex.Controls;
using ExDirectoryInfo = MusicManager.Extensions.System.IO.ExtDirectoryInfo;

namespace MusicManager
{
    partial class MusicManager : Forms.ExForm
    {
        /// <summary>
        /// Completion handler of the drop worker. It can run off the UI thread, so it first
        /// marshals itself onto the form's thread and only then calls CheckForPendingExitRequest.
        /// </summary>
        private void DropHandler_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    // Invoke blocks until the marshalled call has run, and the return stops the
                    // same body from running a second time on the worker's thread.
                    this.Invoke(new DropHandler_RunWorkerCompletedHandler(this.DropHandler_RunWorkerCompleted), new object[] { sender, e });
                    return;
                }

				CheckForPendingExitRequest();
			}
            catch (Exception ex)
            {
                Logger.LogException("a8065b9a-2397-4bc4-b3a8-c65385f49f81", ex);
            }
        }

        /// <summary>
        /// Each activation first hides the overlay, then shows it again only while DropHandler
        /// reports the mouse button as pressed.
        /// </summary>
        private void MusicManager_Activated(object sender, EventArgs e)
        {
            HideDropTargetWindow();

            if (DropHandler.pMousePressed == true)
            {
                ShowDropTargetWindow();
            }
        }

        /// <summary>
        /// Losing activation shows the overlay, subject to CanAcceptDrop, so the drop window is up
        /// while another window has focus.
        /// </summary>
        private void MusicManager_Deactivate(object sender, EventArgs e)
        {
            ShowDropTargetWindow();
        }

        /// <summary>
        /// Does nothing when the worker is already running or the OS is older than Vista. Otherwise
        /// global event monitoring starts before the worker runs.
        /// </summary>
        private void StartDragDropMonitoring()
        {
            try
            {
                if (DropHandler.IsBusy || Helper.RunningVistaOrHigher() == false)
                { return; }

                DropHandler.StartGlobalEventMonitoring();

                // Subscribing before RunWorkerAsync means reports from the worker's first pass are
                // not missed; StopDragDropMonitoring removes this handler again.
                DropHandler.ProgressChanged += new ProgressChangedEventHandler(DropHandler_ProgressChanged);

                DropHandler.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("dafff211-cfdb-412e-84e7-1875d6811469", ex);
            }
        }
        private void StopDragDropMonitoring()
        {
            try
            {
                if (DropHandler.IsBusy == false)
                { return; }

                // A new delegate instance still removes the earlier subscription because delegate
                // equality compares target and method.
                DropHandler.ProgressChanged -= new ProgressChangedEventHandler(DropHandler_ProgressChanged);

                // CancelAsync only requests cancellation, so IsBusy stays true until the worker
                // itself finishes and RunWorkerCompleted fires.
                DropHandler.CancelAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("db63d3b5-efa0-4f10-bb9b-bc86d96453e6", ex);
            }
        }
        /// <summary>
        /// All six conditions must hold. Count &lt;= 1 means no form other than one open form, so
        /// with a settings dialog open (Count 2) no drop is accepted.
        /// </summary>
        private bool CanAcceptDrop()
        {
            if (FormLoaded == true &&
                this.Visible == true &&
                this.WindowState != FormWindowState.Minimized &&
                iPodMonitor.pConnected == true &&
                mainTab.SelectedTab == tabIPod &&
                Application.OpenForms.Count <= 1)
            { return true; }

            return false;
        }
        /// <summary>
        /// Works in two phases. When the worker is idle, this call only starts monitoring and shows
        /// nothing, and a later call places the window. When the window is already visible the call
        /// returns early.
        /// </summary>
        private void ShowDropTargetWindow()
        {
            try
            {
                if (CanAcceptDrop() == false)
                { return; }

                if (DropHandler.IsBusy == false)
                {
                    StartDragDropMonitoring();
                }
                else
                {
                    if (DropHandler.pDropTargetWindowVisible == true)
                    { return; }

                    // ClientRectangle is converted to screen coordinates so the overlay lines up
                    // with the panel wherever the form sits on screen.
                    Rectangle scIPodRectangle = scIPod.RectangleToScreen(scIPod.ClientRectangle);
                    Point scIPodLocation = scIPodRectangle.Location;

                    // Order is X, Y, Height, Width, each followed by "@#%#@" including the last; a
                    // panel at (100,200) that is 300 wide and 400 high gives
                    // "100@#%#@200@#%#@400@#%#@300@#%#@".
                    string args = scIPodLocation.X.ToString() + "@#%#@";
                    args += scIPodLocation.Y.ToString() + "@#%#@";
                    args += scIPod.Height.ToString() + "@#%#@";
                    args += scIPod.Width.ToString() + "@#%#@";

                    DropHandler.ShowDropTargetWindow(args, this.Handle);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("1688da55-4f11-449a-bcab-02962e533f00", ex);
            }
        }
        private void HideDropTargetWindow()
        {
            try
            {
                // The hide request is sent only when the worker is running.
                if (DropHandler.IsBusy == false)
                { return; }

                DropHandler.HideDropTargetWindow();
            }
            catch (Exception ex)
            {
                Logger.LogException("a99d6c12-3a11-4ac9-a829-6aaa6784a3c4", ex);
            }
        }

        //we'll start editing the track name
        private void lvPlaylist_SubItemClicked(object sender, SubItemEventArgs e)
        {
            try
            {
                // The playlist view always edits with txtIPodEdit, whatever column was clicked.
                if (lvPlaylist.Editable == false) return;

                //this will start the editing process
                lvPlaylist.StartEditing(txtIPodEdit, e.Item, e.SubItemIndex);
            }
            catch (Exception ex)
            {
                Logger.LogException("aa63f75a-e458-45b5-b36d-6b5a1127f907", ex);
            }
        }

        //time to commit the changes
        private void lvPlaylist_SubItemEndEditing(object sender, SubItemEndEditingEventArgs e)
        {
            try
            {
                // Don't reset values in the list because the attached playlist
                // will be reordered and does not match anymore!
                e.AutoChangeItemText = false;

                // An invalid name cancels the edit before any rename is attempted.
                if (Helper.ValidateNewPlaylistName(e.DisplayText) == false)
                {
                    e.Cancel = true;
                    return;
                }

                // A failed rename also cancels; the item text is not set here in either case,
                // because AutoChangeItemText was cleared above.
                if (RenameIPodPlaylist(e.Item, e.DisplayText) == false)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("19feacc0-85e1-4575-866a-e8c772f8b32b", ex);
            }
        }

        //we'll start editing the track name
        private void LV_SubItemClicked(object sender, SubItemEventArgs e)
        {
            try
            {
                // The sender is cast rather than a fixed field being used, so one handler can
                // serve any ExListView wired to it.
                ExListView LV = (ExListView)sender;

                if (LV.Editable == false) return;

                // The sub-item Name is the column key that CanEditIPodItem and GetIPodEditControl
                // compare against; the track-name column has a key that parses as an integer.
                string Key = e.Item.SubItems[e.SubItemIndex].Name;

                if (CanEditIPodItem(Key) == false) return;

                //this will start the editing process
                LV.StartEditing(GetIPodEditControl(Key), e.Item, e.SubItemIndex);
            }
            catch (Exception ex)
            {
                Logger.LogException("b58ec43f-eb8c-4ce9-b467-1ac814070a61", ex);
            }
        }

        //time to commit the changes
        private void LV_SubItemEndEditing(object sender, SubItemEndEditingEventArgs e)
        {
            try
            {
                // Keys that parse as integers mean the track-name column and go through the rename
                // path. Every other key is treated as a tag column.
                string Key = e.Item.SubItems[e.SubItemIndex].Name;

                if (RenameIPodTrackKey(Key) == true)
                {
                    // The extension is stripped before validation, so "Song.mp3" becomes "Song"
                    // and a name without an extension passes unchanged.
                    string text = Path.GetFileNameWithoutExtension(e.DisplayText);

                    if (Helper.ValidateNewIPodTrackName(text) == false)
                    {
                        e.Cancel = true;
                        return;
                    }

                    //for Track Name changes: changes the name on all storage levels
                    if (RenameIPodTrack(e.Item, text) == false)
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    // Tag columns pass the raw display text, extension included, together with the
                    // column key.
                    if (SetIPodTrackTag(e.Item, Key, e.DisplayText) == false)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("7306f246-2052-43df-bb0e-0391dd138737", ex);
            }
        }

        //updates the edit controls and the playlist
        private void IPodEditCtrl_TabKeyPressed(object sender, TabKeyPressedArgs args)
        {
            try
            {
                // The edit control must be a direct child of the list view; any other parent makes
                // the cast throw, and the exception is logged.
                Control EditControl = (Control)sender;
                ExListView LV = (ExListView)EditControl.Parent;

                //we need row/col information to update the Grid...
                if (LV.pEditItem == null || LV.pEditSubitemIndex < 0) return;

                // With editable columns at 0, 1 and 4 of six, editing column 1 moves to 4, and
                // editing column 4 wraps round to 0.
                int SubitemIndex = GetNextEditableIPodItemIndex(LV.pEditItem, LV.pEditSubitemIndex);

                Control NextEditControl = GetIPodEditControl(LV.pEditItem.SubItems[SubitemIndex].Name);

                LV.EditNextItem(LV.pEditItem, NextEditControl, SubitemIndex);

                //change the focus to the other control (process this on the main thread)
                args.pProcessed = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("a16cc38c-6cc8-45ee-87b6-8ef2f16b3daf", ex);
            }
        }

        /// <summary>
        /// Any key that int.TryParse accepts, such as "0", "12" or "-3", counts as the track-name
        /// column; the parsed number is discarded.
        /// </summary>
        private bool RenameIPodTrackKey(string key)
        {
            int TrackIndex;

            return int.TryParse(key, out TrackIndex);
        }

        //only these items are editable
        private bool CanEditIPodItem(string key)
        {
            // Keys are matched against the strings returned by AuthorizationHelper.GetLabel, so
            // the column keys must be built from the same labels for editing to be allowed.
            if (key == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerAlbumColumn) ||
                key == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerArtistColumn) ||
                key == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerGenreColumn) ||
                key == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerYearColumn) ||
                RenameIPodTrackKey(key) == true)
            { return true; }

            return false;
        }

        private Control GetIPodEditControl(string key)
        {
            // Only the year column gets numIPodEdit; every other editable column, the track name
            // included, uses txtIPodEdit.
            if (key == AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerYearColumn))
            { return numIPodEdit; }

            return txtIPodEdit;
        }

        /// <summary>
        /// Gets the next element of the item collection that is editable
        /// </summary>
        private int GetNextEditableIPodItemIndex(ListViewItem lvi, int currentItemIndex)
        {
            // Searches forward from the column after the current one, then wraps round to the
            // start. It returns the first column that CanEditIPodItem accepts.
            try
            {
                //no further item can be edited
                if (currentItemIndex >= lvi.SubItems.Count)
                { return currentItemIndex; }

                //find the next element after the current element
                for (int iNextIndex = currentItemIndex + 1; iNextIndex < lvi.SubItems.Count; iNextIndex++)
                {
                    if (CanEditIPodItem(lvi.SubItems[iNextIndex].Name) == true)
                    { return iNextIndex; }
                }

                //then wrap around to the start
                for (int iNextIndex = 0; iNextIndex <= currentItemIndex; iNextIndex++)
                {
                    // The wrap loop includes currentItemIndex itself, so when no other column is
                    // editable the edit stays on the same column.
                    if (CanEditIPodItem(lvi.SubItems[iNextIndex].Name) == true)
                    { return iNextIndex; }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ded4b098-19fe-432f-b708-d4e333431158", ex);
            }

            //this shouldn't be reachable because there should always be at least one item that can be edited
            return currentItemIndex;
        }
        internal void HandleReLoginResult()
        {
            try
            {
                string ErrorMessage;

                // When the web service is inactive, the status code S is not examined at all, and
                // the stored error message is logged and the user told.
                if (AuthorizeHelper.pWebServiceActive == false ||
                    AuthorizationHelper.LoginStatus_Error(AuthorizeHelper.pInitialResult.S) == true)
                {
                    ErrorMessage = AuthorizeHelper.pInitialResult.EM;

                    Logger.LogMessage(ErrorMessage, "dfa350f5-0b12-43f6-9fdb-3c5416766199");

                    CustomMessageBox.Show(AuthorizationHelper.GetLabel(11), AuthorizationHelper.GetLabel(12), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    return;
                }

                // Only the first matching status branch runs. Because GetTrialExpired is checked
                // before the trial-expired-with-update status, an expired trial takes the earlier
                // branch without the update prompt.
                if (AuthorizationHelper.LoginStatus_AuthorizedUpdateAvailable(AuthorizeHelper.pInitialResult.S) == true)
                {
                    UpdateAvailable(true);
                }
                else if (AuthorizeHelper.GetTrialExpired(false) == true)
                {
                    EnforceTrialStatus();
                }
                else if (AuthorizationHelper.LoginStatus_TrialExpiredUpdateAvailable(AuthorizeHelper.pInitialResult.S) == true)
                {
                    EnforceTrialStatus();
                    UpdateAvailable(true);
                }
                else if (AuthorizationHelper.LoginStatus_VersionNotSupported(AuthorizeHelper.pInitialResult.S) == true)
                {
                    UpdateAvailable(false);
                }
                else if (AuthorizationHelper.LoginStatus_NotAuthorized(AuthorizeHelper.pInitialResult.S) == true)
                {
                    NotAuthorized();
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("3e4841c5-58fa-449c-b7af-05a0ea8733b0", ex);
            }
        }//end function

        /// <summary>
        /// Closes every open form, then this one, and always calls Application.Exit in the finally
        /// block, even if closing threw.
        /// </summary>
        internal void CloseApplication()
        {
            try
            {
                try
                {
                    // OpenForms is copied first because closing a form removes it from that
                    // collection, and changing a collection during foreach throws.
                    List<Form> openForms = new List<Form>();
                    foreach (Form f in Application.OpenForms)
                        openForms.Add(f);

                    foreach (Form f in openForms)
                        f.Close();

                    // PromptWhenExiting is cleared before this form's own Close.
                    PromptWhenExiting = false;
                    Close();
                }
                catch (Exception ex)
                {
                    Logger.LogException("a9926355-ee99-47e6-8b0e-6ff8d00a5898", ex);
                }
            }
            finally
            {
                try
                {
                    Application.Exit();
                }
                catch (Exception ex)
                {
                    Logger.LogException("00991d04-d83a-47e1-9e1f-085f799d8c97", ex);
                }
            }
        }

        /// <summary>
        /// Stops timers, tells pending downloads not to move to the library, shuts down the player,
        /// split, recorder and explorer controls, and requests cancellation of background work.
        /// Workers that may never have been created are checked for null first.
        /// </summary>
        private void PreCloseApplication()
        {
            try
            {
                ExtTimer.StopSafe(ConnectionTimer);

                // Only a property of each value changes, not the dictionary, so enumerating Keys
                // stays valid.
                foreach (string Key in DownloadList.Keys)
                { DownloadList[Key].pMoveToLib = false; }

                PlayerCtr.Exit();
                SplitTracksCtrl.Exit();
                TerminateAllRippers();
                SoundRecorderCtr.CleanUp();
                MusicExplorerCtr.CleanUp();

                ExtTimer.StopSafe(RipDownloadSpeedTimer);

                AuthorizeHelper.CancelAsync();

                iPodMonitor.StopMonitoring();

                if (IPodRipController != null)
                {
                    IPodRipController.CancelAsync();
                }

                if (CDRipController != null)
                {
                    CDRipController.CancelAsync();
                }

                if (TrackCopier != null)
                {
                    TrackCopier.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f63da984-05ef-4f98-ad82-f1c194a8596f", ex);
            }
        }
        /// <summary>
        /// Only the feedback menu item of the active skin type is updated: tsmiFeedback for Classic
        /// and miFeedback otherwise.
        /// </summary>
        internal void EnableFeedbackAfterLogin()
        {
            try
            {
                bool bEnabled = AuthorizeHelper.LoggedIn();
                if (SType == SkinType.Classic)
                {
                    tsmiFeedback.Enabled = bEnabled;
                }
                else
                {
                    miFeedback.Enabled = bEnabled;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ed1a9921-4bf2-4ce4-9923-3881f001167f", ex);
            }
        }
        private void ExForm_HelpRequested(object sender, EventArgs e)
        {
            LaunchHelp();
        }

        /// <summary>
        /// Sets the tooltips of several tabs from label numbers, and some labels are shared, such
        /// as 406 for both find buttons. It then raises OnSetToolTips so subscribers can set their
        /// own.
        /// </summary>
        private void InitHelpTooltips()
        {
            try
            {
                UpdateMusicTabTooltips();

                chbSubfolders.SetToolTip(AuthorizationHelper.GetLabel(501));
                btnFindLocalTracks.SetToolTip(AuthorizationHelper.GetLabel(406));

                //radio filter ctrl
                RadioFilterCtr.pRdbSearchByGenre.SetToolTip(AuthorizationHelper.GetLabel(505));
                RadioFilterCtr.pRdbSearchByKeyword.SetToolTip(AuthorizationHelper.GetLabel(506));
                RadioFilterCtr.pCmbGenre.SetToolTip(AuthorizationHelper.GetLabel(505));
                RadioFilterCtr.pTxtKeyword.SetToolTip(AuthorizationHelper.GetLabel(506));
                RadioFilterCtr.pCmbSubGenre.SetToolTip(AuthorizationHelper.GetLabel(507));
                btnShowMore.SetToolTip(AuthorizationHelper.GetLabel(508));

                //rip tab tooltips
                lblDLSpeed.SetToolTip(AuthorizationHelper.GetLabel(509));
                btnRestartAll.SetToolTip(AuthorizationHelper.GetLabel(510));
                btnFinishAll.SetToolTip(AuthorizationHelper.GetLabel(511));
                btnCancelAll.SetToolTip(AuthorizationHelper.GetLabel(512));
                btnCloseRipTab.SetToolTip(AuthorizationHelper.GetLabel(513));

                //ipod tab tooltips
                btnFindIPodTracks.SetToolTip(AuthorizationHelper.GetLabel(406));
                btnSaveIPod.SetToolTip(AuthorizationHelper.GetLabel(676));

                // The null check skips raising the event when nothing has subscribed.
                if (OnSetToolTips != null)
                {
                    OnSetToolTips(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("85ebc7fe-f88d-47f0-9810-28716fcbad09", ex);
            }
        }

        /// <summary>
        /// The first true flag decides which folder path goes into the message. If no flag is set,
        /// the tooltips are left as they were.
        /// </summary>
        private void UpdateMusicTabTooltips()
        {
            try
            {
                if (pMusicFolderSearch == true)
                {
                    lblMusicSource.SetToolTip(AuthorizationHelper.GetMessage(530, SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text));
                    cmbMusicSource.SetToolTip(AuthorizationHelper.GetMessage(530, SettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text));
                }
                else if (pRipToFolderSearch == true)
                {
                    lblMusicSource.SetToolTip(AuthorizationHelper.GetMessage(531, SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text));
                    cmbMusicSource.SetToolTip(AuthorizationHelper.GetMessage(531, SettingsCtr.pStreamRipperCtrl.pTxtLibPath.Text));
                }
                else if (pRecordToFolderSearch == true)
                {
                    lblMusicSource.SetToolTip(AuthorizationHelper.GetMessage(362, SettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text));
                    cmbMusicSource.SetToolTip(AuthorizationHelper.GetMessage(362, SettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("654e09c6-65bd-4f96-94fe-78674d1e3668", ex);
            }
        }

        internal void LaunchHelp()
        {
            try
            {
                // The topic comes from GenerateHelpTopicId, so it follows whatever form or tab is
                // current at the moment of the call.
                Help.ShowHelp(HelpHostForm, HelpFilePath, HelpNavigator.TopicId, GenerateHelpTopicId());
            }
            catch (Exception ex)
            {
                Logger.LogException("3fc4b371-a58f-46cc-a13e-f89ce1831374", ex);
            }
        }

        internal void LaunchHelp(string topicId)
        {
            try
            {
                Help.ShowHelp(HelpHostForm, HelpFilePath, HelpNavigator.TopicId, topicId);
            }
            catch (Exception ex)
            {
                Logger.LogException("a4183921-cff7-4f16-b413-d0f52127f4b7", ex);
            }
        }

        /// <summary>
        /// Open forms are checked in OpenForms order, and the first form that matches a listed type
        /// decides. For example, an open LoginForm yields "4" even while the Rip tab is selected.
        /// </summary>
        private string GenerateHelpTopicId()
        {
            string sReturnValue;
            try
            {
                #region Account forms

                FormCollection forms = Application.OpenForms;
                foreach (Form f in forms)
                {
                    if (f is AddToFavoriteForm)
                    { return "5"; }

                    if (f is CustomizeForm)
                    { return "2"; }

                    if (f is EditADsDBForm)
                    { return "18"; }

                    if (f is LoginForm)
                    { return "4"; }

                    if (f is RestoreIPodForm)
                    { return "17"; }

                    if (f is CopyTracksForm)
                    { return "10"; }

                    if (f is AddTracksForm)
                    { return "11"; }

                    //return the right help file for the right form
                    if (f is SetupMMOnDiskForm || f is SelectDiskPromptForm)
                    { return "19"; }

                    // In settings, the first expanded section in this fixed order wins; with none
                    // expanded the general settings topic "14" is used.
                    if (f is SettingsForm)
                    {
                        if (SettingsCtr.pPlayerSettingsExpanded == true)
                        { return "21"; }

                        if (SettingsCtr.pSoundRecorderSettingsExpanded == true)
                        { return "22"; }

                        if (SettingsCtr.pRadioPlayerSettingsExpanded == true)
                        { return "23"; }

                        if (SettingsCtr.pStreamRipperSettingsExpanded == true)
                        { return "24"; }

                        return "14";
                    }
                }

                #endregion Account forms

                // Reached only when no listed form is open; the selected main tab then chooses the
                // topic.
                if (mainTab.SelectedTab == tabMusic)
                { return "6"; }

                if (mainTab.SelectedTab == tabRadio)
                { return "7"; }

                if (mainTab.SelectedTab == tabRip)
                { return "8"; }

                if (mainTab.SelectedTab == tabIPod)
                { return "9"; }
                if (mainTab.SelectedTab == tabBurn)
                { return "12"; }

                if (mainTab.SelectedTab == tabPlayer)
                { return "13"; }
                if (mainTab.SelectedTab == tabSplit)
                { return "15"; }

                if (mainTab.SelectedTab == tabRecorder)
                { return "16"; }
            }
            catch (Exception ex)
            {
                Logger.LogException("c6eb5d38-e90b-4df2-9fe8-dab62a123b43", ex);
            }

            // Reached when no form or tab matched, or after an exception was logged.
            sReturnValue = "1"; //root id of the help file
            //by default, send the user to the root help
            return sReturnValue;
        }

        /// <summary>
        /// Builds UpdatorArguments as ten fields, each followed by "@#%#@", then closes the
        /// application. The field order is significant to whoever parses the string.
        /// </summary>
        private void ApplyUpdate(bool optional)
        {
            try
            {
                UpdatorArguments = Settings.pDB.WebServiceUrl;
                UpdatorArguments += "@#%#@" + ClassName + "@#%#@";
                UpdatorArguments += Settings.pDB.CustomerId.ToString() + "@#%#@";
                UpdatorArguments += Settings.GetPassword(true) + "@#%#@";
                UpdatorArguments += Cryptography.Cryption.Encrypt(Settings.pDB.CustomerId.ToString() + Settings.GetPassword(true),
                    Helper.Get128Bytes(Settings.pDB.CustomerId.ToString() + Settings.GetPassword(true))) + "@#%#@";
                UpdatorArguments += optional.ToString() + "@#%#@";
                UpdatorArguments += Path.GetDirectoryName(Application.ExecutablePath) + "@#%#@";
                // The flag is the negation of RunningInstalledVersion, so it is "True" when this
                // is not the installed copy.
                UpdatorArguments += (!Helper.RunningInstalledVersion()).ToString() + "@#%#@";
                UpdatorArguments += AuthorizeHelper.pProductVersion + "@#%#@";
                // The field is the '<'-separated list from GetDoNotHideItems; because it uses '<'
                // rather than "@#%#@", it stays a single field.
                UpdatorArguments += GetDoNotHideItems() + "@#%#@"; ;
                CloseApplication();
            }
            catch (Exception ex)
            {
                Logger.LogException("d4e5811b-f48c-4138-b004-d1b0b41fbaa5", ex);
            }
        }

        /// <summary>
        /// Returns a '&lt;'-separated list of the executable's file name, three fixed file names
        /// and the bin folder name.
        /// </summary>
        private string GetDoNotHideItems()
        {

            StringBuilder builder = new StringBuilder();
            //MusicManager.exe: so it can be hidden again
            builder.Append(Path.GetFileName(Application.ExecutablePath));
            // A char plus a string concatenates rather than adding numerically, so this appends
            // "<Help.chm".
            builder.Append('<' + "Help.chm");
            builder.Append('<' + "License.rtf");
            builder.Append('<' + "Icons by FastIcon.com.url");
            //the directory on the app data level
            builder.Append('<' + FolderConstants.BinFolder);

            return builder.ToString();
        }

        /// <summary>
        /// Fills UpdatorArguments for a setup run and starts the updater directly. The literal
        /// marker at the start is followed by the URL with no separator between them.
        /// </summary>
        internal static void LaunchWMPSetup()
        {
            try
            {
                UpdatorArguments = "STPWMP";
                //for authentication purposes
                UpdatorArguments += global::MusicManager.Properties.Settings.Default.WebServiceUrl;
                UpdatorArguments += "@#%#@" + Cryptography.Cryption.Encrypt(ClassName, Helper.Get128Bytes(ClassName));
                //for extraction purposes
                UpdatorArguments += "@#%#@" + Path.GetDirectoryName(Application.ExecutablePath);
                UpdatorArguments += "@#%#@" + ClassName + "@#%#@";
                LaunchUpdator();
            }
            catch (Exception ex)
            {
                Logger.LogException("48ef53c4-5596-4364-99f3-10b40ea9a82a", ex);
            }
        }

        /// <summary>
        /// Reads the static UpdatorArguments, so callers must fill it first. The updater is started
        /// from a copy in TempUpdatePath, and the copy overwrites any earlier one there.
        /// </summary>
        private static void LaunchUpdator()
        {
            try
            {
                Helper.ResetDirectory(TempUpdatePath);
                FileInfo fiApplication = new FileInfo(Path.Combine(Paths.ProgramFilesBin,
                    "MusicManagerUpdate.exe"));
                //copy the original into the current folder
                fiApplication.CopyTo(Path.Combine(TempUpdatePath, "MusicManagerUpdate.exe"), true);
                //then launch the thread based off the copy: so the original can be updated
                using (System.Diagnostics.Process UpdatorProcess = new System.Diagnostics.Process())
                {
                    UpdatorProcess.StartInfo.FileName = Path.Combine(TempUpdatePath, "MusicManagerUpdate.exe");
                    // The whole argument string goes through PutQuotesAround before being passed
                    // as the process arguments.
                    UpdatorProcess.StartInfo.Arguments = UpdatorArguments.PutQuotesAround();
                    // Disposing the Process object after Start releases only this handle, and the
                    // started updater keeps running.
                    UpdatorProcess.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("e53510fb-a6a4-44dc-a8a8-ca0cd73f3512", ex);
            }
        }

        /// <summary>
        /// Copies the bundled skins if needed, then resolves a skin name with fallbacks. The
        /// resolved name is written back to the setting, so a fallback becomes the saved choice. An
        /// empty name means the Classic look, and any other name is applied as a custom skin.
        /// </summary>
        private void SetUpSkin()
        {
            try
            {
                SkinsDirectory = new System.IO.DirectoryInfo(Paths.AppDataSkins);
                CopyIncludedSkins();
                string SkinFileName = GetSkinFileName();
                Settings.SetValue(AuthorizationHelper.GetLabel(382), SkinFileName);
                if (string.IsNullOrEmpty(SkinFileName))
                { SType = SkinType.Classic; }
                else
                {
                    SType = SkinType.Custom;
                    ApplySkin(SkinFileName, false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("175888c6-5e54-4df3-b775-866f714c9535", ex);
            }
        }
        private void CopyIncludedSkins()
        {
            try
            {
                // A folder that exists but has a total size of 0 is repopulated just like a
                // missing one.
                if ((SkinsDirectory.Exists == true) && ExDirectoryInfo.GetSize(SkinsDirectory) > 0)
                { return; }
                DirectoryInfo IncludedSkinsDirectory = new DirectoryInfo(Paths.ProgramFilesIncludedSkins);
                ExDirectoryInfo.Copy(IncludedSkinsDirectory, SkinsDirectory.FullName);
                // Once copied, the bundled skins folder under program files is hidden.
                ExDirectoryInfo.Hide(IncludedSkinsDirectory, true);
                //it's only necessary to refresh
                SkinsDirectory = new DirectoryInfo(SkinsDirectory.FullName);
                SkinsDirectory.Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogException("08a00c4b-c9ee-46f0-b681-518d3bacb6a5", ex);
            }
        }
        private string GetSkinFileName()
        {
            try
            {
                // An empty stored name means no skin was chosen and returns at once, so the
                // fallbacks below apply only to a named skin that is not found.
                string SkinName = Convert.ToString(Settings.GetValue(AuthorizationHelper.GetLabel(382), AuthorizationHelper.GetLabel(383)));
                if (string.IsNullOrEmpty(SkinName))
                { return string.Empty; }
                //search recursively for the required file
                SkinName = GetSkinFileNameImpl(SkinName);
                //fall back to the default skin, then to the first skin found
                if (string.IsNullOrEmpty(SkinName))
                {
                    // If the saved skin "Blue" is missing, the default skin is tried next; if that
                    // is missing too and the folder holds only "Dark.skf", the result is "Dark".
                    SkinName = GetSkinFileNameImpl(AuthorizationHelper.GetLabel(617));
                    if (string.IsNullOrEmpty(SkinName))
                    { SkinName = GetFirstSkinFileName(); }
                }
                return SkinName;
            }
            catch (Exception ex)
            {
                Logger.LogException("f2ac8acb-e1fa-42b0-a0e7-bbf352f0ae53", ex);
            }
            return string.Empty;
        }
        /// <summary>
        /// Searches *.skf files under the skins folder recursively and compares names ignoring
        /// case. It returns the requested name as passed, not the file's own spelling, so "blue"
        /// matching "Blue.skf" yields "blue".
        /// </summary>
        private string GetSkinFileNameImpl(string skinName)
        {
            string sFileName;
            try
            {
                foreach (FileInfo Skin in ExDirectoryInfo.GetFilesRecursive(this.SkinsDirectory, "*.skf"))
                {
                    sFileName = Path.GetFileNameWithoutExtension(Skin.Name);
                    if (sFileName.ToLower() == skinName.ToLower())
                    { return skinName; }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("d813a4ac-3ce6-4ded-94f5-94ee14b9b348", ex);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the name, without its extension, of whichever .skf file GetFilesRecursive yields
        /// first, or an empty string when there is none.
        /// </summary>
        private string GetFirstSkinFileName()
        {
            string sFileName;
            try
            {
                foreach (FileInfo Skin in ExDirectoryInfo.GetFilesRecursive(SkinsDirectory, "*.skf"))//only worry about the first one: doesn't matter if there are sub folders
                {
                    sFileName = Path.GetFileNameWithoutExtension(Skin.Name);
                    return sFileName;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("6aeeab89-9cfd-4462-8c37-312f49e1203a", ex);
            }
            return string.Empty;
        }
    }
}
