/*
 * Drives the main window's player and mini player through MusicWindow: buttons are clicked through
 * their protected OnMouseClick or through private handlers found by reflection, and results are
 * read from the WMP control and from the labels both players show. RadioPlaylistStore.Instance is
 * one store for the process, so the constructor saves and empties it and Dispose refills it,
 * letting each test add favorites in a known order. Radio tests share the StandIn fixture through
 * the xunit collection. Playback is awaited with Pump.Until and a time limit, because the player
 * changes state after the call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.Objects;
using WMPLib;
using Xunit;

namespace MusicManager.Tests
{
    /// <summary>
    /// The player and the mini player, in the main window set up as its start does (MusicWindow): the
    /// buttons are clicked as a user clicks them (their MouseClick), the status read from what the players show. The
    /// stations are the stand-in Shoutcast's on a port of their own (not the account service's, which the window's
    /// account check calls meanwhile).
    /// </summary>
    [Collection(StandInCollection.Name)]
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// The favorites present before the test, kept so that Dispose can put them back after the
        /// test's own stations are cleared.
        /// </summary>
        private readonly List<FavoriteRadioStation> SavedFavorites;

        private readonly StandInFixture StandIn;

        /// <summary>
        /// xunit passes the collection's shared fixture here; tests in one collection run one after
        /// another, so they never share the server or the store at the same time.
        /// </summary>
        public PlayerTests(StandInFixture standIn)
        {
            StandIn = standIn;
            TestProgram.LoadSysFiles();
            // ToList copies the favorites before Clear; a lazy query would only see the emptied
            // store.
            SavedFavorites = RadioPlaylistStore.Instance.ToList();
            RadioPlaylistStore.Instance.Clear();
        }

        public void Dispose()
        {
            // The stations a test added are dropped first; then the saved ones go back in their
            // saved order, all into the default playlist set.
            RadioPlaylistStore.Instance.Clear();
            foreach (FavoriteRadioStation station in SavedFavorites)
            {
                RadioPlaylistStore.Instance.AddStation(RadioPlaylistStore.Instance.DefaultPlaylistSet, station);
            }
        }

        private static void Click(Control control)
        {
            // Raises MouseClick as a left click at (1,1) with one click, so handlers bound to
            // MouseClick run as they do for a user, even though the window is never shown.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
        }

        private static T Field<T>(object owner, string name)
        {
            // Looks the private field up on the owner's runtime type; a wrong name makes GetField
            // return null and GetValue throw, and a wrong T throws on the cast.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>What the player shows (track|station or artist), and what the mini player shows (top|bottom).</summary>
        private static string Status(MusicWindow window)
        {
            PlayerInfoCtrl info = window.MM.pPlayerCtr.pPlayerInfoCtr;
            Control status = Field<Control>(window.Get<Control>("MiniPlayerCtr"), "playbackStatusCtrl");
            // Track label, station label, then the mini player's two rotating lines; for Alpha by
            // Artist A this gives "Alpha|Artist A mini Artist A|Alpha", and for a favorite "|One
            // mini One|" with an empty track label.
            return Field<Label>(info, "lblTrackName").Text + "|" + Field<Label>(info, "lblStationName").Text + " mini " +
                Field<TextRotator>(status, "rotatorTop").RotatingText + "|" + Field<TextRotator>(status, "rotatorBottom").RotatingText;
        }

        /// <summary>A music folder with one track, for the main window's start.</summary>
        private static string OneTrack()
        {
            // MusicWindow waits until at least one listed track has its tags read, so the folder
            // needs a track even for radio tests; an empty folder would make the start time out.
            string music = TestProgram.NewFolder("Player Music");
            TestMp3.Write(music, "Alpha", "Artist A", 4);
            return music;
        }

        private static FavoriteRadioStation Favorite(string name, string id)
        {
            // The name fills both the shown and the original name; the id is what the player
            // reports as pPlaylistFileId, and in the first radio test it ends the stream's
            // address, as in "/stream/3".
            FavoriteRadioStation station = new FavoriteRadioStation { StationName = name, OriginalStationName = name, PlaylistFileId = id };
            RadioPlaylistStore.Instance.AddStation(RadioPlaylistStore.Instance.DefaultPlaylistSet, station);
            return station;
        }

        [Fact]
        public void TwoTracksPlayInTurnPausedMovedLouderInTheMiniPlayerAndBack()
        {
            string music = TestProgram.NewFolder("Player Music");
            TestMp3.Write(music, "Alpha", "Artist A", 4);
            TestMp3.Write(music, "Beta", "Artist B", 4);
            using (MusicWindow window = new MusicWindow(music))
            {
                PlayerCtrl player = window.MM.pPlayerCtr;
                PlayerButtonsCtrl buttons = player.pPlayerButtonsCtr;
                Control mini = window.Get<Control>("MiniPlayerCtr");
                TabControl tabs = window.Get<TabControl>("mainTab");
                TabPage playerTab = window.Get<TabPage>("tabPlayer");

                // a double click on a track of the Music tab: the mini player shows it
                window.Select("Alpha.mp3");
                // Calls the list's private double-click handler with a two-click event; the track
                // it plays is the one window.Select left selected.
                typeof(MusicExplorerCtrl).GetMethod("lvTracks_DoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window.Explorer, new object[] { window.Explorer.pLV, new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0) });
                Assert.True(Pump.Until(() => player.pWMP.playState == WMPPlayState.wmppsPlaying, 5));
                Assert.Equal("Alpha|Artist A mini Artist A|Alpha", Status(window));
                Assert.True(window.MM.Controls.Contains(mini));

                // the regular player, then the next track, paused, moved, louder
                Click(Field<Control>(Field<Control>(mini, "playbackStatusCtrl"), "btnSwitchToRegularPlayer"));
                Assert.False(window.MM.Controls.Contains(mini));
                Assert.Same(playerTab, tabs.SelectedTab);
                Click(buttons.pBtnNext);
                Assert.True(Pump.Until(() => player.pWMP.currentMedia.sourceURL.EndsWith("Beta.mp3"), 5));
                Assert.Equal("Beta|Artist B mini Artist B|Beta", Status(window));
                Click(buttons.pBtnPlay);
                Assert.True(Pump.Until(() => player.pWMP.playState == WMPPlayState.wmppsPaused, 5));
                MACTrackBar seek = Field<MACTrackBar>(buttons, "tbSeek");
                seek.Value = 3;
                // Setting Value alone does not seek; the handler the mouse release runs does,
                // after which the position is compared to one decimal place.
                typeof(PlayerButtonsCtrl).GetMethod("tbSeek_MouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(buttons, new object[] { seek, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
                Assert.Equal(3, player.pWMP.Ctlcontrols.currentPosition, 1);
                // Unlike the seek bar, a change of the volume bar's Value reaches the player's
                // volume at once, with no mouse event.
                Field<MACTrackBar>(buttons, "tbVolume").Value = 80;
                Assert.Equal(80, player.pWMP.settings.volume);

                // and back to the mini player, which shows the same
                Click(buttons.pBtnSwitchToMiniPlayer);
                Assert.True(window.MM.Controls.Contains(mini));
                // The mini player takes the player tab out of the tab control; the next check
                // makes sure the selected tab is still the one at the selected index after that
                // removal.
                Assert.False(tabs.TabPages.Contains(playerTab));
                Assert.Same(tabs.SelectedTab, tabs.TabPages[tabs.SelectedIndex]);
                Assert.Equal("Beta|Artist B mini Artist B|Beta", Status(window));
                Assert.Equal(PlayerCtrl.PlaybackMode.Music, player.pCurrentPlaybackMode);
            }
        }

        [Fact]
        public void AFavoriteOfTheStandInServerPlaysAndNextPlaysTheNextFavorite()
        {
            using (MusicWindow window = new MusicWindow(OneTrack()))
            {
                StandIn.Use();    // after the start, which loads the labels anew
                PlayerCtrl player = window.MM.pPlayerCtr;
                FavoriteRadioStation one = Favorite("Stand-in One", "1");
                Favorite("Stand-in Three", "3");

                // the stream's address is asked of the server by a worker, whose start and web request wait for pool threads (see MusicWindow)
                player.LaunchFavoriteWMP(one);
                // The message shows the state, the address and both players' text, so a timeout
                // shows how far the stream got.
                Assert.True(Pump.Until(() => player.pWMP.playState == WMPPlayState.wmppsPlaying, 60), player.pWMP.playState + " " + player.pWMP.URL + " " + Status(window));
                Assert.StartsWith("http://", player.pWMP.URL);
                Assert.Equal(PlayerCtrl.PlaybackMode.Favorite, player.pCurrentPlaybackMode);
                Assert.Equal("|Stand-in One mini Stand-in One|", Status(window));

                Click(player.pPlayerButtonsCtr.pBtnNext);
                Assert.True(Pump.Until(() => player.pWMP.playState == WMPPlayState.wmppsPlaying && Status(window).StartsWith("|Stand-in Three"), 60), player.pWMP.playState + " " + player.pWMP.URL + " " + Status(window));
                Assert.EndsWith("/stream/3", player.pWMP.URL);
            }
        }

        [Fact]
        public void NextAndPreviousGoRoundTheFavoritesAndShuffleNeverRepeatsButGoesBack()
        {
            using (MusicWindow window = new MusicWindow(OneTrack()))
            {
                PlayerCtrl player = window.MM.pPlayerCtr;
                PlayerButtonsCtrl buttons = player.pPlayerButtonsCtr;
                Favorite("One", "1");
                Favorite("Two", "2");
                Favorite("Three", "3");
                // Applies an action and returns the favorite the player is on afterwards, so a
                // chain of calls reads as the sequence of stations visited.
                Func<PlayerCtrl.Action, string> act = action => { player.SetAction(action); return player.pWMPHelper.pPlaylistFileId; };

                // The order comes from the store's own enumeration rather than the order of the
                // calls above, so the expected ids hold whatever order the store keeps.
                string[] order = RadioPlaylistStore.Instance.Select(f => f.PlaylistFileId).ToArray();   // the favorites' order
                player.LaunchFavoriteWMP(RadioPlaylistStore.Instance[order[0]]);
                // From the first favorite, Next three times wraps round: order[1], order[2], then
                // order[0] again; Previous twice from there gives order[2], then order[1].
                Assert.Equal(string.Join(",", order[1], order[2], order[0]), string.Join(",", act(PlayerCtrl.Action.Next), act(PlayerCtrl.Action.Next), act(PlayerCtrl.Action.Next)));
                Assert.Equal(string.Join(",", order[2], order[1]), string.Join(",", act(PlayerCtrl.Action.Previous), act(PlayerCtrl.Action.Previous)));

                // the shuffle of the favorites, once the settings allow it: never the same again; Previous goes back to the one played before
                Assert.False(buttons.pBtnShuffle.Enabled);
                player.UpdateRadioShuffle(true);
                Click(buttons.pBtnShuffle);
                List<string> played = new List<string> { player.pWMPHelper.pPlaylistFileId };
                // Twelve Next steps, each checked against the one before it, so a repeat would
                // fail at the step where it happens.
                for (int i = 0; i < 12; i++)
                {
                    played.Add(act(PlayerCtrl.Action.Next));
                    Assert.NotEqual(played[played.Count - 2], played[played.Count - 1]);
                }
                Assert.Equal(played[played.Count - 2], act(PlayerCtrl.Action.Previous));
                Assert.False(player.pWMP.settings.getMode("shuffle"));    // the tracks' shuffle is another

                // a station alone (of the radio list): no next or previous
                player.LaunchRadioWMP(new ListViewItem("Radio") { Name = "2" }, false);
                Assert.False(buttons.pBtnNext.Enabled);
                Assert.Equal("2", act(PlayerCtrl.Action.Next));
                player.CloseWMP();
            }
        }

        [Fact]
        public void TheButtonsFollowThePlayStateAndWhatPlays()
        {
            string music = OneTrack();
            using (MusicWindow window = new MusicWindow(music))
            {
                PlayerCtrl player = window.MM.pPlayerCtr;
                PlayerButtonsCtrl buttons = player.pPlayerButtonsCtr;
                List<PlayerCtrl.Action> shown = new List<PlayerCtrl.Action>();
                buttons.ActionChanged += (sender, action) => shown.Add(action);
                // Names of the enabled controls, always in this fixed order, so each state is
                // compared as one string.
                Func<string> enabled = () => string.Join(",", new Control[] { buttons.pBtnPrevious, buttons.pBtnPlay, buttons.pBtnNext, buttons.pBtnShuffle, buttons.pBtnSave, Field<Control>(buttons, "tbSeek") }.Where(c => c.Enabled).Select(c => c.Name));

                Assert.Equal(string.Empty, enabled());   // nothing plays

                player.LaunchLocalSingleTrackWMP(Path.Combine(music, "Alpha.mp3"));
                Assert.True(Pump.Until(() => shown.LastOrDefault() == PlayerCtrl.Action.Play, 5));
                Assert.Equal("btnPrevious,btnPlay,btnNext,btnShuffle,tbSeek", enabled());
                Click(buttons.pBtnPlay);
                Assert.True(Pump.Until(() => shown.LastOrDefault() == PlayerCtrl.Action.Pause, 5));
                Click(buttons.pBtnPlay);
                Assert.True(Pump.Until(() => shown.LastOrDefault() == PlayerCtrl.Action.Play, 5));

                // the tracks' shuffle is the player's own
                Click(buttons.pBtnShuffle);
                Assert.True(player.pWMP.settings.getMode("shuffle"));
                Click(buttons.pBtnShuffle);
                Assert.False(player.pWMP.settings.getMode("shuffle"));

                // the end of the track: stopped, shown paused
                Assert.True(Pump.Until(() => player.pWMP.playState == WMPPlayState.wmppsStopped && shown.Last() == PlayerCtrl.Action.Pause, 10));

                // a station: saved, not moved
                player.LaunchRadioWMP(new ListViewItem("Radio") { Name = "2" }, false);
                // A station enables only Play and Save: nothing to seek, skip or shuffle.
                Assert.Equal("btnPlay,btnSave", enabled());
                player.CloseWMP();
                Assert.False(buttons.pBtnPlay.Enabled);
            }
        }

        [Fact]
        public void TheVolumeStaysWithinItsBounds()
        {
            using (MusicWindow window = new MusicWindow(OneTrack()))
            {
                PlayerCtrl player = window.MM.pPlayerCtr;
                MACTrackBar bar = Field<MACTrackBar>(player.pPlayerButtonsCtr, "tbVolume");

                // Out-of-range values are clamped to 0..100, and the same value reaches the
                // property, the WMP volume and the bar: 150 gives 100, -20 gives 0, 35 stays 35.
                player.pVolume = 150;
                Assert.Equal("100|100|100", player.pVolume + "|" + player.pWMP.settings.volume + "|" + bar.Value);
                player.pVolume = -20;
                Assert.Equal("0|0|0", player.pVolume + "|" + player.pWMP.settings.volume + "|" + bar.Value);
                player.pVolume = 35;
                Assert.Equal("35|35|35", player.pVolume + "|" + player.pWMP.settings.volume + "|" + bar.Value);
            }
        }
    }
}
