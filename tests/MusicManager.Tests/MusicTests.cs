using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using Microsoft.Win32;
using Xunit;
using MM = global::MusicManager.MusicManager;

namespace MusicManager.Tests
{
    /// <summary>
    /// The Music tab: the music explorer lists a folder of MP3 files through the main window's own calls,
    /// under the tests' data folder, whose path is mixed case ("Music Manager") as the default music folder is.
    /// </summary>
    public class MusicTests
    {
        /// <summary>
        /// Each test gets a new instance, so the program's files are loaded again before every
        /// test's window or explorer is made.
        /// </summary>
        public MusicTests()
        {
            TestProgram.LoadSysFiles();
        }

        /// <summary>A folder with Alpha and Beta, and Sub Folder with another Alpha and Gamma (and a text file).</summary>
        private static string MusicFolder()
        {
            string music = TestProgram.NewFolder("Music Folder");
            string sub = Path.Combine(music, "Sub Folder");
            Directory.CreateDirectory(sub);
            TestMp3.Write(music, "Alpha", "Artist A", 3);
            TestMp3.Write(music, "Beta", "Artist B", 4);
            // Same name and artist as the top folder's Alpha: this pair is the one set of
            // duplicates the tests expect.
            TestMp3.Write(sub, "Alpha", "Artist A", 3);
            TestMp3.Write(sub, "Gamma", "Artist C", 2);
            // Not an MP3: never listed and not counted in the size, so the window shows 4 tracks.
            File.WriteAllText(Path.Combine(music, "notes.txt"), "not music");
            return music;
        }

