// Stand-in for WMPLib (the Windows Media Player type library): the player object WindowsMediaPlayer with its
// controls (IWMPControls) and settings (IWMPSettings), the play states and the events callers subscribe to.
// A plain stand-in written from the callers: it renders nothing, but keeps its play state, current playlist and
// item, position (advancing while it plays, moving to the next item at the end of one) and volume, and raises its
// events on the thread that made it (the UI thread, where there is one). Not a COM object.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Stubs;

namespace WMPLib
{
    #region Enums

    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
        wmppsScanForward = 4,
        wmppsScanReverse = 5,
        wmppsBuffering = 6,
        wmppsWaiting = 7,
        wmppsMediaEnded = 8,
        wmppsTransitioning = 9,
        wmppsReady = 10,
        wmppsReconnecting = 11,
        wmppsLast = 12
    }

    #endregion

    #region Event handlers

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(int NewState);
    public delegate void _WMPOCXEvents_CurrentItemChangeEventHandler(object pdispMedia);
    public delegate void _WMPOCXEvents_MediaChangeEventHandler(object Item);
    public delegate void _WMPOCXEvents_MediaErrorEventHandler(object pMediaObject);
    public delegate void _WMPOCXEvents_MediaCollectionMediaAddedEventHandler(object pdispMedia);
    public delegate void _WMPOCXEvents_CdromRipStateChangeEventHandler(IWMPCdromRip pCdromRip, WMPRipState wmprs);
    public delegate void _WMPOCXEvents_CdromRipMediaErrorEventHandler(IWMPCdromRip pCdromRip, object pMedia);

    #endregion

    #region Interfaces

    public interface IWMPControls
    {
        void play();
        void pause();
        void stop();
        void next();
        void previous();
        void playItem(IWMPMedia pIWMPMedia);
        double currentPosition { get; set; }
        IWMPMedia currentItem { get; set; }
    }

    public interface IWMPSettings
    {
        /// <summary>0 to 100.</summary>
        int volume { get; set; }
        bool autoStart { get; set; }
        /// <summary>Modes "shuffle" and "loop" change the order of play; other names are kept.</summary>
        void setMode(string bstrMode, bool varfMode);
        bool getMode(string bstrMode);
    }

    #endregion

    #region Player

    public class WindowsMediaPlayer : IDisposable
    {
        #region Fields

        /// <summary>
        /// Windows Media Player reports the end of an item as the media runs out; here the end is
        /// only noticed on a tick every 200 ms, so MediaEnded and the move to the next item can
        /// come up to that much late.
        /// </summary>
        private const int TickMilliseconds = 200;

        private readonly object pSync = new object();
        private readonly SynchronizationContext pContext;
        private readonly int pThreadId;
        /// <summary>
        /// Nothing is decoded or sent to a sound device: the position is this clock's elapsed time
        /// added to pPosition, so an item "plays" silently for the duration read from its file.
        /// </summary>
        private readonly Stopwatch pClock = new Stopwatch();
        private readonly Random pRandom = new Random();
        private System.Threading.Timer pTimer;
        private bool pDisposed;

        private IWMPPlaylist pPlaylist = new StandInPlaylist(string.Empty);
        private IWMPMedia pMedia;
        private int pIndex = -1;
        private WMPPlayState pState = WMPPlayState.wmppsUndefined;
        private double pPosition;
        private string pURL = string.Empty;

        private readonly PlayerControls pControls;
        private readonly PlayerSettings pSettings;
        private readonly StandInCdromCollection pCdroms;

        #endregion

        #region Events

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public event _WMPOCXEvents_CurrentItemChangeEventHandler CurrentItemChange;
        public event _WMPOCXEvents_MediaChangeEventHandler MediaChange;
        public event _WMPOCXEvents_MediaErrorEventHandler MediaError;
        public event _WMPOCXEvents_MediaCollectionMediaAddedEventHandler MediaCollectionMediaAdded;
        public event _WMPOCXEvents_CdromRipStateChangeEventHandler CdromRipStateChange;
        public event _WMPOCXEvents_CdromRipMediaErrorEventHandler CdromRipMediaError;

        #endregion

        #region Construction

        public WindowsMediaPlayer()
        {
            pContext = SynchronizationContext.Current;
            pThreadId = Thread.CurrentThread.ManagedThreadId;
            pControls = new PlayerControls(this);
            pSettings = new PlayerSettings();
            pCdroms = new StandInCdromCollection(this);
            StandInMediaCollection.pMediaAdded += OnLibraryMediaAdded;
        }

        public void Dispose()
        {
            lock (pSync)
            {
                pDisposed = true;
                StopTimer();
                if (pState == WMPPlayState.wmppsPlaying) StandInSoundDevices.PlayerStopped();
                pState = WMPPlayState.wmppsUndefined;
            }
            StandInMediaCollection.pMediaAdded -= OnLibraryMediaAdded;
        }

        #endregion

        #region Properties

        /// <summary>Setting it opens the file, stream or playlist file it names (and plays it where autoStart is on).</summary>
        public string URL
        {
            get { lock (pSync) return pURL; }
            set
            {
                List<Action> events = new List<Action>();
                lock (pSync)
                {
                    pURL = value ?? string.Empty;
                    IWMPPlaylist playlist = newPlaylist(string.Empty, pURL);
                    if (playlist.count == 0 && pURL.Length > 0) playlist.appendItem(newMedia(pURL));
                    if (playlist.count > 0) playlist.name = playlist[0].name;
                    OpenPlaylist(playlist, events);
                }
                RaiseAll(events);
            }
        }

        public WMPPlayState playState { get { lock (pSync) return pState; } }

        public IWMPControls controls { get { return pControls; } }

        public IWMPSettings settings { get { return pSettings; } }

        public IWMPMedia currentMedia
        {
            get { lock (pSync) return pMedia; }
            set
            {
                List<Action> events = new List<Action>();
                lock (pSync)
                {
                    int index = IndexIn(pPlaylist, value);
                    if (value == null)
                    {
                        return;
                    }
                    if (index < 0)
                    {
                        StandInPlaylist playlist = new StandInPlaylist(value.name);
                        playlist.appendItem(value);
                        OpenPlaylist(playlist, events);
                    }
                    else
                    {
                        bool play = pState == WMPPlayState.wmppsPlaying || pSettings.autoStart;
                        Select(index, value, events);
                        if (play) Play(events, true);
                    }
                }
                RaiseAll(events);
            }
        }

        /// <summary>Setting it opens the playlist at its first item (and plays it where autoStart is on).</summary>
        public IWMPPlaylist currentPlaylist
        {
            get { lock (pSync) return pPlaylist; }
            set
            {
                List<Action> events = new List<Action>();
                lock (pSync)
                {
                    OpenPlaylist(value ?? new StandInPlaylist(string.Empty), events);
                }
                RaiseAll(events);
            }
        }

        public IWMPMediaCollection mediaCollection { get { return StandInMediaCollection.Instance; } }

        /// <summary>The CD drives: the folders named by the environment variable MM_CD_DRIVE.</summary>
        public IWMPCdromCollection cdromCollection { get { return pCdroms; } }

        #endregion

        #region Methods

        public IWMPMedia newMedia(string bstrURL)
        {
            return new StandInMedia(bstrURL);
        }

        /// <summary>A new playlist; where the URL names a local .m3u or .pls file its entries are added to it.</summary>
        public IWMPPlaylist newPlaylist(string bstrName, string bstrURL)
        {
            StandInPlaylist playlist = new StandInPlaylist(bstrName);
            foreach (string entry in ReadPlaylistFile(bstrURL))
            {
                playlist.appendItem(newMedia(entry));
            }
            return playlist;
        }

        /// <summary>Stops and lets the current playlist and item go.</summary>
        public void close()
        {
            List<Action> events = new List<Action>();
            lock (pSync)
            {
                pClock.Reset();
                pPosition = 0;
                pPlaylist = new StandInPlaylist(string.Empty);
                pMedia = null;
                pIndex = -1;
                pURL = string.Empty;
                StopTimer();
                SetState(WMPPlayState.wmppsUndefined, events);
            }
            RaiseAll(events);
        }

        #endregion

        #region Play logic (called under pSync; events are collected and raised after the lock is left)

        private void OpenPlaylist(IWMPPlaylist playlist, List<Action> events)
        {
            pClock.Reset();
            pPosition = 0;
            pPlaylist = playlist;
            pMedia = null;
            pIndex = -1;
            if (pState == WMPPlayState.wmppsPlaying || pState == WMPPlayState.wmppsPaused)
            {
                SetState(WMPPlayState.wmppsStopped, events);
            }
            if (playlist.count == 0)
            {
                SetState(WMPPlayState.wmppsUndefined, events);
                return;
            }
            Select(0, playlist[0], events);
            if (pSettings.autoStart) Play(events, true);
            else SetState(WMPPlayState.wmppsReady, events);
        }

        private void Select(int index, IWMPMedia media, List<Action> events)
        {
            bool changed = !ReferenceEquals(media, pMedia);
            pIndex = index;
            pMedia = media;
            pPosition = 0;
            if (pClock.IsRunning) pClock.Restart();
            else pClock.Reset();
            if (changed)
            {
                events.Add(() => { var h = CurrentItemChange; if (h != null) h(media); });
                events.Add(() => { var h = MediaChange; if (h != null) h(media); });
            }
        }

        internal void Play(List<Action> events, bool transition)
        {
            if (pMedia == null)
            {
                if (pPlaylist.count == 0) return;
                Select(0, pPlaylist[0], events);
            }
            if (pState == WMPPlayState.wmppsPlaying) return;

            int guard = pPlaylist.count;
            while (!CanOpen(pMedia))
            {
                IWMPMedia failed = pMedia;
                events.Add(() => { var h = MediaError; if (h != null) h(failed); });
                int next = NextIndex();
                if (next < 0 || guard-- <= 0)
                {
                    pClock.Reset();
                    pPosition = 0;
                    SetState(WMPPlayState.wmppsStopped, events);
                    return;
                }
                Select(next, pPlaylist[next], events);
            }

            if (transition && pState != WMPPlayState.wmppsPaused) SetState(WMPPlayState.wmppsTransitioning, events);
            pClock.Restart();
            SetState(WMPPlayState.wmppsPlaying, events);
            EnsureTimer();
        }

        /// <summary>A new item while playing: the player goes through the transition to it.</summary>
        private void Restart(List<Action> events)
        {
            SetState(WMPPlayState.wmppsTransitioning, events);
            Play(events, false);
        }

        internal void Pause(List<Action> events)
        {
            if (pState != WMPPlayState.wmppsPlaying) return;
            pPosition = Position();
            pClock.Reset();
            SetState(WMPPlayState.wmppsPaused, events);
        }

        internal void Stop(List<Action> events)
        {
            pClock.Reset();
            pPosition = 0;
            if (pState == WMPPlayState.wmppsPlaying || pState == WMPPlayState.wmppsPaused
                || pState == WMPPlayState.wmppsTransitioning || pState == WMPPlayState.wmppsMediaEnded)
            {
                SetState(WMPPlayState.wmppsStopped, events);
            }
        }

        internal void Skip(int direction, List<Action> events)
        {
            int index = direction > 0 ? NextIndex() : PreviousIndex();
            if (index < 0)
            {
                if (direction < 0) SetPosition(0);
                return;
            }
            bool playing = pState == WMPPlayState.wmppsPlaying;
            Select(index, pPlaylist[index], events);
            if (playing)
            {
                Restart(events);
            }
        }

        internal void PlayItem(IWMPMedia media, List<Action> events)
        {
            int index = IndexIn(pPlaylist, media);
            if (index < 0) return;
            Select(index, media, events);
            if (pState == WMPPlayState.wmppsPlaying) Restart(events);
            else Play(events, true);
        }

        internal void SelectItem(IWMPMedia media, List<Action> events)
        {
            int index = IndexIn(pPlaylist, media);
            if (index < 0) return;
            bool play = pState == WMPPlayState.wmppsPlaying || pSettings.autoStart;
            Select(index, media, events);
            if (play)
            {
                if (pState == WMPPlayState.wmppsPlaying) Restart(events);
                else Play(events, true);
            }
        }

        internal double Position()
        {
            double position = pPosition;
            if (pClock.IsRunning) position += pClock.Elapsed.TotalSeconds;
            double duration = pMedia == null ? 0 : pMedia.duration;
            if (duration > 0 && position > duration) position = duration;
            return position;
        }

        internal void SetPosition(double value)
        {
            double duration = pMedia == null ? 0 : pMedia.duration;
            if (value < 0) value = 0;
            if (duration > 0 && value > duration) value = duration;
            pPosition = value;
            if (pClock.IsRunning) pClock.Restart();
        }

        internal IWMPMedia CurrentItem()
        {
            return pMedia;
        }

        private int CurrentIndex()
        {
            int index = IndexIn(pPlaylist, pMedia);
            if (index >= 0) return index;
            return Math.Min(pIndex, pPlaylist.count - 1);
        }

        private int NextIndex()
        {
            int count = pPlaylist.count;
            if (count == 0) return -1;
            int current = CurrentIndex();
            if (pSettings.getMode("shuffle") && count > 1)
            {
                int index;
                // Shuffle picks any item other than the current one at random, so items can
                // repeat, and with two or more items the list never runs out even with loop off;
                // Windows Media Player plays a shuffled list through once and then stops unless
                // loop is on.
                do { index = pRandom.Next(count); } while (index == current);
                return index;
            }
            int next = current + 1;
            if (next >= count) return pSettings.getMode("loop") ? 0 : -1;
            return next;
        }

        private int PreviousIndex()
        {
            int count = pPlaylist.count;
            if (count == 0) return -1;
            int previous = CurrentIndex() - 1;
            if (previous < 0) return pSettings.getMode("loop") ? count - 1 : -1;
            return previous;
        }

        private void SetState(WMPPlayState state, List<Action> events)
        {
            if (pState == state) return;
            if (state == WMPPlayState.wmppsPlaying) StandInSoundDevices.PlayerStarted();
            else if (pState == WMPPlayState.wmppsPlaying) StandInSoundDevices.PlayerStopped();
            pState = state;
            int newState = (int)state;
            events.Add(() => { var h = PlayStateChange; if (h != null) h(newState); });
        }

        private static bool CanOpen(IWMPMedia media)
        {
            StandInMedia standIn = media as StandInMedia;
            return standIn == null || standIn.pCanOpen;
        }

        internal static int IndexIn(IWMPPlaylist playlist, IWMPMedia media)
        {
            if (playlist == null || media == null) return -1;
            for (int i = 0; i < playlist.count; i++)
            {
                if (ReferenceEquals(playlist[i], media)) return i;
            }
            return -1;
        }

        #endregion

        #region Clock

        private void EnsureTimer()
        {
            if (pTimer == null && !pDisposed)
            {
                pTimer = new System.Threading.Timer(OnTick, null, TickMilliseconds, TickMilliseconds);
            }
        }

        private void StopTimer()
        {
            if (pTimer != null)
            {
                pTimer.Dispose();
                pTimer = null;
            }
        }

        /// <summary>At the end of an item: media ended, then the next item plays, or the player stops.</summary>
        private void OnTick(object state)
        {
            List<Action> events = new List<Action>();
            lock (pSync)
            {
                if (pState != WMPPlayState.wmppsPlaying || pMedia == null) return;
                double duration = pMedia.duration;
                if (duration <= 0 || pPosition + pClock.Elapsed.TotalSeconds < duration) return;

                pClock.Reset();
                pPosition = duration;
                SetState(WMPPlayState.wmppsMediaEnded, events);
                int next = NextIndex();
                if (next < 0)
                {
                    pPosition = 0;
                    SetState(WMPPlayState.wmppsStopped, events);
                }
                else
                {
                    Select(next, pPlaylist[next], events);
                    Play(events, true);
                }
            }
            RaiseAll(events);
        }

        #endregion

        #region Raising events

        internal void RaiseAll(List<Action> events)
        {
            if (events.Count == 0) return;
            if (pContext == null || Thread.CurrentThread.ManagedThreadId == pThreadId)
            {
                foreach (Action action in events) action();
            }
            else
            {
                Action[] copy = events.ToArray();
                pContext.Post(_ => { foreach (Action action in copy) action(); }, null);
            }
        }

        internal void Raise(Action action)
        {
            RaiseAll(new List<Action> { action });
        }

        private void OnLibraryMediaAdded(IWMPMedia media)
        {
            try
            {
                Raise(() => { var h = MediaCollectionMediaAdded; if (h != null) h(media); });
            }
            catch (InvalidOperationException)
            {
                // a player left behind whose thread's context takes nothing more: the players after it still hear of the item
            }
        }

        /// <summary>
        /// Raises an event of a rip and waits until it has been handled, so that the handler still sees the
        /// rip in the state it was in (the rip's worker holds no lock meanwhile).
        /// </summary>
        private void RaiseAndWait(Action action)
        {
            if (pContext == null || Thread.CurrentThread.ManagedThreadId == pThreadId) action();
            else pContext.Send(_ => action(), null);
        }

        internal void OnMediaChange(IWMPMedia media)
        {
            RaiseAndWait(() => { var h = MediaChange; if (h != null) h(media); });
        }

        internal void OnCdromRipStateChange(IWMPCdromRip rip, WMPRipState state)
        {
            RaiseAndWait(() => { var h = CdromRipStateChange; if (h != null) h(rip, state); });
        }

        internal void OnCdromRipMediaError(IWMPCdromRip rip, IWMPMedia media)
        {
            RaiseAndWait(() => { var h = CdromRipMediaError; if (h != null) h(rip, media); });
        }

        #endregion

        #region Playlist files

        /// <summary>The entries of a local .m3u/.m3u8/.pls file (relative entries taken from its folder).</summary>
        private static List<string> ReadPlaylistFile(string url)
        {
            List<string> entries = new List<string>();
            string path = StandInMedia.LocalPathOf(url);
            if (path == null || !File.Exists(path)) return entries;

            string extension = Path.GetExtension(path).ToLowerInvariant();
            // Only .m3u, .m3u8 and .pls files at a local path are read; Windows Media Player also
            // opens .wpl and .asx playlists and playlists given by a URL.
            if (extension != ".m3u" && extension != ".m3u8" && extension != ".pls") return entries;

            string folder = Path.GetDirectoryName(path);
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("[")) continue;
                if (extension == ".pls")
                {
                    if (!line.StartsWith("File", StringComparison.OrdinalIgnoreCase) || line.IndexOf('=') < 0) continue;
                    line = line.Substring(line.IndexOf('=') + 1).Trim();
                }
                if (!line.Contains("://") && !Path.IsPathRooted(line)) line = Path.Combine(folder, line);
                entries.Add(line);
            }
            return entries;
        }

        #endregion

        #region Controls and settings

        internal object pLock { get { return pSync; } }

        private sealed class PlayerControls : IWMPControls
        {
            private readonly WindowsMediaPlayer pPlayer;

            internal PlayerControls(WindowsMediaPlayer player)
            {
                pPlayer = player;
            }

            private void Do(Action<List<Action>> work)
            {
                List<Action> events = new List<Action>();
                lock (pPlayer.pLock) work(events);
                pPlayer.RaiseAll(events);
            }

            public void play() { Do(e => pPlayer.Play(e, true)); }
            public void pause() { Do(e => pPlayer.Pause(e)); }
            public void stop() { Do(e => pPlayer.Stop(e)); }
            public void next() { Do(e => pPlayer.Skip(1, e)); }
            public void previous() { Do(e => pPlayer.Skip(-1, e)); }
            public void playItem(IWMPMedia pIWMPMedia) { Do(e => pPlayer.PlayItem(pIWMPMedia, e)); }

            public double currentPosition
            {
                get { lock (pPlayer.pLock) return pPlayer.Position(); }
                set { lock (pPlayer.pLock) pPlayer.SetPosition(value); }
            }

            public IWMPMedia currentItem
            {
                get { lock (pPlayer.pLock) return pPlayer.CurrentItem(); }
                set { Do(e => pPlayer.SelectItem(value, e)); }
            }
        }

        private sealed class PlayerSettings : IWMPSettings
        {
            private readonly Dictionary<string, bool> pModes = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            private int pVolume = 50;

            internal PlayerSettings()
            {
                autoStart = true;
            }

            public int volume
            {
                get { return pVolume; }
                set { pVolume = Math.Max(0, Math.Min(100, value)); }
            }

            public bool autoStart { get; set; }

            public void setMode(string bstrMode, bool varfMode)
            {
                // Only "shuffle" and "loop" are read by the play logic; any other mode is stored
                // and has no effect, and a mode that was never set reads as false.
                lock (pModes) pModes[bstrMode ?? string.Empty] = varfMode;
            }

            public bool getMode(string bstrMode)
            {
                bool value;
                lock (pModes) return pModes.TryGetValue(bstrMode ?? string.Empty, out value) && value;
            }
        }

        #endregion
    }

    #endregion
}
