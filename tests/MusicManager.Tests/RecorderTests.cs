using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using Xunit;

namespace MusicManager.Tests
{
    /// <summary>
    /// The Record tab: the sound recorder records the stand-in capture device, whose input is the WAV file
    /// named by MM_CAPTURE_WAV, into MP3 tracks cut at silences, through the main window's own Record tab.
    /// </summary>
    public class RecorderTests
    {
        public RecorderTests()
        {
            // System files are loaded before any RecordTab builds the main window.
            TestProgram.LoadSysFiles();
        }

        [Fact]
        public void TwoSoundsPartedBySilenceAreRecordedAsTwoTracksListedRenamedAndTagged()
        {
            string folder = TestProgram.NewFolder("Recorded Music");
            using (RecordTab tab = new RecordTab(folder))
            {
                // Pairs of seconds and amplitude: 0.3 s silence, 1 s tone, 0.5 s silence, 1 s
                // tone. A count of 2 makes Record wait for a third, empty file.
                List<string> tracks = tab.Record(Wav(0.3, 0, 1.0, 8000, 0.5, 0, 1.0, 8000), 2);

                // two tracks of a second each (the silences are left out, the empty track begun by the last one dropped)
                Assert.Equal(new[] { "Show.mp3", "Show(1).mp3" }, tracks.Select(Path.GetFileName));
                foreach (string track in tracks)
                {
                    using (TagLib.File file = TagLib.File.Create(track))
                    {
                        Assert.InRange(file.Properties.Duration.TotalSeconds, 0.95, 1.05);
                        Assert.Equal((uint)DateTime.Now.Year, file.Tag.Year);
                    }
                }
                // The list shows the newest first, so Show(1).mp3 is item 0 and Show.mp3
                // (tracks[0]) is item 1. Size holds the file's length in bytes.
                ExListView list = tab.Recorder.pRecentlyRecordedTracksMusicExplorerCtr.pLV;
                Assert.Equal("Show(1).mp3|" + new FileInfo(tracks[1]).Length + ",Show.mp3|" + new FileInfo(tracks[0]).Length,
                    string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems["Size"].Text)));