        [Fact]
        public void AFolderIsListedWithTagsCountAndSizeThenSearchedAndItsDuplicatesFound()
        {
            string music = MusicFolder();
            using (MusicWindow window = new MusicWindow(music))
            {
                ExListView list = window.Explorer.pLV;
                // Ordered by name across folders: Sub Folder's Alpha sits next to the top folder's
                // Alpha.
                Assert.Equal("Alpha.mp3|Artist A,Alpha.mp3|Artist A,Beta.mp3|Artist B,Gamma.mp3|Artist C", window.Listed());
                // The size shown is the sum of the MP3s of every folder alone; notes.txt is not
                // counted.
                long size = Directory.GetFiles(music, "*.mp3", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
                Assert.Equal("Tracks: 4  Size: " + Helper.GetFileSizeString(size), window.Get<Label>("lblMusicInfo").Text);

                // Find: the search bar of the list; "gam" in the name
                window.Call("btnFindLocalTracks_Click", null, EventArgs.Empty);
                // The first click opens the search bar beside the list, in the list's parent.
                // Single: it is opened only once.
                ListViewSearchCtrl search = list.Parent.Controls.OfType<ListViewSearchCtrl>().Single();
                ((ResizableEqualTextFieldsCtrl)search.Controls["fields"]).GetField(0).Text = "gam";
                Assert.Equal("Gamma.mp3|Artist C", window.Listed());
                // The second click closes the bar, and all four tracks come back.
                window.Call("btnFindLocalTracks_Click", null, EventArgs.Empty);
                Assert.Equal(4, list.Items.Count);

                // Find Duplicates, from the menu of the list's empty part (nothing selected)
                window.ClickMenu(AuthorizationHelper.GetLabel(57));
                Assert.Equal("Alpha.mp3|Artist A,Alpha.mp3|Artist A", window.Listed());
                window.Call("btnFindLocalTracks_Click", null, EventArgs.Empty);     // Show All Tracks
                Assert.Equal(4, list.Items.Count);

                // Find Duplicates, from the list's menu
                list.Items[0].Selected = true;
                // With an item selected, the menu is the item's own, not the empty part's; the
                // result is the same pair.
                window.ClickMenu(AuthorizationHelper.GetLabel(57));     // Find Duplicates
                Assert.Equal("Alpha.mp3|Artist A,Alpha.mp3|Artist A", window.Listed());
                // While the list is filtered, the find button reads Show All Tracks.
                Assert.Equal("Show All Tracks", window.Get<Button>("btnFindLocalTracks").Text);
            }
        }

        [Fact]
        public void PropertiesRenameAndDeleteChangeTheFilesAndTheSplitTabGetsTheTrack()
        {
            string music = MusicFolder();
            using (MusicWindow window = new MusicWindow(music))
            {
                ExListView list = window.Explorer.pLV;

                // Properties: a new name and artist
                window.Select("Beta.mp3");
                // The properties form is modal, so its answer comes from a timer running inside
                // show's own message loop (AnswerPropertiesForm).
                Assert.Null(TestProgram.AnswerMessageBox(() => window.AnswerPropertiesForm(() => window.ClickMenu(AuthorizationHelper.GetLabel(172)), "Beta Retitled", "Edited Artist"), "btnOK"));
                // The tags and the new name are written in the background; the file is checked
                // only once that is over (up to 10 s).
                Assert.True(Pump.Until(() => !window.Explorer.TagWritingInProgress(false), 10));
                string retitled = Path.Combine(music, "Beta Retitled.mp3");
                Assert.False(File.Exists(Path.Combine(music, "Beta.mp3")));
                // Disposed at once, so TagLib doesn't keep the file open for the rename and delete
                // below.
                using (TagLib.File file = TagLib.File.Create(retitled))
                {
                    Assert.Equal("Edited Artist", file.Tag.FirstPerformer);
                }
                Assert.Contains("Beta Retitled.mp3|Edited Artist", window.Listed());

                // renamed in place: the name clicked, a new name typed over the old one (without the extension, which the file keeps)
                ListViewItem gamma = window.Select("Gamma.mp3");
                // A click on column 0, the name, is what starts the edit in place. The handler is
                // non-public, hence reflection.
                typeof(ExEditableListView).GetMethod("OnSubItemClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { new SubItemEventArgs(gamma, 0) });
                // pEditItem set: the click started an edit of that very item.
                Assert.Same(gamma, list.pEditItem);
                ((Control)typeof(MusicExplorerCtrl).GetField("txtEdit", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window.Explorer)).Text = "Gamma Renamed";
                // Ending the edit renames the file in its own folder, Sub Folder, and keeps the
                // .mp3 extension.
                Assert.Null(TestProgram.AnswerMessageBox(() => list.EndEditing(true), "btnOK"));
                Assert.True(File.Exists(Path.Combine(music, "Sub Folder", "Gamma Renamed.mp3")));
                Assert.False(File.Exists(Path.Combine(music, "Sub Folder", "Gamma.mp3")));

                // the Split tab takes a track of the list: by its own path
                window.Select("Beta Retitled.mp3");
                // The Split tab's list is private, so it is read by reflection; each item's Name
                // is the track's full path.
                window.ClickMenu(AuthorizationHelper.GetLabel(151));     // Split
                ListView split = (ListView)typeof(global::MusicManager.Controls.SplitTracksCtrl).GetField("lvTracks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window.MM.pSplitTracksCtrl);
                Assert.Equal(retitled, split.Items.Cast<ListViewItem>().Single().Name);

                // deleted, after the user says yes
                window.Select("Beta Retitled.mp3");
                // What comes back is the box's caption and text joined by "|".
                Assert.Equal("Please Confirm|Delete \"Beta Retitled.mp3\" from your computer?",
                    TestProgram.AnswerMessageBox(() => window.Explorer.DeleteSelectedTracks(false), "btnYes"));
                Assert.False(File.Exists(retitled));
                // The order is still by name, and the count label follows the delete.
                Assert.Equal("Alpha.mp3|Artist A,Alpha.mp3|Artist A,Gamma Renamed.mp3|Artist C", window.Listed());
                Assert.StartsWith("Tracks: 3 ", window.Get<Label>("lblMusicInfo").Text);
            }
        }

        [Fact]
        public void TheListFollowsFilesAddedRenamedAndDeletedOnDisk()
        {
            string music = MusicFolder();
            // The source is outside the watched folder, so only the copy shows up as a new file.
            string outside = TestMp3.Write(TestProgram.NewFolder("outside"), "Outside", "Artist O", 2);
            using (MusicWindow window = new MusicWindow(music))
            {
                // the watcher's events, the monitor's check (every 5 s) and its report each wait for a pool's thread (see MusicWindow)
                File.Copy(outside, Path.Combine(music, "Sub Folder", "Copied.mp3"));
                // The 60 s allow for the monitor's 5 s check plus the wait for pool threads.
                Assert.True(Pump.Until(() => window.Listed().Contains("Copied.mp3|Artist O"), 60), window.Listed());

                // Mono's watcher reports a rename as deleted + created: the list shows the new name only, either way
                File.Move(Path.Combine(music, "Beta.mp3"), Path.Combine(music, "Beta Moved.mp3"));
                Assert.True(Pump.Until(() => window.Listed() == "Alpha.mp3|Artist A,Alpha.mp3|Artist A,Beta Moved.mp3|Artist B,Copied.mp3|Artist O,Gamma.mp3|Artist C", 60), window.Listed());

                // Five tracks before this delete (Alpha twice, Beta Moved, Copied, Gamma); four
                // after.
                File.Delete(Path.Combine(music, "Sub Folder", "Gamma.mp3"));
                Assert.True(Pump.Until(() => !window.Listed().Contains("Gamma.mp3"), 60), window.Listed());
                Assert.StartsWith("Tracks: 4 ", window.Get<Label>("lblMusicInfo").Text);

                // an album of more tracks than the monitor follows one by one, moved in at once: the whole list is read again
                string album = TestProgram.NewFolder("Album");
                // <= makes MaxChangedFilesTreshold + 1 files, one more than the monitor follows
                // one by one.
                for (int i = 0; i <= FileSystemMonitor.MaxChangedFilesTreshold; i++) TestMp3.Write(album, "Track " + i, "Artist M", 1);
                // Written outside and moved in, so the watcher sees the files all together, not
                // one by one as each is written.
                Directory.Move(album, Path.Combine(music, "Album"));
                // 105 is 4 listed tracks + 101 album tracks. It holds only while
                // MaxChangedFilesTreshold is 100, and has to change with it.
                Assert.True(Pump.Until(() => window.Explorer.pLV.Items.Count == 105, 60), window.Listed());
            }
        }

        [Fact]
        public void TagsWrittenAreReadBackEvenOnAnEmptyTrack()
        {
            string folder = TestProgram.NewFolder("tags");
            FileInfo track = new FileInfo(TestMp3.Write(folder, "Alpha", "Artist A", 3));

            // Album is left null, so TestMp3's "Album" stays. Bitrate 128 and duration 3 come from
            // the file as TestMp3 wrote it.
            Assert.True(ID3Base.WriteTagsToFile(track, new ID3Base.ID3Tags { Artist = "New Artist", Genre = "Jazz", Year = 1999 }));
            // For a missing file the result is null (see Missing below), so .Value is taken only
            // for files that exist.
            ID3Base.ID3Tags tags = ID3Base.LoadFileTags(track).Value;
            Assert.Equal("Album|New Artist|Jazz|1999|128|3", string.Join("|", tags.Album, tags.Artist, tags.Genre, tags.Year, tags.Bitrate, tags.Duration));

            // an empty text clears a tag, a year of 0 clears the year, a tag left null stays
            Assert.True(ID3Base.WriteTagsToFile(track, new ID3Base.ID3Tags { Genre = string.Empty, Year = 0 }));
            tags = ID3Base.LoadFileTags(track).Value;
            // Genre reads back empty and Year as null; string.Join turns null into an empty field.
            Assert.Equal("Album|New Artist||", string.Join("|", tags.Album, tags.Artist, tags.Genre, tags.Year));

            // an empty track (the last one of a recording): its tags alone
            FileInfo empty = new FileInfo(Path.Combine(folder, "Empty.mp3"));
            // Zero bytes hold no audio, so the duration reads 0 while the tags still get written.
            File.WriteAllBytes(empty.FullName, new byte[0]);
            Assert.True(ID3Base.WriteTagsToFile(empty, new ID3Base.ID3Tags { Album = "Recorded", Artist = "Me" }));
            tags = ID3Base.LoadFileTags(empty).Value;
            Assert.Equal("Recorded|Me|0", string.Join("|", tags.Album, tags.Artist, tags.Duration));

            FileInfo missing = new FileInfo(Path.Combine(folder, "Missing.mp3"));
            // A missing file gives false and null, not an exception.
            Assert.False(ID3Base.WriteTagsToFile(missing, tags));
            Assert.Null(ID3Base.LoadFileTags(missing));
        }

        [Fact]
        public void TheSearchListsMusicFilesOfTheFolderWithOrWithoutSubfolders()
        {
            string music = MusicFolder();
            // Upper-case extension: it is found whatever its case.
            File.WriteAllBytes(Path.Combine(music, "Loud.WMA"), new byte[16]);
            File.WriteAllBytes(Path.Combine(music, "Sub Folder", "Clip.m4v"), new byte[16]);    // an iPod video: not the player's

            // A context of this thread, so the search worker's reports come back here; they are
            // dropped at the end.
            using (new ThreadContext())
            {
                MusicExplorerCtrl explorer = new MusicExplorerCtrl();
                FileSearcher searcher = explorer.pFileSearcher;
                searcher.Initialize(explorer);
                Func<bool, string[], string> search = (subfolders, arguments) =>
                {
                    // Set again before each run, because the run with command-line files changes
                    // the search path.
                    explorer.SetSearchPath(music, "Music Folder");
                    searcher.pIncludeSubfolders = subfolders;
                    searcher.pCommandLineArguments = arguments;
                    searcher.RunWorkerAsync();
                    // The completion comes through the pumped messages; IsBusy turns false only
                    // after it.
                    Assert.True(Pump.Until(() => !searcher.IsBusy, 10));
                    // The column holds full paths, cut here after the folder and its separator.
                    return string.Join(",", searcher.pSearchItems.Select(i => i.SubItems[AuthorizationHelper.GetLabel(184)].Text.Substring(music.Length + 1)));
                };

                // Without subfolders, only the top folder's music files are listed, by name;
                // notes.txt never is.
                Assert.Equal("Alpha.mp3,Beta.mp3,Loud.WMA", search(false, null));
                Assert.Equal(FileSearcher.SearchMode.ForListedTracks, searcher.pSearchMode);
                // With subfolders, files are ordered by name across folders, so Sub Folder's files
                // fall among the top folder's.
                Assert.Equal("Alpha.mp3,Sub Folder/Alpha.mp3,Beta.mp3,Sub Folder/Gamma.mp3,Loud.WMA", search(true, null));

                // files given on the command line (a second start, the file manager's menu): the music files, their folder searched next
                string gamma = Path.Combine(music, "Sub Folder", "Gamma.mp3");
                Assert.Equal("Sub Folder/Gamma.mp3", search(false, new[] { gamma, Path.Combine(music, "notes.txt") }));
                // The folder of the given music file becomes the search path, and the arguments
                // are cleared: they serve one run only.
                Assert.Equal(Path.Combine(music, "Sub Folder"), searcher.pSearchPath);
                Assert.Null(searcher.pCommandLineArguments);

                Directory.Delete(Path.Combine(music, "Sub Folder"), true);
                foreach (string file in Directory.GetFiles(music)) File.Delete(file);
                // An empty folder gives nothing, and the mode turns to ForSearchPath.
                Assert.Equal(string.Empty, search(true, null));
                Assert.Equal(FileSearcher.SearchMode.ForSearchPath, searcher.pSearchMode);
            }
        }

        [Fact]
        public void DuplicatesAreTracksOfTheSameNameWhateverTheirCaseFolderOrTags()
        {
            string folder = TestProgram.NewFolder("duplicates");
            string sub = Path.Combine(folder, "Sub");
            Directory.CreateDirectory(sub);
            // No window here: the explorer's list alone, filled by CreateLVI as a search fills it.
            MusicExplorerCtrl explorer = new MusicExplorerCtrl();
            explorer.SetSearchPath(folder, "Music Folder");
            ExListView list = explorer.pLV;
            list.Initialize();
            // "alpha" differs from "Alpha" only by case and has another artist and length; "Beta
            // 2" is not "Beta".
            foreach (string path in new[] { TestMp3.Write(folder, "Alpha", "A", 1), TestMp3.Write(folder, "Beta", "A", 1),
                                            TestMp3.Write(sub, "alpha", "B", 2), TestMp3.Write(sub, "Gamma", "A", 1), TestMp3.Write(sub, "Beta 2", "A", 1) })
            {
                list.Items.Add(explorer.CreateLVI(new FileInfo(path)));
            }

            // True: duplicates were found, and the list is filtered down to them.
            Assert.True(list.FindDuplicates("none"));
            Assert.Equal("Alpha.mp3,alpha.mp3", string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n, StringComparer.Ordinal)));

            // RemoveFilter brings all five items back before one is removed.
            list.RemoveFilter();
            // The items are keyed by full path.
            list.Items.RemoveAt(list.Items.IndexOfKey(Path.Combine(sub, "alpha.mp3")));
            // With no pair left, the result is false, a box says so, and the list is kept whole (4
            // items).
            Assert.Equal("No Tracks Found|none", TestProgram.AnswerMessageBox(() => Assert.False(list.FindDuplicates("none")), "btnOK"));
            Assert.Equal(4, list.Items.Count);
        }
    }

