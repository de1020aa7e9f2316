/*
 * Temporarily replaces Windows Media Player's per-user preferences under HKCU with this program's
 * values, then puts the user's own values back. Each of the three groups (visualization, rip,
 * burn) works as a pair of calls. A Set call first captures the current registry values into a
 * nullable field, only if none is held yet, and then writes the defaults built in the constructor.
 * The matching Restore call writes the captured values back and clears the field. A Restore with
 * nothing captured, or after a capture that found no key, writes nothing, and every registry
 * failure is logged and swallowed rather than thrown.
 */
using System;
using Microsoft.Win32;

namespace MusicManager.Classes
{
    internal class WMPConfig
    {
        #region - Private Structure -

        /// <summary>
        /// Snapshot of the visualization preferences; a null member is skipped when the struct is
        /// saved.
        /// </summary>
        private struct VisualizationSettings
        {
            public string CurrentEffectType;

            public uint? CurrentEffectPreset;

            public uint? ShowEffects;
        }

        /// <summary>
        /// Rip preferences; a null member is skipped when saved, except CDRecordPath, whose null
        /// makes a restore delete the registry value.
        /// </summary>
        private struct RipSettings
        {
            public uint? MP3RecordRate;

            public uint? CDRecordMode;

            public string CDRecordFileDetail;

            public string CDRecordPath;

            public uint? AutoEjectCD;

            public uint? CDRecordDRM;

            public uint? AutoCopyCD;
        }

        /// <summary>
        /// Burn preferences; null members are skipped when saved. DataCDTranscodeMode alone is
        /// signed, so it can hold the default of -1.
        /// </summary>
        private struct BurnSettings
        {
            public uint? DataCDCreateFolders;

            public uint? CDBurnAutoEject;

            public uint? CDBurnNormalizeAudio;

            public int? DataCDTranscodeMode;

            public uint? CDBurnSpeed;
        }

        #endregion

        /// <summary>
        /// These two effect types, or an unset one, are the only ones the program overwrites; any
        /// other effect the user chose is kept (see ChangeDefaultVisualization).
        /// </summary>
        private const string DefaultVis1 = "Bars";

        private const string DefaultVis2 = "Alchemy";

        /// <summary>
        /// Opened under HKEY_CURRENT_USER, so every read and write here affects only the current
        /// user's player settings.
        /// </summary>
        private const string WMPRegPath = @"Software\Microsoft\MediaPlayer\Preferences";

        private const string CurrentEffectType = "Battery";

        private const string CurrentEffectTypeKey = "CurrentEffectType";

        private const uint CurrentEffectPreset = 0;

        private const string CurrentEffectPresetKey = "CurrentEffectPreset";

        private const uint ShowEffects = 1;

        private const string ShowEffectsKey = "ShowEffects";

        /// <summary>
        /// 192 * 1000 = 192000, written as a DWord.
        /// </summary>
        private const uint  MP3RecordRate/*Quality*/ =  192 * 1000;

        private const string MP3RecordRateKey = "MP3RecordRate";

        private const uint CDRecordMode/*Format*/ = 1;

        private const string CDRecordModeKey = "CDRecordMode";

        /// <summary>
        /// This null never reaches the registry through SetRipSettings, which writes the temporary
        /// rip path instead.
        /// </summary>
        private const string CDRecordPath/*AutoRipLocation*/ =  null;

        private const string CDRecordPathKey = "CDRecordPath";

        private const string CDRecordFileDetail/*Format*/ = @"Artist;Album;TrackNumber;*SongTitle;Genre;Bitrate";

        private const string CDRecordFileDetailKey = "CDRecordFileDetail";

        /// <summary>
        /// Written only by SetPrivacySettings; no member captures or restores the value it
        /// replaces.
        /// </summary>
        private const uint MetadataRetrieval = 1;
        private const string MetadataRetrievalKey = "MetadataRetrieval";

        private const uint AutoEjectCD/*AutoRip*/ = 0;

