using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MusicManager.BackgroundWorkers;
using MusicManager.Extensions.Sharepod;
using MusicManager.Forms;
using SharePodLib.Parsers.iTunesDB;
using Xunit;
using BurnLVI = MusicManager.Controls.BurnCtrl.BurnLVI;
using MM = global::MusicManager.MusicManager;

namespace MusicManager.Tests
{
    /// <summary>
    /// The iPod tab's jobs on the stand-in iPod (a folder holding iPod_Control, found through MM_IPOD). The tab only
    /// appears after SharepodChecker.exe (the SharePodLib licence check) exits with 7, which it can't here: the tests
    /// start the main window's iPod monitor as the main window does once that check has passed.
    /// </summary>
    public class IPodTests : IDisposable
    {
        private readonly string Root;

        public IPodTests()
        {
            TestProgram.LoadSysFiles();
            Root = TestProgram.NewFolder("ipod");
            Directory.CreateDirectory(Path.Combine(Root, "iPod_Control", "Music"));
            // The variable is process-wide, so Dispose clears it for the next test.
            Environment.SetEnvironmentVariable("MM_IPOD", Root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MM_IPOD", null);
            Environment.SetEnvironmentVariable("MM_CD_DRIVE", null);
            // IPodHelper's iPod and playlists are static, so they are reset or the next test would
            // start with this iPod.
            IPodHelper.iPod = null;
            IPodHelper.Playlists.Clear();
        }

        [Fact]
        public void TheMonitorReportsAnIPodArrivingLeavingAndEjected()
        {
            IPodMonitor monitor = new IPodMonitor();
            List<int> reports = new List<int>();
            // Without a synchronization context, ProgressChanged can come from a pool thread, so
            // the list is locked.
            monitor.ProgressChanged += (s, e) => { lock (reports) reports.Add(e.ProgressPercentage); };
            monitor.RunWorkerAsync();
            try
            {
                Assert.True(Pump.Until(() => monitor.pConnected, 10));
                Assert.True(monitor.pCompatible);
                Assert.Equal(IPodMonitor.IPodLoadStatus.Loaded, monitor.pLoadStatus);
                Assert.Equal(Root, IPodHelper.iPod.FileSystem.DriveLetter);

                // unplugged
                Directory.Move(Path.Combine(Root, "iPod_Control"), Path.Combine(Root, "away"));
                Assert.True(Pump.Until(() => !monitor.pConnected, 10));
                Assert.Null(IPodHelper.iPod);

                // plugged in again, then ejected: reported gone, and not loaded again while it stays plugged in
                Directory.Move(Path.Combine(Root, "away"), Path.Combine(Root, "iPod_Control"));
                Assert.True(Pump.Until(() => monitor.pConnected, 10));
                monitor.ScheduleEject();
                Assert.True(Pump.Until(() => !monitor.pConnected, 10));
                // After an eject the iPod is not picked up again, even though its folder is back.
                Assert.False(Pump.Until(() => monitor.pConnected, 3));
                // The eject releases the lock file that a load takes.
                Assert.False(File.Exists(Path.Combine(Root, "iPod_Control", "iTunes", "iTunesLock")));
                Assert.True(Pump.Until(() => { lock (reports) return reports.Count == 4; }, 5));
                // Each load reports 100 and each loss reports 0; the eject reports 0 just as
                // unplugging does.
                lock (reports) Assert.Equal(new[] { 100, 0, 100, 0 }, reports);
            }
            finally
            {
                monitor.StopMonitoring();
                Pump.Until(() => !monitor.IsBusy, 5);
            }
        }

        [Fact]
        public void AnIPodHeldByAnotherProgramIsReportedLocked()
        {
            // held by process 1, which runs as long as the system does
            Directory.CreateDirectory(Path.Combine(Root, "iPod_Control", "iTunes"));
            File.WriteAllText(Path.Combine(Root, "iPod_Control", "iTunes", "iTunesLock"), "1");
            IPodMonitor monitor = new IPodMonitor();
            monitor.RunWorkerAsync();
            try
            {
                Assert.True(Pump.Until(() => monitor.pConnected, 10));
                // A locked iPod counts as connected but not compatible, and nothing is loaded.
                Assert.False(monitor.pCompatible);
                Assert.Equal(IPodMonitor.IPodLoadStatus.Locked, monitor.pLoadStatus);
                Assert.Contains("in use by another program", monitor.pIPodLockedExceptionText);
                Assert.Null(IPodHelper.iPod);
            }
            finally
            {
                monitor.StopMonitoring();
                Pump.Until(() => !monitor.IsBusy, 5);
            }
        }

        [Fact]
        public void TracksAreCopiedToTheIPodAndBackToThePC()
        {
            string music = TestProgram.NewFolder("music");
            string alpha = TestMp3.Write(music, "Alpha", "Artist A", 3);
            string beta = TestMp3.Write(music, "Beta", "Artist B", 4);
            string text = Path.Combine(music, "notes.txt");
            File.WriteAllText(text, "not music");

            using (MainWindow window = new MainWindow(false))
            {
                iPodTrackCopier copier = new iPodTrackCopier(window.MM);
                Playlist roadTrip = IPodHelper.iPod.Playlists.Add("Road Trip");

                // Only audio is copied: the text file is counted as skipped and gets no file under
                // Music.
                copier.CopyTracksToIPod(new[] { alpha, beta, text }, roadTrip);
                Assert.True(Pump.Until(() => !copier.IsBusy, 20));
                Assert.Equal(2, copier.pSuccessfullyCopiedTracksCount);
                Assert.Equal(1, copier.pSkippedUnsupportedTracksCount);
                Assert.Equal(new[] { "Alpha", "Beta" }, roadTrip.Tracks.Select(t => t.Title).OrderBy(t => t));
                Assert.Equal(2, Directory.GetFiles(Path.Combine(Root, "iPod_Control", "Music"), "*.mp3", SearchOption.AllDirectories).Length);
                string database = File.ReadAllText(Path.Combine(Root, "iPod_Control", "iTunes", "iTunesDB.xml"));
                Assert.Contains("title=\"Beta\" artist=\"Artist B\"", database);
                Assert.Contains("name=\"Road Trip\"", database);

                // the same tracks again: already there
                copier.CopyTracksToIPod(new[] { alpha }, roadTrip);
                Assert.True(Pump.Until(() => !copier.IsBusy, 20));
                Assert.Equal(0, copier.pSuccessfullyCopiedTracksCount);
                Assert.Equal(1, copier.pSkippedDuplicateTracksCount);

                // and back to a folder of the PC, the iPod's tags written into the copies
                string pc = TestProgram.NewFolder("pc");
                Track betaOnIPod = IPodHelper.iPod.Tracks.First(t => t.Title == "Beta");
                // This changes only the loaded database; the copy made next must take its tags
                // from it.
                betaOnIPod.Artist = "Changed On The IPod";
                copier.CopyTracksFromIPod(roadTrip.Tracks.ToList(), new DirectoryInfo(pc));
                Assert.True(Pump.Until(() => !copier.IsBusy, 20));
                Assert.Equal(2, copier.pSuccessfullyCopiedTracksCount);
                // Copies on the PC are named by title.
                Assert.True(File.Exists(Path.Combine(pc, "Alpha.mp3")));
                using (TagLib.File copy = TagLib.File.Create(Path.Combine(pc, "Beta.mp3")))
                {
                    Assert.Equal("Changed On The IPod", copy.Tag.FirstPerformer);
                }
            }
        }

        [Fact]
        public void PlaylistAndTrackNamesFollowTheIPodTabsRules()
        {
            // The file is in place before the window opens, so the first load lists it under the
            // master playlist.
            TestMp3.Write(Path.Combine(Root, "iPod_Control", "Music"), "Alpha", "Artist A", 3);
            Environment.SetEnvironmentVariable("MM_CD_DRIVE", TestProgram.NewFolder("cd"));
            using (MainWindow window = new MainWindow(true))
            {
                ListView playlists = window.Get<ListView>("lvPlaylist");
                Assert.NotEqual(IntPtr.Zero, playlists.Handle); // a list's selection, as the tab reads it, needs its window
                window.MM.CreateIPodTLV("Road Trip");
                Playlist road = IPodHelper.iPod.GetPlaylistByName("Road Trip");
                string master = IPodHelper.iPod.GetMasterPlaylist().Name;
                ListViewItem roadItem = playlists.Items["Road Trip"];
                // The handler renames the selected playlist, so exactly one item is selected.
                foreach (ListViewItem item in playlists.Items) item.Selected = item == roadItem;

                // a playlist's new name: not empty, not taken
                Assert.Equal("Invalid Name|Please enter a name.", window.EndEditing("lvPlaylist_SubItemEndEditing", playlists, roadItem, 0, " "));
                Assert.Equal("Can't Complete the Requested Action|A playlist with this name already exists. Please choose a different name.",
                    window.EndEditing("lvPlaylist_SubItemEndEditing", playlists, roadItem, 0, master));
                Assert.Equal("Road Trip", road.Name);
                Assert.Null(window.EndEditing("lvPlaylist_SubItemEndEditing", playlists, roadItem, 0, "Summer Trip"));
                Assert.Equal("Summer Trip", road.Name);
                // Playlists are keyed by name, so a rename moves the key.
                Assert.True(IPodHelper.Playlists.ContainsKey("Summer Trip"));

                // a track's new name: its title, without the extension the list shows; refused while it is in the burn list
                ListView masterTracks = IPodHelper.Playlists[master].LV;
                // The track handler finds its playlist through this selection.
                foreach (ListViewItem item in playlists.Items) item.Selected = item.Name == master;
                ListViewItem alphaItem = masterTracks.Items[0];
                Track alpha = IPodHelper.iPod.Tracks.First();
                Assert.Null(window.EndEditing("LV_SubItemEndEditing", masterTracks, alphaItem, 0, "Alpha Renamed.mp3"));
                Assert.Equal("Alpha Renamed", alpha.Title);
                // Once the extension is stripped, ".mp3" leaves an empty title.
                Assert.Equal("Invalid Name|Please enter a name.", window.EndEditing("LV_SubItemEndEditing", masterTracks, masterTracks.Items[0], 0, ".mp3"));

                BurnLVI inBurnList = window.Call<BurnLVI>("ConstructIPodBurnLVI", masterTracks.Items[0]);
                Assert.True(window.MM.pBurnCtr.AddFiles(new List<BurnLVI> { inBurnList }, false));
                // A track in the burn list can't be renamed, so the title keeps the earlier
                // rename.
                Assert.NotNull(window.EndEditing("LV_SubItemEndEditing", masterTracks, masterTracks.Items[0], 0, "Alpha Again.mp3"));
                Assert.Equal("Alpha Renamed", alpha.Title);
            }
        }

        [Fact]
        public void TheDropWindowShowsOverTheIPodListWhileTheCursorIsOutsideTheMainWindow()
        {
            // The cursor is saved before the test moves it and restored in finally.
            Point cursor = Cursor.Position;
            using (MainWindow window = new MainWindow(true))
            {
                DropTargetWindowHandler drop = window.Get<DropTargetWindowHandler>("DropHandler");
                try
                {
                    window.Get<TabControl>("mainTab").SelectedTab = window.Get<TabPage>("tabIPod");
                    // With the window at (100, 100), the point (50, 50) moved to below is outside
                    // it.
                    window.MM.Location = new Point(100, 100);
                    window.MM.Show();
                    window.Call<object>("MusicManager_Deactivate", window.MM, EventArgs.Empty); // the user went to another program: the drop monitoring starts
                    Assert.True(drop.IsBusy);

                    // the cursor left the main window: the drop window stands over the iPod list
                    Cursor.Position = new Point(50, 50);
                    Assert.True(Pump.Until(() => drop.pDropTargetWindowVisible, 5));
                    Control dropWindow = (Control)typeof(DropTargetWindowHandler).GetField("Window", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(drop);
                    SplitContainer list = window.Get<SplitContainer>("scIPod");
                    // The drop window covers exactly the client area of scIPod, in screen
                    // coordinates.
                    Assert.Equal(list.RectangleToScreen(list.ClientRectangle), new Rectangle(dropWindow.PointToScreen(Point.Empty), dropWindow.Size));

                    // back over the main window: hidden, the tab's buttons under it can be clicked
                    Cursor.Position = new Point(window.MM.Left + window.MM.Width / 2, window.MM.Top + window.MM.Height / 2);
                    Assert.True(Pump.Until(() => !drop.pDropTargetWindowVisible, 5));
                }
                finally
                {
                    Cursor.Position = cursor;
                    window.MM.Hide();   // hidden, the main window's deactivation does not start the monitoring again
                    window.Call<object>("StopDragDropMonitoring");
                    Pump.Until(() => !drop.IsBusy, 5);
                }
            }
        }

        [Fact]
        public void ACDRippedToAPlaylistLeavesTheRipFolder()
        {
            string cd = TestProgram.NewFolder("cd");
            TestMp3.Write(cd, "Rip One", "Artist C", 3);
            TestMp3.Write(cd, "Rip Two", "Artist C", 3);
            string rip = Path.Combine(TestProgram.NewFolder("rip"), "Ripped");
            Directory.CreateDirectory(rip);
            Environment.SetEnvironmentVariable("MM_CD_DRIVE", cd);
            Environment.SetEnvironmentVariable("MM_RIP_FOLDER", rip);
            string tempRipCDPath = MM.TempRipCDPath;
            // The field is static, so it is restored in finally.
            MM.TempRipCDPath = TestProgram.NewFolder("temp-rip-cd");    // the program's temp folder for a CD's rip, as its start sets it
            System.Windows.Forms.Timer ripCD = new System.Windows.Forms.Timer { Interval = 100 };
            // PromptForFiles blocks in its own message loop, and this Forms timer ticks in that
            // loop to answer the source prompt with CD.
            ripCD.Tick += delegate
            {
                foreach (AddTracksSourcePromptForm prompt in Application.OpenForms.OfType<AddTracksSourcePromptForm>().Where(f => f.Visible).ToArray())
                {
                    ((Button)prompt.Controls.Find("btnCD", true).Single()).PerformClick();
                }
            };
            try
            {
                using (MainWindow window = new MainWindow(false))
                    {
                    // Add Tracks on a playlist > Rip CD > Add: ripped into the rip folder, copied to the iPod, the copies cleaned up
                    AddTracksForm form = new AddTracksForm(IPodHelper.iPod.GetMasterPlaylist().Name, window.MM);
                    ripCD.Start();
                    Assert.Equal(DialogResult.OK, form.PromptForFiles());
                    ripCD.Stop();
                    form.Show();
                    ((Button)form.Controls.Find("btnOK", true).Single()).PerformClick();
                    bool done = false;
                    // The wait runs inside AnswerMessageBox so that the message shown at the end
                    // is answered and returned; it is done when both tracks are on the iPod and
                    // the rip folder is gone or empty.
                    string shown = TestProgram.AnswerMessageBox(() => done = Pump.Until(() => IPodHelper.iPod.Tracks.Count() == 2
                        && (!Directory.Exists(rip) || !Directory.EnumerateFiles(rip).Any()), 60), "btnOK");
                    Assert.True(done);
                    Assert.Contains("2 tracks added", shown);
                    form.Close();

                    // Only the ripped files are removed; the folder itself stays.
                    Assert.True(Directory.Exists(rip), "the rip folder is still there");
                }
            }
            finally
            {
                ripCD.Dispose();
                MM.TempRipCDPath = tempRipCDPath;
                Environment.SetEnvironmentVariable("MM_RIP_FOLDER", null);
            }
        }

        /// <summary>
        /// The main window, not shown, with the stand-in iPod connected: its monitor started as the main window starts
        /// it once the licence check has passed; with loadTab the main window's own handler loads the iPod tab.
        /// </summary>
        private sealed class MainWindow : IDisposable
        {
            internal MM MM;
            private readonly ThreadContext Context = new ThreadContext();

            internal MainWindow(bool loadTab)
            {
                // the memory manager is shared by the main windows of a process; one that an earlier test's window left
                // running (its end posted to a thread that no longer handles messages) would stop this one's start
                if (MM.MemManager.IsBusy)
                {
                    MM.MemManager.CancelAsync();
                    MM.MemManager = new global::MusicManager.Classes.MemoryManager();
                }

                // the main window's start ends once its Loader is done; it lists the Music tab's folder, and says so
                // (OK) when that holds no music
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 };
                answer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.OfType<global::MusicManager.Forms.MessageBoxForm>().Where(f => f.Visible).ToArray())
                    {
                        ((Button)global::MusicManager.Classes.Helper.GetControls(box).Find(c => c.Name == "btnOK")).PerformClick();
                    }
                };
                answer.Start();
                try
                {
                    MM = new MM(new string[0]);
                    BackgroundWorker loader = Get<BackgroundWorker>("MMLoader");
                    // The start is over only when the Loader, the player control and the Music
                    // tab's file search are all done.
                    Assert.True(Pump.Until(() => !loader.IsBusy && MM.pPlayerCtr != null
                        && !Get<IxlaNex.Controls.MusicExplorerCtrl>("MusicExplorerCtr").pFileSearcher.IsBusy, 30));
                }
                finally
                {
                    answer.Stop();
                    answer.Dispose();
                }

                IPodMonitor monitor = MM.pIPodMonitor;
                if (loadTab)
                {
                    // The private handler is hooked by reflection; it is what fills the iPod tab
                    // from the monitor's reports, so without loadTab the tab stays empty.
                    MethodInfo handler = typeof(MM).GetMethod("iPodMonitor_ProgressChanged", BindingFlags.Instance | BindingFlags.NonPublic);
                    monitor.ProgressChanged += (ProgressChangedEventHandler)Delegate.CreateDelegate(typeof(ProgressChangedEventHandler), MM, handler);
                }
                monitor.RunWorkerAsync();
                Assert.True(Pump.Until(() => monitor.pCompatible, 10));
                if (loadTab)
                {
                    Assert.True(Pump.Until(() => Get<ListView>("lvPlaylist").Items.Count > 0, 10));
                }
            }

