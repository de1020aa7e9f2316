/*
 * Handles the main form's menu commands, its periodic authorization check and the setup of its
 * radio list views. Two parallel menus exist: ToolStrip items (the tsmi handlers) and classic
 * MenuItem entries (the mi handlers), and most mi handlers simply forward to their tsmi
 * counterpart so each command's logic lives in one place. Nearly every handler wraps its body in
 * try/catch and passes the exception to Logger.LogException with a fixed identifier string, so a
 * failing command is logged and the form keeps running. ConnectionTimer_Tick starts the
 * AuthorizeHelper worker; its ProgressChanged and RunWorkerCompleted handlers read the worker's
 * results, react to the login status and lengthen the timer interval while the service keeps
 * failing. The three Init methods configure list columns and sorting and then fill two of the
 * lists from RadioPlaylistStore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Extensions.System;
using MusicManager.Extensions.System.Windows.Forms;
using MusicManager.Objects;
using MusicManager.Properties;
using MusicManager.Forms;
using IxlaNex.Controls;
using skincrafter;
using SoundRecorder;
using System.Management;
using Application = System.Windows.Forms.Application;
using Microsoft.DirectX.DirectSound;
using System.Xml.Serialization;
using skinManager = skincrafter.Loader;

namespace MusicManager
{
    partial class MusicManager
    {
        #region Event Handlers

        /// <summary>
        /// Asks for a Yes/No confirmation and calls ResetMessages only on Yes; No or closing the
        /// box leaves the messages untouched.
        /// </summary>
        private void tsmiMessages_Click(object sender, EventArgs e)
        {
            try
            {
                if (Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(226), AuthorizationHelper.GetLabel(047),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                ResetMessages();
            }
            catch (Exception ee)
            {
                Logger.LogException("eb4732d1-b521-4c55-8f1f-a2709a4f6e60", ee);
            }
        }

        /// <summary>
        /// Same confirm-then-act pattern as tsmiMessages_Click, but it calls ResetSettings after a
        /// Yes answer.
        /// </summary>
        private void tsmiSettings_Click(object sender, EventArgs e)
        {
            try
            {
                if (Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(227), AuthorizationHelper.GetLabel(047),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                ResetSettings();
            }
            catch (Exception ee)
            {
                Logger.LogException("d1849529-dcb0-4b5b-bf57-c4fbb3563ead", ee);
            }
        }

        /// <summary>
        /// Calls ResetAll with true and no local try/catch, so any exception ResetAll lets escape
        /// reaches the caller. miResetAll_Click makes the same call directly instead of forwarding
        /// here.
        /// </summary>
        private void tsmiAll_Click(object sender, EventArgs e)
        {
            ResetAll(true);
        }
        
        private void tsmiViewHelp_Click(object sender, EventArgs e)
        {
            try
            {
                LaunchHelp();
            }
            catch (Exception ee)
            {
                Logger.LogException("c3cea094-96a7-4644-a8a9-ec75f9518d8d", ee);
            }
        }

        /// <summary>
        /// Hides the main window to the notification area: the icon is prepared first, then the
        /// form leaves the taskbar and becomes invisible, and finally the tray icon is shown.
        /// </summary>
        private void tsmiTaskbar_Click(object sender, EventArgs e)
        {
            try
            {
                SetNotifyIcon();
                // If the player tab is selected, the music tab is selected before the window is
                // hidden, so the player tab is not the active tab while the form is hidden.
                if (this.mainTab.SelectedTab == this.tabPlayer)
                {
                    this.mainTab.SelectedTab = this.tabMusic;
                }
                this.ShowInTaskbar = false;
                this.Visible = false;
                this.NotifyIcon.Visible = true;
            }
            catch (Exception ee)
            {
                Logger.LogException("a33961a3-eaf8-48c4-97e1-d90bd19812b2", ee);
            }
        }

        /// <summary>
        /// Close raises the form's normal closing sequence; the try/catch only logs failures thrown
        /// from that sequence.
        /// </summary>
        private void tsmiExit_Click(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ee)
            {
                Logger.LogException("26f9b498-05c1-4b16-bcb9-c113d92fbe67", ee);
            }
        }

        /// <summary>
        /// Opens the login form in ViewCredentials mode as a modal dialog; the IsFormOpened check
        /// stops a second LoginForm from being opened while one is already showing.
        /// </summary>
        private void tsmiCredentials_Click(object sender, EventArgs e)
        {
            try
            {
                if (Helper.IsFormOpened(typeof(LoginForm)))
                {
                    return;
                }

                LoginForm login = new LoginForm(this, LoginForm.Mode.ViewCredentials);
                login.ShowDialog();
            }
            catch (Exception ee)
            {
                Logger.LogException("01c98aaf-c465-4791-bab6-ae7c40e45b91", ee);
            }
        }

        private void tsmiFeedback_Click(object sender, EventArgs e)
        {
            try
            {
                // Quits without a message of its own when the Internet check fails; the true
                // argument is passed to Helper.ConnectedToInternet, whereas ConnectionTimer_Tick
                // passes false.
                if (!Helper.ConnectedToInternet(true))
                {
                    return;
                }

                // Feedback submission is gated by the settings and judged against the server time
                // held by AuthorizeHelper rather than the local clock; when refused, a warning is
                // shown and no form opens.
                if (!Settings.CanSubmitFeedback(AuthorizeHelper.pServerTime))
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(304), AuthorizationHelper.GetLabel(022),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                FeedbackForm feedback = new FeedbackForm(this);
                feedback.ShowDialog();
            }
            catch (Exception ee)
            {
                Logger.LogException("17aa5748-e0e4-49ac-8076-40e1d9dd24e4", ee);
            }
        }

        /// <summary>
        /// Prepares a removable drive so the program can run from it: show an information message,
        /// let the user pick a disk, optionally wipe an existing setup there, check free space,
        /// then hand over to SetupMMOnDiskForm.
        /// </summary>
        private void tsmiSetupOnDisk_Click(object sender, EventArgs e)
        {
            try
            {
                DisplaySetUpMusicManagerOnDiskMessage();

                // The drive letter is the first character of the executable path, upper-cased; for
                // example C:\Program Files\...\app.exe gives drive "C". That DriveInfo is passed
                // to the prompt form along with the Removable drive type.
                DriveInfo programDrive = new DriveInfo(Application.ExecutablePath.Substring(0, 1).ToUpper());

                SelectDiskPromptForm form = new SelectDiskPromptForm(this, DriveType.Removable, Resources.iPodRed, programDrive);

                // pRequestedDisksFound is checked before the dialog is shown, so when it is false
                // an information box appears and the selection dialog never opens.
                if (!form.pRequestedDisksFound)
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(601), AuthorizationHelper.GetLabel(602), 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                DialogResult result = form.ShowDialog();
                // Both a non-OK result and an OK result with no selected disk end the command.
                if (result != DialogResult.OK || form.pSelectedDisk == null)
                {
                    return;
                }

                // When a setup already exists on the chosen disk, the user must agree before its
                // directory is reset; a No answer abandons the whole operation instead of writing
                // over the old files.
                if (Helper.MusicManagerSetUpOnDisk(form.pSelectedDisk))
                {
                    if (Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(584), AuthorizationHelper.GetLabel(585),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }

                    Helper.ResetDirectory(Helper.GetMusicManagerSetupPathOnDisk(form.pSelectedDisk));
                }

                // bytesNeeded starts at zero and is filled in through the ref parameter by
                // DestinationDiskHasEnoughSpace; the computed value is then given to
                // SetupMMOnDiskForm.
                long bytesNeeded = 0;

                if (!DestinationDiskHasEnoughSpace(form.pSelectedDisk, ref bytesNeeded, true))
                {
                    return;
                }

                new SetupMMOnDiskForm(this, form.pSelectedDisk, bytesNeeded).ShowDialog();
                
            }
            catch (Exception ee)
            {
                Logger.LogException("4ca32fc9-1a74-4487-a002-95135f3911c6", ee);
            }
        }

        /// <summary>
        /// Runs only on a left mouse press. The skins drop-down is closed first, then the classic
        /// handler is reused with null arguments, which is fine because miGetMoreSkins_Click reads
        /// neither.
        /// </summary>
        private void tsmiGetMoreSkins_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Left)
                {
                    return;
                }

                this.tsSkins.HideDropDown();

                miGetMoreSkins_Click(null, null);
            }
            catch (Exception ee)
            {
                Logger.LogException("e6b45f7f-9543-447d-8c92-3a2c105cc2a6", ee);
            }
        }

        /// <summary>
        /// Same left-button, close-drop-down-then-forward pattern as the handler above, reusing
        /// miAddSkin_Click for the actual file selection and copy.
        /// </summary>
        private void tsmiAddSkin_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Left)
                {
                    return;
                }

                this.tsSkins.HideDropDown();

                miAddSkin_Click(null, null);
            }
            catch (Exception ee)
            {
                Logger.LogException("5d9554c7-65db-41ec-8f2d-a7e565d118d8", ee);
            }
        }

        /// <summary>
        /// Handles a press on one of the two sub-items under a skin entry. The sender is the
        /// sub-item and its OwnerItem is the skin entry whose Text is the skin name. A sub-item
        /// whose text equals label 324 applies the skin; any other sub-item removes it.
        /// </summary>
        private void tsmiSkin_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Left)
                {
                    return;
                }

                bool applySkin = false;
                ToolStripMenuItem child = (ToolStripMenuItem)sender;
                if (child.Text == AuthorizationHelper.GetLabel(324))
                {
                    applySkin = true;
                }

                // From here on, child refers to the skin entry, not the clicked sub-item, so
                // Checked and Text below describe the skin itself.
                child = (ToolStripMenuItem)child.OwnerItem;

                this.tsSkins.HideDropDown();

                // A checked skin entry is left alone unless it is being applied, so the checked
                // skin cannot be removed through this handler.
                if (child.Checked && !applySkin)
                {
                    return;
                }

                if (applySkin)
                {
                    // The skin name is saved under the setting keyed by label 382; miClassic_Click
                    // clears the same setting to an empty string.
                    Settings.SetValue(AuthorizationHelper.GetLabel(382), child.Text);

                    SType = SkinType.Custom;

                    ApplySkin(child.Text, true);

                    this.Refresh();

                    // Both calibration flags are cleared before part 1 is rerun, because the new
                    // skin changes what is drawn and earlier calibration results no longer apply.
                    Calibrator.pPart1CalibrationPerformed = false;
                    Calibrator.pPart2CalibrationPerformed = false;

                    PerformPart1Calibration();
                }
                else
                {
                    if (Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(325), AuthorizationHelper.GetLabel(047),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }

                    // The skin file path is SkinsDirectory plus the skin name plus ".skf"; for a
                    // skin entry named "Blue" it is <SkinsDirectory>\Blue.skf. That path is given
                    // to MemManager.AddFile and the entry is then taken off the menu.
                    MemManager.AddFile(this.SkinsDirectory.FullName + Path.DirectorySeparatorChar + child.Text + 
                        ".skf");

                    tsSkins.DropDownItems.Remove(child);
                }
            }
            catch (Exception ee)
            {
                Logger.LogException("eb0af9bf-70cf-4cad-b083-f4c1e20b4348", ee);
            }
        }

        /// <summary>
        /// Chooses between two about messages: when the trial has expired or no user name is
        /// stored, the text omits the user name; otherwise it includes Settings.pDB.Username. Both
        /// include the product version, customer id and current year.
        /// </summary>
        private void tsmiAboutMusicManager_Click(object sender, EventArgs e)
        {
            try
            {
                if (AuthorizeHelper.GetTrialExpired(false) || !Settings.HasUserName())
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetMessage(025, Application.ProductVersion, 
                        Settings.pDB.CustomerId.ToString(), DateTime.Now.Year.ToString()),
                        AuthorizationHelper.GetLabel(386), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetMessage(385, Application.ProductVersion, 
                        Settings.pDB.CustomerId.ToString(), Settings.pDB.Username, DateTime.Now.Year.ToString()),
                        AuthorizationHelper.GetLabel(386), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ee)
            {
                Logger.LogException("0b91cd32-8c8c-4a5c-aa9a-c3ec3683d913", ee);
            }
        }

        private void tsmiHomepage_Click(object sender, EventArgs e)
        {
            try
            {
                Helper.OpenHomePage();
            }
            catch (Exception ee)
            {
                Logger.LogException("d64ca33c-fefe-4898-8f6e-f92b108b0758", ee);
            }
        }
        
        /// <summary>
        /// Prepares the device for ejection. Exclusive SaveChanges access is taken first, running
        /// work is cancelled after confirmation, and the eject is then scheduled. The flag records
        /// whether access was obtained, so the finally block releases only access this method
        /// actually holds, even when an early return or exception occurs.
        /// </summary>
        private void tsmiEject_Click(object sender, System.EventArgs e)
        {
            bool hasIPodAccess = false;

            try
            {
                // No action when the monitor reports the device as incompatible.
                if (!iPodMonitor.pCompatible)
                {
                    return;
                }

                // Ejecting is refused with a warning while the program itself runs from the
                // device.
                if (RunningMusicManagerFromIPod())
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(212), AuthorizationHelper.GetLabel(213),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // ObtainIPodAccessWithBlockingMessage is asked for SaveChanges access; if it is
                // refused the method returns with nothing taken, so there is nothing to release.
                if (IPodHelper.ObtainIPodAccessWithBlockingMessage(IPodHelper.AccessType.SaveChanges))
                {
                    hasIPodAccess = true;
                }
                else
                {
                    return;
                }

                // A rip still in progress gets its own question: Yes cancels the controller and
                // its rippers, and No keeps ripping and aborts the eject. With no rip running, an
                // ordinary Yes/No confirmation is asked instead.
                if (!Helper.BackgroundWorkerExited(IPodRipController))
                {
                    if (Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(556), AuthorizationHelper.GetLabel(146),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        IPodRipController.CancelAsync();
                        CancelIPodRippers();
                    }
                    else
                    {
                        return;
                    }
                }
                else if (Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(211), AuthorizationHelper.GetLabel(047),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                // Every worker that may touch the device is asked to cancel. CancelAsync only
                // requests cancellation, so the workers may still be finishing when the eject is
                // scheduled below.
                if (TrackCopier != null)
                {
                    TrackCopier.CancelAsync();
                }

                if (PlayerCtr.pIPodWMPHelper != null)
                {
                    PlayerCtr.pIPodWMPHelper.CancelAsync();
                }

                // The rip controller is cancelled again only if it still reports busy; the null
                // check guards this second cancellation.
                if (IPodRipController != null && IPodRipController.IsBusy)
                {
                    CancelIPodRippers();
                    IPodRipController.CancelAsync();
                }

                iPodHelper.CancelAsync();

                // Device tracks are taken out of the burn list and device playback is closed
                // before the eject is scheduled, so neither keeps referring to the device after it
                // is removed.
                BurnCtr.RemoveIPodTracks();

                PlayerCtr.CloseWMP(PlayerCtrl.PlaybackMode.IPod);

                // Device-change listening is switched on just before ScheduleEject, so the removal
                // that follows can be observed.
                ListenForIPodDeviceChange(true);

                iPodMonitor.ScheduleEject();
            }
            catch (Exception ee)
            {
                Logger.LogException("283db931-e628-4794-8d72-b59e8eca9147", ee);
            }
            finally
            {
                if (hasIPodAccess)
                {
                    IPodHelper.ReleaseIPodAccess(IPodHelper.AccessType.SaveChanges);
                }
            }
        }

        /// <summary>
        /// The settings control is made visible only while the modal SettingsForm is open and
        /// hidden again once ShowDialog returns. If ShowDialog throws, the catch runs and the
        /// control stays visible.
        /// </summary>
        private void tsmiMusicManagerSettings_Click(object sender, EventArgs e)
        {
            try
            {
                SettingsCtr.Visible = true;
                new SettingsForm(this, SettingsCtr).ShowDialog();
                SettingsCtr.Visible = false;
            }
            catch (Exception ee)
            {
                Logger.LogException("c574406d-91d3-460a-95c2-bcd27cacba3f", ee);
            }
        }

        /// <summary>
        /// Forwards the classic Options menu popup to the ToolStrip drop-down handler, so both
        /// menus are prepared by the same code.
        /// </summary>
        private void miOptions_Popup(object sender, EventArgs e)
        {
            tsOptions_DropDownOpening(null, null);
        }

        private void miOpen_Click(object sender, EventArgs e)
        {
            tsmiOpen_Click(sender, e);
        }

        private void miTaskbar_Click(object sender, EventArgs e)
        {
            tsmiTaskbar_Click(sender, e);
        }

        private void miEject_Click(object sender, EventArgs e)
        {
            tsmiEject_Click(sender, e);
        }

        private void miRestore_Click(object sender, EventArgs e)
        {
            tsmiRestore_Click(sender, e);
        }

        private void miCustomization_Click(object sender, EventArgs e)
        {
            tsmiCustomization_Click(sender, e);
        }

        private void miMessages_Click(object sender, EventArgs e)
        {
            tsmiMessages_Click(sender, e);
        }

        private void miSettings_Click(object sender, EventArgs e)
        {
            tsmiSettings_Click(sender, e);
        }

        private void miResetAll_Click(object sender, EventArgs e)
        {
            ResetAll(true);
        }

        private void miCredentials_Click(object sender, EventArgs e)
        {
            tsmiCredentials_Click(sender, e);
        }

        private void miFeedback_Click(object sender, EventArgs e)
        {
            tsmiFeedback_Click(sender, e);
        }

        private void miSetupOnDisk_Click(object sender, EventArgs e)
        {
            tsmiSetupOnDisk_Click(sender, e);
        }

        private void miExit_Click(object sender, EventArgs e)
        {
            tsmiExit_Click(sender, e);
        }

        /// <summary>
        /// Switches back to the classic look: the saved skin name is cleared, the skins menu is
        /// rebuilt and a restart is offered. Here sender is the clicked sub-item and its Parent is
        /// the entry whose Checked state is tested, so a checked entry leaves everything unchanged.
        /// </summary>
        private void miClassic_Click(object sender, EventArgs e)
        {
            try
            {
                MenuItem child = (MenuItem)sender;
                child = (MenuItem)child.Parent;

                if (child.Checked)
                {
                    return;
                }

                Settings.SetValue(AuthorizationHelper.GetLabel(382), string.Empty);

                UpdateSkinsMenu();

                // The setting is already cleared before the question is asked, so answering No
                // keeps the change for a later start; Yes restarts through
                // ApplicationStart.Restart.
                if (Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(312), AuthorizationHelper.GetLabel(313),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    ApplicationStart.Restart();
                }
            }
            catch (Exception ee)
            {
                Logger.LogException("c5c21761-4f4a-421a-b31d-2f751894491a", ee);
            }
        }

        /// <summary>
        /// Classic-menu counterpart of tsmiSkin_MouseDown with the same apply-or-remove logic,
        /// except that ApplySkin receives false and SType is not set here.
        /// </summary>
        private void miSkin_Click(object sender, EventArgs e)
        {
            try
            {
                bool applySkin = false;
                MenuItem child = (MenuItem)sender;
                if (child.Text == AuthorizationHelper.GetLabel(324))
                {
                    applySkin = true;
                }

                // For MenuItem the parent entry is reached through Parent; it holds the skin name
                // in Text and the checked state.
                child = (MenuItem)child.Parent;

                if (child.Checked && !applySkin)
                {
                    return;
                }

                if (applySkin)
                {
                    Settings.SetValue(AuthorizationHelper.GetLabel(382), child.Text);

                    ApplySkin(child.Text, false);

                    this.Refresh();

                    Calibrator.pPart1CalibrationPerformed = false;
                    Calibrator.pPart2CalibrationPerformed = false;
                    
                    PerformPart1Calibration();
                }
                else
                {
                    if (Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(325), AuthorizationHelper.GetLabel(047),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }

                    // Builds the same <SkinsDirectory>\<skin name>.skf path as the ToolStrip
                    // version, then removes the entry from miSkins.
                    MemManager.AddFile(this.SkinsDirectory.FullName + Path.DirectorySeparatorChar + child.Text +
                        ".skf");

                    miSkins.MenuItems.Remove(child);
                }

            }
            catch (Exception ee)
            {
                Logger.LogException("c5fa7aaa-13a8-457a-95cd-e46a6cd371eb", ee);
            }
        }

        /// <summary>
        /// Shows an informational message form first, then starts a process whose file name and
        /// arguments both come from labels 144 and 328. The Process object is not disposed or
        /// waited on here.
        /// </summary>
        private void miGetMoreSkins_Click(object sender, EventArgs e)
        {
            try
            {
                MessageBoxForm f = new MessageBoxForm(this);
                f.Show(AuthorizationHelper.GetLabel(369), AuthorizationHelper.GetLabel(370), MessageBoxButtons.OK, Resources.Bug);

                Process p = new Process();

                p.StartInfo.Arguments = AuthorizationHelper.GetLabel(328);
                p.StartInfo.FileName = AuthorizationHelper.GetLabel(144);

                p.Start();
            }
            catch (Exception ee)
            {
                Logger.LogException("09de103b-0434-4cf3-9827-3cd767807191", ee);
            }
        }

        /// <summary>
        /// Copies a user-chosen skin file into SkinsDirectory under its own file name and rebuilds
        /// the skins menu. RestoreDirectory makes the dialog put the current directory back after
        /// it closes.
        /// </summary>
        private void miAddSkin_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();

                dialog.RestoreDirectory = true;
                dialog.Filter = AuthorizationHelper.GetLabel(072);

                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string copyToFile = this.SkinsDirectory.FullName + Path.DirectorySeparatorChar + Path.GetFileName(dialog.FileName);

                // The copy is refused when a file of that name already exists in SkinsDirectory,
                // or when the name without extension matches label 319 ignoring case. For example
                // Dark.skf is rejected if SkinsDirectory already holds Dark.skf. File.Copy is
                // therefore never asked to overwrite.
                if (File.Exists(copyToFile) || Path.GetFileNameWithoutExtension(dialog.FileName).ToLower() == AuthorizationHelper.GetLabel(319).ToLower())
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetMessage(13, Path.GetFileName(dialog.FileName)),
                        AuthorizationHelper.GetLabel(014), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                File.Copy(dialog.FileName, copyToFile);

                UpdateSkinsMenu();
            }
            catch (Exception ee)
            {
                Logger.LogException("9cbe9058-9b38-4ae1-a31d-629e5c1230ef", ee);
            }
        }

        private void miHomepage_Click(object sender, EventArgs e)
        {
            tsmiHomepage_Click(sender, e);
        }

        private void miAboutMusicManager_Click(object sender, EventArgs e)
        {
            tsmiAboutMusicManager_Click(sender, e);
        }

        private void miViewHelp_Click(object sender, EventArgs e)
        {
            tsmiViewHelp_Click(sender, e);
        }

        private void miMusicManagerSettings_Click(object sender, EventArgs e)
        {
            tsmiMusicManagerSettings_Click(sender, e);
        }

        /// <summary>
        /// Reacts to progress reported by the authorization worker. A scheduled exit stops all
        /// handling. Otherwise one feedback item is disabled, chosen by SType: tsmiFeedback for
        /// Classic, miFeedback for any other type. It is re-enabled later only through
        /// EnableFeedbackAfterLogin, once the web service is active.
        /// </summary>
        private void AuthorizeHelper_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (ExitScheduled)
                {
                    return;
                }
                
                if (SType == SkinType.Classic)
                {
                    tsmiFeedback.Enabled = false;
                }
                else
                {
                    miFeedback.Enabled = false;
                }

                // ExitScheduled is tested again together with the relogin flag; during a relogin
                // nothing below runs, including the trial check.
                if (AuthorizeHelper.pReloginInProgress || ExitScheduled)
                {
                    return;
                }

                if (AuthorizeHelper.GetTrialExpired(false))
                {
                    EnforceTrialStatus();
                }

                if (!AuthorizeHelper.pWebServiceActive)
                {
                    return;
                }

                EnableFeedbackAfterLogin();
                
                // Both login statuses, an authorized update and a trial-expired update, lead to
                // the same UpdateAvailable(true) call.
                if (AuthorizationHelper.LoginStatus_AuthorizedUpdateAvailable(AuthorizeHelper.pInitialResult.S))
                {
                    UpdateAvailable(true);
                }
                else if (AuthorizationHelper.LoginStatus_TrialExpiredUpdateAvailable(AuthorizeHelper.pInitialResult.S))
                {
                    UpdateAvailable(true);
                }
            }
            catch (Exception ee)
            {
                Logger.LogException("3dbafaaf-b3aa-4255-8660-b83dbf4b9851", ee);
            }
        }

        /// <summary>
        /// Runs when an authorization pass ends. It is skipped during a relogin, when an exit is
        /// scheduled, or while SetupMMOnDiskForm is open. Otherwise it enforces the trial state,
        /// then either backs off on failure or acts on the first matching status.
        /// </summary>
        private void AuthorizeHelper_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (AuthorizeHelper.pReloginInProgress || ExitScheduled ||
                    Helper.IsFormOpened(typeof(SetupMMOnDiskForm)))
                {
                    return;
                }

                if (AuthorizeHelper.GetTrialExpired(false))
                {
                    EnforceTrialStatus();
                }

                // A failure is an inactive web service, an error in the initial result, or a clean
                // initial result followed by an error in the subsequent result; each case leads to
                // backoff and return.
                if (!AuthorizeHelper.pWebServiceActive 
                    || AuthorizationHelper.LoginStatus_Error(AuthorizeHelper.pInitialResult.S) 
                    || (!AuthorizationHelper.LoginStatus_Error(AuthorizeHelper.pInitialResult.S) 
                    && AuthorizationHelper.IsLoggedInStatus_Error(AuthorizeHelper.pSubsequentResult.S)))
                {
                    // Backoff doubles the timer interval and keeps it between 15 and 60 minutes: 5
                    // min becomes 10 and is raised to 15; 20 becomes 40; 40 becomes 80 and is
                    // capped at 60. Once the interval reaches 60 minutes this block no longer runs
                    // and the interval stays there.
                    if (this.ConnectionTimer.Interval < (1000 * 60 * 60))
                    {
                        int interval = this.ConnectionTimer.Interval * 2;
                        if (interval < (1000 * 60 * 15))
                        {
                            interval = (1000 * 60 * 15);
                        }
                        if (interval > (1000 * 60 * 60))
                        {
                            interval = (1000 * 60 * 60);
                        }

                        // The timer is stopped, given its new interval and started again, so the
                        // longer wait is counted from this point.
                        this.ConnectionTimer.StopSafe();
                        this.ConnectionTimer.Interval = interval;
                        this.ConnectionTimer.StartSafe();
                    }

                    return;
                }

                // Initial-result statuses are checked before subsequent-result statuses, and only
                // the first match runs. An unsupported version calls UpdateAvailable(false),
                // unlike the true passed by the progress handler.
                if (AuthorizationHelper.LoginStatus_VersionNotSupported(AuthorizeHelper.pInitialResult.S))
                {
                    UpdateAvailable(false);
                }
                else if (AuthorizationHelper.LoginStatus_NotAuthorized(AuthorizeHelper.pInitialResult.S))
                {
                    NotAuthorized();
                }
                else if (AuthorizationHelper.IsLoggedInStatus_InUseOnAnotherMachine(AuthorizeHelper.pSubsequentResult.S))
                {
                    // The host name and CI values from the subsequent result are passed to
                    // InUseOnAnotherMachine.
                    InUseOnAnotherMachine(AuthorizeHelper.pSubsequentResult.HN, AuthorizeHelper.pSubsequentResult.CI);
                }
                else if (AuthorizationHelper.IsLoggedInStatus_VersionNotSupported(AuthorizeHelper.pSubsequentResult.S))
                {
                    UpdateAvailable(false);
                }
                else if (AuthorizationHelper.IsLoggedInStatus_NotAuthorized(AuthorizeHelper.pSubsequentResult.S))
                {
                    NotAuthorized();
                }

            }
            catch (Exception ee)
            {
                Logger.LogException("b19e9a95-f294-48e1-8371-64914d06ed3a", ee);
            }
        }

        /// <summary>
        /// Starts an authorization pass on each tick when no relogin is running, no
        /// SetupMMOnDiskForm is open, the worker is idle, an Internet connection exists and the
        /// trial has not expired. The IsBusy check prevents RunWorkerAsync from being called on a
        /// worker that is already running.
        /// </summary>
        private void ConnectionTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (AuthorizeHelper.pReloginInProgress || Helper.IsFormOpened(typeof(SetupMMOnDiskForm)))
                {
                    return;
                }

                if (!AuthorizeHelper.IsBusy && Helper.ConnectedToInternet(false) && !AuthorizeHelper.GetTrialExpired(false))
                {
                    AuthorizeHelper.RunWorkerAsync();
                }
            }
            catch (Exception ee)
            {
                Logger.LogException("da67e358-874e-4c5f-b2ad-f7966a1fde5c", ee);
            }
        }

        /// <summary>
        /// Configures the radio list as a details view with full-row selection, no checkboxes or
        /// label editing, no item numbering, custom sorting that starts descending, and four
        /// columns with fixed widths in pixels. Initialize runs after the columns are added. No
        /// items are added here.
        /// </summary>
        private void InitRadioList()
        {
            try
            {
                listViewRadio.pListViewItemSorter.pListHasItemNumbering = false;

                listViewRadio.View = View.Details;
                listViewRadio.LabelEdit = false;
                listViewRadio.CheckBoxes = false;
                listViewRadio.FullRowSelect = true;
                listViewRadio.pUseCustomSort = true;
                listViewRadio.pFirstTimeSortOrder = SortOrder.Descending;
                // listViewRadio_ColumnClick is attached each time this method runs.
                listViewRadio.ColumnClick += new ColumnClickEventHandler(listViewRadio_ColumnClick);

                listViewRadio.Columns.Add(AuthorizationHelper.GetLabel(293), 380, HorizontalAlignment.Left);
                listViewRadio.Columns.Add(AuthorizationHelper.GetLabel(389), 100, HorizontalAlignment.Left);
                listViewRadio.Columns.Add(AuthorizationHelper.GetLabel(348), 80, HorizontalAlignment.Center);
                listViewRadio.Columns.Add(AuthorizationHelper.GetLabel(294), 60, HorizontalAlignment.Center);


                listViewRadio.Initialize();
            }
            catch (Exception ee)
            {
                Logger.LogException("787c2812-8a91-4458-b915-c5815b5e2766", ee);
            }
        }

        /// <summary>
        /// Gives the playlist-configuration list the same view and sort settings with one column,
        /// then adds one item per playlist set from RadioPlaylistStore, each built by
        /// CreateRadioPlaylistSetLvi.
        /// </summary>
        private void InitRadioPlaylistConfigurationList()
        {
            try
            {
                lvRadioPlaylistConfiguration.pListViewItemSorter.pListHasItemNumbering = false;

                lvRadioPlaylistConfiguration.View = View.Details;
                lvRadioPlaylistConfiguration.LabelEdit = false;
                lvRadioPlaylistConfiguration.CheckBoxes = false;
                lvRadioPlaylistConfiguration.FullRowSelect = true;
                lvRadioPlaylistConfiguration.pUseCustomSort = true;
                lvRadioPlaylistConfiguration.pFirstTimeSortOrder = SortOrder.Descending;

                lvRadioPlaylistConfiguration.Columns.Add(AuthorizationHelper.GetLabel(296), 100, HorizontalAlignment.Left);

                lvRadioPlaylistConfiguration.Initialize();

                foreach (PlaylistSet set in RadioPlaylistStore.Instance.GetPlaylistSets())
                {
                    ListViewItem lvi = CreateRadioPlaylistSetLvi(set);

                    lvRadioPlaylistConfiguration.Items.Add(lvi);
                }
            }
            catch (Exception ee)
            {
                Logger.LogException("d3869c06-3c03-4748-a122-4755947f7478", ee);
            }
        }

        /// <summary>
        /// Sets up the favorite-stations list with three columns, the first titled by a fixed
        /// string rather than a label, then fills it by enumerating RadioPlaylistStore.Instance
        /// directly and adding one item per station from CreateRadioPlaylistLvi.
        /// </summary>
        private void InitRadioPlaylistList()
        {
            try
            {
                lvRadioPlaylist.pListViewItemSorter.pListHasItemNumbering = false;

                lvRadioPlaylist.View = View.Details;
                lvRadioPlaylist.LabelEdit = false;
                lvRadioPlaylist.CheckBoxes = false;
                lvRadioPlaylist.FullRowSelect = true;
                lvRadioPlaylist.pUseCustomSort = true;
                lvRadioPlaylist.pFirstTimeSortOrder = SortOrder.Descending;
                
                lvRadioPlaylist.Columns.Add("Favorite Station", 380, HorizontalAlignment.Left);
                lvRadioPlaylist.Columns.Add(AuthorizationHelper.GetLabel(389), 100, HorizontalAlignment.Left);
                lvRadioPlaylist.Columns.Add(AuthorizationHelper.GetLabel(294), 60, HorizontalAlignment.Center);

                lvRadioPlaylist.Initialize();

                foreach (FavoriteRadioStation station in RadioPlaylistStore.Instance)
                {
                    ListViewItem lvi = CreateRadioPlaylistLvi(station);

                    lvRadioPlaylist.Items.Add(lvi);
                }
            }
            catch (Exception ee)
            {
                Logger.LogException("787c2812-8a91-4458-b915-c5815b5e2766", ee);
            }
        }

        #endregion
    }
}