        private const string AutoEjectCDKey = "AutoEjectCD";

        private const uint AutoCopyCD = 0;

        private const string AutoCopyCDKey = "AutoCopyCD";

        private const uint CDRecordDRM = 0;

        private const string CDRecordDRMKey = "CDRecordDRM";

        private const uint DataCDCreateFolders = 0;

        private const string DataCDCreateFoldersKey = "DataCDCreateFolders";

        private const uint CDBurnAutoEject/*AutoEject*/ = 1;

        private const string CDBurnAutoEjectKey = "CDBurnAutoEject";

        private const uint CDBurnNormalizeAudio = 1;

        private const string CDBurnNormalizeAudioKey = "CDBurnNormalizeAudio";

        /// <summary>
        /// Written as a DWord, so -1 is stored as 0xFFFFFFFF.
        /// </summary>
        private const int DataCDTranscodeMode = -1;       

        private const string DataCDTranscodeModeKey = "DataCDTranscodeMode";

        private const uint CDBurnSpeed = 0;

        private const string CDBurnSpeedKey = "CDBurnSpeed";

        /// <summary>
        /// Values captured by the first Set call; null means nothing is held, so the matching
        /// Restore writes nothing. Each Restore sets them back to null.
        /// </summary>
        private VisualizationSettings? CurrentVisualizationSettings;

        private RipSettings? CurrentRipSettings;

        private BurnSettings? CurrentBurnSettings;

        /// <summary>
        /// Filled once in the constructor from the constants above and written by the Set methods;
        /// never changed afterwards.
        /// </summary>
        private readonly VisualizationSettings DefaultVisualizationSettings;

        private readonly RipSettings DefaultRipSettings;

        private readonly BurnSettings DefaultBurnSettings;

        internal WMPConfig()
        {
            try
            {
                DefaultVisualizationSettings = new VisualizationSettings();
                this.DefaultVisualizationSettings.CurrentEffectType = CurrentEffectType;
                this.DefaultVisualizationSettings.CurrentEffectPreset = CurrentEffectPreset;
                this.DefaultVisualizationSettings.ShowEffects = ShowEffects;

                DefaultRipSettings = new RipSettings();
                this.DefaultRipSettings.AutoEjectCD = AutoEjectCD;
                this.DefaultRipSettings.CDRecordFileDetail = CDRecordFileDetail;
                this.DefaultRipSettings.CDRecordMode = CDRecordMode;
                this.DefaultRipSettings.CDRecordPath = CDRecordPath;
                this.DefaultRipSettings.MP3RecordRate = MP3RecordRate;
                this.DefaultRipSettings.AutoCopyCD = AutoCopyCD;
                this.DefaultRipSettings.CDRecordDRM = CDRecordDRM;

                DefaultBurnSettings = new BurnSettings();
                this.DefaultBurnSettings.CDBurnAutoEject = CDBurnAutoEject;
                this.DefaultBurnSettings.DataCDCreateFolders = DataCDCreateFolders;
                this.DefaultBurnSettings.CDBurnNormalizeAudio = CDBurnNormalizeAudio;
                this.DefaultBurnSettings.CDBurnSpeed = CDBurnSpeed;
                this.DefaultBurnSettings.DataCDTranscodeMode = DataCDTranscodeMode;
            
            
            }
            catch (Exception ex)
            {
                Logger.LogException("53cc0bb3-2dbe-4159-bd3c-a6c8496fa6ea", ex);
            }
        }

        /// <summary>
        /// The folder Windows Media Player rips a CD's tracks into (its CDRecordPath setting; My Music when it has none).
        /// </summary>
        internal string pRipFolder
        {
            // Also falls back to My Music when the key is missing, the value is empty, or reading
            // throws.
            get
            {
                try
                {
                    RegistryKey regKey = Registry.CurrentUser.OpenSubKey(WMPRegPath, false);
                    // A value that is not a string makes the cast throw, which ends in the catch
                    // and the My Music fallback.
                    string path = regKey == null ? null : (string)regKey.GetValue(CDRecordPathKey, null);
                    if (!string.IsNullOrEmpty(path))
                        return path;
                }
                catch (Exception ex)
                {
                    Logger.LogException("8b30c73b-e4e9-4173-b0ea-f320d9e53ec7", ex);
                }
                return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            }
        }

