/*
 * Builds the classic menu bar that replaces the menu strip once a skin is applied, and loads skin
 * files through the static Skin object. It also samples on-screen pixel colors into the shared
 * Calibrator in two steps: part 1 from sample controls on the Music tab, part 2 from a selected
 * list view row when a context menu opens. WndProc answers WM_COPYDATA strings from another
 * process by raising the window or loading the files it names. A thread-pool job copies the
 * installed program folder to each USB drive that already has an older setup. SType, Skin,
 * Calibrator and MainThreadId are static state that every one of these paths reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.Services;
using System.Windows.Forms;
using DMSoft;
using Microsoft.Win32;
using IxlaNex.Controls;
using IxlaNex.Controls.MiniPlayer;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Extensions.System.IO;
using MusicManager.Extensions.System.Windows.Forms;
using MusicManager.Forms;
using MusicManager.Properties;
using Cursor = System.Windows.Forms.Cursor;
using Helper = MusicManager.Classes.Helper;
using Message = System.Windows.Forms.Message;
using Paths = MusicManager.Classes.Paths;

namespace MusicManager
{
    internal partial class MusicManager : ExForm
    {
        #region Menu / Utility Menu
        /// <summary>
        /// Rebuilds every classic menu field from scratch, so each call replaces the previous
        /// MenuItem objects and their handlers. ApplySkin calls it when the menu strip is removed
        /// and assigns the result to Form.Menu. Each Index value matches the item's position in its
        /// parent's AddRange array. Most items start disabled, and nothing in this method enables
        /// them.
        /// </summary>
        private void CreateOldMenu()
        {
            // All of these must exist before the AddRange calls below, because those calls nest
            // already-created items.
            miOpen = new MenuItem();
            miTaskbar = new MenuItem();
            miIPod = new MenuItem();
            miEject = new MenuItem();
            miRestore = new MenuItem();
            miReset = new MenuItem();
            miCustomization = new MenuItem();
            miMessages = new MenuItem();
            miSettings = new MenuItem();
            miResetSeparator = new MenuItem();
            miResetAll = new MenuItem();
            miCredentials = new MenuItem();
            miFeedback = new MenuItem();
            miSetupOnDisk = new MenuItem();
            miMusicManagerSettings = new MenuItem();
            miSeparator = new MenuItem();
            miExit = new MenuItem();
            // Passing components puts mainMenu in the form's component container, so Dispose
            // releases it together with the other components.
            mainMenu = new MainMenu(components);
            miOptions = new MenuItem();
            miSkins = new MenuItem();
            miHelp = new MenuItem();
            miViewHelp = new MenuItem();
            miAboutMusicManager = new MenuItem();
            miHomepage = new MenuItem();

            // miOpen
            miOpen.Enabled = false;
            miOpen.Index = 0;
            miOpen.Text = "Open Music...";
            miOpen.Click += miOpen_Click;

            // miTaskbar
            miTaskbar.Enabled = false;
            miTaskbar.Index = 1;
            miTaskbar.Text = "Send to Taskbar";
            miTaskbar.Click += miTaskbar_Click;

            // miIPod
            miIPod.Enabled = false;
            miIPod.Index = 2;
            // Eject and Restore form the iPod submenu, at indexes 0 and 1.
            miIPod.MenuItems.AddRange(new[] {miEject, miRestore});
            miIPod.Text = "iPod";

            // miEject
            miEject.Index = 0;
            miEject.Text = "Eject";
            miEject.Click += miEject_Click;

            // miRestore
            miRestore.Index = 1;
            miRestore.Text = "Restore...";
            miRestore.Click += miRestore_Click;

            // miReset
            miReset.Enabled = false;
            miReset.Index = 3;
            // The five Reset children, including the separator at index 3, must stay in the order
            // their Index values give.
            miReset.MenuItems.AddRange(new[]{miCustomization, miMessages, miSettings, miResetSeparator, miResetAll});
            miReset.Text = "Reset";

            // miCustomization
            miCustomization.Index = 0;
            miCustomization.Text = "Customization";
            miCustomization.Click += miCustomization_Click;
            // miMessages
            miMessages.Index = 1;
            miMessages.Text = "Messages";
            miMessages.Click += miMessages_Click;

            // miSettings
            miSettings.Index = 2;
            miSettings.Text = "Settings";
            miSettings.Click += miSettings_Click;

            // miResetSeparator
            miResetSeparator.Index = 3;
            // In WinForms, a MenuItem whose Text is a single dash is drawn as a separator line,
            // not a clickable item.
            miResetSeparator.Text = "-";

            // miResetAll
            miResetAll.Index = 4;
            miResetAll.Text = "Reset All";
            miResetAll.Click += miResetAll_Click;

            // miCredentials
            miCredentials.Enabled = false;
            // Credentials continues at index 4 because miReset holds index 3 in the Options list.
            miCredentials.Index = 4;
            miCredentials.Text = "Credentials...";
            miCredentials.Click += miCredentials_Click;

            // miFeedback
            miFeedback.Enabled = false;
            miFeedback.Index = 5;
            miFeedback.Text = "Feedback...";
            miFeedback.Click += miFeedback_Click;

            // miSetupOnDisk
            miSetupOnDisk.Enabled = false;
            miSetupOnDisk.Index = 6;
            miSetupOnDisk.Text = "Setup On Disk...";
            miSetupOnDisk.Click += miSetupOnDisk_Click;

            // miMusicManagerSettings
            miMusicManagerSettings.Enabled = false;
            miMusicManagerSettings.Index = 7;
            miMusicManagerSettings.Text = "Settings...";
            miMusicManagerSettings.Click += miMusicManagerSettings_Click;

            // miSeparator
            miSeparator.Index = 8;
            miSeparator.Text = "-";

            // miExit
            miExit.Index = 9;
            miExit.Text = "Exit";
            miExit.Click += miExit_Click;

            // mainMenu
            mainMenu.MenuItems.AddRange(new[] {miOptions, miSkins, miHelp});

            // miOptions
            miOptions.Index = 0;
            miOptions.MenuItems.AddRange(new[] {miOpen, miTaskbar, miIPod, miReset, miCredentials, miFeedback, miSetupOnDisk, miMusicManagerSettings, miSeparator, miExit});
            miOptions.Text = "Options";
            // Popup fires each time Options opens, just before its items are shown.
            miOptions.Popup += miOptions_Popup;

            // miSkins
            miSkins.Enabled = false;
            miSkins.Index = 1;
            miSkins.Text = "Skins";

            // miViewHelp
            miViewHelp.Enabled = false;
            miViewHelp.Index = 0;
            miViewHelp.Text = "View Help";
            miViewHelp.Click += miViewHelp_Click;

            // miHomepage
            miHomepage.Enabled = false;
            miHomepage.Index = 1;
            miHomepage.Text = "Open Website";
            miHomepage.Click += miHomepage_Click;

            // miAboutMusicManager
            miAboutMusicManager.Enabled = false;
            miAboutMusicManager.Index = 2;
            miAboutMusicManager.Text = "About Music Manager";
            miAboutMusicManager.Click += miAboutMusicManager_Click;

            // miHelp
            miHelp.Enabled = false;
            miHelp.Index = 2;
            miHelp.Text = "Help";
            // Help's three children are wired to handlers even though both they and Help itself
            // start disabled.
            miHelp.MenuItems.AddRange(new[] {miViewHelp, miHomepage, miAboutMusicManager});
        }

        #endregion

        /// <summary>
        /// Swaps the active skin while the form is hidden. The name is first resolved to a .skf
        /// file in SkinsDirectory, and CalibrationReset is raised before the old skin is removed.
        /// The menu strip is replaced by the classic menu only while it is still on the form. When
        /// rebuildMenu is true, the iPod menu, the enabled state of the items and the feedback item
        /// are refreshed afterwards.
        /// </summary>
        private void ApplySkin(string skinFileName, bool rebuildMenu)
        {
            // The size is captured before any change so the finally block can restore it. That
            // restore runs even on the early return for an unknown skin name, and that path also
            // sets Visible back to true.
            var unsizedFormSize = Size;

            try
            {
                if (!ValidSkinFileName(ref skinFileName))
                {
                    return;
                }

                if (CalibrationReset != null)
                {
                    CalibrationReset(this, new EventArgs());
                }

                // Hiding first means the tab borders, menu swap and skin reload happen without
                // being painted step by step.
                Visible = false;

                Refresh();

                RemoveTabsBorder();

                // Once the strip has been removed, later calls skip this block unless something
                // puts the strip back on the form.
                if (Controls.Contains(menuStrip))
                {
                    Controls.Remove(menuStrip);
                    CreateOldMenu();

                    Menu = mainMenu;

                    // Fill docking lets the tab control take the space the removed strip occupied.
                    mainTab.Dock = DockStyle.Fill;
                    if (Controls.Contains(MiniPlayerCtr))
                    {
                        HideMiniPlayer();
                        ShowMiniPlayer();
                    }
                }

                // PerformPart1Calibration samples colors from controls that it expects to be
                // visible on the Music tab, so this tab is selected before the new skin is drawn.
                mainTab.SelectedTab = tabMusic;

                // The current skin is removed before the new file is loaded and applied.
                Skin.RemoveSkin();

                Skin.LoadSkinFromFile(skinFileName);
                Skin.ApplySkin();

                UpdateSkinsMenu();

                if (rebuildMenu)
                {
                    UpdateIPodMenu();

                    EnableMenuItems();

                    EnableFeedbackAfterLogin();
                }

                // This runs after ApplySkin so the player control keeps its own drawing. It has no
                // effect when SType is Classic.
                ExcludeFromSkinning(PlayerCtr);

                if (SkinChanged != null)
                {
                    SkinChanged(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. The caller cannot tell whether the new skin was
                // applied, and the finally block still shows the form again.
                Logger.LogException("471a0e48-e698-4ae7-90ea-ea6c060ab984", ex);
            }
            finally
            {
                Visible = true;
                Size = unsizedFormSize;
            }
        }

        /// <summary>
        /// Clears the border on the eight main tab pages. If one of them is null, the exception is
        /// logged and the remaining tabs in the array are skipped.
        /// </summary>
        private void RemoveTabsBorder()
        {
            try
            {
                var tabs = new[]
                               {
                                   tabRecorder, tabSplit, tabMusic, tabRadio,
                                   tabRip, tabIPod, tabPlayer, tabBurn
                               };

                foreach (var tab in tabs)
                {
                    tab.BorderStyle = BorderStyle.None;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("212151ce-1071-43ab-8101-9b4b1d438a5d", ex);
            }
        }

        /// <summary>
        /// Rewrites the ref argument to SkinsDirectory plus the bare name plus ".skf", whatever
        /// folder or extension was passed in. For example, both "C:\x\Blue.skf" and "Blue" become
        /// SkinsDirectory.FullName + "\Blue.skf". The rewritten path is kept even when the file
        /// does not exist, and the method returns false on any exception, such as invalid path
        /// characters.
        /// </summary>
        private bool ValidSkinFileName(ref string skinFileName)
        {
            try
            {
                skinFileName = Path.GetFileNameWithoutExtension(skinFileName);
                skinFileName = SkinsDirectory.FullName + Path.DirectorySeparatorChar + skinFileName + ".skf";

                return (File.Exists(skinFileName));
            }
            catch (Exception ex)
            {
                Logger.LogException("3c707d86-d89b-454d-86fa-6e8cd0c1af36", ex);
            }

            return false;
        }

        /// <summary>
        /// Excludes the control together with its child windows.
        /// </summary>
        internal static void ExcludeFromSkinning(Control ctrl)
        {
            ExcludeFromSkinning(ctrl, true);
        }

        /// <summary>
        /// Does nothing under the Classic skin type or for a null control. Reading Handle makes
        /// WinForms create the window if it has not been created yet, so this works on controls
        /// that have not been shown.
        /// </summary>
        internal static void ExcludeFromSkinning(Control ctrl, bool children)
        {
            try
            {
                if (SType == SkinType.Classic || ctrl == null)
                {
                    return;
                }

                Skin.ExcludeWnd(ctrl.Handle.ToInt32(), children);
            }
            catch (Exception ex)
            {
                Logger.LogException("71418ce0-99e6-4c26-aa99-3b862f07d575", ex);
            }
        }

        /// <summary>
        /// Acts only under a Custom skin and only off the main UI thread. It returns silently on
        /// the thread whose id is MainThreadId, so callers can invoke it from any thread.
        /// </summary>
        internal static void DeleteSkinThread()
        {
            try
            {
                if (SType != SkinType.Custom)
                {
                    return;
                }

                if (MainThreadId == Thread.CurrentThread.ManagedThreadId)
                {
                    return;
                }

                Skin.DeleteAdditionalThread();
            }
            catch (Exception ex)
            {
                Logger.LogException("488d0127-eb33-44c5-ae5d-3b661913fad1", ex);
            }
        }

        /// <summary>
        /// Acts under the same conditions as DeleteSkinThread: a Custom skin, and a thread other
        /// than the one identified by MainThreadId.
        /// </summary>
        internal static void AddSkinThread()
        {
            try
            {
                if (SType != SkinType.Custom)
                {
                    return;
                }

                if (MainThreadId == Thread.CurrentThread.ManagedThreadId)
                {
                    return;
                }

                Skin.AddAdditionalThread();
            }
            catch (Exception ex)
            {
                Logger.LogException("588d7e92-ac04-4097-87f7-4ab52cdfb6f2", ex);
            }
        }

        /// <summary>
        /// SourceControl is the control the context menu was opened over. The menu extenders are
        /// recolored only when part 2 calibration succeeds for that control. If sender is not a
        /// ContextMenu, the cast throws and the exception is logged.
        /// </summary>
        internal void mnuContextMenu_Popup(object sender, EventArgs e)
        {
            try
            {
                var cm = (ContextMenu)sender;

                if (PerformPart2Calibration(cm.SourceControl))
                {
                    SetMenuExtenderColors(MenuExtender32x32);
                    SetMenuExtenderColors(MenuExtender16x16);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("bc044c19-3e95-4c3a-9a97-cb5c043dec1f", ex);
            }
        }

        #region Calibration

        /// <summary>
        /// The tips control is shown once part 1 colors exist, and MusicManager_CalibrationReset
        /// hides it again.
        /// </summary>
        private void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator)
        {
            viewMusicTabsTipsCtrl.Visible = true;
        }

        private void MusicManager_CalibrationReset(object sender, EventArgs e)
        {
            viewMusicTabsTipsCtrl.Visible = false;
        }

        #region Part 1 Calibration

        /// <summary>
        /// The timer keeps retrying part 1 until the form is loaded and both sample controls are
        /// visible.
        /// </summary>
        private void ColorCalibrationTimer_Tick(object sender, EventArgs e)
        {
            TryPerformPart1Calibration();
        }

        /// <summary>
        /// The timer stops for good when the skin is not Custom or part 1 is already done. It keeps
        /// running while the form is not loaded or either sample control is hidden. After the first
        /// attempt with both controls visible, the timer stops whether or not that attempt set the
        /// flag.
        /// </summary>
        private void TryPerformPart1Calibration()
        {
            try
            {
                if (!FormLoaded)
                {
                    return;
                }

                if (SType != SkinType.Custom || Calibrator.pPart1CalibrationPerformed)
                {
                    ColorCalibrationTimer.StopSafe();
                    return;
                }

                if (!pPanelBackColorCtrl.IsVisible() ||
                    !pListViewColorCtrl.IsVisible())
                {
                    return;
                }

                PerformPart1Calibration();
                ColorCalibrationTimer.StopSafe();
            }
            catch (Exception ex)
            {
                Logger.LogException("29c615f3-0782-40ba-87e5-559b9048ae65", ex);
            }
        }

        /// <summary>
        /// Selects the Music tab and repaints it before sampling. Visibility is checked again after
        /// the repaint, and the part 1 flag is set and the event raised only when both sample
        /// controls are visible.
        /// </summary>
        private void PerformPart1Calibration()
        {
            try
            {
                if (SType != SkinType.Custom || Calibrator.pPart1CalibrationPerformed)
                {
                    return;
                }

                if (mainTab.SelectedTab != tabMusic)
                {
                    mainTab.SelectedTab = tabMusic;
                }

                // Refresh paints the form synchronously, so the screenshot taken next shows the
                // current skin and not stale pixels.
                Refresh();

                if (!pPanelBackColorCtrl.IsVisible() ||
                    !pListViewColorCtrl.IsVisible())
                {
                    return;
                }

                GetListViewAndPanelColors();

                Calibrator.pPart1CalibrationPerformed = true;

                if (CalibrationPart1Completed != null)
                {
                    CalibrationPart1Completed(this, Calibrator);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("b94e75d6-a965-4fb5-af6e-d2ff03898e67", ex);
            }
        }

        /// <summary>
        /// Takes two screen captures into Calibrator. The list view capture is a 20 by 20 area from
        /// which the pixel at (2, 10) is read. The panel capture covers the whole control and its
        /// center pixel is read; for a 100 by 40 panel, that is (50, 20).
        /// </summary>
        private void GetListViewAndPanelColors()
        {
            try
            {
                var rp = pListViewColorCtrl.PointToScreen(new Point(0, 0));
                // Moves the list view sample 20 pixels below the control's top edge.
                rp.Y += 20;
                var rs = new Size(20, 20);
                Calibrator.DoScreenShot(rp, rs);

                Calibrator.pListViewColor = Calibrator.GetColor(2, rs.Height/2);

                rp = pPanelBackColorCtrl.PointToScreen(new Point(0, 0));
                Calibrator.DoScreenShot(rp, pPanelBackColorCtrl.Size);
                Calibrator.pPanelColor = Calibrator.GetColor(pPanelBackColorCtrl.Size.Width/2, pPanelBackColorCtrl.Size.Height/2);
            }
            catch (Exception ex)
            {
                Logger.LogException("14d5334f-e0e0-4e99-b4c8-fe26233b245f", ex);
            }
        }

        #endregion

        #region Part 2 Calibration
        /// <summary>
        /// Returns true only after a highlight color has been captured. That requires a Custom
        /// skin, an ExListView sender, at least one selected item and a selected item that
        /// FindVisibleItem returns. On success, the part 2 flag is set and
        /// CalibrationPart2Completed is raised before returning.
        /// </summary>
        internal bool PerformPart2Calibration(object sender)
        {
            try
            {
                if (SType != SkinType.Custom ||
                    sender == null ||
                    !(sender is ExListView))
                {
                    return false;
                }

                var lv = (ExListView) sender;

                if (lv.SelectedItems.Count == 0)
                {
                    return false;
                }

                // Repainting first means the selected row is drawn with its highlight when the
                // screen is captured.
                lv.Refresh();
                var item = FindVisibleItem(lv);
                if (item == null)
                {
                    return false;
                }

                var p = lv.PointToScreen(item.Position);
                // The horizontal scroll position is added to the item's screen X, which offsets
                // the capture by the amount the list is scrolled sideways.
                var si = WinAPI.GetScrollInfo(lv.Handle, (int)WinAPI.ScrollBarDirection.SB_HORZ);
                p.X += si.nPos;

                var rs = item.Bounds.Size;
                // The capture is 30 pixels wide and one row high, and (29, 1) is its last column
                // in the second pixel row.
                rs.Width = 30;
                Calibrator.DoScreenShot(p, rs);
                Calibrator.pHighlightBackColor = Calibrator.GetColor(29, 1);
                Calibrator.pPart2CalibrationPerformed = true;
                if (CalibrationPart2Completed != null)
                {
                    CalibrationPart2Completed(this, Calibrator);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("461b2535-dda5-428d-855b-f0e04a547aa9", ex);
            }

            return false;
        }

        /// <summary>
        /// Starts at the first selected item. The starting index is its Y position divided by the
        /// row height, and 0 becomes 1. The loop then steps through SelectedItems while the index
        /// is below the selection count and the current item's Y is above the list view's
        /// non-client height. For example, with a first item at Y -60, a height of 20 and 5
        /// selected items, the index starts at 3 and the item becomes SelectedItems[3]. The last
        /// item assigned is returned, and any exception returns null.
        /// </summary>
        private ListViewItem FindVisibleItem(ExListView lv)
        {
            try
            {
                int i = 0;
                int j = lv.SelectedItems.Count;
                var item = lv.SelectedItems[i];
                var s = (lv.Bounds.Size - lv.ClientSize);

                // The loop has an empty body; all the work happens in its header.
                for (i = Math.Abs(item.Position.Y / item.Bounds.Height), i = i == 0 ? 1 : i; 
                    (i < j) && (item.Position.Y < s.Height); 
                    item = lv.SelectedItems[i++]
                    );

                return item;

            }
            catch (Exception ex)
            {
                Logger.LogException("7548ce81-9dae-47a3-800b-e3e0d65201df", ex);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Copies the part 1 list view color and the part 2 highlight color into the extender.
        /// Under any skin other than Custom, the extender keeps its current colors.
        /// </summary>
        internal void SetMenuExtenderColors(MenuExtender extender)
        {
            try
            {
                if (SType != SkinType.Custom)
                {
                    return;
                }

                extender.BackColor = Calibrator.pListViewColor;
                extender.HighlightBackColor = Calibrator.pHighlightBackColor;
            }
            catch (Exception ex)
            {
                Logger.LogException("42692c24-889f-4459-9b00-f42447c0a6a4", ex);
            }
        }
        #endregion

        /// <summary>
        /// Handles WM_COPYDATA itself, without calling base, and passes every other message to
        /// base.WndProc. Exceptions from both paths are logged and swallowed. When ExitScheduled is
        /// true, both recognized message types are ignored.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                const int WM_COPYDATA = 0x4A;
                switch (m.Msg)
                {
                    case WM_COPYDATA:
                        // LParam points to a COPYDATASTRUCT, and lpData is read as a
                        // null-terminated UTF-16 string, so the sender must write Unicode text
                        // ending in a null.
                        var reciveData = (WinAPI.CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(WinAPI.CopyDataStruct));

                        var strData = Marshal.PtrToStringUni(reciveData.lpData);

                        // Calling ToString on an enum member gives its name, so the payload must
                        // begin with the exact text "BringToFront" or "ReceiveFiles".
                        if (strData.StartsWith(ProcessMessenger.MessageType.BringToFront.ToString()))
                        {
                            if (ExitScheduled == false)
                            {
                                BringToFrontMusicManager();
                                Helper.SetProcessMessengerRegStatus(true);
                            }
                        }
                        else if (strData.StartsWith(ProcessMessenger.MessageType.ReceiveFiles.ToString()))
                        {
                            if (ExitScheduled == false)
                            {
                                BringToFrontMusicManager();
                                // Replace removes every occurrence of the type name, not just the
                                // prefix. The rest of the payload becomes the single command-line
                                // argument that LoadMusicList reads through pFileSearcher.
                                MusicExplorerCtr.pFileSearcher.pCommandLineArguments = new[] { strData.Replace(ProcessMessenger.MessageType.ReceiveFiles.ToString(), string.Empty) };
                                mainTab.SelectedTab = tabMusic;
                                LoadMusicList(true);
                                Helper.SetProcessMessengerRegStatus(true);
                            }
                        }
                        break;

                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f0b1cbb6-09e3-4587-9105-30e65ba9d82d", ex);
            }
        }

        /// <summary>
        /// Restores from the tray through the double-click handler when the tray icon is shown. It
        /// then acts on the top visible form, which may be a dialog and not this window. Setting
        /// TopMost to true and then false lifts that form above other windows without leaving it
        /// always on top.
        /// </summary>
        private void BringToFrontMusicManager()
        {
            try
            {
                if (NotifyIcon != null && NotifyIcon.Visible)
                {
                    NotifyIcon_DoubleClick(this, new EventArgs());
                }

                var form = Helper.GetTopVisibleForm();

                if (form.WindowState == FormWindowState.Minimized)
                {
                    form.WindowState = FormWindowState.Normal;
                }
                form.Activate();
                form.BringToFront();
                form.TopMost = true;
                form.Focus();
                form.Refresh();
                form.TopMost = false;
            }
            catch (Exception ex)
            {
                Logger.LogException("97c68353-6489-4e00-9331-91203489f4f5", ex);
            }
        }

        /// <summary>
        /// s1 is both the text checked by CanMessageBeShown and the second argument passed to Show,
        /// so a suppressed message is never displayed.
        /// </summary>
        private void DisplaySetUpMusicManagerOnDiskMessage()
        {
            try
            {
                var s1 = AuthorizationHelper.GetLabel(233);

                if (!CanMessageBeShown(s1))
                {
                    return;
                }

                var msg = new MessageBoxForm(this);
                msg.Show(AuthorizationHelper.GetLabel(232), s1, MessageBoxButtons.OK, Resources.iPodRedMsg.ToBitmap());
            }
            catch (Exception ex)
            {
                Logger.LogException("4dfc2a0d-a3f8-4d0c-99a9-8a8146bdfd28", ex);
            }
        }

        /// <summary>
        /// The required size is the program folder minus the included-skins and update folders, and
        /// it is written back through ref even when the result is false. The check needs strictly
        /// more free space than required: 500 MB free against 500 MB required returns false. If an
        /// exception occurs, for example from a missing folder, the result is false and the ref
        /// value may be only partly computed.
        /// </summary>
        private bool DestinationDiskHasEnoughSpace(DriveInfo destinationDisk, ref long totalSizeRequired, bool showMessage)
        {
            try
            {
                // Don't take update folder into consideration
                var d = new DirectoryInfo(Paths.ProgramFilesMusicManager);
                totalSizeRequired = d.GetSize();
                d = new DirectoryInfo(Paths.ProgramFilesIncludedSkins);
                totalSizeRequired = totalSizeRequired - d.GetSize();
                d = new DirectoryInfo(Paths.ProgramFilesUpdate);
                totalSizeRequired = totalSizeRequired - d.GetSize();
                if (destinationDisk.TotalFreeSpace - totalSizeRequired <= 0)
                {
                    if (showMessage)
                    {
                        CustomMessageBox.Show(AuthorizationHelper.GetMessage(583, Helper.GetFileSizeString(destinationDisk.TotalFreeSpace), Helper.GetFileSizeString(totalSizeRequired)),
                            AuthorizationHelper.GetLabel(99), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("0fe75292-5748-4dd7-8fe9-6b160cc00331", ex);
            }

            return false;
        }

        /// <summary>
        /// Returns as soon as the job is queued, and the copying runs on a thread-pool thread.
        /// </summary>
        private void UpdateMMOnDisks()
        {
            try
            {
                ThreadPool.QueueUserWorkItem(UpdateMMOnDisksImpl, Paths.ProgramFilesMusicManager);
            }
            catch (Exception ex)
            {
                Logger.LogException("a045cbe6-d11b-41c5-910f-4c3233a4dc2f", ex);
            }
        }

        /// <summary>
        /// Runs off the UI thread, which is why the space check is called with showMessage set to
        /// false. A drive is skipped when it lacks space, is the drive the program is running from,
        /// has no setup, or is not older. An exception on one drive ends the loop for all remaining
        /// drives.
        /// </summary>
        private void UpdateMMOnDisksImpl(object parameter)
        {
            try
            {
                var sourceDir = (string)parameter;
                var disks = Helper.FindUSBDrives();

                foreach (var disk in disks)
                {
                    var rDisk = new DriveInfo(disk.Name);
                    var sizeRequired = (long)0;

                    if (!DestinationDiskHasEnoughSpace(rDisk, ref sizeRequired, false))
                    {
                        continue;
                    }

                    if (Helper.RunningMusicManagerFromDisk(rDisk))
                    {
                        continue;
                    }

                    if (Helper.MusicManagerSetUpOnDisk(rDisk) == false)
                    {
                        continue;
                    }

                    if (NeedToUpdateMMOnDisk(rDisk) == false)
                    {
                        continue;
                    }

                    UpdateMMOnDisk(rDisk, sourceDir);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f9156889-e4be-4059-8f0e-36aedc15e690", ex);
            }
        }

        private bool NeedToUpdateMMOnDisk(DriveInfo disk)
        {
            try
            {
                var currentVersion = Convert.ToInt32(ProductVersion.Replace(".", string.Empty));
                var path = Helper.GetMusicManagerSetupPathOnDisk(disk) + AuthorizationHelper.GetLabel(588);
                if (File.Exists(path) == false)
                {
                    return false;
                }

                var diskVersion = Helper.GetFileVersion(path);
                return (currentVersion > diskVersion);
            }
            catch (Exception ex)
            {
                Logger.LogException("e42dea7d-76fd-4d88-84be-fab4e7d2019f", ex);
            }

            return false;
        }

        /// <summary>
        /// Copies the installed folder to the drive's setup path, passing three database file names
        /// to skip and three folder names to include, as the Copy extension expects. Only after the
        /// copy does it write the launch batch file and hide the bin folder.
        /// </summary>
        private void UpdateMMOnDisk(DriveInfo disk, string mmDirectory)
        {
            try
            {
                var includeDirectories = new List<string>
                                             {
                                                 FolderConstants.IncludedSkinsFolder,
                                                 FolderConstants.UpdateFolder,
                                                 FolderConstants.CustomImagesFolder
                                             };
                var skipFiles = new List<string>
                                    {
                                        "ADB.MM",
                                        "SDB.MM",
                                        "CDB.MM"
                                    };

                var diskDirectory = Helper.GetMusicManagerSetupPathOnDisk(disk);

                var dir = new DirectoryInfo(mmDirectory);
                dir.Copy(Helper.GetMusicManagerSetupPathOnDisk(disk), skipFiles, includeDirectories);

                Helper.CreateLaunchMMBatchFile(disk);
                Helper.HideSystemFolders(Path.Combine(diskDirectory, FolderConstants.BinFolder));
            }
            catch (Exception ex)
            {
                Logger.LogException("edf6fa98-675e-43d0-8f3f-90924cb1889e", ex);
            }
        }

        #region CleanUp
        /// <summary>
        /// Disposing components also releases mainMenu, because CreateOldMenu created it inside
        /// this container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {   
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