    /// <summary>
    /// The main window, not shown, started as the program starts it (its Loader, then its Initialize) with the given
    /// folder as the Music tab's folder in the settings, its subfolders included; done once the tracks' tags are read.
    /// Without a folder (the recorder's tests): the main window with its player only (InitializePlayerControl).
    /// </summary>
    internal sealed class MusicWindow : IDisposable
    {
        internal readonly MM MM;
        internal readonly MusicExplorerCtrl Explorer;
        private const string TrialKey = "Software\\IxlaNex\\MusicManager";
        private readonly string SettingName;
        /// <summary>
        /// The user's own folder, trial value and flag, saved here and put back in Dispose.
        /// </summary>
        private readonly object SavedFolder;
        private readonly object SavedTrialFlag;
        private readonly bool SavedTrialExpired;
        private readonly ThreadContext Context;

        internal MusicWindow(string musicFolder)
        {
            Context = new ThreadContext();
            // one main window a process: this one gets the memory manager (static) a new process has, the last one's stops
            MM.MemManager.CancelAsync();
            MM.MemManager = new global::MusicManager.Classes.MemoryManager();

            // a user whose trial runs, as on a fresh install (the start asks an expired trial's user to buy, in a modal box)
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TrialKey))
            {
                // Null when the value is absent; Dispose then leaves it deleted.
                SavedTrialFlag = key.GetValue(AuthorizationHelper.GetLabel(143));
                key.DeleteValue(AuthorizationHelper.GetLabel(143), false);
            }
            // The settings' trial flag is reset as well as the registry's.
            SavedTrialExpired = MM.Settings.pDB.TrialExpired;
            MM.Settings.pDB.TrialExpired = false;