            internal T Get<T>(string field)
            {
                // A wrong field name makes GetField return null, and GetValue then throws a
                // NullReferenceException.
                return (T)typeof(MM).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MM);
            }

            internal T Call<T>(string method, params object[] args)
            {
                // Exceptions thrown by the method come back wrapped in a
                // TargetInvocationException.
                return (T)typeof(MM).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(MM, args);
            }

            /// <summary>Ends an in-place edit as the list does (SubItemEndEditing); returns "caption|text" of the message shown, or null.</summary>
            internal string EndEditing(string handler, ListView list, ListViewItem item, int subItem, string text)
            {
                SubItemEndEditingEventArgs e = new SubItemEndEditingEventArgs(item, subItem, text, false);
                string shown = TestProgram.AnswerMessageBox(() => Call<object>(handler, list, e), "btnOK");
                // A refused edit both shows a message and cancels, and an accepted one does
                // neither.
                Assert.Equal(shown != null, e.Cancel);
                return shown;
            }

            /// <summary>Stops what the main window started, as its closing does, and lets the workers end.</summary>
            public void Dispose()
            {
                // This must come first, so the timers and workers have stopped before the waits
                // below.
                Call<object>("PreCloseApplication");    // as the program's close: its timers (the account check's) and workers stopped
                MM.MemManager.CancelAsync();
                BackgroundWorker authorization = Get<BackgroundWorker>("AuthorizeHelper");
                Pump.Until(() => !MM.pIPodMonitor.IsBusy && !MM.MemManager.IsBusy && !authorization.IsBusy, 10);
                // The lock the load took is released so that the next test's monitor does not find
                // the iPod locked.
                if (IPodHelper.iPod != null) IPodHelper.iPod.ReleaseLock();
                MM.Dispose();
                MM.MemManager = new global::MusicManager.Classes.MemoryManager();    // stopped: its end, if still to come, is not run (the context is closed)
                Context.Dispose();
            }
        }
    }

    /// <summary>Waits for the program's background workers while the calling thread's window messages are handled.</summary>
    internal static class Pump
    {
        internal static bool Until(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                // DoEvents runs the Forms timers and the worker events posted to this thread;
                // without it they would never fire while waiting.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>MP3 files for the tests: frames of silence (128 kbps, 44.1 kHz, mono) and ID3 tags.</summary>
    internal static class TestMp3
    {
        internal static string Write(string folder, string title, string artist, int seconds)
        {
            string path = Path.Combine(folder, title + ".mp3");
            // A frame holds 1152 samples: 3 s gives 3 * 44100 / 1152 = 114.8, rounded up to 115
            // frames.
            int frames = (int)Math.Ceiling(seconds * 44100.0 / 1152);
            using (FileStream stream = File.Create(path))
            {
                int remainder = 0;
                for (int i = 0; i < frames; i++)
                {
                    // A frame's length is 144 * 128000 / 44100 = 417 bytes, remainder 42,300. The
                    // remainder adds up across frames, and each time it reaches 44100 a frame
                    // takes one more byte, so frames average about 417.96 bytes.
                    remainder += 144 * 128000 % 44100;
                    bool padded = remainder >= 44100;
                    if (padded) remainder -= 44100;
                    byte[] frame = new byte[padded ? 418 : 417];
                    frame[0] = 0xFF;
                    frame[1] = 0xFB;
                    // The third header byte differs only on the 418-byte frames, marking them as
                    // padded.
                    frame[2] = (byte)(padded ? 0x92 : 0x90);
                    frame[3] = 0xC4;
                    stream.Write(frame, 0, frame.Length);
                }
            }
            // The tags are written after the frames, through TagLib, into the finished file.
            using (TagLib.File file = TagLib.File.Create(path))
            {
                file.Tag.Title = title;
                file.Tag.Performers = new[] { artist };
                file.Tag.Album = "Album";
                file.Save();
            }
            return path;
        }
    }
}
