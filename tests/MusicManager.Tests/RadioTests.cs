/*
 * These tests run against RadioPlaylistStore.Instance, one store shared by the whole process, so
 * each test clears it before use. The event tests subscribe three handlers that write one text
 * line per event into Events, and Dispose removes those handlers again. The settings test saves
 * the store through MM.Settings and loads it back, then clears it and saves again so later tests
 * start with no favorite. The extractor test runs UrlExtractor on a BackgroundWorker thread and
 * blocks on a ManualResetEvent until extraction ends.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Delegates;
using MusicManager.Objects;
using Xunit;
using MM = global::MusicManager.MusicManager;

namespace MusicManager.Tests
{
    /// <summary>
    /// The radio playlist's favorites: the store's rules and the events the Radio tab follows, the favorites kept in the
    /// user's settings, and the stream address found from a station's tune-in playlist.
    /// </summary>
    [Collection(StandInCollection.Name)]
    public class RadioTests : System.IDisposable
    {
        /// <summary>
        /// The fixture is shared by every test in the collection; Use() is called again for each
        /// test instance, and Use(kind) picks the playlist format.
        /// </summary>
        private readonly StandInFixture StandIn;
        /// <summary>
        /// Lines are appended in the order the store fires its events, and the assertions compare
        /// the whole list, so both order and count matter.
        /// </summary>
        private readonly List<string> Events = new List<string>();
        /// <summary>
        /// The handlers are kept as fields so Dispose can remove the same delegate instances that
        /// EmptyStore added; Removed reuses the OnStationAdded delegate type.
        /// </summary>
        private readonly OnStationAdded Added;
        private readonly OnStationEdited Modified;
        private readonly OnStationAdded Removed;

        public RadioTests(StandInFixture standIn)
        {
            this.StandIn = standIn;
            this.StandIn.Use();
            // Each line joins the station id and the set name, e.g. "added 1 to Default".
            this.Added = (s, station, set) => this.Events.Add("added " + station.PlaylistFileId + " to " + set.Name);
            this.Modified = (s, station, set) => this.Events.Add("modified " + station.PlaylistFileId + " in " + set.Name);
            this.Removed = (s, station, set) => this.Events.Add("removed " + station.PlaylistFileId + " from " + set.Name);
        }

        /// <summary>
        /// Without this, handlers left on the shared store would keep writing into the list of a
        /// test that has already finished.
        /// </summary>
        public void Dispose()
        {
            RadioPlaylistStore.Instance.OnStationAdded -= this.Added;
            RadioPlaylistStore.Instance.OnStationModified -= this.Modified;
            RadioPlaylistStore.Instance.OnStationRemoved -= this.Removed;
        }

        #region Helpers

        /// <summary>
        /// Only the name is set, so these sets are matched to the store's sets by name alone, as
        /// the removal test shows.
        /// </summary>
        private static PlaylistSet Set(string name)
        {
            return new PlaylistSet { Name = name };
        }

        private RadioPlaylistStore EmptyStore()
        {
            RadioPlaylistStore store = RadioPlaylistStore.Instance;
            // The store is cleared before subscribing, so Events only records calls made by the
            // current test.
            store.Clear();
            store.OnStationAdded += this.Added;
            store.OnStationModified += this.Modified;
            store.OnStationRemoved += this.Removed;
            return store;
        }

        private static string[] Sets(FavoriteRadioStation station)
        {
            // The set names are returned in the station's own order, which the assertions compare
            // exactly.
            return station.PlaylistSets.Select(s => s.Name).ToArray();
        }

        #endregion

        [Fact]
        public void AddingAFavoriteAgainOrToAnotherSetModifiesItAndKeepsItsSets()
        {
            RadioPlaylistStore store = this.EmptyStore();
            FavoriteRadioStation favorite = new FavoriteRadioStation { PlaylistFileId = "1", StationName = "One" };

            store.AddStation(store.DefaultPlaylistSet, favorite);
            Assert.Equal(new[] { "Default" }, store.GetPlaylistSets().Select(s => s.Name).ToArray()); // as the Radio tab lists them
            // The station is already known by id 1, so this fires "modified" rather than "added".
            store.AddStation(Set("Evening"), favorite);
            // added again from the search list: a new object for the same station, with another name
            store.AddStation(store.DefaultPlaylistSet, new FavoriteRadioStation { PlaylistFileId = "1", StationName = "One again" });

            // Trace: the first add gives "added"; adding to Evening and re-adding a new object
            // with the same id each give "modified", and the new name replaces the old one.
            Assert.Equal(new[] { "added 1 to Default", "modified 1 in Evening", "modified 1 in Default" }, this.Events);
            Assert.Equal(1, store.Count);
            Assert.Equal("One again", store["1"].StationName);
            Assert.Equal(new[] { "Default", "Evening" }, Sets(store["1"]));
            Assert.Equal(new[] { "Default", "Evening" }, store.GetPlaylistSets().Select(s => s.Name).ToArray());
            Assert.Equal(new[] { "1" }, store.GetStations(store.GetPlaylist("Evening")).Select(s => s.PlaylistFileId).ToArray());
        }

        [Fact]
        public void RemovingAFavoriteFromASetKeepsItUntilItLeavesTheDefaultSet()
        {
            RadioPlaylistStore store = this.EmptyStore();
            FavoriteRadioStation favorite = new FavoriteRadioStation { PlaylistFileId = "1", StationName = "One" };
            store.AddStation(store.DefaultPlaylistSet, favorite);
            store.AddStation(Set("Morning"), favorite);
            store.AddStation(Set("Evening"), favorite);
            this.Events.Clear();

            // moved from Morning to Evening: still a favorite
            store.RemoveStation(Set("morning"), "1");
            Assert.True(store.HasStation("1"));
            Assert.Equal(new[] { "Default", "Evening" }, Sets(favorite));
            // A set with no stations left is no longer returned by GetPlaylist.
            Assert.Null(store.GetPlaylist("Morning"));

            // removed from the radio playlist (the default set): no longer a favorite, whatever set it was in
            store.RemoveStation(store.DefaultPlaylistSet, "1");
            // This second removal of an id that is already gone fires no event, as the final
            // Events assertion shows.
            store.RemoveStation(store.DefaultPlaylistSet, "1");

            Assert.False(store.HasStation("1"));
            Assert.Equal(0, store.Count);
            Assert.Equal(new[] { "modified 1 in morning", "removed 1 from Default" }, this.Events);
        }

        [Fact]
        public void FavoritesAreKeptInTheUsersSettings()
        {
            // The program's system files are loaded before the settings are saved and loaded.
            TestProgram.LoadSysFiles();
            RadioPlaylistStore store = RadioPlaylistStore.Instance;
            store.Clear();
            FavoriteRadioStation favorite = new FavoriteRadioStation
            {
                PlaylistFileId = "1",
                StationName = "My One",
                OriginalStationName = "Stand-in Radio One",
                LastPlayedUrl = this.StandIn.StreamAddress("1"),
                PlaylistUrLs = new List<string> { this.StandIn.StreamAddress("1") },
                MinTrackSize = 3,
                Rating = 4,
                OverrideDefaultRipperSettings = true,
                SmartReplace = true,
                Tags = new ID3Base.ID3Tags { Artist = "Artist", Album = "Album", Genre = "Pop", Year = 2001, Bitrate = 128 }
            };
            store.AddStation(store.DefaultPlaylistSet, favorite);
            store.AddStation(Set("Evening"), favorite);

            try
            {
                MM.Settings.Save();
                store.Clear();
                // Load rebuilds the store from the saved file and returns true on success.
                Assert.True(MM.Settings.Load());

                FavoriteRadioStation loaded = store["1"];
                // Because the loaded object is a different instance, every matching field must
                // have come through the settings file.
                Assert.NotSame(favorite, loaded);
                Assert.Equal(new object[] { "My One", "Stand-in Radio One", favorite.LastPlayedUrl, 3, 4, true, true },
                    new object[] { loaded.StationName, loaded.OriginalStationName, loaded.LastPlayedUrl, loaded.MinTrackSize, loaded.Rating, loaded.OverrideDefaultRipperSettings, loaded.SmartReplace });
                Assert.Equal(favorite.PlaylistUrLs, loaded.PlaylistUrLs);
                Assert.Equal(favorite.Tags, loaded.Tags);
                Assert.Equal(new[] { "Default", "Evening" }, Sets(loaded));
                // The station listed under Evening is the very object held under id 1, not a
                // separate copy.
                Assert.Same(loaded, store.GetStations(store.GetPlaylist("Evening")).Single());
            }
            finally
            {
                store.Clear();
                // Saving the cleared store keeps a favorite from appearing in other tests that
                // load the settings.
                MM.Settings.Save(); // the other tests' settings hold no favorite
            }
        }

        [Theory]
        [InlineData("pls")]
        [InlineData("m3u")]
        public void UrlExtractorFindsTheStreamOfAFavoriteInItsTuneInPlaylist(string kind)
        {
            this.StandIn.Use(kind);
            FavoriteRadioStation favorite = new FavoriteRadioStation { PlaylistFileId = "2", StationName = "Two", OriginalStationName = "Stand-in Radio Two" };

            // the ripper's core extracts on its own worker thread
            SynchronizationContext.SetSynchronizationContext(null);
            UrlExtractor extractor = null;
            ManualResetEvent done = new ManualResetEvent(false);
            BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += (s, e) =>
            {
                extractor = new UrlExtractor(worker, favorite.PlaylistFileId, favorite);
                extractor.Extract();
                // If Extract throws, done is never set, so WaitOne times out after 30 s and the
                // test fails.
                done.Set();
            };
            worker.RunWorkerAsync();
            Assert.True(done.WaitOne(30000));

            Assert.Equal(this.StandIn.StreamAddress("2"), extractor.pExtractedURL);
            // The extractor reports that it changed the favorite: LastPlayedUrl, and PlaylistUrLs
            // reduced to the one address it found.
            Assert.True(extractor.pUpdatedFRS);
            Assert.Equal(extractor.pExtractedURL, favorite.LastPlayedUrl);
            Assert.Equal(new[] { extractor.pExtractedURL }, favorite.PlaylistUrLs);
        }
    }
}