            // Made only after the trial is reset, because the start reads it.
            MM = new MM(new string[0]);
            Explorer = Get<MusicExplorerCtrl>("MusicExplorerCtr");
            // Without a folder the settings are not touched: SettingName stays null, so Dispose
            // restores no folder.
            if (musicFolder == null)
            {
                Call("InitializePlayerControl");
                return;
            }

            SettingName = MM.pSettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Name;
            SavedFolder = MM.Settings.GetValue(SettingName, null);
            MM.Settings.SetValue(SettingName, musicFolder);
            try
            {
                // the start's workers, and their reports, wait for the thread pool's threads: under Mono, a main window's start
                // keeps them busy for seconds (about two more a second), and more so when other programs run
                Assert.True(Pump.Until(() => Get<bool>("FormLoaded"), 60));
                IntPtr handle = Explorer.pLV.Handle;    // Mono's list gives its selection once it has its window, as the shown list has
                CheckBox subfolders = Get<CheckBox>("chbSubfolders");
                // Checking the box starts a new search, so the first search, without subfolders,
                // has to end first, or the two overlap.
                if (!subfolders.Checked)
                {
                    Assert.True(Pump.Until(() => !Explorer.pFileSearcher.IsBusy, 60));
                    subfolders.Checked = true;
                }
                // Count > 0 is needed because All is true on an empty list, before any track has
                // come.
                Assert.True(Pump.Until(() => !Explorer.pFileSearcher.IsBusy && Explorer.pLV.Items.Count > 0 &&
                    Explorer.pLV.Items.Cast<ListViewItem>().All(i => i.SubItems[AuthorizationHelper.GetLabel(471)].Text == true.ToString()), 60));   // tags read
            }
            catch
            {
                // A start that fails still gives back the settings, the trial and the thread's
                // context before the exception goes on.
                Dispose();
                throw;
            }
        }

