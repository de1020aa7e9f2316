/*
 * Drives an embedded Windows Media Player control for several kinds of playback: local files and
 * music lists, iPod playlists, tracks of an iPhone / iPod touch that are copied first, and radio
 * stations reached either through a ripper's stream address or through a background WMPHelper.
 * Each Launch method first calls StopPlayback, which detaches and cancels any helper and clears
 * the station and list state. It then stores the new state, calls SetPlaybackMode to reconfigure
 * the buttons and raise the events, and starts playback through PlayPlaylist or PlayStream.
 * CurrentPlaybackMode is the shared switch: None means closed, and the play-state handler and
 * progress timer ignore or stop on it. A 500 ms timer and the player's PlayStateChange and
 * CurrentItemChange events keep the info and buttons controls in step, and Initialize must run
 * once before any launch because it attaches those events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AxWMPLib;
using WMPLib;
using SharePodLib.Parsers.iTunesDB;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Classes.WMPHostSupport;
using MusicManager.Extensions.Sharepod;
using MusicManager.Extensions.System.Windows.Forms;
using MusicManager.Objects;

namespace MusicManager.Controls
{
    /// <summary>
    /// The player of the Player tab: hosts the Windows Media Player control, under the name of the track and station
    /// that play (PlayerInfoCtrl) and above the buttons, progress and volume (PlayerButtonsCtrl). It plays the tracks
    /// of a music list, a single file, an iPod playlist, a station of the radio list or of the rip list, and the
    /// favorite stations (the radio playlist). The mini player follows it.
    /// </summary>
    internal class PlayerCtrl : ExUserControl
    {
        #region Types

        /// <summary>What the player plays.</summary>
        internal enum PlaybackMode
        {
            /// <summary>Nothing: the player is closed.</summary>
            None,
            /// <summary>A single file.</summary>
            Local,
            /// <summary>The tracks of a music list (Music tab, recorded tracks).</summary>
            Music,
            /// <summary>The tracks of an iPod playlist.</summary>
            IPod,
            /// <summary>A station that is being ripped (rip list).</summary>
            Radio,
            /// <summary>A station of the radio list.</summary>
            SimpleRadio,
            /// <summary>A favorite station, with the other favorites as the radio playlist.</summary>
            Favorite,
            /// <summary>A favorite station alone.</summary>
            SimpleFavorite
        }

        /// <summary>What the player did: played, paused (or stopped), went to the next or previous item.</summary>
        internal enum Action
        {
            Play,
            Pause,
            Next,
            Previous
        }

        /// <summary>The buttons and progress the player shows.</summary>
        internal enum UIMode
        {
            /// <summary>Nothing plays.</summary>
            Offline,
            /// <summary>Tracks of the PC or of an iPod.</summary>
            Online,
            /// <summary>Tracks of an iPhone / iPod touch.</summary>
            IPhoneITouch,
            /// <summary>A station alone.</summary>
            SimpleRadio,
            /// <summary>A station that is being ripped.</summary>
            AdvancedRadio,
            /// <summary>A favorite station in the radio playlist.</summary>
            AdvancedRadioWithPlaylist
        }

        internal delegate void PlayerVisibilityChangedEventHandler(object sender, bool visible);
        internal delegate void SecondsRemainingStatusChangedEventHandler(object sender, bool enabled);
        internal delegate void PlaybackModeChangedEventHandler(object sender, PlaybackMode mode);

        #endregion

        #region Events

        /// <summary>
        /// Raised from the buttons control's Switch to Mini Player button on a left click, and only
        /// when a handler is attached.
        /// </summary>
        internal event EventHandler SwitchToMiniPlayer;
        /// <summary>The player opened (true) or closed (false).</summary>
        internal event PlayerVisibilityChangedEventHandler PlayerVisibilityChanged;
        /// <summary>The length of what plays became known (true: the time left can be shown) or unknown.</summary>
        internal event SecondsRemainingStatusChangedEventHandler SecondsRemainingStatusChanged;
        /// <summary>
        /// Raised on every SetPlaybackMode call, even when the mode stays the same, as when
        /// UpdateRadioShuffle re-applies the current modes.
        /// </summary>
        internal event PlaybackModeChangedEventHandler PlaybackModeChanged;

        #endregion

        #region Constants

        /// <summary>
        /// Bounds that SetVolume clamps to; the clamped value goes both to the player's settings
        /// and to the buttons control.
        /// </summary>
        private const int MinVolume = 0;
        private const int MaxVolume = 100;
        /// <summary>
        /// Interval of ProgressTimer: each tick refreshes the progress bar and, for stations, the
        /// station and track names, so a name a ripper or stream learns shows within about half a
        /// second.
        /// </summary>
        private const int ProgressInterval = 500;   // milliseconds
        /// <summary>
        /// Mode name passed to the player's settings.setMode; only the track modes set it on the
        /// player, the radio playlist keeps its own shuffle flag instead.
        /// </summary>
        private const string ShuffleMode = "shuffle";

        #endregion

        #region Controls

        private IContainer components = null;
        private ExPanel pnlMain;
        private PlayerInfoCtrl PlayerInfoCtr;
        private AxWindowsMediaPlayer WMP;
        private PlayerButtonsCtrl PlayerButtonsCtr;
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread and can touch the child
        /// controls directly.
        /// </summary>
        private Timer ProgressTimer;

        #endregion

        #region Members

        /// <summary>
        /// Main form object: it supplies the rip list (pDownloadList), the iPod monitor, saving a
        /// single track, updating a favorite's URLs and navigating to what plays.
        /// </summary>
        private readonly MusicManager MM;
        /// <summary>
        /// Every query and handler branches on this; Launch methods change it only through
        /// SetPlaybackMode, after StopPlayback has run.
        /// </summary>
        private PlaybackMode CurrentPlaybackMode = PlaybackMode.None;
        private UIMode CurrentUIMode = UIMode.Offline;
        /// <summary>
        /// Set by LaunchStation for every station, even when a ripper's address is played and the
        /// helper is never run; StopPlayback clears it.
        /// </summary>
        private WMPHelper CurrentWMPHelper;
        /// <summary>
        /// Non-null only while a playlist of an iPhone / iPod touch is played; its ProgressChanged
        /// reports feed IPhonePlaylist.
        /// </summary>
        private IPodWMPHelper CurrentIPodWMPHelper;
        /// <summary>
        /// Set only when a station being ripped is launched; its presence allows thumbs down and
        /// supplies the station and track names.
        /// </summary>
        private Ripper CurrentWMPRipper;
        /// <summary>
        /// Guid.Empty whenever no music list plays, because StopPlayback resets it; LaunchLocalWMP
        /// therefore sets it after stopping.
        /// </summary>
        private Guid MusicExplorerCtrGuid = Guid.Empty;
        /// <summary>
        /// Starting volume, applied to the player and the buttons in Initialize.
        /// </summary>
        private int Volume = 50;
        private bool VisualizationShown = true;
        private bool TrackPositionChanging;
        /// <summary>
        /// Last state sent to the buttons and to SecondsRemainingStatusChanged;
        /// UpdateSecondsRemaining compares against it so both only hear of changes.
        /// </summary>
        private bool SecondsRemainingEnabled;
        /// <summary>
        /// True by default: favorites launch in Favorite mode, with next / previous through the
        /// favorites, until EnableRadioPlaylist(false) is called.
        /// </summary>
        private bool RadioPlaylistEnabled = true;
        /// <summary>
        /// RadioShuffleEnabled allows the shuffle button for the radio playlist; RadioShuffleOn is
        /// the user's toggle, forced off when the permission is withdrawn.
        /// </summary>
        private bool RadioShuffleEnabled;
        private bool RadioShuffleOn;
        /// <summary>
        /// Kept across launches and applied to the player and the button by every PlayPlaylist
        /// call.
        /// </summary>
        private bool TracksShuffleOn;
        /// <summary>
        /// Null until the first UpdatePlayState, so that call always sends a state to the buttons.
        /// </summary>
        private bool? LastPlaying;
        /// <summary>
        /// Key of the station that plays (a list item's name or a favorite's PlaylistFileId); null
        /// while tracks play, which makes ClickSave and the station branch of GetNowPlayingTags do
        /// nothing.
        /// </summary>
        private string CurrentStationKey;
        private string CurrentStationName;
        /// <summary>
        /// Favorite keys in play order, each key at most once with the latest last, because
        /// LaunchFavoriteWMP removes a key before adding it; shuffled Previous walks back through
        /// it.
        /// </summary>
        private readonly List<string> PlayedFavorites = new List<string>();
        private readonly Random Randomizer = new Random();

        // iPhone / iPod touch: the copied tracks, their media and their index in the playlist's list
        private IWMPPlaylist IPhonePlaylist;
        /// <summary>
        /// List indexes already copied and inserted; counting those below a new index gives the new
        /// copy's insert position.
        /// </summary>
        private readonly List<int> IPhoneCopiedIndexes = new List<int>();
        /// <summary>
        /// Maps each inserted media object to its list index, so UpdateTrackInfo can tell the
        /// helper which list row plays.
        /// </summary>
        private readonly Dictionary<IWMPMedia, int> IPhoneMediaIndexes = new Dictionary<IWMPMedia, int>();
        /// <summary>
        /// The list index whose copy starts playback when it arrives.
        /// </summary>
        private int IPhoneStartIndex;

        #endregion

        #region Properties

        internal AxWindowsMediaPlayer pWMP { get { return this.WMP; } }
        internal PlayerButtonsCtrl pPlayerButtonsCtr { get { return this.PlayerButtonsCtr; } }
        internal PlayerInfoCtrl pPlayerInfoCtr { get { return this.PlayerInfoCtr; } }
        internal PlaybackMode pCurrentPlaybackMode { get { return this.CurrentPlaybackMode; } }
        internal UIMode pCurrentUIMode { get { return this.CurrentUIMode; } }
        /// <summary>Copies and plays the tracks of an iPhone / iPod touch; null if none is played.</summary>
        internal IPodWMPHelper pIPodWMPHelper { get { return this.CurrentIPodWMPHelper; } }
        /// <summary>The station played directly (radio list or favorite); null if none.</summary>
        internal WMPHelper pWMPHelper { get { return this.CurrentWMPHelper; } }
        /// <summary>The ripper of the station that plays, where it is being ripped; else null.</summary>
        internal Ripper pCurrentWMPRipper { get { return this.CurrentWMPRipper; } }
        /// <summary>Id of the music list whose tracks play.</summary>
        internal Guid pMusicExplorerCtrGuid { get { return this.MusicExplorerCtrGuid; } }
        internal bool pVisualizationShown { get { return this.VisualizationShown; } }

        /// <summary>The volume, from MinVolume to MaxVolume.</summary>
        internal int pVolume
        {
            get { return this.Volume; }
            // Goes through SetVolume, so an out-of-range value is clamped and the player and
            // buttons are updated as well.
            set { this.SetVolume(value); }
        }

        /// <summary>
        /// Buffering, transitioning and waiting count as playing, so a Play click while a stream
        /// loads is not sent again and ClickPlay pauses instead.
        /// </summary>
        private bool pPlaying
        {
            get
            {
                WMPPlayState state = this.WMP.playState;
                return state == WMPPlayState.wmppsPlaying || state == WMPPlayState.wmppsBuffering ||
                       state == WMPPlayState.wmppsTransitioning || state == WMPPlayState.wmppsWaiting;
            }
        }

        /// <summary>
        /// Track modes read positions, durations and file tags from the current media; the four
        /// station modes do not, and take the station branches in UpdateTrackInfo,
        /// GetNowPlayingTags and ProgressTimer_Tick.
        /// </summary>
        private bool pPlayingTracks
        {
            get
            {
                return this.CurrentPlaybackMode == PlaybackMode.Local || this.CurrentPlaybackMode == PlaybackMode.Music ||
                       this.CurrentPlaybackMode == PlaybackMode.IPod;
            }
        }

        #endregion

        #region Constructor / initialization

        /// <summary>
        /// Only builds the child controls; Initialize must follow to attach the player events and
        /// set its options. An exception here is logged rather than thrown, leaving the control
        /// partly built.
        /// </summary>
        internal PlayerCtrl(MusicManager mm)
        {
            try
            {
                this.MM = mm;
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger.LogException("3118ad19-ad40-4016-8a46-bf729a1bef0f", ex);
            }
        }

        /// <summary>
        /// The timer is disposed through components; the child controls, being in Controls, are
        /// disposed by the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The player is added to the panel first with Fill, then the info control with Top and the
        /// buttons with Bottom; Windows Forms docks the last-added control first, so the info and
        /// buttons take their edges and the player fills the space left between them. The timer
        /// belongs to components so Dispose releases it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.pnlMain = new ExPanel();
            this.PlayerInfoCtr = new PlayerInfoCtrl();
            this.WMP = new AxWindowsMediaPlayer();
            this.PlayerButtonsCtr = new PlayerButtonsCtrl();
            this.ProgressTimer = new Timer(this.components);
            ((ISupportInitialize)(this.WMP)).BeginInit();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.WMP);
            this.pnlMain.Controls.Add(this.PlayerInfoCtr);
            this.pnlMain.Controls.Add(this.PlayerButtonsCtr);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "13d1020f-5984-4df4-bf18-43bf49d72310";
            this.pnlMain.Size = new Size(500, 300);
            this.pnlMain.TabIndex = 0;
            // 
            // PlayerInfoCtr
            // 
            this.PlayerInfoCtr.Dock = DockStyle.Top;
            this.PlayerInfoCtr.Location = new Point(0, 0);
            this.PlayerInfoCtr.Name = "PlayerInfoCtr";
            this.PlayerInfoCtr.pID = "9460dfbd-f090-498b-8739-b73e3f96d390";
            this.PlayerInfoCtr.Size = new Size(500, 44);
            this.PlayerInfoCtr.TabIndex = 0;
            // 
            // WMP
            // 
            this.WMP.Dock = DockStyle.Fill;
            this.WMP.Location = new Point(0, 44);
            this.WMP.Name = "WMP";
            this.WMP.Size = new Size(500, 202);
            this.WMP.TabIndex = 1;
            // 
            // PlayerButtonsCtr
            // 
            this.PlayerButtonsCtr.Dock = DockStyle.Bottom;
            this.PlayerButtonsCtr.Location = new Point(0, 246);
            this.PlayerButtonsCtr.Name = "PlayerButtonsCtr";
            this.PlayerButtonsCtr.pID = "fb0ac886-80e6-47d3-b6ac-238f5148e058";
            this.PlayerButtonsCtr.Size = new Size(500, 54);
            this.PlayerButtonsCtr.TabIndex = 2;
            // 
            // ProgressTimer
            // 
            this.ProgressTimer.Interval = ProgressInterval;
            this.ProgressTimer.Tick += new EventHandler(this.ProgressTimer_Tick);
            // 
            // PlayerCtrl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "PlayerCtrl";
            this.Size = new Size(500, 300);
            ((ISupportInitialize)(this.WMP)).EndInit();
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets the player up: its own buttons drive it, the control shows no buttons of its own.
        /// </summary>
        internal void Initialize()
        {
            try
            {
                // A uiMode of none hides the control's own buttons; PlayerButtonsCtrl drives the
                // player instead.
                this.WMP.uiMode = "none";
                // With autoStart off, setting URL or a playlist does not start playback, so
                // PlayStream, PlayPlaylist and PlaySilenceTrack call play themselves.
                this.WMP.settings.autoStart = false;
                this.WMP.settings.volume = this.Volume;
                this.WMP.settings.setMode(ShuffleMode, false);
                // The handlers are attached here, so Initialize must run once before any launch; a
                // second call would attach each handler twice.
                this.WMP.PlayStateChange += this.WMP_PlayStateChange;
                this.WMP.CurrentItemChange += this.WMP_CurrentItemChange;
                this.WMP.MediaError += this.WMP_MediaError;

                this.PlayerButtonsCtr.Initialize(this);
                this.PlayerButtonsCtr.pBtnSwitchToMiniPlayer.MouseClick += this.btnSwitchToMiniPlayer_MouseClick;
                this.PlayerButtonsCtr.SetVolume(this.Volume);
                this.PlayerButtonsCtr.SetShuffleState(false);
                // CurrentPlaybackMode is already None, so no visibility event is raised, only
                // PlaybackModeChanged.
                this.SetPlaybackMode(PlaybackMode.None, UIMode.Offline);
                // Sent directly, so LastPlaying stays null and the first UpdatePlayState still
                // sends its state.
                this.PlayerButtonsCtr.UpdateAction(Action.Pause);
            }
            catch (Exception ex)
            {
                Logger.LogException("3d71e5f6-30ce-4677-8d95-24a8d01cf2a1", ex);
            }
        }

        #endregion

        #region Launching

        /// <summary>
        /// Plays the tracks of a music list from the given track.
        /// </summary>
        internal void LaunchLocalWMP(IWMPPlaylist playlist, IWMPMedia media, Guid musicExplorerCtrGuid)
        {
            try
            {
                // An empty or null list is ignored before StopPlayback, so whatever plays keeps
                // playing.
                if (playlist == null || playlist.count == 0)
                {
                    return;
                }

                this.StopPlayback();
                // Must follow StopPlayback, which resets the guid to Empty.
                this.MusicExplorerCtrGuid = musicExplorerCtrGuid;
                this.SetPlaybackMode(PlaybackMode.Music, UIMode.Online);
                // With a null media the list plays without a chosen starting item.
                this.PlayPlaylist(playlist, media);
            }
            catch (Exception ex)
            {
                Logger.LogException("9f07119f-2507-4074-81b6-75d3e0e283d2", ex);
            }
        }

        /// <summary>
        /// Plays one file.
        /// </summary>
        internal void LaunchLocalSingleTrackWMP(string filePath)
        {
            try
            {
                // A missing file is ignored without stopping what plays.
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    return;
                }

                this.StopPlayback();
                // A one-item playlist named after the file, so a single file goes through the same
                // PlayPlaylist path and shuffle handling; for a.mp3 the list is named a.
                IWMPPlaylist playlist = this.CreatePlayList(Path.GetFileNameWithoutExtension(filePath));
                playlist.appendItem(this.WMP.newMedia(filePath));
                this.SetPlaybackMode(PlaybackMode.Local, UIMode.Online);
                this.PlayPlaylist(playlist, null);
            }
            catch (Exception ex)
            {
                Logger.LogException("5a8df196-7e2b-4138-b5ff-701b097940f4", ex);
            }
        }

        /// <summary>
        /// Plays an iPod playlist from the track selected in its list (from its first track if none is selected).
        /// </summary>
        internal void LaunchIPodTrackWMP(string playlistName)
        {
            try
            {
                if (!IPodHelper.Playlists.ContainsKey(playlistName))
                {
                    return;
                }

                ExListView lv = IPodHelper.Playlists[playlistName].LV;
                // Only the first selected row counts; with no selection LaunchIPod starts at the
                // first track.
                this.LaunchIPod(playlistName, lv.SelectedItems.Count > 0 ? lv.SelectedItems[0] : null);
            }
            catch (Exception ex)
            {
                Logger.LogException("98329682-da09-42ff-b90e-0bdfff4d6a51", ex);
            }
        }

        /// <summary>
        /// Plays an iPod playlist from its first track.
        /// </summary>
        internal void LaunchIPodPlaylistWMP(string playlistName)
        {
            try
            {
                this.LaunchIPod(playlistName, null);
            }
            catch (Exception ex)
            {
                Logger.LogException("e4c00f51-5bc9-4919-b610-b9e0e1c002bc", ex);
            }
        }

        /// <summary>
        /// Plays a station: of the rip list (the station that is being ripped) or of the radio list.
        /// </summary>
        internal void LaunchRadioWMP(ListViewItem lvi, bool ripListItem)
        {
            try
            {
                // The list item's Name is the station key; an item without one is ignored.
                if (lvi == null || string.IsNullOrEmpty(lvi.Name))
                {
                    return;
                }

                string key = lvi.Name;
                string stationName = lvi.Text;
                // The name comes from the item text, then from the Shoutcast station list, else
                // from the favorites store; for a rip-list item the ripper's own name, when it has
                // one, wins over all of these.
                if (global::MusicManager.MusicManager.ShoutcastSearcher.pStationList.ContainsKey(key))
                {
                    stationName = global::MusicManager.MusicManager.ShoutcastSearcher.pStationList[key].StationName;
                }
                else if (RadioPlaylistStore.Instance.HasStation(key))
                {
                    stationName = RadioPlaylistStore.Instance[key].StationName;
                }

                // Passed even for a radio-list station, so the helper gets the favorite's data
                // when the same key is also a favorite.
                FavoriteRadioStation frs = RadioPlaylistStore.Instance.HasStation(key) ? RadioPlaylistStore.Instance[key] : null;
                // A rip-list item whose key is not in the download list falls back to simple radio
                // without a ripper.
                if (ripListItem && this.MM.pDownloadList.ContainsKey(key))
                {
                    Ripper ripper = this.MM.pDownloadList[key];
                    if (!string.IsNullOrEmpty(ripper.pStationName))
                    {
                        stationName = ripper.pStationName;
                    }

                    // With a ripper, LaunchStation plays its address directly when known, and
                    // thumbs down becomes possible.
                    this.LaunchStation(key, stationName, frs, ripper, PlaybackMode.Radio, UIMode.AdvancedRadio);
                }
                else
                {
                    this.LaunchStation(key, stationName, frs, null, PlaybackMode.SimpleRadio, UIMode.SimpleRadio);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("5c24c9f5-a813-40bf-b3be-26d67985be91", ex);
            }
        }

        /// <summary>
        /// Plays a favorite station; with the radio playlist enabled, next / previous go through the favorites.
        /// </summary>
        internal void LaunchFavoriteWMP(FavoriteRadioStation frs)
        {
            try
            {
                // A favorite's PlaylistFileId serves as its station key; without it nothing plays.
                if (frs == null || string.IsNullOrEmpty(frs.PlaylistFileId))
                {
                    return;
                }

                // A favorite that is also being ripped brings its ripper along.
                Ripper ripper = this.MM.pDownloadList.ContainsKey(frs.PlaylistFileId) ? this.MM.pDownloadList[frs.PlaylistFileId] : null;
                // Removing then adding moves the key to the end of the history: with history A, B,
                // C, launching A leaves B, C, A.
                this.PlayedFavorites.Remove(frs.PlaylistFileId);
                this.PlayedFavorites.Add(frs.PlaylistFileId);

                // With the radio playlist off no ripper is passed, so thumbs down stays off and
                // next / previous do not walk the favorites.
                if (this.RadioPlaylistEnabled)
                {
                    this.LaunchStation(frs.PlaylistFileId, frs.StationName, frs, ripper, PlaybackMode.Favorite, UIMode.AdvancedRadioWithPlaylist);
                }
                else
                {
                    this.LaunchStation(frs.PlaylistFileId, frs.StationName, frs, null, PlaybackMode.SimpleFavorite, UIMode.SimpleRadio);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("3cb8d193-f707-4c7b-add2-97993899165d", ex);
            }
        }

        /// <summary>
        /// Plays a short silence: the player takes the default audio device again (Windows XP sound recording).
        /// Nothing is done while the player plays.
        /// </summary>
        internal void PlaySilenceTrack()
        {
            try
            {
                // CurrentPlaybackMode stays None during this playback, so WMP_PlayStateChange
                // ignores it and neither the buttons nor the timer react.
                if (this.CurrentPlaybackMode != PlaybackMode.None)
                {
                    return;
                }

                string path = Path.Combine(global::MusicManager.MusicManager.pGuaranteedToExistTempPath, "Silence.wav");
                // The file is written once to the temp folder and reused on later calls.
                if (!File.Exists(path))
                {
                    WriteSilence(path);
                }

                // Because the mode stays None, CloseWMP skips this playback; Exit ends it through
                // its own WMP.close call.
                this.WMP.URL = path;
                this.WMP.Ctlcontrols.play();
            }
            catch (Exception ex)
            {
                Logger.LogException("56a424f6-ddce-4b8a-b733-3efbf5356ed9", ex);
            }
        }

        #endregion

        #region Closing

        /// <summary>Closes the player, whatever it plays.</summary>
        internal void CloseWMP()
        {
            try
            {
                if (this.CurrentPlaybackMode == PlaybackMode.None)
                {
                    return;
                }

                this.ClosePlayer();
            }
            catch (Exception ex)
            {
                Logger.LogException("4d374cc4-8d79-4a9d-8956-fa86dd188dce", ex);
            }
        }

        /// <summary>Closes the player if it plays local tracks (Local: a file or a music list) or iPod tracks.</summary>
        internal void CloseWMP(PlaybackMode mode)
        {
            try
            {
                // PlaysMode treats Local and Music as one group, so asking for either closes a
                // single file as well as a music list.
                if (!this.PlaysMode(mode))
                {
                    return;
                }

                this.ClosePlayer();
            }
            catch (Exception ex)
            {
                Logger.LogException("80f583db-b109-42f1-ada7-f7f647bda3c7", ex);
            }
        }

        /// <summary>Closes the player if it plays the given file (so that the file can be changed).</summary>
        internal void CloseWMP(PlaybackMode mode, FileInfo fi)
        {
            try
            {
                if (fi == null || !this.PlaysMode(mode) || this.WMP.currentMedia == null)
                {
                    return;
                }

                // Compared with the media's source URL, ignoring case as Windows paths do; a
                // different file leaves the player as it is.
                if (!string.Equals(this.WMP.currentMedia.sourceURL, fi.FullName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                this.ClosePlayer();
            }
            catch (Exception ex)
            {
                Logger.LogException("6b113aea-f085-45b9-a55d-833b6e4dda2c", ex);
            }
        }

        /// <summary>Closes the player if it plays the given iPod playlist.</summary>
        internal void CloseWMP(Playlist playlist)
        {
            try
            {
                if (playlist == null || this.CurrentPlaybackMode != PlaybackMode.IPod)
                {
                    return;
                }

                // While copies from an iPhone / iPod touch play, the helper's playlist object is
                // compared by reference; otherwise the player's playlist name is compared with the
                // iPod playlist's name, case-sensitively.
                bool playing = this.CurrentIPodWMPHelper != null
                    ? this.CurrentIPodWMPHelper.pCurrentPlaylist == playlist
                    : this.WMP.currentPlaylist != null && this.WMP.currentPlaylist.name == playlist.Name;
                if (!playing)
                {
                    return;
                }

                this.ClosePlayer();
            }
            catch (Exception ex)
            {
                Logger.LogException("d88f14b3-e20b-43d3-89e9-77e9ee0cf42c", ex);
            }
        }

        /// <summary>Closes the player if it plays the given iPod track.</summary>
        internal void CloseWMP(Track track)
        {
            try
            {
                if (track == null || this.CurrentPlaybackMode != PlaybackMode.IPod || this.WMP.currentMedia == null)
                {
                    return;
                }

                // For an iPhone / iPod touch the player plays the helper's copy, so the copy's
                // path is compared; otherwise the track's own file path.
                string path = this.CurrentIPodWMPHelper != null ? this.CurrentIPodWMPHelper.GetCopyPath(track) : track.FilePath;
                if (!string.Equals(this.WMP.currentMedia.sourceURL, path, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                this.ClosePlayer();
            }
            catch (Exception ex)
            {
                Logger.LogException("6e9634de-cf42-4568-b4a3-3367fad09a9d", ex);
            }
        }

        /// <summary>
        /// True if the program can close now; else the player's background work is being stopped.
        /// </summary>
        internal bool CanExit()
        {
            try
            {
                // Both helpers are asked to cancel in the same call, and false is returned when
                // either was busy.
                bool canExit = true;
                if (this.CurrentIPodWMPHelper != null && this.CurrentIPodWMPHelper.IsBusy)
                {
                    this.CurrentIPodWMPHelper.CancelAsync();
                    canExit = false;
                }

                if (this.CurrentWMPHelper != null && this.CurrentWMPHelper.IsBusy)
                {
                    this.CurrentWMPHelper.CancelAsync();
                    canExit = false;
                }

                return canExit;
            }
            catch (Exception ex)
            {
                Logger.LogException("ce5f376f-9d2b-4ffc-85a0-e141b4f9c2a2", ex);
            }

            // After a logged exception the answer is true, so a failure here does not block the
            // close.
            return true;
        }

        /// <summary>Stops playing and lets go of the files, at the program's close.</summary>
        internal void Exit()
        {
            try
            {
                // Stopped first so no tick runs while the player closes.
                this.ProgressTimer.Stop();
                this.CloseWMP();
                // Called even when CloseWMP did nothing because the mode was None, so the silence
                // track or any other open media is released too.
                this.WMP.close();
            }
            catch (Exception ex)
            {
                Logger.LogException("92e6d12a-144f-4b59-9ff5-9485c0b8ba6d", ex);
            }
        }

        #endregion

        #region Playback control

        /// <summary>Plays, pauses, or goes to the next / previous track (or favorite station).</summary>
        internal void SetAction(Action action)
        {
            try
            {
                if (this.CurrentPlaybackMode == PlaybackMode.None)
                {
                    return;
                }

                switch (action)
                {
                    case Action.Play:
                        // Play and Pause are only sent when the state differs, judged by pPlaying,
                        // which counts buffering as playing.
                        if (!this.pPlaying)
                        {
                            this.WMP.Ctlcontrols.play();
                        }
                        break;

                    case Action.Pause:
                        if (this.pPlaying)
                        {
                            this.WMP.Ctlcontrols.pause();
                        }
                        break;

                    case Action.Next:
                    case Action.Previous:
                        // Both Next and Previous go ahead only while the Next button is enabled.
                        if (!this.PlayerButtonsCtr.pBtnNext.Enabled)
                        {
                            return;
                        }

                        // The buttons show the action at once, before the player moves to another
                        // item.
                        this.PlayerButtonsCtr.UpdateAction(action);
                        if (this.CurrentPlaybackMode == PlaybackMode.Favorite)
                        {
                            // In Favorite mode next / previous launch another station; elsewhere
                            // the player moves within its own playlist.
                            this.PlayOtherFavorite(action == Action.Next);
                        }
                        else if (action == Action.Next)
                        {
                            this.WMP.Ctlcontrols.next();
                        }
                        else
                        {
                            this.WMP.Ctlcontrols.previous();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("277d8529-0481-4f2c-81ba-1bb4762cb5ce", ex);
            }
        }

        /// <summary>Sets the volume, kept from MinVolume to MaxVolume.</summary>
        internal void SetVolume(int volume)
        {
            try
            {
                // Clamped: 150 gives 100 and -5 gives 0.
                this.Volume = Math.Max(MinVolume, Math.Min(MaxVolume, volume));
                this.WMP.settings.volume = this.Volume;
                this.PlayerButtonsCtr.SetVolume(this.Volume);
            }
            catch (Exception ex)
            {
                Logger.LogException("31c4f421-d9cf-42c9-a955-71cf2e1154da", ex);
            }
        }

        /// <summary>Moves the track that plays to the given second.</summary>
        internal void SetTrackPosition(int seconds)
        {
            try
            {
                // Stations are not moved; only the track modes have a position to set.
                if (!this.pPlayingTracks || this.WMP.currentMedia == null)
                {
                    return;
                }

                // Clamped to 0 .. the media's duration in seconds: with a duration of 200.4, 250
                // gives 200.4 and -3 gives 0. UpdateProgress follows so the bar shows the new
                // position at once.
                this.WMP.Ctlcontrols.currentPosition = Math.Max(0, Math.Min(seconds, this.WMP.currentMedia.duration));
                this.UpdateProgress();
            }
            catch (Exception ex)
            {
                Logger.LogException("5e5c10e4-0c97-43e8-bbfe-e19fb05eb2d1", ex);
            }
        }

        /// <summary>While the user drags a progress bar, the progress is not updated.</summary>
        internal void SetTrackPositionChanging(bool changing)
        {
            try
            {
                // UpdateProgress leaves the bar alone while this is true; ClosePlayer resets it.
                this.TrackPositionChanging = changing;
            }
            catch (Exception ex)
            {
                Logger.LogException("bafaf325-7f56-4339-be41-913842a31ea4", ex);
            }
        }

        /// <summary>
        /// Entering full screen needs playback and a shown visualization; leaving it is always
        /// passed on to the player.
        /// </summary>
        internal void SetFullScreen(bool fullScreen)
        {
            try
            {
                if (fullScreen && (!this.pPlaying || !this.VisualizationShown))
                {
                    return;
                }

                this.WMP.fullScreen = fullScreen;
            }
            catch (Exception ex)
            {
                Logger.LogException("55ac7c5e-4fc5-4c33-8ce9-3b015246aeea", ex);
            }
        }

        /// <summary>Shows or hides the player's video / visualization.</summary>
        internal void ShowVisualization(bool show)
        {
            try
            {
                this.VisualizationShown = show;
                // Hiding the player control itself hides video and visualization; SetFullScreen
                // refuses full screen while it is hidden.
                this.WMP.Visible = show;
            }
            catch (Exception ex)
            {
                Logger.LogException("47ed85e1-fc66-4e9d-89b7-ff432d18504e", ex);
            }
        }

        /// <summary>Enables the radio playlist (next / previous through the favorites).</summary>
        internal void EnableRadioPlaylist(bool enable)
        {
            try
            {
                this.RadioPlaylistEnabled = enable;
                // Disabling turns a playing favorite into SimpleFavorite at once; enabling only
                // takes effect at the next LaunchFavoriteWMP.
                if (enable || this.CurrentPlaybackMode != PlaybackMode.Favorite)
                {
                    return;
                }

                // Dropped before SetPlaybackMode so its thumbs-down check no longer finds a
                // ripper.
                this.CurrentWMPRipper = null;
                this.SetPlaybackMode(PlaybackMode.SimpleFavorite, UIMode.SimpleRadio);
            }
            catch (Exception ex)
            {
                Logger.LogException("463fc6e7-1903-43b8-80bd-47e457f1c90c", ex);
            }
        }

        /// <summary>Enables the shuffle of the radio playlist.</summary>
        internal void UpdateRadioShuffle(bool enable)
        {
            try
            {
                this.RadioShuffleEnabled = enable;
                // Withdrawing the permission also clears the toggle, so shuffle starts off when it
                // is enabled again.
                if (!enable)
                {
                    this.RadioShuffleOn = false;
                }

                if (this.CurrentPlaybackMode == PlaybackMode.Favorite)
                {
                    // Re-applying the same modes recomputes canShuffle for the buttons;
                    // PlaybackModeChanged is raised again with the same mode.
                    this.SetPlaybackMode(this.CurrentPlaybackMode, this.CurrentUIMode);
                    this.PlayerButtonsCtr.SetShuffleState(this.RadioShuffleOn);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("18f0972d-b284-4bc8-a1cf-8f34efa84250", ex);
            }
        }

        /// <summary>Shows, in its list, the track or station that plays.</summary>
        internal void FindNowPlaying()
        {
            try
            {
                this.MM.NavigateToNowPlaying();
            }
            catch (Exception ex)
            {
                Logger.LogException("dedb6fb6-42ca-4b00-a23b-d46ba18444fa", ex);
            }
        }

        #endregion

        #region Queries

        /// <summary>A new playlist of the player.</summary>
        internal IWMPPlaylist CreatePlayList(string name)
        {
            try
            {
                // An empty URL gives a new empty playlist; after a logged failure null is
                // returned.
                return this.WMP.newPlaylist(name, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogException("e47108b7-dd7a-4487-a94b-879810e41dc4", ex);
            }

            return null;
        }

        /// <summary>The index, in the current playlist, of the track of the given file; null if not there.</summary>
        internal int? TrackIndexFromTrackPath(string path)
        {
            try
            {
                IWMPPlaylist playlist = this.WMP.currentPlaylist;
                if (playlist == null || string.IsNullOrEmpty(path))
                {
                    return null;
                }

                // Linear, case-insensitive scan; the first match wins, so a file listed twice
                // gives the lower index.
                for (int i = 0; i < playlist.count; i++)
                {
                    if (string.Equals(playlist[i].sourceURL, path, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a72fbec0-eb40-4a71-bff9-bb61a1a4845d", ex);
            }

            return null;
        }

        /// <summary>
        /// The tags of what plays: a track's file tags, or the genre and bitrate of a station; null if none.
        /// </summary>
        internal ID3Base.ID3Tags? GetNowPlayingTags()
        {
            try
            {
                if (this.pPlayingTracks)
                {
                    IWMPMedia media = this.WMP.currentMedia;
                    // A missing media, or a source that is not an existing file, gives null.
                    if (media == null || !File.Exists(media.sourceURL))
                    {
                        return null;
                    }

                    return ID3Base.LoadFileTags(new FileInfo(media.sourceURL));
                }

                // No station key means neither a track nor a station plays.
                if (string.IsNullOrEmpty(this.CurrentStationKey))
                {
                    return null;
                }

                // Tags stored with a favorite come first; the Shoutcast list only yields genre and
                // bitrate.
                if (RadioPlaylistStore.Instance.HasStation(this.CurrentStationKey) &&
                    RadioPlaylistStore.Instance[this.CurrentStationKey].Tags.HasValue)
                {
                    return RadioPlaylistStore.Instance[this.CurrentStationKey].Tags;
                }

                if (global::MusicManager.MusicManager.ShoutcastSearcher.pStationList.ContainsKey(this.CurrentStationKey))
                {
                    ShoutcastSearcher.RadioStation station = global::MusicManager.MusicManager.ShoutcastSearcher.pStationList[this.CurrentStationKey];
                    // A negative bitrate is clamped before the cast to uint: -1 gives 0 instead of
                    // wrapping to 4294967295.
                    return new ID3Base.ID3Tags
                    {
                        Genre = station.Genre,
                        Bitrate = (uint)Math.Max(0, station.BitRate)
                    };
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f53891c9-01c1-4513-9702-64949b83d0a9", ex);
            }

            return null;
        }

        #endregion

        #region Buttons

        internal void ClickPrevious(object sender, MouseEventArgs e)
        {
            try
            {
                // Left clicks only; SetAction then also ignores the click while the player is
                // closed.
                if (e.Button == MouseButtons.Left)
                {
                    this.SetAction(Action.Previous);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("479a1bc9-b19e-41d6-a9cc-3eb5e33c1d79", ex);
            }
        }

        internal void ClickPlay(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Toggles by the current state: pause while playing or loading, otherwise
                    // play.
                    this.SetAction(this.pPlaying ? Action.Pause : Action.Play);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a728e4c5-9aed-4b6e-8e8c-a7fa8ce25284", ex);
            }
        }

        internal void ClickNext(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    this.SetAction(Action.Next);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("9e57a3c7-6ff8-4597-8c4b-f78d88bf92e9", ex);
            }
        }

        /// <summary>Turns the shuffle of the tracks (or of the radio playlist) on or off.</summary>
        internal void ClickShuffle(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Left || !this.PlayerButtonsCtr.pBtnShuffle.Enabled)
                {
                    return;
                }

                bool shuffleOn;
                // The radio playlist's shuffle is this control's own flag, read by
                // PlayOtherFavorite, and the player's shuffle mode is left alone; for tracks the
                // player's mode is toggled and the flag carries over to later launches.
                if (this.CurrentPlaybackMode == PlaybackMode.Favorite)
                {
                    shuffleOn = this.RadioShuffleOn = !this.RadioShuffleOn;
                }
                else
                {
                    shuffleOn = this.TracksShuffleOn = !this.TracksShuffleOn;
                    this.WMP.settings.setMode(ShuffleMode, shuffleOn);
                }

                this.PlayerButtonsCtr.SetShuffleState(shuffleOn);
            }
            catch (Exception ex)
            {
                Logger.LogException("e58373a0-bc73-4d72-9522-33198678700b", ex);
            }
        }

        /// <summary>Thumbs down: the ripper drops the track that plays; in the radio playlist, the next favorite plays.</summary>
        internal void ClickThumbDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Left || !global::MusicManager.MusicManager.ThumbDownEnabled)
                {
                    return;
                }

                // The ripper receives ThumbsDown as its player action; in Favorite mode the next
                // favorite also plays, through SetAction, which needs the Next button enabled.
                if (this.CurrentWMPRipper != null)
                {
                    this.CurrentWMPRipper.pRadioPlayerAction = AdvancedRadioPlayerAction.ThumbsDown;
                }

                if (this.CurrentPlaybackMode == PlaybackMode.Favorite)
                {
                    this.SetAction(Action.Next);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("b331604f-ae4f-4b37-bfd3-47514e584393", ex);
            }
        }

        /// <summary>Saves the track the station plays: it is ripped to the rip folder.</summary>
        internal void ClickSave(object sender, MouseEventArgs e)
        {
            try
            {
                // Needs a station key, so it does nothing while tracks play.
                if (e.Button != MouseButtons.Left || string.IsNullOrEmpty(this.CurrentStationKey))
                {
                    return;
                }

                // The main form saves by station key; a ripper, when there is one, is also given
                // SaveTrack.
                this.MM.SaveOneTrack(this.CurrentStationKey);
                if (this.CurrentWMPRipper != null)
                {
                    this.CurrentWMPRipper.pRadioPlayerAction = AdvancedRadioPlayerAction.SaveTrack;
                }

                this.PlayerButtonsCtr.pBtnSave.Flash(3);
            }
            catch (Exception ex)
            {
                Logger.LogException("8e91a6e7-c98d-4048-9969-6cf47cbebd84", ex);
            }
        }

        #endregion

        #region Private methods

        /// <summary>Plays an iPod playlist from the given track of its list (from its first track if null).</summary>
        private void LaunchIPod(string playlistName, ListViewItem startItem)
        {
            try
            {
                if (!IPodHelper.Playlists.ContainsKey(playlistName))
                {
                    return;
                }

                // Stops before choosing between the iPhone / iPod touch path and the plain iPod
                // path.
                this.StopPlayback();
                if (this.MM.pIPodMonitor.pIPhoneITouch)
                {
                    ExListView lv = IPodHelper.Playlists[playlistName].LV;
                    // IndexOf gives -1 for an item not in the list; LaunchIPhone clamps that to 0.
                    this.LaunchIPhone(playlistName, startItem != null ? lv.Items.IndexOf(startItem) : 0);
                    return;
                }

                // The player playlist kept with the iPod playlist is prepared first; if it is null
                // or empty the player stays stopped.
                IPodHelper.InitializeIPodPlaylist(this.WMP, playlistName);
                IWMPPlaylist playlist = IPodHelper.Playlists[playlistName].WMPPlaylist;
                if (playlist == null || playlist.count == 0)
                {
                    return;
                }

                IWMPMedia media = startItem != null ? startItem.GetTrackMedia() : null;
                this.SetPlaybackMode(PlaybackMode.IPod, UIMode.Online);
                // Without a chosen media the first item is passed, so playback always starts at a
                // known track.
                this.PlayPlaylist(playlist, media != null ? media : playlist[0]);
            }
            catch (Exception ex)
            {
                Logger.LogException("f7c43ac4-4f34-4fca-8ab5-88dc4f63c794", ex);
            }
        }

        /// <summary>
        /// The tracks of an iPhone / iPod touch are copied first; the track to play plays once copied.
        /// </summary>
        private void LaunchIPhone(string playlistName, int startIndex)
        {
            try
            {
                ExListView lv = IPodHelper.Playlists[playlistName].LV;
                List<KeyValuePair<string, string>> tracks = new List<KeyValuePair<string, string>>();
                foreach (ListViewItem lvi in lv.Items)
                {
                    string path = lvi.SubItems[AuthorizationHelper.GetLabel(184)].Text;    // Track_Path
                    // The copy's file name is another column's text plus the source file's
                    // extension.
                    string name = lvi.SubItems[AuthorizationHelper.GetLabel(187)].Text + Path.GetExtension(path);
                    tracks.Add(new KeyValuePair<string, string>(path, name));
                }

                // An empty list plays nothing.
                if (tracks.Count == 0)
                {
                    return;
                }

                // The playlist starts empty; IPodWMPHelper_ProgressChanged inserts the copies as
                // they are reported.
                this.IPhonePlaylist = this.CreatePlayList(playlistName);
                this.IPhoneCopiedIndexes.Clear();
                this.IPhoneMediaIndexes.Clear();
                // Clamped to the list: with 10 tracks, -1 gives 0 and 15 gives 9.
                this.IPhoneStartIndex = Math.Max(0, Math.Min(startIndex, tracks.Count - 1));

                this.CurrentIPodWMPHelper = new IPodWMPHelper(IPodHelper.iPod.GetPlaylistByName(playlistName));
                // Subscribed before Start so no progress report is missed.
                this.CurrentIPodWMPHelper.ProgressChanged += this.IPodWMPHelper_ProgressChanged;
                this.SetPlaybackMode(PlaybackMode.IPod, UIMode.IPhoneITouch);
                // The chosen track's name shows while its copy is still being made.
                this.PlayerInfoCtr.SetInfo(lv.Items[this.IPhoneStartIndex].Text, playlistName);
                this.CurrentIPodWMPHelper.Start(tracks, this.IPhoneStartIndex);
            }
            catch (Exception ex)
            {
                Logger.LogException("9e511cd5-83ed-4d02-bd59-08af5a080d27", ex);
            }
        }

        /// <summary>
        /// Plays a station: directly from its stream (the address of a station being ripped, or found by a
        /// WMPHelper from the station's playlist file).
        /// </summary>
        private void LaunchStation(string key, string stationName, FavoriteRadioStation frs, Ripper ripper, PlaybackMode mode, UIMode uiMode)
        {
            try
            {
                this.StopPlayback();
                // Set after StopPlayback, which clears them, and before SetPlaybackMode, whose
                // thumbs-down check reads the ripper.
                this.CurrentStationKey = key;
                this.CurrentStationName = stationName;
                this.CurrentWMPRipper = ripper;
                this.SetPlaybackMode(mode, uiMode);
                // The track name starts empty; the timer fills it through GetRadioTrackName.
                this.PlayerInfoCtr.SetInfo(string.Empty, stationName);

                // The favorite's PlaylistFileId, else the key, names the playlist file the helper
                // reads.
                this.CurrentWMPHelper = new WMPHelper(key, stationName, frs != null ? frs.PlaylistFileId : key, frs);
                // A ripper that already knows the stream address skips the helper: it is created
                // but not run, and no completion handler is attached.
                if (ripper != null && !string.IsNullOrEmpty(ripper.pUrl))
                {
                    this.PlayStream(ripper.pUrl);
                    return;
                }

                // Attached before running; WMPHelper_RunWorkerCompleted plays the address found or
                // closes the player.
                this.CurrentWMPHelper.RunWorkerCompleted += this.WMPHelper_RunWorkerCompleted;
                this.CurrentWMPHelper.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("63ec7e34-fb8c-44b8-929a-e69bed6222cd", ex);
            }
        }

        private void PlayStream(string url)
        {
            try
            {
                // Setting URL replaces the current playlist with this single stream; autoStart is
                // off, so play is called.
                this.WMP.URL = url;
                this.WMP.Ctlcontrols.play();
                // The timer keeps the station and track names current while the stream plays.
                this.ProgressTimer.Start();
            }
            catch (Exception ex)
            {
                Logger.LogException("1ecc25b9-b6e1-4aa1-b670-db646c794fd9", ex);
            }
        }

        /// <summary>Plays the next (or previous) favorite of the radio playlist; at random with the shuffle on.</summary>
        private void PlayOtherFavorite(bool next)
        {
            try
            {
                // Copied from the store in its order, so indexes stay fixed while one is chosen.
                List<FavoriteRadioStation> favorites = new List<FavoriteRadioStation>();
                foreach (FavoriteRadioStation frs in RadioPlaylistStore.Instance)
                {
                    favorites.Add(frs);
                }

                if (favorites.Count == 0)
                {
                    return;
                }

                // -1 when the station that plays is not a favorite.
                int current = favorites.FindIndex(f => f.PlaylistFileId == this.CurrentStationKey);
                int index;
                // Shuffled Previous goes back in the history: A, B, C drops C and plays B, and
                // LaunchFavoriteWMP then moves B to the end, leaving A, B. With one entry or none
                // it falls through to the ordered Previous.
                if (!next && this.RadioShuffleOn && this.PlayedFavorites.Count > 1)
                {
                    this.PlayedFavorites.RemoveAt(this.PlayedFavorites.Count - 1);
                    string previousKey = this.PlayedFavorites[this.PlayedFavorites.Count - 1];
                    index = favorites.FindIndex(f => f.PlaylistFileId == previousKey);
                }
                else if (next && this.RadioShuffleOn && favorites.Count > 1)
                {
                    // A random pick other than the current one: with 4 favorites and current 2,
                    // draws repeat until 0, 1 or 3 comes up; with current -1 the first draw is
                    // taken. At least two favorites are required, so another index exists.
                    do
                    {
                        index = this.Randomizer.Next(favorites.Count);
                    }
                    while (index == current);
                }
                else if (next)
                {
                    // Ordered Next wraps: with 4 favorites, 3 gives 0, and a current of -1 also
                    // gives 0.
                    index = (current + 1) % favorites.Count;
                }
                else
                {
                    // Ordered Previous wraps: with 4 favorites, 0 gives 3, and -1 also gives the
                    // last.
                    index = current <= 0 ? favorites.Count - 1 : current - 1;
                }

                // Only the history case can give -1, when the earlier key is no longer a favorite.
                if (index < 0)
                {
                    return;
                }

                // LaunchFavoriteWMP updates the history and applies the radio playlist setting.
                this.LaunchFavoriteWMP(favorites[index]);
            }
            catch (Exception ex)
            {
                Logger.LogException("0c491ed4-42fc-4846-b394-a91a16c9690a", ex);
            }
        }

        private void PlayPlaylist(IWMPPlaylist playlist, IWMPMedia media)
        {
            try
            {
                // The track shuffle flag is applied to the player and the button on every list
                // played.
                this.WMP.settings.setMode(ShuffleMode, this.TracksShuffleOn);
                this.PlayerButtonsCtr.SetShuffleState(this.TracksShuffleOn);
                // Assigned only when it is a different object, so a playlist that is already
                // current is not set again.
                if (!object.ReferenceEquals(this.WMP.currentPlaylist, playlist))
                {
                    this.WMP.currentPlaylist = playlist;
                }

                // playItem starts at the chosen media; otherwise play starts the list without a
                // chosen item.
                if (media != null)
                {
                    this.WMP.Ctlcontrols.playItem(media);
                }
                else
                {
                    this.WMP.Ctlcontrols.play();
                }

                this.ProgressTimer.Start();
                // Info shows at once; WMP_CurrentItemChange updates it as items change.
                this.UpdateTrackInfo();
            }
            catch (Exception ex)
            {
                Logger.LogException("e77f1440-26a3-4395-afeb-92281b5f01e8", ex);
            }
        }

        /// <summary>True if the player plays what the mode names (Local names the files of the PC: Local and Music).</summary>
        private bool PlaysMode(PlaybackMode mode)
        {
            // Local and Music are one group: asking for either matches both; other modes must
            // match exactly.
            if (mode == PlaybackMode.Local || mode == PlaybackMode.Music)
            {
                return this.CurrentPlaybackMode == PlaybackMode.Local || this.CurrentPlaybackMode == PlaybackMode.Music;
            }

            return this.CurrentPlaybackMode == mode;
        }

        /// <summary>Stops what plays (before playing something else).</summary>
        private void StopPlayback()
        {
            try
            {
                this.ProgressTimer.Stop();
                if (this.CurrentWMPHelper != null)
                {
                    // Handlers are detached before cancelling, so a late completion or progress
                    // report from the old helper cannot start its stream or insert tracks; the
                    // handlers also compare the sender with the current helper.
                    this.CurrentWMPHelper.RunWorkerCompleted -= this.WMPHelper_RunWorkerCompleted;
                    if (this.CurrentWMPHelper.IsBusy)
                    {
                        this.CurrentWMPHelper.CancelAsync();
                    }
                    this.CurrentWMPHelper = null;
                }

                if (this.CurrentIPodWMPHelper != null)
                {
                    this.CurrentIPodWMPHelper.ProgressChanged -= this.IPodWMPHelper_ProgressChanged;
                    if (this.CurrentIPodWMPHelper.IsBusy)
                    {
                        this.CurrentIPodWMPHelper.CancelAsync();
                    }
                    this.CurrentIPodWMPHelper = null;
                }

                // Station, list and iPhone state are cleared, but not CurrentPlaybackMode or the
                // buttons; each caller sets the new mode afterwards.
                this.CurrentWMPRipper = null;
                this.CurrentStationKey = null;
                this.CurrentStationName = null;
                this.MusicExplorerCtrGuid = Guid.Empty;
                this.IPhonePlaylist = null;
                this.WMP.Ctlcontrols.stop();
            }
            catch (Exception ex)
            {
                Logger.LogException("55018e4e-82ef-42d5-9eb1-631d0af2d964", ex);
            }
        }

        /// <summary>Closes the player: nothing plays, the player hides.</summary>
        private void ClosePlayer()
        {
            try
            {
                this.StopPlayback();
                // close releases the media after the stop in StopPlayback.
                this.WMP.close();
                // Reset so a drag cut short by the close does not keep the bar frozen at the next
                // playback.
                this.TrackPositionChanging = false;
                this.PlayerInfoCtr.SetInfo(string.Empty, string.Empty);
                this.PlayerButtonsCtr.UpdateProgress(0, 0);
                // Raises PlayerVisibilityChanged(false) when the player was open.
                this.SetPlaybackMode(PlaybackMode.None, UIMode.Offline);
                // WMP_PlayStateChange ignores events once the mode is None, so the buttons are
                // brought up to date here.
                this.UpdatePlayState();
            }
            catch (Exception ex)
            {
                Logger.LogException("6950ba53-6e64-4001-b951-431f696450eb", ex);
            }
        }

        private void SetPlaybackMode(PlaybackMode mode, UIMode uiMode)
        {
            try
            {
                // Read before the mode changes, so the visibility event fires only on a change
                // between None and any other mode.
                bool wasVisible = this.CurrentPlaybackMode != PlaybackMode.None;
                this.CurrentPlaybackMode = mode;
                this.CurrentUIMode = uiMode;

                // Shuffle is refused only for the radio playlist while its shuffle is not enabled.
                bool canShuffle = uiMode != UIMode.AdvancedRadioWithPlaylist || this.RadioShuffleEnabled;
                // Thumbs down needs the global setting and either a ripper or Favorite mode, so
                // callers set CurrentWMPRipper before calling.
                bool canThumbDown = global::MusicManager.MusicManager.ThumbDownEnabled && (this.CurrentWMPRipper != null || mode == PlaybackMode.Favorite);
                this.PlayerButtonsCtr.SetUIMode(uiMode, canShuffle, canThumbDown);
                // Favorite mode shows the radio shuffle toggle; the track modes get theirs in
                // PlayPlaylist.
                if (mode == PlaybackMode.Favorite)
                {
                    this.PlayerButtonsCtr.SetShuffleState(this.RadioShuffleOn);
                }

                // The time left is turned off on every mode change; the next UpdateProgress turns
                // it on again for a track with a known duration.
                this.UpdateSecondsRemaining(false);

                if (PlaybackModeChanged != null)
                {
                    PlaybackModeChanged(this, mode);
                }

                bool visible = mode != PlaybackMode.None;
                if (visible != wasVisible && PlayerVisibilityChanged != null)
                {
                    PlayerVisibilityChanged(this, visible);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f31a5b47-c0c2-41fb-8150-8c800ac3f39c", ex);
            }
        }

        private void UpdateSecondsRemaining(bool enabled)
        {
            try
            {
                if (enabled == this.SecondsRemainingEnabled)
                {
                    return;
                }

                this.SecondsRemainingEnabled = enabled;
                this.PlayerButtonsCtr.ShowSecondsRemaining(enabled);
                if (SecondsRemainingStatusChanged != null)
                {
                    SecondsRemainingStatusChanged(this, enabled);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("e4de7a4e-eef2-446e-93f1-f9cbd77eeede", ex);
            }
        }

        private void UpdateProgress()
        {
            try
            {
                IWMPMedia media = this.WMP.currentMedia;
                double duration = media == null ? 0 : media.duration;
                // Time left only for tracks with a known duration; stations never show it.
                this.UpdateSecondsRemaining(this.pPlayingTracks && duration > 0);
                // While a bar is dragged only the bar update is skipped; the time-left state still
                // follows.
                if (this.TrackPositionChanging)
                {
                    return;
                }

                // Rounded to whole seconds: a position of 61.6 shows as 62.
                this.PlayerButtonsCtr.UpdateProgress((int)Math.Round(this.WMP.Ctlcontrols.currentPosition), (int)Math.Round(duration));
            }
            catch (Exception ex)
            {
                Logger.LogException("7b6ff08e-2366-40b9-acb4-c9a5d4d75215", ex);
            }
        }

        /// <summary>The buttons follow the play state: Play while playing, Pause while paused or stopped.</summary>
        private void UpdatePlayState()
        {
            try
            {
                bool playing = this.pPlaying;
                // A bool? compared with a bool: null never equals, so the first call always sends.
                if (this.LastPlaying == playing)
                {
                    return;
                }

                this.LastPlaying = playing;
                this.PlayerButtonsCtr.UpdateAction(playing ? Action.Play : Action.Pause);
            }
            catch (Exception ex)
            {
                Logger.LogException("28921e08-0972-4f54-8864-ec71cdf82fbf", ex);
            }
        }

        /// <summary>Shows the title and the artist of the track that plays, or the station and its track.</summary>
        private void UpdateTrackInfo()
        {
            try
            {
                IWMPMedia media = this.WMP.currentMedia;
                if (media == null)
                {
                    return;
                }

                if (this.pPlayingTracks)
                {
                    // A missing title falls back to the file name without extension, a missing
                    // author to the album title.
                    string title = media.getItemInfo("Title");
                    if (string.IsNullOrEmpty(title))
                    {
                        title = Path.GetFileNameWithoutExtension(media.sourceURL);
                    }

                    string artist = media.getItemInfo("Author");
                    if (string.IsNullOrEmpty(artist))
                    {
                        artist = media.getItemInfo("WM/AlbumTitle");
                    }

                    this.PlayerInfoCtr.SetInfo(title, artist);
                    // For copies from an iPhone / iPod touch the helper is told which list row
                    // plays.
                    if (this.CurrentIPodWMPHelper != null && this.IPhoneMediaIndexes.ContainsKey(media))
                    {
                        this.CurrentIPodWMPHelper.pListViewTrackIndex = this.IPhoneMediaIndexes[media];
                    }
                }
                else if (this.CurrentPlaybackMode != PlaybackMode.None)
                {
                    // Stations show their track name above the station name.
                    this.PlayerInfoCtr.SetInfo(this.GetRadioTrackName(), this.CurrentStationName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("cf1752e1-4dd2-4d9e-b311-182be7a7c515", ex);
            }
        }

        /// <summary>The track the station plays: the ripper's track, else the title the stream gives.</summary>
        private string GetRadioTrackName()
        {
            try
            {
                // The ripper's file name, without its extension, comes first.
                if (this.CurrentWMPRipper != null && !string.IsNullOrEmpty(this.CurrentWMPRipper.OriginalName))
                {
                    return Path.GetFileNameWithoutExtension(this.CurrentWMPRipper.OriginalName);
                }

                IWMPMedia media = this.WMP.currentMedia;
                if (media == null)
                {
                    return string.Empty;
                }

                string title = media.getItemInfo("Title");
                // A title equal to the source URL counts as no title and gives an empty string.
                if (string.IsNullOrEmpty(title) || title == media.sourceURL)
                {
                    return string.Empty;
                }

                return title;
            }
            catch (Exception ex)
            {
                Logger.LogException("5b9ae7a2-c352-4860-ad5f-60594ea4037e", ex);
            }

            return string.Empty;
        }

        /// <summary>A second of silence, as a wave file.</summary>
        private static void WriteSilence(string path)
        {
            try
            {
                // 8000 samples of 8-bit mono at 8000 Hz: one second, 8000 data bytes.
                const int sampleRate = 8000;
                using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
                {
                    // Char arrays go through BinaryWriter's default UTF-8 encoding, one byte per
                    // ASCII letter; ints and shorts are written little-endian, as the WAVE format
                    // expects.
                    writer.Write(new char[] { 'R', 'I', 'F', 'F' });
                    // RIFF size is the 36 header bytes after this field plus the data: 36 + 8000 =
                    // 8036.
                    writer.Write(36 + sampleRate);
                    writer.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                    writer.Write(16);               // fmt chunk size
                    writer.Write((short)1);         // PCM
                    writer.Write((short)1);         // mono
                    writer.Write(sampleRate);
                    writer.Write(sampleRate);       // bytes per second
                    writer.Write((short)1);         // block align
                    writer.Write((short)8);         // bits per sample
                    writer.Write(new char[] { 'd', 'a', 't', 'a' });
                    // Data chunk size: one byte per sample.
                    writer.Write(sampleRate);
                    for (int i = 0; i < sampleRate; i++)
                    {
                        // 0x80 is the midpoint of unsigned 8-bit PCM, that is, silence.
                        writer.Write((byte)0x80);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a102d506-b1fe-4c00-a30e-f87b4a3d23c5", ex);
            }
        }

        #endregion

        #region Event handlers

        private void WMP_PlayStateChange(object sender, _WMPOCXEvents_PlayStateChangeEvent e)
        {
            try
            {
                // Events of the silence track, or of any playback after closing, are ignored.
                if (this.CurrentPlaybackMode == PlaybackMode.None)
                {
                    return;
                }

                WMPPlayState state = (WMPPlayState)e.newState;
                if (state == WMPPlayState.wmppsPlaying)
                {
                    // Restarted on each Playing, after a pause or as the next item starts.
                    this.ProgressTimer.Start();
                }
                else if (state == WMPPlayState.wmppsStopped)
                {
                    // At stop the bar returns to 0 but keeps the media's duration.
                    this.PlayerButtonsCtr.UpdateProgress(0, this.WMP.currentMedia == null ? 0 : (int)Math.Round(this.WMP.currentMedia.duration));
                }

                // Only settled states update the buttons; buffering and transitions do not.
                if (state == WMPPlayState.wmppsPlaying || state == WMPPlayState.wmppsPaused ||
                    state == WMPPlayState.wmppsStopped || state == WMPPlayState.wmppsReady)
                {
                    this.UpdatePlayState();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("dd65c775-c4a8-4361-b2f2-d606c24935e5", ex);
            }
        }

        private void WMP_CurrentItemChange(object sender, _WMPOCXEvents_CurrentItemChangeEvent e)
        {
            try
            {
                // Fires as the player's playlist moves on; title, artist and bar follow the new
                // item.
                this.UpdateTrackInfo();
                this.UpdateProgress();
            }
            catch (Exception ex)
            {
                Logger.LogException("185f4e84-7df5-4dc1-9001-89a27a888bba", ex);
            }
        }

        private void WMP_MediaError(object sender, _WMPOCXEvents_MediaErrorEvent e)
        {
            try
            {
                IWMPMedia media = e.pMediaObject as IWMPMedia;
                // Only logged: the source of the failing media, or the player's URL when the event
                // gives none.
                Logger.LogMessage(media != null ? media.sourceURL : this.WMP.URL, "08678e8b-91ee-491b-a2c8-150d0ab1cec9");
            }
            catch (Exception ex)
            {
                Logger.LogException("c1ad90d9-e330-409f-99b0-5cca3e591357", ex);
            }
        }

        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops itself when nothing plays.
                if (this.CurrentPlaybackMode == PlaybackMode.None)
                {
                    this.ProgressTimer.Stop();
                    return;
                }

                this.UpdateProgress();
                // For stations the names are refreshed on each tick: the ripper may learn the
                // station name later, and the track name changes with the stream.
                if (!this.pPlayingTracks)
                {
                    if (this.CurrentWMPRipper != null && !string.IsNullOrEmpty(this.CurrentWMPRipper.pStationName))
                    {
                        this.CurrentStationName = this.CurrentWMPRipper.pStationName;
                        this.PlayerInfoCtr.SetStationName(this.CurrentStationName);
                    }

                    this.PlayerInfoCtr.SetTrackName(this.GetRadioTrackName());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f1f8bb1e-ef17-4177-a9fe-b9506c5f038b", ex);
            }
        }

        private void WMPHelper_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                WMPHelper helper = sender as WMPHelper;
                // Results of an older or cancelled helper are dropped.
                if (helper == null || helper != this.CurrentWMPHelper || e.Cancelled)
                {
                    return;
                }

                // Addresses the helper updated for a favorite are passed on to the main form.
                if (helper.pUpdatedFRS && helper.pFRS != null)
                {
                    this.MM.UpdatePlaylistURLs(helper.pFRS);
                }

                // With no address found, the station name and playlist file id are logged and the
                // player closes.
                if (string.IsNullOrEmpty(helper.pURL))
                {
                    Logger.LogMessage(helper.pStationName + Environment.NewLine + helper.pPlaylistFileId, "37fe3551-f7ed-4600-8052-214b6bc54b44");
                    this.ClosePlayer();
                    return;
                }

                this.PlayStream(helper.pURL);
            }
            catch (Exception ex)
            {
                Logger.LogException("bd46d812-8e65-427a-b4f1-52821f2790e9", ex);
            }
        }

        /// <summary>A track of the iPhone / iPod touch was copied: it enters the playlist at its place.</summary>
        private void IPodWMPHelper_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                IPodWMPHelper helper = sender as IPodWMPHelper;
                // UserState carries the list index of the copied track; anything else is ignored.
                if (helper == null || helper != this.CurrentIPodWMPHelper || this.IPhonePlaylist == null || !(e.UserState is int))
                {
                    return;
                }

                int index = (int)e.UserState;
                string path = helper.GetCopyPath(index);
                // Without a copy path nothing is inserted.
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                // The insert position counts the copies with lower indexes, so the playlist keeps
                // list order whatever the copy order: with copies 0, 3 and 5 inserted, index 4
                // goes to position 2.
                int position = this.IPhoneCopiedIndexes.FindAll(i => i < index).Count;
                IWMPMedia media = this.WMP.newMedia(path);
                this.IPhonePlaylist.insertItem(position, media);
                this.IPhoneCopiedIndexes.Add(index);
                this.IPhoneMediaIndexes[media] = index;

                // Playback starts only when the chosen start track arrives; later copies join the
                // list while it plays.
                if (index == this.IPhoneStartIndex)
                {
                    this.PlayPlaylist(this.IPhonePlaylist, media);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("1dbd58b5-9ee1-44c0-914f-6eb36061bec6", ex);
            }
        }

        private void btnSwitchToMiniPlayer_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Left || SwitchToMiniPlayer == null)
                {
                    return;
                }

                SwitchToMiniPlayer(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogException("d1604d4e-6e5b-46ca-be80-72d66bebdaf7", ex);
            }
        }

        #endregion
    }
}
