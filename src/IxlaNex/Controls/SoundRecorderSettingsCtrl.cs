/*
 * Backs a three-tab settings panel for a sound recorder: output folder and MP3 bitrate,
 * silence-based and size-based track splitting, and choice between an automatic capture device and
 * one picked by hand. The owner reads the choices through the internal properties, which convert
 * slider and text values into bytes, a TimeSpan, a level or a device. Initialize must run after
 * construction to fill the device list and pick a device; UpdateUI then forces easy mode if no
 * device was found. Mode, folder and hand-picked device name are persisted through
 * MusicManager.Settings when ExControlWrapper raises its load and save notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using MusicManager;
using MusicManager.Extensions.System;
using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.Extensions.SoundRecorder;
using MusicManager.BackgroundWorkers;
using SoundRecorder.Sound;
using SoundRecorder.Formats;

namespace IxlaNex.Controls
{
    public partial class SoundRecorderSettingsCtrl : ExUserControl
    {
        #region Events&Delegates

        /// <summary>
        /// Raised only from btnBrowse_Click, and only when the dialog is confirmed with a path that
        /// differs from the current text; loading settings does not raise it.
        /// </summary>
        internal event EventHandler RecordToFolderChanged;

        #endregion
        #region Members

        /// <summary>
        /// One dialog instance is kept for the control's lifetime and reset before each use.
        /// </summary>
        private ExFolderBrowserDialog FolderBrowser = new ExFolderBrowserDialog();

        #endregion
        #region Properties

        //Output
        internal ExTextBox pTxtOutputFolder
        {
            get { return this.txtOutputFolder; }
        }

        //Mode
        internal ExComboBox pCmbAudioDevice
        {
            get { return this.cmbAudioDevice; }
        }

        internal bool pChangeDefaulAudioDevice
        {
            // True in easy mode, where SelectAudioDevice picks the device by label instead of by
            // the saved name.
            get { return this.rdbEasyMode.Checked; }
        }

        //Splitting
        internal double pMinTrackSize
        {
            get
            {
                // Helper.GetBytes parses the box text; the value is returned even while the box is
                // disabled, so callers check pMinTrackSizeEnabled.
                return Helper.GetBytes(txtMinTrackSize.Text);
            }
        }

        internal double pMaxTrackSize
        {
            get
            {
                return Helper.GetBytes(txtMaxTrackSize.Text);
            }
        }

        internal bool pMinTrackSizeEnabled
        {
            get { return chbEnableMinTrackSize.Checked; }
            // Setting this raises chbEnableMinTrackSize_CheckedChanged, which enables or disables
            // the size box and its unit label to match.
            set { chbEnableMinTrackSize.Checked = value; }
        }

        internal bool pMaxTrackSizeEnabled
        {
            get { return chbEnableMaxTrackSize.Checked; }
        }

        internal bool pAutoSplit
        {
            get { return chbAutoSplit.Checked; }
        }

        internal TimeSpan pMaxSilenceTime
        {
            get
            {
                // The slider counts tenths of a second (designer range 1 to 99, so 0.1 to 9.9 s).
                // Value 25 gives 2 whole seconds here.
                int Seconds = rsSilenceSeconds.Value / 10;
                // For value 25 this is 2.5 - 2 = 0.5, which becomes 500 ms below, giving a
                // TimeSpan of 2.5 seconds.
                double FractionSec = ((double)rsSilenceSeconds.Value) / 10.0 - Seconds;
                FractionSec *= 1000;

                return new TimeSpan(0, 0, 0, Seconds, (int)FractionSec);
            }
        }

        internal Int16 pSilenceLevel
        {
            get
            {
                // The slider range set in the designer is 0 to 100, so the cast to Int16 keeps the
                // value.
                return (Int16)rsSilenceLevel.Value;
            }
        }

        internal Mp3BitRate pOutputBitRate
        {
            get
            {
                // With nothing selected the result falls back to 192 kbit/s.
                if (cmbBitrate.SelectedItem == null)
                    return Mp3BitRate.BitRate192;

                return (Mp3BitRate)cmbBitrate.SelectedItem;
            }
        }

        internal bool pVacSelected
        {
            get
            {
                try
                {
                    // Uses the same label and Contains extension as the easy-mode match in
                    // SelectAudioDevice; any exception is logged and reported as false.
                    return GetSelectedDeviceName().Contains(AuthorizationHelper.GetLabel(360), false);
                }
                catch (Exception exc)
                {
                    Logger.LogException("138ede3d-8026-4bce-b53b-9bc1835e667c", exc);
                }

                return false;
            }
        }

        internal SoundCaptureDevice? pSelectedDevice
        {
            get
            {
                // SoundCaptureDevice is used as a nullable value, so no selection is returned as
                // null rather than a default device.
                if (cmbAudioDevice.SelectedItem == null)
                    return null;

                return ((SoundCaptureDevice)cmbAudioDevice.SelectedItem);
            }
        }

        #endregion
        #region Initializaion

        public SoundRecorderSettingsCtrl()
        {
            try
            {
                InitializeComponent();
                // The order here is the order shown in the dropdown; the combo's items are the
                // enum values themselves, which pOutputBitRate casts back.
                cmbBitrate.Items.AddRange(new object[] { 
                    Mp3BitRate.BitRate96, 
                    Mp3BitRate.BitRate128, 
                    Mp3BitRate.BitRate192, 
                    Mp3BitRate.BitRate256});

                // From here on the load and save handlers run whenever ExControlWrapper raises
                // these notifications.
                ExControlWrapper.OnLoadSettings += new ExControlWrapper.OnLoadSettingsEventHandler(ExControlWrapper_OnLoadSettings);
                ExControlWrapper.OnSaveSettings += new ExControlWrapper.OnSaveSettingsEventHandler(ExControlWrapper_OnSaveSettings);
            }
            catch (Exception exc)
            {
                Logger.LogException("403e33d4-96aa-4810-8139-4560b1d3c512", exc);
            }
        }
        #endregion
        #region Event Handlers

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                // Resetting clears state left from the previous use before the current folder is
                // seeded as the starting path.
                this.FolderBrowser.Reset();

                this.FolderBrowser.SelectedPath = txtOutputFolder.Text;
                if (this.FolderBrowser.ShowDialog(this.ParentForm) == DialogResult.OK)
                {
                    //Refire event only if a different folder has been selected
                    Boolean NewFolderSelected = (txtOutputFolder.Text != this.FolderBrowser.SelectedPath);

                    txtOutputFolder.Text = this.FolderBrowser.SelectedPath;

                    if (NewFolderSelected && this.RecordToFolderChanged != null)
                        this.RecordToFolderChanged(this, e);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("726e6fdc-27b9-42c4-99ad-ea8d492f202f", exc);
            }
        }

        /// <summary>
        /// CheckedChanged fires on both the checking and unchecking radio button, so each mode
        /// handler acts only when its own button becomes checked.
        /// </summary>
        private void rdbAdvancedMode_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!rdbAdvancedMode.Checked)
                    return;

                SelectAudioDevice();
                UpdateUI();

                // With no device name saved yet, the list is opened so the user is prompted to
                // choose one right away.
                if (cmbAudioDevice.Visible && 
                    String.IsNullOrEmpty((String)MusicManager.MusicManager.Settings.GetValue(cmbAudioDevice.Name, String.Empty)))
                {
                    cmbAudioDevice.Focus();
                    cmbAudioDevice.DroppedDown = true;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("3856792d-3cc4-4a14-8140-513a1cd478be", exc);
            }
        }

        private void rdbEasyMode_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!rdbEasyMode.Checked)
                    return;

                SelectAudioDevice();
                UpdateUI();
            }
            catch (Exception exc)
            {
                Logger.LogException("5810e8cc-ffcc-40a4-b9f1-7932cc7f30b7", exc);
            }
        }

        private void cmbAudioDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateUI();
            }
            catch (Exception exc)
            {
                Logger.LogException("ffbbecbc-68bf-4d15-9f5f-ba61c87060e1", exc);
            }
        }

        private void btnOpenSoundControlPanel_Click(object sender, EventArgs e)
        {
            try
            {
                AudioDeviceHelper.OpenVolumeControlPanel();
            }
            catch (Exception exc)
            {
                Logger.LogException("33f18967-42e9-4b42-9f19-f7a0ebd9a959", exc);
            }
        }

        private void ExControlWrapper_OnSaveSettings()
        {
            try
            {
                // Saved under the control names, which ExControlWrapper_OnLoadSettings and
                // SelectAudioDevice use as the keys to read back.
                MusicManager.MusicManager.Settings.SetValue(rdbEasyMode.Name, rdbEasyMode.Checked);
                MusicManager.MusicManager.Settings.SetValue(txtOutputFolder.Name, txtOutputFolder.Text);

                // Easy mode stores an empty device name; in advanced mode SelectAudioDevice then
                // keeps whatever is currently selected instead of searching.
                if (rdbEasyMode.Checked)
                    MusicManager.MusicManager.Settings.SetValue(cmbAudioDevice.Name, String.Empty);
                else
                    MusicManager.MusicManager.Settings.SetValue(cmbAudioDevice.Name, GetSelectedDeviceName());
            }
            catch (Exception exc)
            {
                Logger.LogException("f88b9b7d-763f-4f5d-ae18-5263dd91e05a", exc);
            }
        }

        private void ExControlWrapper_OnLoadSettings()
        {
            try
            {
                // Setting Checked raises rdbEasyMode_CheckedChanged when it becomes true, which
                // reselects the device and refreshes the UI; a missing setting defaults to easy
                // mode.
                rdbEasyMode.Checked = Convert.ToBoolean(MusicManager.MusicManager.Settings.GetValue(rdbEasyMode.Name, true));
                // Set explicitly so the two radio buttons always end up in opposite states.
                rdbAdvancedMode.Checked = !rdbEasyMode.Checked;

                // The default folder is Paths.DefaultSoundRecorderPath inside the user's Music
                // folder, used only when no folder has been saved.
                String DefaultOutputFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                                                          Paths.DefaultSoundRecorderPath);

                txtOutputFolder.Text = (String)MusicManager.MusicManager.Settings.GetValue(txtOutputFolder.Name, DefaultOutputFolder);
                // The loaded or default folder is created if needed so recording can write to it.
                Helper.EnsureDirectoryExists(txtOutputFolder.Text);
            }
            catch (Exception exc)
            {
                Logger.LogException("5da43fb8-0808-4c83-a63f-edbd6856a7e2", exc);
            }
        }

        private void chbAutoSplit_CheckedChanged(object sender, EventArgs e)
        {
            // One chained assignment keeps the reset button, both sliders and the level label in
            // step with the auto-split checkbox.
            this.btnReset.Enabled = this.rsSilenceLevel.Enabled =
            rsSilenceSeconds.Enabled = this.lblSilenceTreshold.Enabled = chbAutoSplit.Checked;
        }

        private void chbEnableMinTrackSize_CheckedChanged(object sender, EventArgs e)
        {
            txtMinTrackSize.Enabled = chbEnableMinTrackSize.Checked;
            lblMB1.Enabled = chbEnableMinTrackSize.Checked;
        }

        private void chbEnableMaxTrackSize_CheckedChanged(object sender, EventArgs e)
        {
            txtMaxTrackSize.Enabled = chbEnableMaxTrackSize.Checked;
            lblMB.Enabled = chbEnableMaxTrackSize.Checked;
        }

        private void rsSilenceSeconds_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Decimal division shows tenths exactly, e.g. slider value 25 shows "2.5".
                decimal Val = (decimal)rsSilenceSeconds.Value / 10;
                txtSecondsOfSilence.Text = Val.ToString();
            }
            catch (Exception exc)
            {
                Logger.LogException("1912177d-ad1a-4692-af95-6ae7bc98dd11", exc);
            }
        }

        private void rsSilenceLevel_ValueChanged(object sender, EventArgs e)
        {
            txtSilenceLevel.Text = rsSilenceLevel.Value.ToString();
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            try
            {
                // The defaults in the designer are 1 and 10, that is 0.1 s of silence and level
                // 10.
                rsSilenceSeconds.Value = Convert.ToInt32(rsSilenceSeconds.pDefaultValue);
                rsSilenceLevel.Value = Convert.ToInt32(rsSilenceLevel.pDefaultValue);
            }
            catch (Exception exc)
            {
                Logger.LogException("3d5878d5-7a36-401f-8176-6e31c50b7d04", exc);
            }
        }

        #endregion
        #region Methods

        internal void Initialize()
        {
            try
            {
                // Order matters: the list must be filled before SelectAudioDevice can match an
                // item, and UpdateUI must see the final count to decide whether advanced mode
                // stays available.
                LoadAvailableAudioDevices();
                SelectAudioDevice();
                UpdateUI();
            }
            catch (Exception exc)
            {
                Logger.LogException("0de3a555-f59f-44c2-aaa9-868e3c9a123a", exc);
            }
        }

        internal void SetToolTips()
        {
            try
            {
                // Controls of one setting share the same tooltip text, so label, box and button
                // explain the same option.
                this.txtOutputFolder.SetToolTip(AuthorizationHelper.GetLabel(657));
                this.lblOutputFolder.SetToolTip(AuthorizationHelper.GetLabel(657));
                this.btnBrowse.SetToolTip(AuthorizationHelper.GetLabel(657));

                this.lblOutputBitrate.SetToolTip(AuthorizationHelper.GetLabel(658));
                this.cmbBitrate.SetToolTip(AuthorizationHelper.GetLabel(658));

                this.chbEnableMinTrackSize.SetToolTip(AuthorizationHelper.GetLabel(659));
                this.txtMinTrackSize.SetToolTip(AuthorizationHelper.GetLabel(659));
                this.lblMB1.SetToolTip(AuthorizationHelper.GetLabel(659));

                this.chbEnableMaxTrackSize.SetToolTip(AuthorizationHelper.GetLabel(661));
                this.txtMaxTrackSize.SetToolTip(AuthorizationHelper.GetLabel(661));
                this.lblMB.SetToolTip(AuthorizationHelper.GetLabel(661));

                this.rdbEasyMode.SetToolTip(AuthorizationHelper.GetLabel(662));

                this.rdbAdvancedMode.SetToolTip(AuthorizationHelper.GetLabel(663));
                this.cmbAudioDevice.SetToolTip(AuthorizationHelper.GetLabel(664));
                this.btnOpenSoundControlPanel.SetToolTip(AuthorizationHelper.GetLabel(174));

                this.btnReset.SetToolTip(AuthorizationHelper.GetLabel(673));
            }
            catch (Exception e)
            {
                Logger.LogException("a3cc9ee3-eb8e-4043-96f9-0a9e78f32b84", e);
            }
        }

        private void LoadAvailableAudioDevices()
        {
            try
            {
                try
                {
                    // The call with true comes before enumeration, and the finally block calls it
                    // with false even when enumeration throws.
                    AudioDeviceHelper.EnableVAC(true);

                    foreach (SoundCaptureDevice d in SoundCaptureDevice.AllAvailable)
                    {
                        // Devices with an empty driver GUID are left out of the list.
                        if (d.DriverGuid != Guid.Empty)
                            cmbAudioDevice.Items.Add(d);
                    }
                }
                catch (Exception exc)
                {
                   Logger.LogException("056759e6-3b4a-47cf-8440-393bbcbc5472", exc);
                }
            }
            finally
            {
                AudioDeviceHelper.EnableVAC(false);
            }
        }

        private void SelectAudioDevice()
        {
            try
            {
                // With an empty list there is nothing to select; UpdateUI handles that case by
                // forcing easy mode.
                if (cmbAudioDevice.Items.Count == 0)
                    return;

                String Criteria = String.Empty;

                if (rdbEasyMode.Checked)
                {
                    Criteria = AuthorizationHelper.GetLabel(360);
                }
                else
                {
                    Criteria = (String)MusicManager.MusicManager.Settings.GetValue(cmbAudioDevice.Name, String.Empty);
                }

                // An empty criterion (advanced mode with no saved name) keeps an existing
                // selection untouched.
                if (String.IsNullOrEmpty(Criteria) && cmbAudioDevice.SelectedItem != null)
                    return;

                SoundCaptureDevice? Device = null;

                foreach (SoundCaptureDevice d in cmbAudioDevice.Items)
                {
                    // The first device whose description contains the criterion wins; later
                    // matches are ignored.
                    if (d.Description.Contains(Criteria, false))
                    {
                        Device = d;
                        break;
                    }
                }

                if (Device != null)
                    cmbAudioDevice.SelectedItem = Device;

                // When nothing matched and nothing was selected before, the first device is chosen
                // so the combo never stays blank.
                if (cmbAudioDevice.SelectedIndex < 0)
                    cmbAudioDevice.SelectedIndex = 0;
            }
            catch (Exception exc)
            {
                Logger.LogException("9b6be897-d3b6-4af9-a04a-b09e6166c022", exc);
            }
        }

        private void UpdateUI()
        {
            try
            {
                // The device list can only be changed by hand in advanced mode.
                cmbAudioDevice.Enabled = !rdbEasyMode.Checked;
                lblAudioDevice.Enabled = !rdbEasyMode.Checked;

                if (cmbAudioDevice.Items.Count == 0)
                {
                    // Setting easy mode here raises rdbEasyMode_CheckedChanged, which runs
                    // SelectAudioDevice and this method again; SelectAudioDevice returns at once
                    // on the empty list.
                    if (rdbAdvancedMode.Checked)
                        rdbEasyMode.Checked = true;

                    // With no devices, advanced mode stays disabled until Initialize runs again
                    // and finds some.
                    rdbAdvancedMode.Enabled = false;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("d09f49f9-72e5-4ebb-9312-2f116f23c014", exc);
            }
        }

        private String GetSelectedDeviceName()
        {
            try
            {
                if (cmbAudioDevice.SelectedItem == null)
                    return String.Empty;

                // An empty string is returned both for no selection and for any exception, so
                // callers such as pVacSelected and the save handler get a string rather than null.
                return ((SoundCaptureDevice)cmbAudioDevice.SelectedItem).Description;
            }
            catch (Exception exc)
            {
                Logger.LogException("36d1fd47-773c-4c61-b438-567c59fb55a6", exc);
            }

            return String.Empty;
        }

        #endregion
    }
}