        internal T Get<T>(string field)
        {
            // A wrong field name makes GetField return null, so GetValue throws
            // NullReferenceException.
            return (T)typeof(MM).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MM);
        }

        internal void Call(string method, params object[] args)
        {
            // An exception inside the method comes out wrapped in a TargetInvocationException.
            typeof(MM).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(MM, args);
        }

        /// <summary>The list as it shows: "name|artist" of each track, in its order.</summary>
        internal string Listed()
        {
            return string.Join(",", Explorer.pLV.Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[AuthorizationHelper.GetLabel(388)].Text));
        }

        internal ListViewItem Select(string name)
        {
            ListViewItem found = null;
            foreach (ListViewItem item in Explorer.pLV.Items)
            {
                // Only the first item of that name is selected and all others are cleared;
                // otherwise both Alphas would be.
                item.Selected = item.Text == name && found == null;
                if (item.Selected) found = item;
            }
            return found;
        }

        /// <summary>Clicks the item of the list's menu (or of its Edit submenu) with this text, as the menu's own items do.</summary>
        internal void ClickMenu(string text)
        {
            // A new item with the same text, because the handler goes by the clicked item's text.
            MenuItem item = new MenuItem(text);
            typeof(MusicExplorerCtrl).GetMethod("contextMnuItem_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Explorer, new object[] { item, EventArgs.Empty });
        }

        /// <summary>Runs show, which opens the track properties, types the name and the artist there and applies them.</summary>
        internal void AnswerPropertiesForm(Action show, string name, string artist)
        {
            bool shown = false;
            // A Forms timer ticks on this thread, so it runs inside the modal loop that show
            // starts.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is global::MusicManager.Forms.PCTrackPropertiesForm && f.Visible);
                if (form == null) return;
                // Stopped before the click, so no later tick acts on the closing form.
                timer.Stop();
                shown = true;
                List<Control> controls = Helper.GetControls(form);
                controls.Find(c => c.Name == "txtName").Text = name;
                controls.Find(c => c.Name == "txtArtist").Text = artist;
                ((Button)controls.Find(c => c.Name == "btnOK")).PerformClick();
            };
            timer.Start();
            // finally: the timer never outlives the call, even when show throws.
            try { show(); }
            finally { timer.Stop(); timer.Dispose(); }
            // Fails if the properties form never came up.
            Assert.True(shown);
        }

        public void Dispose()
        {
            Call("PreCloseApplication");    // as the program's close: its timers (the account check's) and workers stopped
            if (SettingName != null)
            {
                MM.Settings.SetValue(SettingName, SavedFolder);
            }
            MM.Dispose();
            MM.MemManager.CancelAsync();
            MM.MemManager = new global::MusicManager.Classes.MemoryManager();    // stopped: its end can't come back through this thread any more
            // The context goes only after the window, so whatever the closed window still posts is
            // dropped.
            Context.Dispose();

            MM.Settings.pDB.TrialExpired = SavedTrialExpired;
            // A flag that wasn't there before stays deleted.
            if (SavedTrialFlag != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TrialKey))
                {
                    key.SetValue(AuthorizationHelper.GetLabel(143), SavedTrialFlag);
                }
            }
        }
    }

    /// <summary>
    /// While it is used, what the program's background workers report comes back through this thread's window messages,
    /// as they come back to the program's one thread (Mono's WindowsFormsSynchronizationContext posts to the first thread
    /// that made one; the tests may run on other threads). Once disposed, what was posted and has not run yet is dropped,
    /// as the program's messages are when its loop ends at its close (a post after that fails): a closed window's workers
    /// (its file search, ...) don't report into a later test.
    /// </summary>
    internal sealed class ThreadContext : SynchronizationContext, IDisposable
    {
        /// <summary>
        /// Posts run through this control's handle, on the thread that made it.
        /// </summary>
        private readonly Control Marshal = new Control();
        /// <summary>
        /// The context this thread had before, put back by Dispose.
        /// </summary>
        private readonly SynchronizationContext Saved = Current;
        private volatile bool Closed;

        internal ThreadContext()
        {
            // The handle is made now, on this thread; BeginInvoke needs it.
            Marshal.CreateControl();
            WindowsFormsSynchronizationContext.AutoInstall = false;    // the controls made now keep this context
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            // Closed is checked when the callback runs, not when it is posted, so what was queued
            // before Dispose is dropped.
            Marshal.BeginInvoke(new MethodInvoker(delegate { if (!Closed) d(state); }));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // Send blocks until the callback has run on this thread.
            Marshal.Invoke(d, state);
        }

        public override SynchronizationContext CreateCopy()
        {
            // One shared instance, so every copy sees the same Closed flag and control.
            return this;
        }

        public void Dispose()
        {
            // Set first, so callbacks still queued are skipped before the control goes.
            Closed = true;
            WindowsFormsSynchronizationContext.AutoInstall = true;
            SetSynchronizationContext(Saved);
            // After this, a post's BeginInvoke throws, as a post does after the program's loop
            // ends.
            Marshal.Dispose();
        }
    }
}
