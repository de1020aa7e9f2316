using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.Classes;
using MusicManager.Forms;
using Xunit;
using MM = global::MusicManager.MusicManager;

namespace MusicManager.Tests
{
    /// <summary>
    /// Settings and customization: what the settings form and the Customize form change is kept by the program's
    /// closing and read back by its next start; "reset all" brings the defaults back.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the sys files are loaded before every test.
        /// </summary>
        public SettingsTests()
        {
            TestProgram.LoadSysFiles();
        }

        [Fact]
        public void ChangedSettingsAndACustomizationAreKeptFromOneStartToTheNext()
        {
            // a folder with music: where the music folder is empty and the start has never set it (the flag of
            // Loader.PreSetDefaultMusicPath, which the other tests' settings may lack), the start looks for one itself
            string songs = TestProgram.NewFolder("My Songs");
            TestMp3.Write(songs, "Alpha", "Artist A", 1);
            // The shared settings are copied here, before anything changes, and are put back and
            // saved when the test ends.
            using (new KeptSettings())
            {
                bool smartReplace;
                using (StartedWindow window = new StartedWindow())
                {
                    SettingsCtrl settings = window.MM.pSettingsCtr;
                    // The check box is flipped from whatever it was, so the check after the
                    // restart can't pass on an unchanged value.
                    smartReplace = !settings.pStreamRipperCtrl.pChbSmartReplace.Checked;
                    settings.pStreamRipperCtrl.pChbSmartReplace.Checked = smartReplace;
                    // Index 2 differs from the 5 that ResetAll gives, so a start that falls back
                    // to the default fails below.
                    settings.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex = 2;
                    settings.pPlayerCtrl.pTxtMusicTabFolder.Text = songs;
                    settings.pStreamRipperSettingsExpanded = true;
                    Customize(RecordButton(window), Color.Red);

                    // closing: the main window's settings, then the settings and customization files
                    window.Call("SaveAllSettings");
                }
                MM.Settings.Save();
                MM.CustHelper.Save();

                // the next start reads the files
                Assert.True(MM.Settings.Load());
                Assert.True(MM.CustHelper.Load());
                using (StartedWindow window = new StartedWindow())
                {
                    SettingsCtrl settings = window.MM.pSettingsCtr;
                    Assert.Equal(smartReplace, settings.pStreamRipperCtrl.pChbSmartReplace.Checked);
                    Assert.Equal(2, settings.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex);
                    Assert.Equal(songs, settings.pPlayerCtrl.pTxtMusicTabFolder.Text);
                    Assert.True(settings.pStreamRipperSettingsExpanded);

                    ExButton record = RecordButton(window);
                    record.ApplyCustomization();    // as it shows
                    // Colours are compared by ARGB because Color equality also compares names, and
                    // Color.Red never equals a colour built from the same ARGB.
                    Assert.Equal(Color.Red.ToArgb(), record.BackColor.ToArgb());
                }
            }
        }

        [Fact]
        public void ResetAllBringsBackTheDefaultSettingsLooksAndMessagesButKeepsTheFolders()
        {
            string songs = TestProgram.NewFolder("My Songs");
            using (new KeptSettings())
            using (StartedWindow window = new StartedWindow())
            {
                SettingsCtrl settings = window.MM.pSettingsCtr;
                ExButton record = RecordButton(window);
                // This is the look from before customizing, which the reset has to give back.
                Color look = record.BackColor;
                // False is set against the true that the reset has to bring back.
                settings.pStreamRipperCtrl.pChbSmartReplace.Checked = false;
                settings.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex = 2;
                settings.pPlayerCtrl.pTxtMusicTabFolder.Text = songs;
                ((RadioButton)settings.pSoundRecorderCtrl.Controls.Find("rdbAdvancedMode", true).Single()).Checked = true;
                Customize(record, Color.Red);
                // The list is shared with other tests, and KeptSettings puts it back.
                MM.Settings.pDB.DoNotShowDialogs.Add("a message not to show again");
                window.Call("SaveAllSettings");

                window.Call("ResetAll", false);

                Assert.True(settings.pStreamRipperCtrl.pChbSmartReplace.Checked);
                Assert.Equal(5, settings.pStreamRipperCtrl.pCmbMinTrackSize.SelectedIndex);
                Assert.True(settings.pSoundRecorderCtrl.pChangeDefaulAudioDevice);    // easy mode
                Assert.Equal(look.ToArgb(), record.BackColor.ToArgb());
                Assert.Empty(MM.Settings.pDB.DoNotShowDialogs);
                // The music folder is kept by the reset.
                Assert.Equal(songs, settings.pPlayerCtrl.pTxtMusicTabFolder.Text);
            }
        }

        private static ExButton RecordButton(StartedWindow window)
        {
            // A renamed or duplicated record button fails the test here, through Single.
            return (ExButton)window.MM.pSoundRecorderCtr.Controls.Find("btnRecord", true).Single();
        }

        /// <summary>Changes the back colour of a control as the Customize form does when its OK is clicked.</summary>
        private static void Customize(Control control, Color backColor)
        {
            // The form is built for the control but never shown; only its custom data is used.
            using (CustomizeForm form = new CustomizeForm(control.FindForm(), control))
            {
                CustomizationHelper.CustomData data = form.pCustomData;
                MM.CustHelper.SetColor(ref data.BackColor, backColor);
                MM.CustHelper.ApplyCustomization(control, data, false);
            }
            // This check shows that the helper itself applied the colour, before anything is
            // saved.
            Assert.Equal(backColor.ToArgb(), control.BackColor.ToArgb());
        }

        /// <summary>Puts the settings, messages and customizations back as they were (other tests share them), in their files too.</summary>
        private sealed class KeptSettings : IDisposable
        {
            /// <summary>
            /// The collections are copied, but the objects in them are shared, not copied.
            /// </summary>
            private readonly Dictionary<string, object> Settings = new Dictionary<string, object>(MM.Settings.pSettings);
            private readonly List<string> Dialogs = new List<string>(MM.Settings.pDB.DoNotShowDialogs);
            private readonly Dictionary<string, CustomizedControl> Looks = new Dictionary<string, CustomizedControl>(MM.CustHelper.pCustomizationDB);

            public void Dispose()
            {
                // Each collection is cleared and refilled in place, so keys a test added are
                // removed and the same instance stays with its owner.
                MM.Settings.pSettings.Clear();
                foreach (KeyValuePair<string, object> setting in Settings) MM.Settings.pSettings[setting.Key] = setting.Value;
                MM.Settings.pDB.DoNotShowDialogs.Clear();
                MM.Settings.pDB.DoNotShowDialogs.AddRange(Dialogs);
                MM.CustHelper.pCustomizationDB.Clear();
                foreach (KeyValuePair<string, CustomizedControl> look in Looks) MM.CustHelper.pCustomizationDB[look.Key] = look.Value;
                // The files are written too, because the test saved its own values to them and a
                // later Load reads them.
                MM.Settings.Save();
                MM.CustHelper.Save();
            }
        }
    }
}