        internal void SetVisualizationSettings()
        {
            try
            {
                // Must run before the save so the user's values are captured. It returns at once
                // if an earlier Set already captured them, so the originals are kept rather than
                // the defaults written since.
                LoadVisualizationSettings();

                SaveVisualizationSettings(DefaultVisualizationSettings);
            }
            catch (Exception ex)
            {
                Logger.LogException("912d23d2-8235-4845-8d6d-be4cd516eed1", ex);
            }
        }

        internal void SetRipSettings()
        {
            try
            {
                LoadRipSettings();

                // true makes the save write MusicManager.TempRipCDPath in place of the default's
                // null path, so tracks are ripped into that folder.
                SaveRipSettings(this.DefaultRipSettings, true);
            }
            catch (Exception ex)
            {
                Logger.LogException("ba0965a5-e5cd-4d42-9ec5-0f07f20a3d44", ex);
          }
        }

        internal void SetBurnSettings()
        {
            try
            {
                LoadBurnSettings();

                SaveBurnSettings(DefaultBurnSettings);
            }
            catch (Exception ex)
            {
                Logger.LogException("2280dddd-17fa-47f4-ad1b-2217714ff450", ex);
            }
        }

        internal void RestoreVisualizationSettings()
        {
            try
            {
                if (CurrentVisualizationSettings.HasValue)
                    SaveVisualizationSettings(CurrentVisualizationSettings.Value);

                // Cleared after the save, not before, because the save checks the captured effect
                // type through ChangeDefaultVisualization.
                CurrentVisualizationSettings = null;
            }
            catch (Exception ex)
            {
                Logger.LogException("c98b3063-70f2-40e0-b47c-45e5a83331c5", ex);
            }
        }

        internal void RestoreRipSettings()
        {
            try
            {
                if (CurrentRipSettings.HasValue)
                    SaveRipSettings(CurrentRipSettings.Value, false);

                // Clearing lets the next SetRipSettings capture fresh values.
                CurrentRipSettings = null;
            }
            catch (Exception ex)
            {
                Logger.LogException("9003e7de-eefe-40d4-b0c3-f7b941771259", ex);
            }
        }

        internal void RestoreBurnSettings()
        {
            try
            {
                if (CurrentBurnSettings.HasValue)
                    SaveBurnSettings(CurrentBurnSettings.Value);

                CurrentBurnSettings = null;
            }
            catch (Exception ex)
            {
                Logger.LogException("df26c112-c16c-43d2-8c33-2614945474cc", ex);
            }
        }

        internal void SetPrivacySettings()
        {
            try
            {
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(WMPRegPath, true);
                if (regKey == null)
                    return;

                // Unlike the other groups, the old value is overwritten without being captured
                // first.
                regKey.SetValue(MetadataRetrievalKey, MetadataRetrieval, RegistryValueKind.DWord);
            }
            catch(Exception ex)
            {
                Logger.LogException("4035cf0c-d044-44ef-a793-179a6bb3feee",ex);
            }
        }

        /// <summary>
        /// Allows the effect type and preset to be written when nothing was captured, when the
        /// captured type is null or empty, or when it is one of the two default effects. For
        /// example, a captured "Bars" allows the write, while any other named effect blocks it, in
        /// both Set and Restore.
        /// </summary>
        private bool ChangeDefaultVisualization()
        {
            if (!CurrentVisualizationSettings.HasValue)
                return true;
            return string.IsNullOrEmpty(CurrentVisualizationSettings.Value.CurrentEffectType)
                || CurrentVisualizationSettings.Value.CurrentEffectType == DefaultVis1
                || CurrentVisualizationSettings.Value.CurrentEffectType == DefaultVis2;
        }

