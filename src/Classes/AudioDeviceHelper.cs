/*
 * Manages the system's audio playback and capture devices around a virtual audio device referred
 * to as VAC. It installs and removes the VAC driver through an external installer, enables or
 * disables the VAC devices, makes VAC the default playback device and later switches back, and
 * adjusts mute and volume around recording. Devices are found by description through DirectSound
 * enumeration. The default device is changed through DefSound.dll exports on Vista and later, or
 * through the winmm wave mapper on older systems. Values that must outlast a call live in
 * MusicManager.Settings and the registry, while the recording mute state and the default-role
 * snapshot live in static fields. Most entry points log and swallow exceptions, returning a
 * failure value.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Microsoft.DirectX.DirectSound;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxlaNex.WinAudioAPI;
using MusicManager.Extensions.System;
using MusicManager.BackgroundWorkers;

namespace MusicManager.Classes
{
    /// <summary>
    /// Static, so all of its state (the VAC handle, the mute flags and the device snapshots) is
    /// shared by every caller in the process. Paired calls such as OpenVac/CloseVAC and
    /// PrepareAudioDevicesForRecordingStep1/RestoreAudioDevicesAfterRecording must therefore not
    /// interleave across callers.
    /// </summary>
    static class AudioDeviceHelper
    {
        /// <summary>
        /// Used only by CloseVAC to release the handle returned by OpenVac4InNativeMode.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
        /// <summary>
        /// With WAVE_MAPPER and DRVM_MAPPER_PREFERRED_GET, this overload returns the preferred
        /// output device index in dw1. GetPreferedPlaybackDevice relies on that.
        /// </summary>
        [DllImport("winmm.dll")]
        private static extern Int32 waveOutMessage(Int32 hWaveOut, Int32 msg, out UInt32 dw1, out UInt32 dw2);
        /// <summary>
        /// Overload that passes values in. SetDefaultDeviceXP sends DRVM_MAPPER_PREFERRED_SET with
        /// the device index packed into dw1.
        /// </summary>
        [DllImport("winmm.dll")]
        private static extern Int32 waveOutMessage(Int32 hWaveOut, Int32 msg, IntPtr dw1, IntPtr dw2);
        /// <summary>
        /// Capture counterpart of the GET overload, used only by GetPreferedRecordingDevice.
        /// </summary>
        [DllImport("winmm.dll")]
        private static extern Int32 waveInMessage(Int32 hWaveIn, Int32 msg, out UInt32 dw1, out UInt32 dw2);

        /// <summary>
        /// Fills WAVEOUTCAPS for a device index. Callers pass Marshal.SizeOf of the struct so the
        /// driver knows how much it may write.
        /// </summary>
        [DllImport("winmm.dll")]
        private static extern System.Int32 waveOutGetDevCaps(uint uDeviceID, ref WAVEOUTCAPS lpCaps, int uSize);
        [DllImport("winmm.dll")]
        private static extern System.Int32 waveInGetDevCaps(uint uDeviceID, ref WAVEINCAPS lpCaps, int uSize);

        /// <summary>
        /// Number of output devices. Indices 0 to count-1 are the values GetDeviceId and
        /// GetFirstNotVACDevice iterate.
        /// </summary>
        [DllImport("winmm.dll", SetLastError = true)]
        private static extern uint waveOutGetNumDevs();

        /// <summary>
        /// The key argument is always pDefAudioKey in this class. Role -1 (DeviceRole.AllRoles) is
        /// used when switching to or from VAC, and single roles are used when replaying a snapshot.
        /// </summary>
        [DllImport("DefSound.dll", CharSet = CharSet.Unicode)]
        public static extern Boolean SetDefaultDevice(Int32 key, String deviceId, Int32 role);

        /// <summary>
        /// Queried once per role for each device in LoadDeviceInfo to build the snapshot of default
        /// assignments.
        /// </summary>
        [DllImport("DefSound.dll", CharSet = CharSet.Unicode)]
        public static extern Boolean IsDefaultDevice(Int32 key, String deviceId, Int32 flow, Int32 role);

        /// <summary>
        /// Called by EnableVACImpl with 1 or 0 and the endpoint module name of a VAC device.
        /// </summary>
        [DllImport("DefSound.dll", CharSet = CharSet.Unicode)]
        public static extern Boolean EnableDevice(Int32 key, String deviceId, Int32 enable);

        /// <summary>
        /// The returned handle is cached in VACHandle; IntPtr.Zero means the open failed.
        /// </summary>
        [DllImport("vac4nm.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenVac4InNativeMode(Guid guid, Boolean showMessages);

        #region enums & structs
        /// <summary>
        /// The integer values (Render = 0, Capture = 1) are passed unchanged as the flow argument
        /// of IsDefaultDevice.
        /// </summary>
        private enum DeviceDataFlow
        {
            Render,
            Capture
        }

        /// <summary>
        /// Console, Multimedia and Communications take 0, 1 and 2 after AllRoles = -1. These
        /// integers go straight into the DefSound role parameters.
        /// </summary>
        private enum DeviceRole
        {
            AllRoles = -1,
            Console,
            Multimedia,
            Communications
        }

        /// <summary>
        /// One row of the snapshot taken before a driver install: a device's module name plus which
        /// of the three roles it was default for. WriteDeviceInfo uses it to put those roles back
        /// afterwards.
        /// </summary>
        private struct DeviceInfo
        {
            internal String DeviceId;
            internal Boolean DefaultConsole;
            internal Boolean DefaultMultimedia;
            internal Boolean DefaultCommunicatons;
        }

        /// <summary>
        /// Managed layout of the winmm output-capabilities record. Field order and Pack = 4 must
        /// match the native struct, or the name and later fields are read from the wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct WAVEOUTCAPS
        {
            public System.Int16 wMid;
            public System.Int16 wPid;
            public System.Int32 vDriverVersion;
            /// <summary>
            /// The device name is a fixed 32-character buffer. Names longer than that arrive cut
            /// short, and shorter ones are followed by a null terminator and leftover characters,
            /// which the readers strip at the first null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szPname;
            public System.UInt32 dwFormats;
            public System.Int16 wChannels;
            public System.Int16 wReserved;
            public System.UInt32 dwSupport;

            /// <summary>
            /// Debug text only. szPname is converted whole, so any characters after the null
            /// terminator show up too.
            /// </summary>
            public override string ToString()
            {
                return string.Format("wMid:{0}|wPid:{1}|vDriverVersion:{2}|szPname:{3}|dwFormats:{4}|wChannels:{5}|wReserved:{6}|dwSupport:{7}",
                    this.wMid, this.wPid, this.vDriverVersion, new string(this.szPname), this.dwFormats, this.wChannels, this.wReserved, this.dwSupport);
            }
        }

        /// <summary>
        /// Input-side counterpart of WAVEOUTCAPS without dwSupport. Its layout must likewise match
        /// the native record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct WAVEINCAPS
        {
            public System.Int16 wMid;
            public System.Int16 wPid;
            public System.Int32 vDriverVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szPname;
            public System.UInt32 dwFormats;
            public System.Int16 wChannels;
            public System.Int16 wReserved;

            public override string ToString()
            {
                return string.Format("wMid:{0}|wPid:{1}|vDriverVersion:{2}|szPname:{3}|dwFormats:{4}|wChannels:{5}|wReserved:{6}",
                    this.wMid, this.wPid, this.vDriverVersion, new string(this.szPname), this.dwFormats, this.wChannels, this.wReserved);
            }
        }
        #endregion

        /// <summary>
        /// Settings key behind pChangedDefaultDevice.
        /// </summary>
        private const String ChangedDefaultAudioDeviceKey = "9de77993-86fb-41e2-930f-2c3777be50af";
        /// <summary>
        /// Settings key behind pRequestedVACInstallTime.
        /// </summary>
        private const String RequestedVACInstallTimeKey = "f39d081b-820a-4e27-9a8b-736c24b5c167";
        /// <summary>
        /// Settings key behind pSavedPlaybackDevice.
        /// </summary>
        private const String CurrentPlaybackDeviceKey = "baf3f564-f23c-42ce-9daa-af8df246b466";

        /// <summary>
        /// IntPtr.Zero means no handle is open. OpenVac and CloseVAC are the only writers.
        /// </summary>
        private static IntPtr VACHandle = IntPtr.Zero;
        /// <summary>
        /// Mute state of the VAC system-sounds session before PrepareAudioDevicesForRecordingStep1
        /// changed it. RestoreAudioDevicesAfterRecording writes it back.
        /// </summary>
        private static Boolean OriginalMuteSystemSoundsState = false;
        /// <summary>
        /// True only while a system-sounds session was found and muted by step 1 and not yet
        /// restored. It gates RestoreAudioDevicesAfterRecording.
        /// </summary>
        private static Boolean ChangedMuteSystemSoundsState = false;
        /// <summary>
        /// winmm driver message used with WAVE_MAPPER to read the preferred wave device index.
        /// </summary>
        private const int DRVM_MAPPER_PREFERRED_GET = 0x2015;
        /// <summary>
        /// Same mapper message family, used to set the preferred output device on pre-Vista
        /// systems.
        /// </summary>
        private const int DRVM_MAPPER_PREFERRED_SET = 0x2016;
        /// <summary>
        /// Device id of the wave mapper, so the messages go to the mapper rather than to a
        /// particular device.
        /// </summary>
        private const int WAVE_MAPPER = -1;

        /// <summary>
        /// Snapshot of default-role assignments filled by LoadAudioDeviceInfos before an install
        /// and replayed by WriteAudioDeviceInfos after it. It is cleared on each load, so only the
        /// latest snapshot is kept.
        /// </summary>
        private static List<DeviceInfo> RenderDevices = new List<DeviceInfo>();
        private static List<DeviceInfo> CaptureDevices = new List<DeviceInfo>();

        /// <summary>
        /// Records whether SwitchDefaultDeviceToVAC changed the default device and it has not yet
        /// been restored. The value is stored in settings rather than a field, and a missing value
        /// reads as false.
        /// </summary>
        internal static Boolean pChangedDefaultDevice
        {
            get
            {
                return Convert.ToBoolean(MusicManager.Settings.GetValue(ChangedDefaultAudioDeviceKey, false));
            }
            private set
            {
                MusicManager.Settings.SetValue(ChangedDefaultAudioDeviceKey, value);
            }
        }

        /// <summary>
        /// Returns null when nothing was stored, otherwise converts the stored object to a
        /// DateTime. Setting null stores null, which reads back as null.
        /// </summary>
        internal static DateTime? pRequestedVACInstallTime
        {
            get
            {
                var obj = MusicManager.Settings.GetValue(RequestedVACInstallTimeKey, null);
                if (obj == null)
                {
                    return (DateTime?)null;
                }
                return Convert.ToDateTime(obj);
            }
            set
            {
                MusicManager.Settings.SetValue(RequestedVACInstallTimeKey, value);
            }
        }
        /// <summary>
        /// Name of the playback device to return to after using VAC, written by
        /// SaveCurrentPlaybackDevice. When unset it falls back to the text of label 361, which is
        /// also the second choice in every restore path.
        /// </summary>
        private static String pSavedPlaybackDevice
        {
            get
            {
                return (String)MusicManager.Settings.GetValue(CurrentPlaybackDeviceKey, AuthorizationHelper.GetLabel(361));
            }
            set
            {
                MusicManager.Settings.SetValue(CurrentPlaybackDeviceKey, value);
            }
        }
        /// <summary>
        /// Constant key passed as the first argument of every DefSound.dll call in this class.
        /// </summary>
        private static int pDefAudioKey
        {
            get
            {
                return -555;
            }
        }
        /// <summary>
        /// Cached endpoint module name of the VAC playback device, stored as VPD. Reads try HKLM
        /// first, then HKCU, and return an empty string if neither key exists. Writes go to HKLM
        /// when that key can be opened for writing, otherwise to a key created under HKCU.
        /// </summary>
        private static String pVacPlaybackDeviceModuleName
        {
            get
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\IxlaNex\\MusicManager", false);
                if (key == null)
                {
                    key = Registry.CurrentUser.OpenSubKey("Software\\IxlaNex\\MusicManager", false);
                }

                if (key == null)
                {
                    return String.Empty;
                }
                else
                {
                    return (String)key.GetValue("VPD", String.Empty);
                }
            }
            set
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\IxlaNex\\MusicManager", true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey("Software\\IxlaNex\\MusicManager");
                }
                key.SetValue("VPD", value);
            }
        }

        /// <summary>
        /// Capture-side twin of pVacPlaybackDeviceModuleName, stored under the value VCD with the
        /// same HKLM-then-HKCU order.
        /// </summary>
        private static String pVacCaptureDeviceModuleName
        {
            get
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\IxlaNex\\MusicManager", false);
                if (key == null)
                {
                    key = Registry.CurrentUser.OpenSubKey("Software\\IxlaNex\\MusicManager", false);
                }

                if (key == null)
                {
                    return String.Empty;
                }
                else
                {
                    return (String)key.GetValue("VCD", String.Empty);
                }
            }
            set
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\IxlaNex\\MusicManager", true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey("Software\\IxlaNex\\MusicManager");
                }
                key.SetValue("VCD", value);
            }
        }

        /// <summary>
        /// Does nothing before Vista, because DefSound.dll is only used on those systems. Playback
        /// and capture are handled separately, so a missing name for one still lets the other be
        /// switched.
        /// </summary>
        public static void EnableVAC(Boolean enable)
        {
            try
            {
                if (!Helper.RunningVistaOrHigher())
                {
                    return;
                }

                String deviceId = GetVacPlaybackDeviceModuleName();
                EnableVACImpl(deviceId, enable);

                deviceId = GetVacCaptureDeviceModuleName();
                EnableVACImpl(deviceId, enable);
            }
            catch (Exception ex)
            {
                Logger.LogException("38f003f3-5e4c-4b5d-a830-bfa6e0244422", ex);
            }
        }

        /// <summary>
        /// Uninstalls and waits for completion, then installs. Only RebootRequired stops the
        /// sequence. Failure, Success and AlreadyInstalled from the uninstall all proceed to
        /// InstallVAC.
        /// </summary>
        public static VACInstallStatus ReInstallVAC(String binPath, Boolean rethrow)
        {
            VACInstallStatus status = AudioDeviceHelper.UninstallVAC(binPath, true, rethrow);
            if (status == VACInstallStatus.RebootRequired)
            {
                return VACInstallStatus.RebootRequired;
            }
            return AudioDeviceHelper.InstallVAC(binPath, rethrow);
        }

        /// <summary>
        /// Snapshots the default-device roles, runs the installer synchronously, then replays the
        /// snapshot so installing the driver does not leave VAC as the default. If the installer
        /// throws, the replay step is skipped.
        /// </summary>
        public static VACInstallStatus InstallVAC(String binPath, Boolean rethrow)
        {
            try
            {
                EnsureDefaultAudioWillNotChangeSTART();

                // The same installer executable is used for installing and uninstalling; only the
                // arguments differ.
                String vistaInstaller = System.IO.Path.Combine(binPath, Helper.GetVACInstallerFileName());
                // The INF path is quoted so a binPath containing spaces stays a single argument.
                String inf = System.IO.Path.Combine(binPath, "MHDA\\vacmtzkd.inf").PutQuotesAround();

                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = vistaInstaller;
                proc.StartInfo.Arguments = String.Format("-e -q -i EuMusDesign_VAC_WDM_mtz {0}", inf); //-q is for not showing the "install" dialog
                proc.Start();
                proc.WaitForExit();

                EnsureDefaultAudioWillNotChangeEND();

                // Exit codes are mapped as 0 → Success, 5 → RebootRequired, 6 → AlreadyInstalled,
                // and anything else → Failure.
                return ExitCodeToStatus(proc.ExitCode);
            }
            catch (Exception ex)
            {
                Logger.LogException("bd21dc3e-1f85-4e92-9482-277b3eebf891", ex);
                if (rethrow)
                {
                    throw;
                }
            }
            finally
            {
                // Runs after success and failure alike, so a freshly installed VAC is left
                // disabled until something calls EnableVAC(true).
                AudioDeviceHelper.EnableVAC(false);
            }
            // Reached only when an exception was caught and not rethrown.
            return VACInstallStatus.Failure;
        }

        /// <summary>
        /// With waitToComplete false, the result depends on timing. If the installer has already
        /// exited when HasExited is checked, its exit code is mapped. Otherwise Success is returned
        /// while it is still running.
        /// </summary>
        public static VACInstallStatus UninstallVAC(String binPath, Boolean waitToComplete, Boolean rethrow)
        {
            try
            {
                String vistaInstaller = System.IO.Path.Combine(binPath, Helper.GetVACInstallerFileName());

                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = vistaInstaller;
                proc.StartInfo.Arguments = "-e -q -r EuMusDesign_VAC_WDM_mtz"; //-q is for not showing the "uninstall" dialog
                proc.Start();

                if (waitToComplete)
                {
                    proc.WaitForExit();
                }
                if (proc.HasExited)
                {
                    return ExitCodeToStatus(proc.ExitCode);
                }
                else if (waitToComplete)
                {
                    return VACInstallStatus.Failure;
                }
                return VACInstallStatus.Success;
            }
            catch (Exception ex)
            {
                Logger.LogException("046329ec-ebd5-47a8-ab64-58f790413bd8", ex);
                if (rethrow)
                {
                    throw;
                }
            }
            return VACInstallStatus.Failure;
        }

        /// <summary>
        /// Translates the installer's process exit code into the status values used by InstallVAC
        /// and UninstallVAC. Codes other than 0, 5 and 6 all become Failure.
        /// </summary>
        private static VACInstallStatus ExitCodeToStatus(int exitCode)
        {
            if (exitCode == 0)
            {
                return VACInstallStatus.Success;
            }
            else if (exitCode == 5)
            {
                return VACInstallStatus.RebootRequired;
            }
            else if (exitCode == 6)
            {
                return VACInstallStatus.AlreadyInstalled;
            }
            else
            {
                return VACInstallStatus.Failure;
            }
        }

        /// <summary>
        /// Idempotent: a second call returns true without reopening while a handle is held. The
        /// device GUID comes from the text of label 643, and messages from the native call are
        /// suppressed.
        /// </summary>
        internal static Boolean OpenVac()
        {
            try
            {
                if (VACHandle != IntPtr.Zero)
                {
                    return true;
                }

                Guid guid = new Guid(AuthorizationHelper.GetLabel(643));
                VACHandle = OpenVac4InNativeMode(guid, false);
                return VACHandle != IntPtr.Zero;
            }
            catch (Exception ex)
            {
                Logger.LogException("7417af84-52d2-4be8-ba30-5ca981507a4d", ex);
            }
            return false;
        }

        /// <summary>
        /// Releases the handle and resets VACHandle so a later OpenVac opens afresh. It does
        /// nothing if no handle is held.
        /// </summary>
        internal static void CloseVAC()
        {
            try
            {
                if (VACHandle == IntPtr.Zero)
                {
                    return;
                }

                CloseHandle(VACHandle);
                VACHandle = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                Logger.LogException("644008e5-d56a-434a-9c96-7bc131deef9e", ex);
            }
        }

        /// <summary>
        /// On a system with one playback device there is nothing to switch, and the call reports
        /// success. Otherwise the current device is saved first, and the changed flag is set only
        /// after the switch succeeds. A failed switch therefore never triggers a restore later.
        /// </summary>
        internal static Boolean SwitchDefaultDeviceToVAC(DeviceInformation vacDevice)
        {
            try
            {
                if (SystemWithSingleDevice())
                {
                    return true;
                }

                // save playback device
                SaveCurrentPlaybackDevice();

                // vacDevice supplies both identifiers: ModuleName for the Vista-and-later path and
                // Description for the winmm mapper path.
                if (!SetDefaultDevice(vacDevice.ModuleName, vacDevice.Description))
                {
                    return false;
                }

                pChangedDefaultDevice = true;

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("fdc371b3-8e83-4882-b1a2-394cabf8bd37", ex);
            }
            return false;
        }

        /// <summary>
        /// Two stages. First it undoes a recorded switch through RestoreDefaultDevice. Then,
        /// independently of that flag, it checks whether the winmm preferred device still contains
        /// the text of label 360, and if so replaces it. This covers a default left on VAC without
        /// the flag set.
        /// </summary>
        internal static void EnsureVACIsNotDefaultDevice(Boolean showMessage)
        {
            try
            {
                if (SystemWithSingleDevice())
                {
                    return;
                }

                // make sure we're not using the VAC driver as audio playback device
                RestoreDefaultDevice(showMessage);

                // make sure there's no day that the user will lose sound because of using the VAC driver as the preferred audio playback device
                String preferedPlaybackDevice = GetPreferedPlaybackDevice();
                // The two-argument Contains is this project's string extension, used throughout
                // for name matching.
                if (!preferedPlaybackDevice.Contains(AuthorizationHelper.GetLabel(360), false))
                {
                    return;
                }

                // set the default device
                String defaultDevice = pSavedPlaybackDevice;

                // Fallback order: the saved device, unless it is empty or itself contains the
                // label 360 text; then the device matching label 361; then the first waveOut
                // device whose name lacks the label 360 text. If nothing matches, the default is
                // left unchanged.
                DeviceInformation? device = null;
                if (!String.IsNullOrEmpty(defaultDevice) && !defaultDevice.Contains(AuthorizationHelper.GetLabel(360), false))
                {
                    device = GetPlaybackDeviceByName(defaultDevice);
                }

                if (device == null)
                {
                    device = GetPlaybackDeviceByName(AuthorizationHelper.GetLabel(361));
                }

                if (device == null)
                {
                    String firstNonVACDevice = GetFirstNotVACDevice();
                    device = GetPlaybackDeviceByName(firstNonVACDevice);
                }

                if (device == null)
                {
                    return;
                }

                // The result is ignored here; failures are only visible through logging inside the
                // called methods.
                SetDefaultDevice(device.Value.ModuleName, device.Value.Description);
            }
            catch (Exception ex)
            {
                Logger.LogException("787217d0-c61d-4913-92e1-171658c60ab0", ex);
            }
        }

        /// <summary>
        /// Returns true without doing anything when there is a single device or no recorded switch.
        /// Otherwise it tries the saved device, then the label 361 device, then the first non-VAC
        /// device. If setting the first choice fails, it retries from the second choice onward. The
        /// changed flag is cleared only on success.
        /// </summary>
        internal static Boolean RestoreDefaultDevice(Boolean showMessage)
        {
            // Checked outside the try, so the finally block never runs for single-device systems.
            if (SystemWithSingleDevice())
            {
                return true;
            }

            Boolean wasChangedFromVac = false;
            Boolean success = false;
            try
            {
                // Read before any early return so the finally block knows whether a switch was
                // pending.
                wasChangedFromVac = pChangedDefaultDevice;
                if (!wasChangedFromVac)
                {
                    return true;
                }

                DeviceInformation? device = GetPlaybackDeviceByName(pSavedPlaybackDevice);
                if (device == null)
                {
                    device = GetPlaybackDeviceByName(AuthorizationHelper.GetLabel(361));
                }
                if (device == null)
                {
                    String firstNonVACDevice = GetFirstNotVACDevice();
                    device = GetPlaybackDeviceByName(firstNonVACDevice);
                }
                if (device == null)
                {
                    return false;
                }
                // Example: the saved device is found, but SetDefaultDevice returns false. The code
                // then looks up the label 361 device, or failing that the first non-VAC one, and
                // tries exactly once more.
                success = SetDefaultDevice(device.Value.ModuleName, device.Value.Description);
                if (!success)
                {
                    device = GetPlaybackDeviceByName(AuthorizationHelper.GetLabel(361));
                    if (device == null)
                    {
                        String firstNonVACDevice = GetFirstNotVACDevice();
                        device = GetPlaybackDeviceByName(firstNonVACDevice);
                    }
                    if (device == null)
                    {
                        return false;
                    }
                    success = SetDefaultDevice(device.Value.ModuleName, device.Value.Description);
                    if (!success)
                    {
                        return false;
                    }
                }

                pChangedDefaultDevice = false;
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("c8afda4e-ca0e-447b-b1fc-63f445d5fb47", ex);
            }
            finally
            {
                // Runs for every exit from the try, including early returns. Example: the flag is
                // set, no device can be found, and false is returned with success still false. If
                // showMessage is true, the user is then shown the volume control panel and a
                // warning.
                if (showMessage && wasChangedFromVac && !success)
                {
                    AudioDeviceHelper.OpenVolumeControlPanel();
                    if (CustomMessageBox.Show(AuthorizationHelper.GetLabel(502), AuthorizationHelper.GetLabel(503), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                    {
                        // Confirming with OK clears the flag, so later restores stop retrying.
                        // Cancel leaves the flag set for the next attempt.
                        pChangedDefaultDevice = false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the saved playback device name (or its label 361 fallback) to the current
        /// DirectSound entry. Returns null if none matches.
        /// </summary>
        internal static DeviceInformation? GetPlaybackDevice()
        {
            try
            {
                return AudioDeviceHelper.GetPlaybackDeviceByName(pSavedPlaybackDevice);
            }
            catch (Exception ex)
            {
                Logger.LogException("29f1ac2e-6e91-4db2-b637-9a1a609ba459", ex);
            }
            return null;
        }

        internal static void OpenVolumeControlPanel()
        {
            try
            {
                // Both the program and its arguments come from labels 364 and 366. Failures to
                // start the program are only logged.
                System.Diagnostics.Process.Start(AuthorizationHelper.GetLabel(364), AuthorizationHelper.GetLabel(366));
            }
            catch (Exception ex)
            {
                Logger.LogException("1c1adfa9-63df-448b-9ae7-ec92707eddf0", ex);
            }
        }

        /// <summary>
        /// Returns the first DirectSound playback entry whose description contains the given text
        /// or is contained in it. The two-way test lets a short saved name match a longer
        /// description and the reverse. Enumeration order decides between several matches.
        /// </summary>
        internal static DeviceInformation? GetPlaybackDeviceByName(String description)
        {
            try
            {
                foreach (DeviceInformation item in new Microsoft.DirectX.DirectSound.DevicesCollection())
                {
                    if (item.Description.Contains(description, false) || description.Contains(item.Description, false))
                    {
                        return item;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("e63904aa-4be5-4a9e-bd4c-39370320120a", ex);
            }
            return null;
        }

        /// <summary>
        /// Same two-way description match as GetPlaybackDeviceByName, applied to the DirectSound
        /// capture devices.
        /// </summary>
        internal static DeviceInformation? GetCaptureDeviceByName(String description)
        {
            try
            {
                foreach (DeviceInformation item in new Microsoft.DirectX.DirectSound.CaptureDevicesCollection())
                {
                    if (item.Description.Contains(description, false) || description.Contains(item.Description, false))
                    {
                        return item;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("73198eb9-b80b-4cc0-9022-333856003c8e", ex);
            }
            return null;
        }

        /// <summary>
        /// Three outcomes: null when the OS is below Windows 7, true as soon as any session on the
        /// default multimedia render endpoint is active, and false when none is active or an error
        /// is logged.
        /// </summary>
        internal static Boolean? AudioSignalPresent()
        {
            try
            {
                if (!Helper.RunningWindows7OrHigher())
                {
                    return null; //XP does not give us ability to access audio sessions
                }

                MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
                MMDevice defaultDevice = devEnum.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);
                for (int i = 0; i < defaultDevice.AudioSessionManager.Sessions.Count; ++i)
                {
                    AudioSessionControl session = defaultDevice.AudioSessionManager.Sessions[i];
                    if (session.State == AudioSessionState.AudioSessionStateActive)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("06426a7a-41f7-41b2-a324-35e390f02447", ex);
            }
            return false;
        }

        /// <summary>
        /// Mutes the system-sounds session on the VAC device, remembering its earlier state, then
        /// runs volume alignment on the current default render device. It must run before
        /// RestoreAudioDevicesAfterRecording, which relies on the two static fields set here.
        /// </summary>
        internal static void PrepareAudioDevicesForRecordingStep1()
        {
            try
            {
                if (!Helper.RunningWindows7OrHigher())
                {
                    return;
                }

                MMDevice vacDevice = GetVACDevice();
                MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
                MMDevice defaultDevice = devEnum.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);

                // Nothing is muted or aligned unless both devices resolve, so the mute fields keep
                // their previous values.
                if ((vacDevice == null) || (defaultDevice == null))
                {
                    return;
                }

                // silent the other audio devices
                AudioDeviceHelper.ChangedMuteSystemSoundsState = AudioDeviceHelper.MuteSystemSounds(vacDevice, true, out AudioDeviceHelper.OriginalMuteSystemSoundsState);

                AudioDeviceHelper.AlignVolumeLevels(defaultDevice);
            }
            catch (Exception ex)
            {
                Logger.LogException("1cdebd7a-d756-4948-b666-e3635bbbfb27", ex);
            }
        }

        /// <summary>
        /// Runs the same volume alignment on the VAC device itself, presumably once its sessions
        /// exist; it does not touch the mute fields.
        /// </summary>
        internal static void PrepareAudioDevicesForRecordingStep2()
        {
            try
            {
                if (!Helper.RunningWindows7OrHigher())
                {
                    return;
                }

                MMDevice vacDevice = GetVACDevice();
                if (vacDevice == null)
                {
                    return;
                }

                AudioDeviceHelper.AlignVolumeLevels(vacDevice);
            }
            catch (Exception ex)
            {
                Logger.LogException("5888808a-4f7a-4d02-abba-3cb6b950f6aa", ex);
            }
        }

        /// <summary>
        /// Writes back the mute state captured in step 1 and clears the changed flag. If the VAC
        /// device has disappeared, the flag is still cleared so a later call does not retry.
        /// </summary>
        internal static void RestoreAudioDevicesAfterRecording()
        {
            try
            {
                if (!Helper.RunningWindows7OrHigher())
                {
                    return;
                }

                if (AudioDeviceHelper.ChangedMuteSystemSoundsState)
                {
                    MMDevice vacDevice = GetVACDevice();
                    if (vacDevice == null)
                    {
                        AudioDeviceHelper.ChangedMuteSystemSoundsState = false;
                        return;
                    }

                    Boolean _;
                    AudioDeviceHelper.MuteSystemSounds(vacDevice, AudioDeviceHelper.OriginalMuteSystemSoundsState, out _);
                    AudioDeviceHelper.ChangedMuteSystemSoundsState = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("df5d8038-fc20-4894-a6e0-d883d322406a", ex);
            }
        }

        /// <summary>
        /// An empty module name means no VAC device was found and nothing was cached. It is logged
        /// and skipped rather than sent to EnableDevice.
        /// </summary>
        private static void EnableVACImpl(string vacDeviceModuleName, Boolean enable)
        {
            if (String.IsNullOrEmpty(vacDeviceModuleName))
            {
                Logger.LogMessage("d5e39da6-871f-4d99-b6c1-921cd9ddce05");
                return;
            }

            // A false return from EnableDevice is logged with the name and the requested state,
            // but not reported to the caller.
            if (!EnableDevice(pDefAudioKey, vacDeviceModuleName, enable ? 1 : 0))
            {
                Logger.LogMessage(String.Format("{0} - {1}", vacDeviceModuleName, enable), "d2e8ade1-6d1f-4e5b-8f50-15f1f673b356");
            }
        }

        /// <summary>
        /// Looks the device up by a fixed name fragment. When found, its module name is also cached
        /// in the registry. When it is not in the enumeration, the cached name is returned so
        /// EnableVAC can still address the device. The result may be empty if it was never cached.
        /// </summary>
        private static String GetVacPlaybackDeviceModuleName()
        {
            DeviceInformation? vacDevice = GetPlaybackDeviceByName("IxlaNex");
            if (vacDevice != null)
            {
                pVacPlaybackDeviceModuleName = vacDevice.Value.ModuleName;
                return vacDevice.Value.ModuleName;
            }
            return pVacPlaybackDeviceModuleName;
        }

        /// <summary>
        /// Capture-side twin of GetVacPlaybackDeviceModuleName, caching into
        /// pVacCaptureDeviceModuleName.
        /// </summary>
        private static String GetVacCaptureDeviceModuleName()
        {
            DeviceInformation? vacDevice = GetCaptureDeviceByName("IxlaNex");
            if (vacDevice != null)
            {
                pVacCaptureDeviceModuleName = vacDevice.Value.ModuleName;
                return vacDevice.Value.ModuleName;
            }
            return pVacCaptureDeviceModuleName;
        }

        /// <summary>
        /// Windows 7 and later: snapshot every device's default roles for later replay. Older
        /// systems: make sure the XP Sound Mapper registry names the current preferred devices
        /// instead.
        /// </summary>
        private static void EnsureDefaultAudioWillNotChangeSTART()
        {
            if (Helper.RunningWindows7OrHigher())
            {
                LoadAudioDeviceInfos();
                return;
            }
            InitializePreferedDeviceXP();
        }

        /// <summary>
        /// Only replays the snapshot on Windows 7 and later. The XP path has nothing to undo,
        /// because its preparation only filled in missing registry values.
        /// </summary>
        private static void EnsureDefaultAudioWillNotChangeEND()
        {
            if (Helper.RunningWindows7OrHigher())
            {
                WriteAudioDeviceInfos();
            }
        }

        /// <summary>
        /// Writes the current preferred playback and recording names into the Sound Mapper key, but
        /// only where a value is missing. Existing values are left unchanged, and empty names are
        /// never written.
        /// </summary>
        private static void InitializePreferedDeviceXP()
        {
            try
            {
                if (Helper.RunningWindows7OrHigher())
                {
                    return;
                }
                RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Multimedia\\Sound Mapper", true);
                if (key == null)
                {
                    key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Multimedia\\Sound Mapper");
                }
                if (key.GetValue("Playback") == null)
                {
                    String defaultDevice = GetPreferedPlaybackDevice();
                    if (!String.IsNullOrEmpty(defaultDevice))
                    {
                        key.SetValue("Playback", defaultDevice);
                    }
                }

                if (key.GetValue("Record") == null)
                {
                    String defaultDevice = GetPreferedRecordingDevice();
                    if (!String.IsNullOrEmpty(defaultDevice))
                    {
                        key.SetValue("Record", defaultDevice);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException("d90b7531-44a5-4cbc-a744-b1c9321abf13", ex);
            }
        }

        /// <summary>
        /// Asks the wave mapper for the preferred output device index, then reads that device's
        /// capabilities to get its name. A non-zero result from the mapper message yields an empty
        /// string.
        /// </summary>
        private static String GetPreferedPlaybackDevice()
        {
            try
            {
                UInt32 hWaveOut = 0;
                UInt32 valueRef = 0;
                if (AudioDeviceHelper.waveOutMessage(WAVE_MAPPER, DRVM_MAPPER_PREFERRED_GET, out hWaveOut, out valueRef) != 0)
                {
                    return String.Empty;
                }

                WAVEOUTCAPS caps = new WAVEOUTCAPS();
                waveOutGetDevCaps(hWaveOut, ref caps, Marshal.SizeOf(typeof(WAVEOUTCAPS)));
                // Example: a buffer holding "Speakers", then a null, then leftover characters
                // becomes "Speakers" after the cut below.
                String name = new String(caps.szPname).Trim();
                if (name.Contains("\0")) //cut off the scrap
                {
                    name = name.Substring(0, name.IndexOf("\0"));
                }
                return name;
            }
            catch (Exception ex)
            {
                Logger.LogException("9a25bff8-ed08-454e-bfef-d7c659059a89", ex);
            }
            return String.Empty;
        }

        /// <summary>
        /// Same procedure as GetPreferedPlaybackDevice, using the waveIn message and capability
        /// functions.
        /// </summary>
        private static String GetPreferedRecordingDevice()
        {
            try
            {
                UInt32 hWaveOut = 0;
                UInt32 valueRef = 0;
                WAVEINCAPS caps = new WAVEINCAPS();
                if (AudioDeviceHelper.waveInMessage(WAVE_MAPPER, DRVM_MAPPER_PREFERRED_GET, out hWaveOut, out valueRef) != 0)
                {
                    return String.Empty;
                }
                waveInGetDevCaps(hWaveOut, ref caps, Marshal.SizeOf(typeof(WAVEINCAPS)));

                String name = new String(caps.szPname).Trim();
                if (name.Contains("\0")) //cut off the scrap
                {
                    name = name.Substring(0, name.IndexOf("\0"));
                }
                return name;
            }
            catch (Exception ex)
            {
                Logger.LogException("b0afe09a-f1ca-4177-9917-724123a02f4c", ex);
            }
            return String.Empty;
        }

        /// <summary>
        /// Records the device to restore later. An empty answer and a name containing the label 360
        /// text are both replaced by the label 361 text, so the saved device is never one matching
        /// that text.
        /// </summary>
        private static void SaveCurrentPlaybackDevice()
        {
            try
            {
                // get the default sound device BEFORE changing it, only ONE TIME
                String currentPlaybackDevice = GetPreferedPlaybackDevice();
                if (String.IsNullOrEmpty(currentPlaybackDevice))
                {
                    Logger.LogMessage("5d112306-3e76-4b56-9c07-f8435996ef77");
                    currentPlaybackDevice = AuthorizationHelper.GetLabel(361);
                }

                if (currentPlaybackDevice.Contains(AuthorizationHelper.GetLabel(360), false))
                {
                    // Logged as an exception for diagnostics only; nothing is thrown.
                    Logger.LogException("d2609eed-134d-45fb-9440-79979749bc43", new System.InvalidOperationException(currentPlaybackDevice));
                    currentPlaybackDevice = AuthorizationHelper.GetLabel(361);
                }

                pSavedPlaybackDevice = currentPlaybackDevice;
            }
            catch (Exception ex)
            {
                Logger.LogException("2121182a-38e8-4f83-b6e2-bc4c594303bb", ex);
            }
        }

        /// <summary>
        /// Resets every session whose identifier contains "MusicManager" to full volume. It then
        /// takes the last active other session in enumeration order. If that session's volume is
        /// below full, the endpoint volume is lowered halfway toward that session's effective
        /// loudness and the session is reset to full.
        /// </summary>
        private static void AlignVolumeLevels(MMDevice device)
        {
            try
            {
                AudioSessionControl originalSessionControl = null;
                for (int i = 0; i < device.AudioSessionManager.Sessions.Count; ++i)
                {
                    AudioSessionControl session = device.AudioSessionManager.Sessions[i];

                    if (session.SessionIdentifier.Contains("MusicManager", false))
                    {
                        // reset the MusicManager volume level to default
                        session.SimpleAudioVolume.MasterVolume = 1f;
                        continue;
                    }
                    if (device.AudioSessionManager.Sessions[i].State == AudioSessionState.AudioSessionStateActive)
                    {
                        originalSessionControl = session;
                    }
                }

                if (originalSessionControl == null)
                {
                    return;
                }

                if (originalSessionControl.SimpleAudioVolume.MasterVolume != 1)
                {
                    // Example: session 0.5 and endpoint 0.8 give programVolume 0.4 and volumeDif
                    // 0.4, so the endpoint drops by 0.2 to 0.6 and the session becomes 1. The
                    // other program goes from 0.4 to 0.6 effective.
                    Single programVolume = originalSessionControl.SimpleAudioVolume.MasterVolume * device.AudioEndpointVolume.MasterVolumeLevelScalar;
                    Single volumeDif = device.AudioEndpointVolume.MasterVolumeLevelScalar - programVolume;
                    Single volumeDif50 = volumeDif / 2f;

                    device.AudioEndpointVolume.MasterVolumeLevelScalar -= volumeDif50; //reduce system volume level in the middle between system volume level and program volume level

                    originalSessionControl.SimpleAudioVolume.MasterVolume = 1; //reset the audio session volume level to default
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("d67e9949-98f5-4911-aa3b-e6521cbefe00", ex);
            }
        }

        /// <summary>
        /// Changes only the first system-sounds session on the VAC device and reports its previous
        /// mute state through originalState. It returns true if such a session was found and false
        /// if none exists.
        /// </summary>
        private static Boolean MuteSystemSounds(MMDevice vacDevice, Boolean mute, out Boolean originalState)
        {
            originalState = false;
            try
            {
                for (int i = 0; i < vacDevice.AudioSessionManager.Sessions.Count; ++i)
                {
                    AudioSessionControl session = vacDevice.AudioSessionManager.Sessions[i];
                    if (session.IsSystemIsSystemSoundsSession)
                    {
                        originalState = session.SimpleAudioVolume.Mute;
                        session.SimpleAudioVolume.Mute = mute;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogException("299c91f4-876c-47e5-9a97-211c7adff787", ex);
            }
            return true;
        }

        /// <summary>
        /// Vista and later switch all roles at once using the endpoint module name (-1 equals
        /// DeviceRole.AllRoles). Older systems go through the winmm mapper using the description,
        /// because they have no module-name API.
        /// </summary>
        private static Boolean SetDefaultDevice(String moduleName, String deviceDescription)
        {
            if (Helper.RunningVistaOrHigher())
            {
                return SetDefaultDevice(pDefAudioKey, moduleName, -1);
            }
            return SetDefaultDeviceXP(deviceDescription);
        }

        /// <summary>
        /// Resolves the description to a waveOut index, then tells the wave mapper to prefer that
        /// index. It fails if no device name matches or the message returns non-zero.
        /// </summary>
        private static Boolean SetDefaultDeviceXP(String deviceDescription)
        {
            UInt32? devId = AudioDeviceHelper.GetDeviceId(deviceDescription);
            if (devId == null)
            {
                return false;
            }

            if (AudioDeviceHelper.waveOutMessage(AudioDeviceHelper.WAVE_MAPPER, AudioDeviceHelper.DRVM_MAPPER_PREFERRED_SET, new IntPtr(devId.Value), IntPtr.Zero) != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans waveOut devices 0 to count-1 and returns the first index whose null-trimmed name
        /// contains the description or is contained in it. Because the name can be cut at 32
        /// characters, the reverse test lets a truncated name still match a longer description.
        /// </summary>
        private static UInt32? GetDeviceId(String deviceDescription)
        {
            UInt32 ctDevs = AudioDeviceHelper.waveOutGetNumDevs();
            for (UInt32 i = 0; i < ctDevs; i++)
            {
                WAVEOUTCAPS devInfo = new WAVEOUTCAPS();
                waveOutGetDevCaps(i, ref devInfo, Marshal.SizeOf(typeof(WAVEOUTCAPS)));

                String test = new String(devInfo.szPname).Trim();
                if (test.Contains("\0")) //cut off the scrap
                {
                    test = test.Substring(0, test.IndexOf("\0"));
                }
                if ((test.Contains(deviceDescription, false)) || (deviceDescription.Contains(test)))
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first waveOut device name that does not contain the label 360 text. If every
        /// device matches that text, or there are none, it returns an empty string.
        /// </summary>
        private static String GetFirstNotVACDevice()
        {
            UInt32 ctDevs = AudioDeviceHelper.waveOutGetNumDevs();
            String vacDriverName = AuthorizationHelper.GetLabel(360);
            for (UInt32 i = 0; i < ctDevs; i++)
            {
                WAVEOUTCAPS devInfo = new WAVEOUTCAPS();
                waveOutGetDevCaps(i, ref devInfo, Marshal.SizeOf(typeof(WAVEOUTCAPS)));

                String name = new String(devInfo.szPname).Trim();
                if (name.Contains("\0")) //cut off the scrap
                {
                    name = name.Substring(0, name.IndexOf("\0"));
                }
                if (!name.Contains(vacDriverName, false))
                {
                    return name;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Bridges the two APIs: DirectSound finds the device by the label 360 text, and its
        /// ModuleName is the endpoint id that MMDeviceEnumerator.GetDevice accepts. Returns null if
        /// either step fails.
        /// </summary>
        private static MMDevice GetVACDevice()
        {
            try
            {
                DeviceInformation? vacDeviceInfo = GetPlaybackDeviceByName(AuthorizationHelper.GetLabel(360));
                if (vacDeviceInfo == null)
                {
                    return null;
                }

                MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
                return devEnum.GetDevice(vacDeviceInfo.Value.ModuleName);
            }
            catch (Exception ex)
            {
                Logger.LogException("b3e3f3fe-21d4-4cf9-9e50-09b8564935ed", ex);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds both snapshot lists from the current DirectSound playback and capture
        /// enumerations. Devices that yield no DeviceInfo are left out.
        /// </summary>
        private static void LoadAudioDeviceInfos()
        {
            try
            {
                RenderDevices.Clear();
                CaptureDevices.Clear();

                foreach (DeviceInformation item in new Microsoft.DirectX.DirectSound.DevicesCollection())
                {
                    DeviceInfo? di = LoadDeviceInfo(item, DeviceDataFlow.Render);
                    if (di != null)
                    {
                        RenderDevices.Add(di.Value);
                    }
                }

                foreach (DeviceInformation item in new Microsoft.DirectX.DirectSound.CaptureDevicesCollection())
                {
                    DeviceInfo? di = LoadDeviceInfo(item, DeviceDataFlow.Capture);
                    if (di != null)
                    {
                        CaptureDevices.Add(di.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("5942dd7c-1ff4-4596-899d-2f2ef31d7698", ex);
            }
        }

        /// <summary>
        /// Replays every saved role assignment, playback first and then capture. An error stops the
        /// remaining replays and is logged.
        /// </summary>
        private static void WriteAudioDeviceInfos()
        {
            try
            {
                foreach (DeviceInfo di in RenderDevices)
                {
                    WriteDeviceInfo(di);
                }

                foreach (DeviceInfo di in CaptureDevices)
                {
                    WriteDeviceInfo(di);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("357094b1-e83d-49fd-a3fb-75afc8d45584", ex);
            }
        }

        /// <summary>
        /// Entries with an empty driver GUID are skipped, as they do not name a concrete endpoint
        /// that DefSound can address. Each role is queried separately, so a device can be default
        /// for any combination of the three roles.
        /// </summary>
        private static DeviceInfo? LoadDeviceInfo(DeviceInformation di, DeviceDataFlow flow)
        {
            try
            {
                if (di.DriverGuid == Guid.Empty)
                {
                    return null;
                }

                return new DeviceInfo() { DeviceId = di.ModuleName, DefaultConsole = IsDefaultDevice(pDefAudioKey, di.ModuleName, (int)flow, (int)DeviceRole.Console), DefaultMultimedia = IsDefaultDevice(pDefAudioKey, di.ModuleName, (int)flow, (int)DeviceRole.Multimedia), DefaultCommunicatons = IsDefaultDevice(pDefAudioKey, di.ModuleName, (int)flow, (int)DeviceRole.Communications) };
            }
            catch (Exception ex)
            {
                Logger.LogException("899d0b37-5ec8-4c47-bb2d-a630432ab620", ex);
            }
            return null;
        }

        /// <summary>
        /// Re-applies only the roles that were true in the snapshot. Roles that were false are not
        /// cleared, and return values are ignored.
        /// </summary>
        private static void WriteDeviceInfo(DeviceInfo devInfo)
        {
            try
            {
                if (devInfo.DefaultConsole)
                {
                    SetDefaultDevice(pDefAudioKey, devInfo.DeviceId, (int)DeviceRole.Console);
                }
                if (devInfo.DefaultMultimedia)
                {
                    SetDefaultDevice(pDefAudioKey, devInfo.DeviceId, (int)DeviceRole.Multimedia);
                }
                if (devInfo.DefaultCommunicatons)
                {
                    SetDefaultDevice(pDefAudioKey, devInfo.DeviceId, (int)DeviceRole.Communications);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("8a0dad2e-f869-4539-bb43-850b3a6ceaf6", ex);
            }
        }

        /// <summary>
        /// True only when DirectSound lists exactly one playback entry. A failed enumeration
        /// returns false, so callers go on to try switching.
        /// </summary>
        private static Boolean SystemWithSingleDevice()
        {
            try
            {
                return (new Microsoft.DirectX.DirectSound.DevicesCollection().Count == 1);
            }
            catch (Exception ex)
            {
                Logger.LogException("a5154a8a-ac9f-47cf-805a-54911bedabce", ex);
            }
            return false;
        }
    }
}
