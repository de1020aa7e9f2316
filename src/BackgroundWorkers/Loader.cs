/*
 * Runs the startup checks on a background thread before the main window may open. OnDoWork first
 * deals with other running copies of the process, then loads the settings, customization, labels
 * database and ads data, restoring the sys folder from its backup or from the installed copy when
 * that load fails and then loading again. If required files are still missing it clears OKToLaunch
 * and either reports corruption or asks about auto repair. Otherwise it picks a music folder,
 * refreshes the hidden backup of the sys folder, deletes old extension files and may finish a
 * pending VAC install. The worker reports 0 before each of its own prompts and 100 once loading
 * has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Configuration;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MusicManager.Classes;
using MusicManager.Extensions.System.Collections;
using MusicManager.Extensions.System.IO;

namespace MusicManager.BackgroundWorkers
{
    class Loader : System.ComponentModel.BackgroundWorker
    {
        /// <summary>
        /// The main MusicManager instance; PreSetDefaultMusicPath reads from it the name of the
        /// music folder text box, and that name is the settings key for the folder path.
        /// </summary>
        private MusicManager MM;
        /// <summary>
        /// Cleared when another instance is left running or when the required files stay broken,
        /// and read afterwards through pOKToLaunch.
        /// </summary>
        private bool OKToLaunch = true;

        internal bool pLoadedSettings { get { return this.LoadedSettings; } set { this.LoadedSettings = value; } }
        internal bool pLoadedCustomization { set { this.LoadedCustomization = value; } }
        internal bool pOKToLaunch { get { return this.OKToLaunch; } }

        /// <summary>
        /// Both load flags start true, so LoadedSysFiles skips Settings.Load and CustHelper.Load
        /// until the matching property sets its flag to false.
        /// </summary>
        private bool LoadedSettings = true;
        private bool LoadedCustomization = true;

        internal Loader(MusicManager mm)
        {
            MM = mm;
            // Progress is used as a signal: 0 before a prompt and 100 after a good load.
            this.WorkerReportsProgress = true;
        }

        protected override void OnDoWork(System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                #region Kill Zombie Clone
                // False only when exactly one other instance runs and the user declines to close
                // it, so the launch stops before any file is touched.
                if (!KillZombies())
                {
                    this.OKToLaunch = false;
                    return;
                }
                #endregion

                #region Allow unsafe header parsing for web requests
                SetAllowUnsafeHeaderParsing();
                #endregion

                //set the Encryption Key Name
                MusicManager.CustHelper.pEncryptionKeyName = MusicManager.AdsDB.pEncryptionKeyName = MusicManager.ClassName;

                //Validate Sys Files
                bool loadedSysFiles = LoadedSysFiles();
                // The restore result is not checked here, because the reload in the next condition
                // shows whether it worked.
                if (!loadedSysFiles)
                    RestoreSysFiles();

                // Launch is refused when the binaries are missing from ProgramFilesBin, or when
                // the first load failed and the load after the restore fails too. Because of
                // short-circuiting, LoadedSysFiles runs a second time only after a failed first
                // attempt.
                if (!Helper.RequiredFilesInPlace(Paths.ProgramFilesBin) ||
                    !loadedSysFiles && !LoadedSysFiles())
                {

                    OKToLaunch = false;
                    ReportProgress(0);
                    // Joining the current thread cannot complete, so this just blocks the worker
                    // for 2000 ms after reporting 0.
                    Thread.CurrentThread.Join(2000);

                    // Auto repair is offered only to an installed copy that was not itself started
                    // by auto repair; every other case gets the corruption message instead.
                    if (ApplicationStart.LaunchedByAutoRepair || !Helper.RunningInstalledVersion())
                    {
                        Helper.DisplayInstallationCorruptedMessage();
                    }
                    else
                    {
                        //offer to launch auto repair
                        ApplicationStart.LaunchAutoRepair = DialogResult.Yes == MessageBox.Show(MessageConstants.StartAutoRepairMessage, "Installation Corrupted", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }

                    return;
                }

                #region Pre-set the new Default Music Path as this will eliminate the likelihood that all the Videos downloaded previously were saved directly under Music.
                PreSetDefaultMusicPath();
                #endregion

                // This point is reached only with loaded sys files, so the backup made next is of
                // a set that loaded, and RestoreSysFiles tries that backup first.
                ReportProgress(100);
                BackUpSysFiles();

                #region Delete Unused Extensions
                DeleteUnusedExtensions();
                #endregion

                #region Finish installing VAC if installed
                // Finish the VAC install if necessary
                TryFinishVACInstall();
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception ends the remaining checks, and OKToLaunch keeps its current value,
                // so a failure after the file checks still allows launch.
                Logger.LogException("d39df0ae-3d0c-4c56-aa98-7110d29916f1", ex);
            }
        }

        /// <summary>
        /// Replaces the AppData backup with a copy of the current sys folder and marks it hidden
        /// and system; errors are logged and startup continues.
        /// </summary>
        private void BackUpSysFiles()
        {
            try
            {
                Helper.ResetDirectory(Paths.AppDataSysBackup);
                ExtDirectoryInfo.Copy(new DirectoryInfo(Paths.AppDataSys), Paths.AppDataSysBackup);
                ExtDirectoryInfo.Hide(new DirectoryInfo(Paths.AppDataSysBackup), true);
            }
            catch (Exception ex)
            {
                Logger.LogException("f7342e17-a499-4823-b5aa-50ac9e6a6c99", ex);
            }
        }

        /// <summary>
        /// Picks the source folder: the AppData backup if it exists and holds the required settings
        /// files, otherwise the installed ProgramFilesSys copy. If neither qualifies it returns
        /// false and leaves AppDataSys untouched. Otherwise AppDataSys is reset, refilled from that
        /// source and hidden, and true is returned; any error gives false.
        /// </summary>
        internal bool RestoreSysFiles()
        {
            try
            {
                //try most up to date backup first
                string restorePath = Paths.AppDataSysBackup;
                if (!Directory.Exists(restorePath) || !Helper.RequiredSettingsFilesInPlace(restorePath))
                {
                    //try original sys files
                    restorePath = Paths.ProgramFilesSys;
                }

                if (!Directory.Exists(restorePath) || !Helper.RequiredSettingsFilesInPlace(restorePath))
                    return false;

                //Ready to restore
                Helper.ResetDirectory(Paths.AppDataSys);
                ExtDirectoryInfo.Copy(new DirectoryInfo(restorePath), Paths.AppDataSys);
                ExtDirectoryInfo.Hide(new DirectoryInfo(Paths.AppDataSys), true);

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("5221b4ad-b9f8-4f95-90cd-915441397dc1", ex);
            }

            return false;
        }

        /// <summary>
        /// Lists processes named MusicManager.ClassName and leaves out this one by Id. If two or
        /// more others are found, all are killed without asking and failed kills are ignored. If
        /// exactly one is found, the user is prompted, and No returns false. Errors while listing,
        /// or while killing that single process, are logged and still return true.
        /// </summary>
        private bool KillZombies()
        {
            try
            {
                Process thisProcess = Process.GetCurrentProcess();

                List<Process> processes = new List<Process>();
                foreach (Process p in Process.GetProcessesByName(MusicManager.ClassName))
                {
                    if (p.Id != thisProcess.Id)
                        processes.Add(p);
                }

                // Example: with three copies running, this copy sees two others and closes both
                // silently; with two copies running it sees one and asks.
                if (processes.Count > 1)
                {
                    //kill all other processes
                    foreach (Process p in processes)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {
                        }
                    }
                }
                else if (processes.Count > 0)
                {
                    //prompt to terminate the other instance
                    Process theOtherProcess = processes[0];
                    // The same 0 report and 2000 ms pause as before the auto repair prompt.
                    ReportProgress(0);
                    Thread.CurrentThread.Join(2000);
                    if (DialogResult.Yes == CustomMessageBox.Show(MessageConstants.MMAlreadyRunningMessage, "Music Manager Already Running", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                        theOtherProcess.Kill();
                    else
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("519b8c24-1656-4907-b209-2a4ced46a96a", ex);
            }

            return true;
        }

        /// <summary>
        /// Settings and customization are loaded only while their flag is false, and the result is
        /// stored so a success is not repeated. The labels check and AdsDB.Load run on every call.
        /// The &amp;&amp; chain short-circuits, so a false settings flag skips the remaining
        /// checks. Exceptions give false.
        /// </summary>
        private bool LoadedSysFiles()
        {
            try
            {
                if(!LoadedSettings)
                {
                    LoadedSettings = MusicManager.Settings.Load();
                }

                if(!LoadedCustomization)
                {
                    LoadedCustomization = MusicManager.CustHelper.Load();
                }

                return 
                    LoadedSettings &&
                    AuthorizationHelper.LabelsDBValid() &&
                    LoadedCustomization &&
                    MusicManager.AdsDB.Load();
            }
            catch (Exception ex)
            {
                Logger.LogException("f754e33a-e7f2-42e5-93c0-277debfa4589", ex);
            }

            return false;
        }

        /// <summary>
        /// Set the default web request configuration to allow unsafe header parsing.
        /// </summary>
        /// <returns></returns>
        private bool SetAllowUnsafeHeaderParsing()
        {
            try
            {
                // Reflection reaches the non-public settings type in the System.Net assembly,
                // takes its static Section instance and sets the instance's private
                // useUnsafeHeaderParsing field to true. A null at any step returns false without a
                // change, and reflection errors are logged and also give false.
                Assembly aNetAssembly = Assembly.GetAssembly(typeof(SettingsSection));
                if (aNetAssembly != null)
                {
                    Type aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                    if (aSettingsType != null)
                    {
                        object anInstance = aSettingsType.InvokeMember("Section", BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
                        if (anInstance != null)
                        {
                            FieldInfo aUseUnsafeHeaderParsing = aSettingsType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                            if (aUseUnsafeHeaderParsing != null)
                            {
                                aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("83120dbd-8669-43e6-853c-eaaa89d955ca", ex);
            }

            return false;
        }

        /// <summary>
        /// Fills an array of Helper.CryptionZero bytes from the UTF-32 encoding of the upper-cased
        /// input, repeated until it has at least that many characters; null or empty input is
        /// replaced by Helper.IPodFileTypes.
        /// </summary>
        internal static byte[] GetFake128Bytes(string input)
        {
            byte[] rv = new byte[Helper.CryptionZero];

            if (String.IsNullOrEmpty(input))
                input = Helper.IPodFileTypes;

            try
            {
                StringBuilder sb = new StringBuilder(rv.Length);

                // Length is counted in chars, but UTF-32 spends four bytes per char, so result
                // holds at least four times the bytes needed. Example: for 16 bytes and input
                // "ab", "AB" is appended 8 times, which gives 16 chars and 64 bytes; only the
                // first 16 bytes, the first four chars, are kept.
                while (sb.Length < rv.Length)
                    sb.Append(input.ToUpper());

                byte[] result = Encoding.UTF32.GetBytes(sb.ToString());

                for (int i = 0; i < rv.Length; i++)
                    rv[i] = result[i];
            }
            catch (Exception ex)
            {
                Logger.LogException("6597ea6f-b040-441e-8f53-acc544e9773e", ex);
            }

            return rv;
        }

        /// <summary>
        /// Deletes the extension files numbered 400 to 404 for each of the three platforms, 15
        /// paths in all, from ProgramFilesBin; an exception, if one occurs, ends the loop.
        /// </summary>
        private void DeleteUnusedExtensions()
        {
            try
            {
                //Windows XP Extensions
                for (uint i = 400; i < 405; i++)
                {
                    Helper.DeleteFile(Path.Combine(Paths.ProgramFilesBin, Helper.GetExtensionName(i, WinAPI.Platform.X86)));
                    Helper.DeleteFile(Path.Combine(Paths.ProgramFilesBin, Helper.GetExtensionName(i, WinAPI.Platform.AMD64)));
                    Helper.DeleteFile(Path.Combine(Paths.ProgramFilesBin, Helper.GetExtensionName(i, WinAPI.Platform.IA64)));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("94e38d74-01cb-4bf3-a0d4-b16ed437872e", ex);
            }
        }

        /// <summary>
        /// Chooses a music folder only when the recalculated flag is unset and the configured
        /// folder's size is not above 0, then saves the choice as the music folder setting.
        /// </summary>
        private void PreSetDefaultMusicPath()
        {
            try
            {
                //If this value is set, then this is not the first time running.  It is possible that the user launched then only launched and exited the setup wizard
                string currentPath = Convert.ToString(MusicManager.Settings.GetValue(MM.pSettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Name, String.Empty));
                bool hasAccessedMusicTab = Convert.ToBoolean(MusicManager.Settings.GetValue(AuthorizationHelper.GetLabel(FrmMain.Label.MusicTabFolderRecalculatedBefore), false));
                if (hasAccessedMusicTab || Helper.GetDirectorySize(currentPath) > 0)
                    return;

                //Set this value in case the load fails, we do not want to mess with this ever again later potentially deleting a users directory!
                MusicManager.Settings.SetValue(AuthorizationHelper.GetLabel(FrmMain.Label.MusicTabFolderRecalculatedBefore), true);

                string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                currentPath = defaultPath;
                string commonMusicFolder = WinAPI.GetSpecialFolder(WinAPI.SpecialFolder.COMMON_MUSIC);
                string sampleMusicFolder = Path.Combine(commonMusicFolder, "Sample Music");

                long defaultSize, commonMusicSize, sampleMusicSize;
                defaultSize = commonMusicSize = sampleMusicSize = 0;

                // My Music is kept only when it exists, holds more than 5,000,000 and no more than
                // 3,000,000,000 bytes, and FolderHasMusic accepts it. SizeLargerThan stops summing
                // once it passes the limit, so when it returns true defaultSize is a partial total
                // just over 3,000,000,000, which the next branch tests.
                if (!Directory.Exists(currentPath) || new DirectoryInfo(currentPath).SizeLargerThan(3000000000, out defaultSize) || defaultSize <= 5000000 || !Helper.FolderHasMusic(currentPath, 5000000))
                {
                    // Fallback order: a size-range subfolder of an oversized My Music, then the
                    // common music folder, a subfolder of it, Sample Music, a subfolder of that,
                    // and finally DefaultMusicPath under My Music. Example: a missing My Music
                    // leaves defaultSize at 0, so the common folder is tried next. A failed search
                    // falls through to a later branch, and the last else always assigns, so
                    // currentPath never ends as the out value of a failed search.
                    if (defaultSize > 3000000000 && Helper.FindFirstMusicDirectoryWithinSizeRange(defaultPath, 5000000, 3000000000, out currentPath))
                    {
                        //Do nothing else, we have found a folder that we will use
                    }
                    else if (Directory.Exists(commonMusicFolder) && 
                        !new DirectoryInfo(commonMusicFolder).SizeLargerThan(3000000000, out commonMusicSize) && 
                        commonMusicSize > 5000000 && Helper.FolderHasMusic(commonMusicFolder, 5000000))
                    {
                        currentPath = commonMusicFolder;
                    }
                    else if (commonMusicSize > 3000000000 && Helper.FindFirstMusicDirectoryWithinSizeRange(commonMusicFolder, 5000000, 3000000000, out currentPath))
                    {
                        //Do nothing else, we have found a folder that we will use
                    }
                    else if (Directory.Exists(sampleMusicFolder) && 
                        !new DirectoryInfo(sampleMusicFolder).SizeLargerThan(3000000000, out sampleMusicSize) && 
                        sampleMusicSize > 5000000 && Helper.FolderHasMusic(sampleMusicFolder, 5000000))
                    {
                        currentPath = sampleMusicFolder;
                    }
                    else if (sampleMusicSize > 3000000000 && Helper.FindFirstMusicDirectoryWithinSizeRange(sampleMusicFolder, 5000000, 3000000000, out currentPath))
                    {
                        //Do nothing else, we have found a folder that we will use
                    }
                    else
                    {
                        currentPath = Path.Combine(defaultPath, Paths.DefaultMusicPath);
                    }
                }

                // The folder is created before it is saved, so the setting names a folder that
                // exists whenever creation succeeds.
                Helper.EnsureDirectoryExists(new DirectoryInfo(currentPath));

                MusicManager.Settings.SetValue(MM.pSettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Name, currentPath);
            }
            catch (Exception ex)
            {
                Logger.LogException("c4cb28f5-d376-4bc3-a7f9-cf1e9b61ea9d", ex);
            }
        }

        /// <summary>
        /// Try to Complete the Installation of VAC, only once the system has restarted.
        /// </summary>
        private void TryFinishVACInstall()
        {
            try
            {
                // Only proceed if a delayed installation is required
                if (AudioDeviceHelper.pRequestedVACInstallTime == null)
                    return;

                // Proceeds only when the last boot time is known and strictly later than the
                // request time; a boot at or before the request means no restart has happened
                // since.
                DateTime? systemLastBootTime = Helper.GetLastSystemBootTime();
                // Also only proceed if the system has restarted since the installation was requested
                if (!systemLastBootTime.HasValue ||
                    (AudioDeviceHelper.pRequestedVACInstallTime >= systemLastBootTime))
                {
                    return;
                }

                // The request is cleared before InstallVAC runs, so it is cleared even if that
                // call throws.
                AudioDeviceHelper.pRequestedVACInstallTime = null;
                AudioDeviceHelper.InstallVAC(Paths.ProgramFilesBin, false);
            }
            catch (Exception ex)
            {
                Logger.LogException("09bc9161-45ec-4c59-ab5c-f2bc6bbdbce4", ex);
            }
        }
    }
}