        private void SaveVisualizationSettings(VisualizationSettings settings)
        {
            try
            {
                // Each save opens the key writable and returns without creating it if it does not
                // exist.
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(WMPRegPath, true);
                if (regKey == null)
                    return;

                // ShowEffects is written before the check, so it is changed and restored whatever
                // effect the user picked.
                if (settings.ShowEffects.HasValue)
                    regKey.SetValue(ShowEffectsKey, settings.ShowEffects.Value, RegistryValueKind.DWord);

                if (!ChangeDefaultVisualization())
                    return;
                // A null type is skipped, which leaves the registry value as it already is.
                if (settings.CurrentEffectType != null)
                    regKey.SetValue(CurrentEffectTypeKey, settings.CurrentEffectType, RegistryValueKind.String);
                if (settings.CurrentEffectPreset.HasValue)
                    regKey.SetValue(CurrentEffectPresetKey, settings.CurrentEffectPreset.Value, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Logger.LogException("7a3480ee-c099-436d-b27b-154f19e54c01", ex);
            }
        }

        private void SaveRipSettings(RipSettings settings, bool setTempPath)
        {
            try
            {
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(WMPRegPath, true);
                if (regKey == null)
                    return;

                if (settings.MP3RecordRate.HasValue)
                    regKey.SetValue(MP3RecordRateKey, settings.MP3RecordRate.Value, RegistryValueKind.DWord);
                if (settings.CDRecordMode.HasValue)
                    regKey.SetValue(CDRecordModeKey, settings.CDRecordMode.Value, RegistryValueKind.DWord);
                if (settings.CDRecordFileDetail != null)
                    regKey.SetValue(CDRecordFileDetailKey, settings.CDRecordFileDetail, RegistryValueKind.String);
                // During Set the temporary path replaces whatever settings.CDRecordPath holds.
                if (setTempPath)
                {
                    regKey.SetValue(CDRecordPathKey, MusicManager.TempRipCDPath, RegistryValueKind.String);
                }
                else
                {
                    // On restore a captured null means the value was absent, so it is deleted;
                    // passing false means no exception is thrown if it is already gone.
                    if (settings.CDRecordPath != null)
                        regKey.SetValue(CDRecordPathKey, settings.CDRecordPath, RegistryValueKind.String);
                    else
                        regKey.DeleteValue(CDRecordPathKey, false);
                }
                if (settings.AutoEjectCD.HasValue)
                    regKey.SetValue(AutoEjectCDKey, settings.AutoEjectCD.Value, RegistryValueKind.DWord);
                if (settings.CDRecordDRM.HasValue)
                    regKey.SetValue(CDRecordDRMKey, settings.CDRecordDRM.Value, RegistryValueKind.DWord);
                if (settings.AutoCopyCD.HasValue)
                    regKey.SetValue(AutoCopyCDKey, settings.AutoCopyCD.Value, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Logger.LogException("248fd156-fc6e-4cd5-8375-24db38cf1e07", ex);
            }
        }

        private void SaveBurnSettings(BurnSettings settings)
        {
            try
            {
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(WMPRegPath, true);
                if (regKey == null)
                    return;

                if (settings.CDBurnAutoEject.HasValue)
                    regKey.SetValue(CDBurnAutoEjectKey, settings.CDBurnAutoEject.Value, RegistryValueKind.DWord);
                if (settings.DataCDCreateFolders.HasValue)
                    regKey.SetValue(DataCDCreateFoldersKey, settings.DataCDCreateFolders.Value, RegistryValueKind.DWord);
                if (settings.CDBurnNormalizeAudio.HasValue)
                    regKey.SetValue(CDBurnNormalizeAudioKey, settings.CDBurnNormalizeAudio.Value, RegistryValueKind.DWord);
                // The signed mode is written as a DWord like the unsigned members.
                if (settings.DataCDTranscodeMode.HasValue)
                    regKey.SetValue(DataCDTranscodeModeKey, settings.DataCDTranscodeMode.Value, RegistryValueKind.DWord);
                if (settings.CDBurnSpeed.HasValue)
                    regKey.SetValue(CDBurnSpeedKey, settings.CDBurnSpeed.Value, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Logger.LogException("d7aa5541-8528-45a0-b90c-746bde78557a", ex);
            }
        }

        private void LoadVisualizationSettings()
        {
            try
            {
                // Returns early once a snapshot exists, so repeated Set calls before a Restore
                // keep the first, original values.
                if (CurrentVisualizationSettings.HasValue)
                    return;
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(WMPRegPath, false);
                // A missing key leaves the capture null, so the later Restore writes nothing back.
                if (regKey == null)
                    return;

                VisualizationSettings settings = new VisualizationSettings();

                settings.CurrentEffectType = (string)regKey.GetValue(CurrentEffectTypeKey, null);
                // Whatever RegistryHelper returns is stored; a null member is later skipped by the
                // save.
                settings.CurrentEffectPreset = RegistryHelper.GetUInt32Value(regKey, CurrentEffectPresetKey);
                settings.ShowEffects = RegistryHelper.GetUInt32Value(regKey, ShowEffectsKey);
                CurrentVisualizationSettings = settings;
            }
            catch (Exception ex)
            {
                Logger.LogException("dc1b388c-e6cb-45b8-a67d-62c30e98f2a0", ex);
            }
        }

        private void LoadRipSettings()
        {
            try
            {
                if (CurrentRipSettings.HasValue)
                    return;
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(WMPRegPath, false);
                if (regKey == null)
                    return;

                RipSettings settings = new RipSettings();

                settings.AutoEjectCD = RegistryHelper.GetUInt32Value(regKey, AutoEjectCDKey);
                settings.CDRecordFileDetail = (string)regKey.GetValue(CDRecordFileDetailKey, null);
                settings.CDRecordMode = RegistryHelper.GetUInt32Value(regKey, CDRecordModeKey);
                // Read as raw text; a null here makes the restore delete CDRecordPath.
                settings.CDRecordPath =  (string)regKey.GetValue(CDRecordPathKey, null);
                settings.MP3RecordRate = RegistryHelper.GetUInt32Value(regKey, MP3RecordRateKey);
                settings.CDRecordDRM = RegistryHelper.GetUInt32Value(regKey, CDRecordDRMKey);
                settings.AutoCopyCD = RegistryHelper.GetUInt32Value(regKey, AutoCopyCDKey);
                CurrentRipSettings = settings;
            }
            catch (Exception ex)
            {
                Logger.LogException("ef892ce6-7b58-4c9f-9d7a-a24afd53efc5", ex);
            }
        }

        private void LoadBurnSettings()
        {
            try
            {
                if (CurrentBurnSettings.HasValue)
                    return;
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(WMPRegPath, false);
                if (regKey == null)
                    return;

                BurnSettings settings = new BurnSettings();

                settings.CDBurnAutoEject = RegistryHelper.GetUInt32Value(regKey, CDBurnAutoEjectKey);
                settings.DataCDCreateFolders = RegistryHelper.GetUInt32Value(regKey, DataCDCreateFoldersKey);
                settings.CDBurnNormalizeAudio = RegistryHelper.GetUInt32Value(regKey, CDBurnNormalizeAudioKey);
                // Read through the signed helper to match the int? member.
                settings.DataCDTranscodeMode = RegistryHelper.GetInt32Value(regKey, DataCDTranscodeModeKey);
                settings.CDBurnSpeed = RegistryHelper.GetUInt32Value(regKey, CDBurnSpeedKey);
                // Assigned only after every read has succeeded; an exception leaves the capture
                // null.
                CurrentBurnSettings = settings;
               
            }
            catch (Exception ex)
            {
                Logger.LogException("24668b00-710b-4110-9b72-46b74fa617df", ex);
            }
        }        
    }
}