                // renamed and tagged in the list: the cell clicked, a new text typed
                tab.Edit(list.Items[1], 0, "First Song.mp3");
                tab.Edit(list.Items[1], list.Items[1].SubItems.IndexOfKey("Artist"), "The Singer");
                // Item 1 is tracks[0], so the file renamed is Show.mp3, kept in the same folder.
                string renamed = Path.Combine(Path.GetDirectoryName(tracks[0]), "First Song.mp3");
                Assert.False(File.Exists(tracks[0]));
                using (TagLib.File file = TagLib.File.Create(renamed))
                {
                    Assert.Equal("The Singer", file.Tag.FirstPerformer);
                }
                Assert.Equal("First Song.mp3", list.Items[1].Text);
            }
        }

        [Fact]
        public void OnlyASilenceAsLongAsTheSettingAndNoLouderThanItsLevelCutsATrack()
        {
            string folder = TestProgram.NewFolder("Recorded Music");
            using (RecordTab tab = new RecordTab(folder))
            {
                // split after 0.7 s of silence, silence up to the level of 30
                tab.Get<RangeSelectorCtrl>("rsSilenceSeconds").Value = 7;
                tab.Get<RangeSelectorCtrl>("rsSilenceLevel").Value = 30;

                // sound, 0.4 s of silence (too short), sound, 1 s at level 20 (silence), sound, 1 s at level 50 (sound), sound
                List<string> tracks = tab.Record(Wav(0.5, 8000, 0.4, 0, 0.5, 8000, 1.0, 20, 0.5, 8000, 1.0, 50, 0.5, 8000), 2);

                // The first track is 0.5 + 0.5 s of tone with the 0.4 s gap dropped but not
                // cutting, so 1.0 s. The second is 0.5 + 1.0 (level 50) + 0.5 = 2.0 s, and the
                // level-20 second cuts between them.
                using (TagLib.File first = TagLib.File.Create(tracks[0]), second = TagLib.File.Create(tracks[1]))
                {
                    Assert.InRange(first.Properties.Duration.TotalSeconds, 0.95, 1.05);    // the short silence left out, not cut
                    Assert.InRange(second.Properties.Duration.TotalSeconds, 1.95, 2.05);   // the louder part recorded
                }
            }
        }

        [Fact]
        public void TheSilenceSelectorsStepWithinTheirBounds()
        {
            SoundRecorderSettingsCtrl settings = new SoundRecorderSettingsCtrl();
            // The fields and handlers are private, so they are reached by reflection under the
            // names they have in SoundRecorderSettingsCtrl and RangeSelectorCtrl.
            RangeSelectorCtrl seconds = (RangeSelectorCtrl)typeof(SoundRecorderSettingsCtrl).GetField("rsSilenceSeconds", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settings);
            Action<string> click = name => typeof(RangeSelectorCtrl).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(seconds, new object[] { null, EventArgs.Empty });

            // from 0.1 s (the least) a step back stays; a step forward is a tenth more
            Assert.Equal(1, seconds.Value);
            click("btnStepBack_Click");
            // The value counts tenths of a second: 1 is 100 ms and 2 is 200 ms. A step back at 1
            // leaves it at 1.
            Assert.Equal(TimeSpan.FromMilliseconds(100), settings.pMaxSilenceTime);
            click("btnStepForward_Click");
            Assert.Equal(TimeSpan.FromMilliseconds(200), settings.pMaxSilenceTime);

            // a value past the end is the end; held down, the forward button stops there
            seconds.Value = 150;
            // 150 is past the end, so it is held at 99, which is 9900 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(9900), settings.pMaxSilenceTime);
            seconds.Value = 97;
            // Set as a held forward button leaves them, so that the ticks below step the value
            // toward the end of the range.
            typeof(RangeSelectorCtrl).GetField("AdjustmentStep", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(seconds, 1);
            typeof(RangeSelectorCtrl).GetField("WaitIntervalCount", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(seconds, 5);
            for (int i = 0; i < 5; i++)
            {
                click("UpdateTimer_Tick");
            }
            Assert.Equal(99, seconds.Value);
            // The text box shows the same value in seconds: 99 tenths is 9.9.
            Assert.Equal("9.9", settings.Controls.Find("txtSecondsOfSilence", true).Single().Text);
            // any window's closing saves this control's settings too: not left at the end of the range
            typeof(SoundRecorderSettingsCtrl).GetMethod("btnReset_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(settings, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// A WAV file (48 kHz, 16 bit, stereo) of parts given as pairs: seconds, amplitude of a 440 Hz tone (0: silence).
        /// </summary>
        internal static string Wav(params double[] parts)
        {
            // Two channels of 16 bits make 4 bytes a frame, so the byte rate written below is
            // 48000 × 4 = 192000.
            const int rate = 48000;
            string path = Path.Combine(TestProgram.NewFolder("wav"), "input.wav");
            List<short> samples = new List<short>();
            for (int p = 0; p < parts.Length; p += 2)
            {
                // count is in frames, and each frame adds the same sample twice, once for left and
                // once for right.
                int count = (int)Math.Round(parts[p] * rate);
                for (int i = 0; i < count; i++)
                {
                    // Amplitude 0 gives all-zero samples. 8000 peaks at about a quarter of the
                    // 16-bit range (32767).
                    short value = (short)Math.Round(parts[p + 1] * Math.Sin(2 * Math.PI * 440 * i / rate));
                    samples.Add(value);
                    samples.Add(value);
                }
            }
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size is the file length less 8: the 36 header bytes after it plus the
                // data at 2 bytes a sample. For 1 s that is 96000 samples, 192000 data bytes and a
                // RIFF size of 192036.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples.Count * 2); writer.Write("WAVE".ToCharArray());
                // A 16-byte format chunk: PCM (1), 2 channels; the next line holds the rate, the
                // byte rate 192000, the block align 4 and 16 bits a sample.
                writer.Write("fmt ".ToCharArray()); writer.Write(16); writer.Write((short)1); writer.Write((short)2);
                writer.Write(rate); writer.Write(rate * 4); writer.Write((short)4); writer.Write((short)16);
                writer.Write("data".ToCharArray()); writer.Write(samples.Count * 2);
                foreach (short sample in samples) writer.Write(sample);
            }
            return path;
        }

        /// <summary>
        /// The main window started (its loader's Initialize run) and its recorder set as a user sets it: advanced mode on
        /// the stand-in line-in, the folder, a source and a track name, tracks under 0.02 MB not kept.
        /// </summary>
        private sealed class RecordTab : IDisposable
        {
            private readonly StartedWindow Window;
            internal readonly SoundRecorderCtrl Recorder;
            private readonly SoundRecorderSettingsCtrl Settings;
            private readonly string Folder;
            private readonly bool TrialExpired;

            internal RecordTab(string folder)
            {
                // a user within the trial (the program stops recording once it has expired; another test may have expired it)
                AuthorizationHelper account = new AuthorizationHelper(null);
                // The trial state from before the test, put back by Dispose.
                TrialExpired = account.GetTrialExpired(false);
                account.SetTrialExpired(false);
                global::MusicManager.MusicManager.Settings.Save();    // the main window reads the settings file anew

                Window = new StartedWindow();
                Recorder = Window.MM.pSoundRecorderCtr;
                Settings = Window.MM.pSettingsCtr.pSoundRecorderCtrl;

                Get<RadioButton>("rdbAdvancedMode").Checked = true;
                Settings.pCmbAudioDevice.SelectedIndex = 0;
                Settings.pTxtOutputFolder.Text = folder;
                // 0.02 MB is 0.02 × 1024 = 20.48 KB, the size the message in Record names.
                Get<TextBox>("txtMinTrackSize").Text = "0.02";
                Get<CheckBox>("chbAutoSplit").Checked = true;
                ResetSplitting();    // the Split tab's Reset: 0.1 s of silence at level 10 (other tests' windows save theirs)
                Control options = Recorder.Controls.Find("soundRecorderOptionsCtr", true).Single();
                options.Controls.Find("cmbSource", true).Single().Text = "Radio";
                ((SoundRecorderOptionsCtrl)options).pTrackName = "Show";
                // Tracks are looked for in the subfolder named after the source chosen above.
                Folder = Path.Combine(folder, "Radio");
            }

            internal T Get<T>(string field)
            {
                return (T)typeof(SoundRecorderSettingsCtrl).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Settings);
            }

            private void ResetSplitting()
            {
                typeof(SoundRecorderSettingsCtrl).GetMethod("btnReset_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Settings, new object[] { null, EventArgs.Empty });
            }

            private void ClickRecord()
            {
                typeof(SoundRecorderCtrl).GetMethod("btnRecord_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Recorder, new object[] { null, EventArgs.Empty });
            }

            /// <summary>
            /// Records the WAV until the track begun by the silence after its end is there (after the count of tracks
            /// expected), then stops (the empty track not kept: the user says so), and returns the tracks of the folder in
            /// the order they were recorded.
            /// </summary>
            internal List<string> Record(string wav, int count)
            {
                // The capture device plays the WAV named here. It is cleared in finally so later
                // windows do not record it.
                Environment.SetEnvironmentVariable("MM_CAPTURE_WAV", wav);
                try
                {
                    // The same handler starts recording, and the second call below stops it.
                    ClickRecord();
                    Assert.True(Recorder.pRecordingInProgress);
                    // Waits for count full files plus the empty one begun by the last silence, and
                    // for the list to show all of them. On timeout the message lists the files
                    // with their sizes.
                    Assert.True(Pump.Until(() => Tracks().Count == count + 1 && new FileInfo(Tracks()[count]).Length == 0 &&
                        Recorder.pRecentlyRecordedTracksMusicExplorerCtr.pLV.Items.Count == count + 1, 30),
                        string.Join(", ", Tracks().Select(t => Path.GetFileName(t) + " " + new FileInfo(t).Length)));
                    // Stopping leaves the empty track under the minimum. The box is answered Yes,
                    // which keeps not saving such tracks, so the empty file is gone.
                    Assert.Equal("Track Not Saved|The recorded track is smaller than 20.48 KB and was not saved." + Environment.NewLine +
                        "Keep not saving the recorded tracks smaller than this size?", TestProgram.AnswerMessageBox(ClickRecord, "btnYes"));
                    Assert.False(Recorder.pRecordingInProgress);
                    Assert.Equal(count, Tracks().Count);
                    return Tracks();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("MM_CAPTURE_WAV", null);
                }
            }

            /// <summary>
            /// Ordered by path length, then ordinally: Show.mp3 (8 characters) comes before
            /// Show(1).mp3 (11). This keeps the recording order up to Show(9).mp3, and
            /// Show(10).mp3, being longer, follows it.
            /// </summary>
            private List<string> Tracks()
            {
                // Show.mp3, Show(1).mp3, Show(2).mp3...
                return Directory.Exists(Folder) ? Directory.GetFiles(Folder).OrderBy(f => f.Length).ThenBy(f => f, StringComparer.Ordinal).ToList() : new List<string>();
            }

            /// <summary>Clicks a cell of the list, types the text and leaves the cell.</summary>
            internal void Edit(ListViewItem item, int column, string text)
            {
                ExListView list = Recorder.pRecentlyRecordedTracksMusicExplorerCtr.pLV;
                // Opens the editor on the cell, as a click does.
                typeof(ExEditableListView).GetMethod("OnSubItemClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { new SubItemEventArgs(item, column) });
                Assert.Same(item, list.pEditItem);
                ((Control)typeof(MusicExplorerCtrl).GetField("txtEdit", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Recorder.pRecentlyRecordedTracksMusicExplorerCtr)).Text = text;
                // true accepts the typed text. The rename and the tag writing run in the
                // background, and are awaited for up to 10 s.
                list.EndEditing(true);
                Assert.True(Pump.Until(() => !Recorder.pRecentlyRecordedTracksMusicExplorerCtr.TagWritingInProgress(false), 10));
            }

            public void Dispose()
            {
                // The reset values and the earlier trial state are saved again, because every
                // later window reads them from the file.
                ResetSplitting();
                Window.Dispose();
                new AuthorizationHelper(null).SetTrialExpired(TrialExpired);
                global::MusicManager.MusicManager.Settings.Save();
            }
        }

        /// <summary>
        /// Advanced mode on the second capture device, saved by the last run, comes back at the next start (the
        /// settings were loaded before the device list was filled: Easy mode checked, Advanced greyed out).
        /// </summary>
        [Fact]
        public void TheSavedAdvancedModeAndDeviceComeBackAtTheStart()
        {
            global::MusicManager.Classes.SettingsDatabase settings = global::MusicManager.MusicManager.Settings;
            // The values from before the test, written back in finally.
            object easyMode = settings.GetValue("rdbEasyMode", true), device = settings.GetValue("cmbAudioDevice", string.Empty);
            string devices = Environment.GetEnvironmentVariable("MM_CAPTURE_DEVICES");
            // Two devices, so the saved one is the second and cannot come from the default index
            // 0.
            Environment.SetEnvironmentVariable("MM_CAPTURE_DEVICES", "Line 1 (Virtual Audio Cable);Microphone (Stand-in)");
            try
            {
                settings.SetValue("rdbEasyMode", false);
                settings.SetValue("cmbAudioDevice", "Microphone (Stand-in)");
                settings.Save();    // as the last run's close saved them; the start reads the file
                using (StartedWindow window = new StartedWindow())
                {
                    SoundRecorderSettingsCtrl recorder = window.MM.pSettingsCtr.pSoundRecorderCtrl;
                    RadioButton advanced = (RadioButton)recorder.Controls.Find("rdbAdvancedMode", true).Single();
                    // Enabled as well: with the settings loaded before the list was filled, the
                    // option was checked but greyed out.
                    Assert.True(advanced.Checked && advanced.Enabled);
                    Assert.Equal("Microphone (Stand-in)", recorder.pSelectedDevice.Value.Description);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MM_CAPTURE_DEVICES", devices);
                settings.SetValue("rdbEasyMode", easyMode);
                settings.SetValue("cmbAudioDevice", device);
                settings.Save();
            }
        }
    }

    /// <summary>
    /// The main window, not shown, started as the program starts it: its loader runs, then its Initialize sets up the
    /// tabs and loads the settings (the Music tab's folder of the tests' data has no tracks: the user is told, says OK).
    /// </summary>
    internal sealed class StartedWindow : IDisposable
    {
        private readonly MusicWindow Window;
        /// <summary>
        /// A WinForms timer ticks on this thread's message loop, so it answers the box only while
        /// messages are pumped, as during the waits below.
        /// </summary>
        private readonly System.Windows.Forms.Timer NoTracksAnswer = new System.Windows.Forms.Timer { Interval = 100 };

        internal StartedWindow()
        {
            NoTracksAnswer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Only a visible "No Tracks Found" box is answered; any other message box
                    // stays for the test to answer.
                    if (form is global::MusicManager.Forms.MessageBoxForm && form.Visible && form.Text == "No Tracks Found")
                    {
                        ((Button)form.Controls.Find("btnOK", true).Single()).PerformClick();
                    }
                }
            };
            NoTracksAnswer.Start();

            // one main window a process: the one before it has stopped its memory manager (its closing cancels it)
            global::MusicManager.Classes.MemoryManager memory = global::MusicManager.MusicManager.MemManager;
            memory.CancelAsync();
            Assert.True(Pump.Until(() => !memory.IsBusy, 10));

            Window = new MusicWindow(null);
            IntPtr handle = MM.Handle;    // the capture and the searches come back to the window's thread
            // FormLoaded is private; the window counts as started once it turns true, within 30 s.
            Assert.True(Pump.Until(() => (bool)typeof(global::MusicManager.MusicManager).GetField("FormLoaded", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MM), 30));
        }

        internal global::MusicManager.MusicManager MM
        {
            get { return Window.MM; }
        }

        internal void Call(string method, params object[] args)
        {
            Window.Call(method, args);
        }

        public void Dispose()
        {
            Window.Dispose();
            NoTracksAnswer.Stop();
            NoTracksAnswer.Dispose();
        }
    }
}
