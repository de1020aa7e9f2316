using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using IxlaNex.Controls;
using MusicManager.Objects;
using Xunit;
using MM = global::MusicManager.MusicManager;

namespace MusicManager.Tests
{
    /// <summary>
    /// The stand-in Shoutcast (stubs/Server) started in the tests' process on a free port, 40 times faster than real time
    /// (a 40 s song takes 1 s); the tune-in playlist label points at it while a test uses it (Use), as the shipped labels
    /// point at 127.0.0.1:8765.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        /// <summary>
        /// The label index, whose shipped value is kept and put back in Dispose.
        /// </summary>
        internal const int PlaylistLabel = 345;
        internal const double Speed = 40;

        private readonly string ShippedPlaylistAddress;

        internal int Port { get; private set; }

        public StandInFixture()
        {
            TestProgram.LoadSysFiles();
            this.ShippedPlaylistAddress = SettingsDatabase.Labels[PlaylistLabel];

            // Port 0 lets the system pick a free port. The listener is stopped so the server can
            // bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            global::StandInServer.Program.Start(this.Port, Speed);
        }

        /// <summary>Points the tune-in playlist label at the stand-in (kind: "pls" or "m3u").</summary>
        internal void Use(string kind = "pls")
        {
            // The station id follows id=, e.g. ...tunein-station.pls?id=2.
            SettingsDatabase.Labels[PlaylistLabel] = "http://127.0.0.1:" + this.Port + "/sbin/tunein-station." + kind + "?id=";
        }

        internal string StreamAddress(string stationId)
        {
            return "http://127.0.2." + stationId + ":" + this.Port + "/stream/" + stationId;
        }

