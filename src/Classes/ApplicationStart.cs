/*
 * The startup entry point: Main sets up Windows Forms, then either marks an auto-repair launch or
 * hands its arguments to an already running instance and exits. Otherwise it sets up logging,
 * player settings, temp paths, the skin and a splash worker, and runs the main form. After the
 * form closes, a chain of separately guarded steps restores audio and visualization settings,
 * saves settings, tears down the skin, optionally relaunches the executable, and deletes the temp
 * folder. Restart links these stages: it sets a flag and raises RestartRequested, and Main's tail
 * later starts the new process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using MusicManager.BackgroundWorkers;

namespace MusicManager.Classes
{
    static class ApplicationStart
    {
        /// <summary>
        /// Backing delegate for RestartRequested; Restart checks it for null, so a restart is
        /// flagged only when some handler is subscribed.
        /// </summary>
        private static EventHandler restartRequested;
        internal static event EventHandler RestartRequested
        {
            add { restartRequested += value; }
            remove { restartRequested -= value; }
        }

        private static SplashAnimationHelper SplashAnimator = null;

        internal static bool LaunchedByAutoRepair = false;
        internal static bool LaunchAutoRepair = false;

        /// <summary>
        /// Set only by Restart and read only near the end of Main, after Application.Run has
        /// returned.
        /// </summary>
        private static bool RestartMusicManager = false;

        /// <summary>
        /// Stays null until LockTempPlayerFolder succeeds; the writer is held open until
        /// UnlockTempPlayerFolder closes it during DeleteTempFolder.
        /// </summary>
        internal static StreamWriter TempPlayerFolderLock = null;

        [STAThread]
        static void Main(string[] args)
        {
            MusicManager mm = null;

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

                // A launch whose only argument is this exact token skips the running-instance
                // check, so it proceeds even when another copy runs; emptying args means the form
                // receives no file argument.
                if (args.Length == 1 && args[0] == "{A1CB52D3-78A2-4426-8592-5044FF0B4FCD}")
                {
                    LaunchedByAutoRepair = true;
                    args = new string[0];
                }
                else if (NotifiedRunningMusicManager(args))
                {
                    // Returning from inside the try skips all the cleanup steps below Main's
                    // catch, as does the return after the player check.
                    return;
                }
                // after: a second start must not start the running one's log anew, nor empty its temp folders
                Logger.Initialize(Path.Combine(Paths.AppDataLogs, "MM.log"), Path.Combine(Paths.AppDataLogs, "MMPrev.log"));
                MusicManager.WMPConfigurator.SetVisualizationSettings();
                MusicManager.WMPConfigurator.SetPrivacySettings();
                MusicManager.SetTempPaths();

                if (!WMP11Installed())
                {
                    return;
                }
                
                //Initialize Skin
                MusicManager.Skin = new DMSoft.SkinCrafter();
                // Each of the four settings values is decrypted with the same key derived from the
                // class name before being passed to the skin library.
                MusicManager.Skin.InitLicenKeys(
                Cryptography.Cryption.Decrypt(Properties.Settings.Default.SCU, Helper.Get128Bytes(MusicManager.ClassName)),
                Cryptography.Cryption.Decrypt(Properties.Settings.Default.SCC, Helper.Get128Bytes(MusicManager.ClassName)),
                Cryptography.Cryption.Decrypt(Properties.Settings.Default.SCE, Helper.Get128Bytes(MusicManager.ClassName)),
                Cryptography.Cryption.Decrypt(Properties.Settings.Default.SCK, Helper.Get128Bytes(MusicManager.ClassName)));
                
                MusicManager.Skin.InitDecoration(true);
                
                // The splash runs on a background worker while the form is constructed;
                // CloseSplashScreen cancels it.
                SplashAnimator = new SplashAnimationHelper();
                SplashAnimator.RunWorkerAsync();

                mm = new MusicManager(args);
                // Listening gets the form so messages from later launches can reach this instance;
                // it stops once Application.Run returns.
                ProcessMessenger.Listen(mm);
                Application.Run(mm);
                ProcessMessenger.StopListening();

                Logger.Exit();
                MusicManager.MemManager.PerformUnitOfWork();
            }
            catch (Exception ex)
            {
                try
                {
                    Logger.LogException("a7426c69-def5-414d-81a9-d4145b64f854", ex);
                    
                    CloseSplashScreen();
                    Logger.Exit();

                    // A null form means the failure came before or during its construction, so the
                    // user sees the installation-corrupted message instead of a silent exit.
                    if (mm == null)
                    {
                        Helper.DisplayInstallationCorruptedMessage();
                    }
                }
                catch { }
            }

            // Each cleanup step has its own try so one failure does not skip the rest; this block
            // runs whether the main try completed or threw.
            try { AudioDeviceHelper.EnsureVACIsNotDefaultDevice(false); MusicManager.WMPConfigurator.RestoreVisualizationSettings(); }
            catch { }
            
            try { AudioDeviceHelper.EnableVAC(false); }
            catch { }

            try { MusicManager.Settings.Save(); }
            catch { }

            try { MusicManager.Skin.DeInitDecoration(); }
            catch { }

            try { DMSoft.SkinCrafter.Terminate(); }
            catch { }

            // The relaunch is requested before DeleteTempFolder, so the new process starts while
            // this one is still deleting its temp folder.
            try { if (RestartMusicManager) { StartMusicManager(); } }
            catch { }

            DeleteTempFolder();
        }

        /// <summary>
        /// Only logs the exception; because a handler is attached, exceptions on the UI thread are
        /// handled here and Windows Forms shows no error dialog.
        /// </summary>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logger.LogException("853a465f-695a-4090-acbe-c1ed10ceff42", e.Exception);
        }

        static void DeleteTempFolder()
        {
            try
            {
                // The lock writer is closed before any deletion is attempted.
                UnlockTempPlayerFolder();
                
                if (MusicManager.CanDeleteTempFolder)
                {
                    Helper.DeleteDirectory(MusicManager.TempPath, true);
                }
            }
            catch (Exception ex) 
            {
                Logger.LogException("0a8e83c9-f98c-42ec-aedf-f1aabf661bcf", ex);
            }
        }

        /// <summary>
        /// Returns true only when exactly one other process with the class name exists, it
        /// responds, the message is sent, and after a one-second wait the shared status reads true.
        /// With zero or several other processes, or on any exception, it returns false and this
        /// instance starts normally.
        /// </summary>
        private static bool NotifiedRunningMusicManager(string[] args)
        {
            try
            {
                Process current = Process.GetCurrentProcess();
                List<Process> allProcess = new List<Process>();
                foreach (Process pp in ProcessMessenger.GetProcessesByName(MusicManager.ClassName))
                {
                    if (pp.Id != current.Id)
                    {
                        allProcess.Add(pp);
                    }
                }

                if (allProcess.Count == 1)
                {
                    Process another = allProcess[0];

                    if (ProcessMessenger.Responding(another))
                    {
                        ProcessMessenger.MessageType messageType = ProcessMessenger.MessageType.BringToFront;
                        string file = string.Empty;

                        // Example: launched with one path, the path is sent as ReceiveFiles; with
                        // no arguments or two or more, BringToFront is sent with an empty string.
                        if (args != null && args.Length == 1)
                        {
                            file = args[0];
                            messageType = ProcessMessenger.MessageType.ReceiveFiles;
                        }

                        // The status is cleared before sending so that a true value read after the
                        // wait cannot be left over from an earlier launch.
                        Helper.SetProcessMessengerRegStatus(false);

                        // When the other process reports no main window handle, the window is
                        // looked up by its title instead.
                        if(another.MainWindowHandle.ToInt32() == 0)
                        {
                            IntPtr m_hWnd = WinAPI.FindWindow(null, "IxlaNex Music Manager");
                            if(!ProcessMessenger.SendMessage(m_hWnd, messageType, file))
                            {
                                return false;
                            }
                        }
                        else if (!ProcessMessenger.SendMessage(another.MainWindowHandle, messageType, file))
                        {
                            return false;
                        }

                        // Joining the current thread with a timeout blocks it for the full 1000
                        // ms.
                        Thread.CurrentThread.Join(1000);

                        return Helper.GetProcessMessengerRegStatus();
                    }
                }
            }
            catch(Exception) { }
            finally
            {
                try
                {
                    // Clearing again in finally leaves the status false on every path, including
                    // after a successful read.
                    Helper.SetProcessMessengerRegStatus(false);
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the player is already installed; otherwise the user is offered
        /// setup or sent to the download page, and false makes Main exit. Exceptions are logged and
        /// also yield false.
        /// </summary>
        private static bool WMP11Installed()
        {
            try
            {
                if (Helper.WMP11Installed())
                {
                    return true;
                }
                else if (Helper.CanInstallWMP())
                {
                    if (CustomMessageBox.Show(MessageConstants.WMPRequiredMsg2, "Windows Media Player Required", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                    {
                        MusicManager.LaunchWMPSetup();
                    }
                    else
                    {
                        Helper.OpenWMPDownloadPage();
                    }
                }
                else
                {
                    CustomMessageBox.Show(MessageConstants.WMPRequiredMsg3, "Windows Media Player Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Helper.OpenWMPDownloadPage();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ac6696d9-b30c-4807-8ad0-446bbbf6583c", ex);
            }

            return false;
        }

        private static void StartMusicManager()
        {
            try { Process.Start(Application.ExecutablePath); }
            catch { }
        }

        internal static void CloseSplashScreen()
        {
            try
            {
                if (SplashAnimator != null)
                {
                    // Cancelling only requests that the worker stop; dropping the reference makes
                    // later calls do nothing.
                    SplashAnimator.CancelAsync();
                    SplashAnimator = null;
                }
            }
            catch { }
        }

        internal static void LockTempPlayerFolder()
        {
            try
            {
                // File.CreateText creates or overwrites the file and keeps it open for writing; a
                // failure is logged and leaves the field unchanged.
                TempPlayerFolderLock = File.CreateText(Helper.GetTempFolderPath(MusicManager.TempPlayerPath));
            }
            catch (Exception ex)
            {
                Logger.LogException("6b1b19e8-158c-438d-8c67-d6ca1f84268d", ex);
            }
        }

        private static void UnlockTempPlayerFolder()
        {
            try
            {
                if (TempPlayerFolderLock != null)
                {
                    TempPlayerFolderLock.Close();
                    TempPlayerFolderLock.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("739be913-a68f-4e3e-aac4-17259b5d90ae", ex);
            }
        }

        internal static void Restart()
        {
            if (restartRequested != null)
            {
                // The flag is set before the handlers run, so it is already true when a handler
                // closes the form and Main's cleanup reads it.
                RestartMusicManager = true;
                restartRequested.Invoke(null, new EventArgs());
            }
        }
    }
}