        public void Dispose()
        {
            global::StandInServer.Program.Stop();
            SettingsDatabase.Labels[PlaylistLabel] = this.ShippedPlaylistAddress;
        }
    }

    [CollectionDefinition(Name)]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
        /// <summary>
        /// xUnit builds one StandInFixture for every class in this collection and runs those
        /// classes one after another, so they share the server and the label.
        /// </summary>
        internal const string Name = "Stand-in Shoutcast";
    }

    /// <summary>
    /// Rippers as the Rip tab starts them (AddToDownloadList) and cancels them (CancelRipper), against the stand-in stations:
    /// 1 plays songs of 40 s, 2 songs of 40 s and 20 s in turn, 3 songs of 40 s with an ad of 36 s after every two.
    /// </summary>
    [Collection(StandInCollection.Name)]
    public class RipTests
    {
        private readonly StandInFixture StandIn;

        public RipTests(StandInFixture standIn)
        {
            this.StandIn = standIn;
            // The pls playlist, whatever kind the last test left set.
            this.StandIn.Use();
        }

        #region Helpers

        /// <summary>
        /// Rips a favorite into a fresh music folder until the core has started track number tracks + 1 and the tracks
        /// before it are saved, then cancels without keeping the partial track; returns the station's rip folder.
        /// </summary>
        private static string Rip(FavoriteRadioStation frs, int minTrackSizeIndex, int tracks, params string[] awaitedFiles)
        {
            string libPath = TestProgram.NewFolder("rip");
            List<string> created = new List<string>();
            Ripper ripper = new Ripper(TestProgram.NewFolder("riptemp") + Path.DirectorySeparatorChar, frs);
            try
            {
                // Raised on the core's threads, hence the lock here and around the read in the
                // wait below.
                ripper.OnTrackCreated += (sender, file) => { lock (created) created.Add(file.Name); };
                // The index is mapped as the settings combo maps it: 0 is 0.5 MB and 1 is 0.6 MB.
                ripper.pMinTrackSize = new StreamRipperSettingsCtrl().MapMinTrackSize(minTrackSizeIndex, false);
                ripper.pSmartReplace = true;
                ripper.pLibPath = libPath;
                SynchronizationContext.SetSynchronizationContext(null); // no message loop here: the core's events come on its threads
                ripper.RunWorkerAsync();

                string stationFolder = Path.Combine(libPath, frs.StationName);
                // More than tracks started means track tracks + 1 is under way, so the ones before
                // it are finished.
                Assert.True(WaitFor(() => { lock (created) return created.Count > tracks; }, 30), "tracks started: " + string.Join(", ", created));
                Assert.True(WaitFor(() => awaitedFiles.All(f => File.Exists(Path.Combine(stationFolder, f))), 10),
                    "tracks saved: " + string.Join(", ", Directory.Exists(stationFolder) ? Directory.GetFiles(stationFolder).Select(Path.GetFileName) : new string[0]));
                Thread.Sleep(500); // the other saves of the finished tracks
                return stationFolder;
            }
            finally
            {
                // Cleared before the cancel so the partial track is not moved into the library.
                ripper.pMoveToLib = false;
                ripper.CancelAsync();
                // The pool is stopped in every case, so the next test starts with no ripper still
                // reading a station.
                RipperPool.Instance.Exit();
                WaitFor(() => RipperPool.Instance.HasExited(), 15);
            }
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            // Polls every 100 ms and returns false once the deadline passes with the condition
            // unmet.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        private static string[] Saved(string folder)
        {
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        #endregion

        [Fact]
        public void RipperCutsTheStreamIntoTaggedTracksNamedAfterTheTitles()
        {
            FavoriteRadioStation frs = new FavoriteRadioStation
            {
                PlaylistFileId = "1",
                StationName = "My Radio One",
                Tags = new ID3Base.ID3Tags { Artist = "Stand-in Artists", Album = "Ripped" }
            };

            string folder = Rip(frs, 0, 3, "Artist A1 - Title A1.mp3", "Artist A2 - Title A2.mp3", "Artist A3 - Title A3.mp3");

            Assert.Equal(new[] { "Artist A1 - Title A1.mp3", "Artist A2 - Title A2.mp3", "Artist A3 - Title A3.mp3" }, Saved(folder));
            foreach (string file in Directory.GetFiles(folder))
            {
                using (TagLib.File track = TagLib.File.Create(file))
                {
                    Assert.InRange(track.Properties.Duration.TotalSeconds, 39, 41.5);
                    Assert.Equal("Stand-in Artists", track.Tag.FirstPerformer);
                    Assert.Equal("Ripped", track.Tag.Album);
                    Assert.Equal((uint)DateTime.Now.Year, track.Tag.Year);
                }
            }
        }

        [Fact]
        public void MinimumTrackSizeKeepsTheSongsOfFortySecondsAndDropsThoseOfTwenty()
        {
            // 0.5 MB is about 33 s at 128 kbps
            FavoriteRadioStation frs = new FavoriteRadioStation { PlaylistFileId = "2", StationName = "Radio Two" };

            // 0.5 MB is 524288 bytes, about 32.8 s at 128 kbps (16000 bytes a second). B1 and B3
            // (40 s, 640000 bytes) are kept; B2 and B4 (20 s, 320000 bytes) are dropped.
            string folder = Rip(frs, 0, 4, "Artist B1 - Title B1.mp3", "Artist B3 - Title B3.mp3");

            Assert.Equal(new[] { "Artist B1 - Title B1.mp3", "Artist B3 - Title B3.mp3" }, Saved(folder));
        }

        [Fact]
        public void TrackListedInTheAdsDatabaseIsNotKept()
        {
            const string adTitle = "Stand-in Radio Three - Advertisement";
            foreach (string title in MM.AdsDB.pAdsDB.Keys.ToList()) MM.AdsDB.Remove(title);    // what an earlier rip's end may have listed late
            MM.AdsDB.Update(new Ad { OriginalName = adTitle, AdName = adTitle + ".mp3", StationName = "Stand-in Radio Three" });
            try
            {
                // the ad (36 s) is above the minimum size: only the ads DB drops it
                FavoriteRadioStation frs = new FavoriteRadioStation { PlaylistFileId = "3", StationName = "Radio Three" };

                // C1, C2, the ad, then C3 finish. The ad, at 36 s × 16000 = 576000 bytes, is over
                // the 524288 of 0.5 MB.
                string folder = Rip(frs, 0, 4, "Artist C1 - Title C1.mp3", "Artist C2 - Title C2.mp3", "Artist C3 - Title C3.mp3");

                Assert.Equal(new[] { "Artist C1 - Title C1.mp3", "Artist C2 - Title C2.mp3", "Artist C3 - Title C3.mp3" }, Saved(folder));
            }
            finally
            {
                MM.AdsDB.Remove(adTitle);
            }
        }

        [Fact]
        public void ShortTrackBetweenSongsIsListedAsAnAdUnderItsOwnTitle()
        {
            const string adTitle = "Stand-in Radio Three - Advertisement";
            bool adFree = MM.AdFreeEnabled;
            // With ad-free on, short tracks are listed in the ads DB; the setting is put back in
            // finally.
            MM.AdFreeEnabled = true;
            try
            {
                // at 0.6 MB the ad of 36 s is short, the songs of 40 s are not
                FavoriteRadioStation frs = new FavoriteRadioStation { PlaylistFileId = "3", StationName = "Radio Three" };

                // 0.6 MB is about 629146 bytes. The ad's 576000 is under it, and a 40 s song's
                // 640000 is over it.
                Rip(frs, 1, 4, "Artist C3 - Title C3.mp3");

                Assert.True(MM.AdsDB.FilteredContent(adTitle));
                Assert.False(MM.AdsDB.FilteredContent("Artist C2 - Title C2"));
                Assert.False(MM.AdsDB.FilteredContent("Artist C3 - Title C3"));
            }
            finally
            {
                MM.AdFreeEnabled = adFree;
                MM.AdsDB.Remove(adTitle);
                // C3 is removed too, in case this rip listed it.
                MM.AdsDB.Remove("Artist C3 - Title C3");
            }
        }

        [Fact]
        public void ARipperJoiningAStationAlreadyReadShowsTheSavesOnlyItsWholeFolder()
        {
            // a ripper joining a station already read sets its folder (RunWorkerAsync) on the joining thread, while the saves of
            // the station's tracks read it on the pool's threads (pRipToPath + name): a reader there may only ever see the whole
            // folder. The favorite's long name (cut to 50 characters for the folder) makes the folder's making last long enough
            // for the reader to look in while it is made.
            FavoriteRadioStation frs = new FavoriteRadioStation { PlaylistFileId = "1", StationName = string.Concat(Enumerable.Repeat("Stand-in Radio One / ", 1000000)) };
            string libPath = TestProgram.NewFolder("rip");
            bool reading = false;
            List<string> seen = new List<string>();
            ManualResetEventSlim looking = new ManualResetEventSlim();
            ManualResetEventSlim joined = new ManualResetEventSlim();
            SynchronizationContext.SetSynchronizationContext(null); // no message loop here: the core's events come on its threads
            Ripper first = new Ripper(TestProgram.NewFolder("riptemp") + Path.DirectorySeparatorChar, frs);
            Ripper joining = null;
            try
            {
                // Set once the first ripper reads the station, so the second one joins a station
                // already read.
                first.OnTrackCreated += (sender, file) => reading = true;
                first.pMoveToLib = false;
                first.RunWorkerAsync();
                Assert.True(WaitFor(() => reading, 30));

                joining = new Ripper(TestProgram.NewFolder("riptemp") + Path.DirectorySeparatorChar, frs);
                joining.pLibPath = libPath;
                Thread save = new Thread(() =>
                {
                    // Set once the reader runs, so it is looking before the join begins.
                    looking.Set();
                    for (bool last = false; !last; )
                    {
                        // IsSet is read before the path, so after the join returns the loop reads
                        // the path once more, and the final folder always ends up in seen.
                        last = joined.IsSet;
                        string path = joining.pRipToPath;
                        if (path != null && !seen.Contains(path)) seen.Add(path);
                    }
                });
                save.Start();
                looking.Wait();
                joining.RunWorkerAsync();
                joined.Set();
                save.Join();

                // A single entry means the reader never saw a partial folder, only the whole one
                // with its trailing separator.
                Assert.Equal(new[] { Path.Combine(libPath, "Stand-in Radio One  Stand-in Radio One  Stand-in") + Path.DirectorySeparatorChar }, seen);
            }
            finally
            {
                first.CancelAsync();
                if (joining != null) { joining.pMoveToLib = false; joining.CancelAsync(); }
                RipperPool.Instance.Exit();
                WaitFor(() => RipperPool.Instance.HasExited(), 15);
            }
        }

        [Fact]
        public void TheRipItemOfTheRadioPlaylistRipsAFavoriteWithItsOwnMinimumSize()
        {
            // The store is one instance for the process; its favorites are put back into the
            // default set in finally.
            List<FavoriteRadioStation> savedFavorites = RadioPlaylistStore.Instance.ToList();
            RadioPlaylistStore.Instance.Clear();
            try
            {
                using (StartedWindow window = new StartedWindow())
                {
                    StreamRipperSettingsCtrl settings = window.MM.pSettingsCtr.pStreamRipperCtrl;
                    int savedMinTrackSize = settings.pCmbMinTrackSize.SelectedIndex;
                    string savedLibPath = settings.pTxtLibPath.Text;
                    settings.pCmbMinTrackSize.SelectedIndex = 0;    // 0.5 MB for all stations, 0.6 MB for this favorite
                    settings.pTxtLibPath.Text = TestProgram.NewFolder("rip");
                    try
                    {
                        RadioPlaylistStore.Instance.AddStation(RadioPlaylistStore.Instance.DefaultPlaylistSet, new FavoriteRadioStation
                            { PlaylistFileId = "3", StationName = "Radio Three", OverrideDefaultRipperSettings = true, MinTrackSize = 1, SmartReplace = true });

                        // the Radio tab, a click on the favorite in the radio playlist, its menu's Rip > Rip to Music Folder
                        Func<string, object> field = name => typeof(MM).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window.MM);
                        ((System.Windows.Forms.TabControl)field("mainTab")).SelectedTab = (System.Windows.Forms.TabPage)field("tabRadio");
                        ExListView playlist = (ExListView)field("lvRadioPlaylist");
                        IntPtr handle = playlist.Handle;    // Mono's list gives its selection once it has its window
                        playlist.Items["3"].Selected = true;
                        window.Call("listViewRadio_MouseClick", playlist, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 1, 1, 0));
                        window.Call("contextMnuItem_Click", new System.Windows.Forms.MenuItem(AuthorizationHelper.GetLabel(166)), EventArgs.Empty);

                        // The Rip tab's rippers are keyed by PlaylistFileId. The favorite's
                        // MinTrackSize of 1 wins over the combo's 0 because it overrides the
                        // default ripper settings.
                        Ripper ripper = ((Dictionary<string, Ripper>)field("DownloadList"))["3"];
                        Assert.Equal(settings.MapMinTrackSize(1, false), ripper.pMinTrackSize);
                    }
                    finally
                    {
                        // Every ripper is stopped, and the pool's exit awaited, before the window
                        // closes and the settings are put back.
                        window.Call("TerminateAllRippers");
                        Pump.Until(() => RipperPool.Instance.HasExited(), 15);
                        settings.pCmbMinTrackSize.SelectedIndex = savedMinTrackSize;
                        settings.pTxtLibPath.Text = savedLibPath;
                    }
                }
            }
            finally
            {
                RadioPlaylistStore.Instance.Clear();
                foreach (FavoriteRadioStation station in savedFavorites)
                {
                    RadioPlaylistStore.Instance.AddStation(RadioPlaylistStore.Instance.DefaultPlaylistSet, station);
                }
            }
        }
    }
}
