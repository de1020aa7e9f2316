// Stand-in for WMPLib (the Windows Media Player type library): the media item (IWMPMedia), the playlist
// (IWMPPlaylist) and the media library (IWMPMediaCollection). A plain stand-in written from the callers: a media
// item reports its name, duration and attributes from its file (TagLibSharp); attributes the callers set are kept
// on the item. Plain interfaces and classes here, not COM.
using System;
using System.Collections.Generic;
using System.IO;
using Stubs;

namespace WMPLib
{
    #region Interfaces

    public interface IWMPMedia
    {
        string sourceURL { get; }
        string name { get; set; }
        double duration { get; }
        string durationString { get; }
        string getItemInfo(string bstrItemName);
        void setItemInfo(string bstrItemName, string bstrVal);
        bool get_isIdentical(IWMPMedia pIWMPMedia);
    }

    public interface IWMPPlaylist
    {
        int count { get; }
        string name { get; set; }
        IWMPMedia this[int lIndex] { get; }
        void appendItem(IWMPMedia pIWMPMedia);
        void insertItem(int lIndex, IWMPMedia pIWMPMedia);
        void removeItem(IWMPMedia pIWMPMedia);
    }

    public interface IWMPMediaCollection
    {
        IWMPMedia add(string bstrURL);
        IWMPPlaylist getByName(string bstrName);
    }

    #endregion

    #region Media

    /// <summary>A media item: a file, a stream URL or a track of a CD drive folder.</summary>
    internal class StandInMedia : IWMPMedia
    {
        #region Attribute names

        internal const string TitleAttribute = "Title";
        internal const string AuthorAttribute = "Author";
        internal const string AlbumAttribute = "WM/AlbumTitle";
        internal const string GenreAttribute = "WM/Genre";
        internal const string YearAttribute = "WM/Year";
        internal const string TrackNumberAttribute = "WM/TrackNumber";
        internal const string BitrateAttribute = "Bitrate";
        internal const string DurationAttribute = "Duration";
        internal const string FileSizeAttribute = "FileSize";
        internal const string FileTypeAttribute = "FileType";
        internal const string SourceURLAttribute = "SourceURL";
        internal const string MediaTypeAttribute = "MediaType";

        private static readonly Dictionary<string, string> pAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Name", TitleAttribute }, { "Artist", AuthorAttribute }, { "WM/AlbumArtist", AuthorAttribute },
            { "Album", AlbumAttribute }, { "Genre", GenreAttribute }, { "Year", YearAttribute },
            { "TrackNumber", TrackNumberAttribute }
        };

        #endregion

        #region Properties

        private readonly Dictionary<string, string> pAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal string pSourceURL { get; private set; }

        /// <summary>The file the item plays (the file itself, or the CD folder's file behind a wmpcd URL).</summary>
        internal string pFilePath { get; private set; }

        internal double pDuration { get; private set; }

        /// <summary>True where the item is a file or a stream that exists (a stream can't be checked here).</summary>
        internal bool pCanOpen
        {
            get
            {
                // A URL with no local file behind it counts as openable, because the stub never
                // connects to a stream; Windows Media Player tries to open it and raises
                // MediaError where that fails.
                if (string.IsNullOrEmpty(pFilePath)) return !string.IsNullOrEmpty(pSourceURL);
                return File.Exists(pFilePath);
            }
        }

        #endregion

        #region Construction

        internal StandInMedia(string url) : this(url, LocalPathOf(url))
        {
        }

        internal StandInMedia(string url, string filePath)
        {
            pSourceURL = url ?? string.Empty;
            pFilePath = filePath;

            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                StandInMediaInfo info = StandInMediaInfo.Read(filePath);
                pDuration = info.pDurationSeconds;
                SetAttribute(TitleAttribute, info.pTitle);
                SetAttribute(AuthorAttribute, info.pArtist);
                SetAttribute(AlbumAttribute, info.pAlbum);
                SetAttribute(GenreAttribute, info.pGenre);
                SetAttribute(YearAttribute, info.pYear > 0 ? info.pYear.ToString() : null);
                SetAttribute(TrackNumberAttribute, info.pTrackNumber > 0 ? info.pTrackNumber.ToString() : null);
                SetAttribute(BitrateAttribute, info.pBitrate > 0 ? (info.pBitrate * 1000).ToString() : null);
                SetAttribute(FileSizeAttribute, info.pFileSize.ToString());
                SetAttribute(FileTypeAttribute, Path.GetExtension(filePath).TrimStart('.').ToLowerInvariant());
                SetAttribute(MediaTypeAttribute, info.pIsVideo ? "video" : "audio");
            }
            else
            {
                string title = pSourceURL;
                if (!string.IsNullOrEmpty(filePath)) title = Path.GetFileNameWithoutExtension(filePath);
                SetAttribute(TitleAttribute, title);
                SetAttribute(MediaTypeAttribute, "audio");
            }
            SetAttribute(SourceURLAttribute, pSourceURL);
            SetAttribute(DurationAttribute, pDuration.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>The local path of a URL that names a file (a plain path or a file:// URI), else null.</summary>
        internal static string LocalPathOf(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            try
            {
                if (url.Contains("://"))
                {
                    Uri uri;
                    if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile) return uri.LocalPath;
                    return null; // http, mms, wmpcd ...: not a local file
                }
                return Path.GetFullPath(url);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region IWMPMedia

        public string sourceURL { get { return pSourceURL; } }

        public string name
        {
            get { return getItemInfo(TitleAttribute); }
            set { setItemInfo(TitleAttribute, value); }
        }

        public double duration { get { return pDuration; } }

        public string durationString { get { return StandInMediaInfo.FormatDuration(pDuration); } }

        public string getItemInfo(string bstrItemName)
        {
            string value;
            lock (pAttributes)
            {
                if (pAttributes.TryGetValue(Canonical(bstrItemName), out value)) return value ?? string.Empty;
            }
            return string.Empty;
        }

        public void setItemInfo(string bstrItemName, string bstrVal)
        {
            // Any attribute name is accepted and stored, including read-only ones such as
            // Duration, FileSize or SourceURL, whereas Windows Media Player refuses to set a
            // read-only attribute; setting Duration here changes only the stored text, not the
            // duration property.
            SetAttribute(Canonical(bstrItemName), bstrVal ?? string.Empty);
        }

        /// <summary>True where the other is this very item: the stand-in hands out its items themselves, not copies.</summary>
        public bool get_isIdentical(IWMPMedia pIWMPMedia)
        {
            return ReferenceEquals(this, pIWMPMedia);
        }

        #endregion

        #region Helpers

        private static string Canonical(string name)
        {
            if (name == null) return string.Empty;
            string canonical;
            return pAliases.TryGetValue(name, out canonical) ? canonical : name;
        }

        private void SetAttribute(string name, string value)
        {
            if (value == null) return;
            lock (pAttributes) pAttributes[name] = value;
        }

        public override string ToString()
        {
            return name;
        }

        #endregion
    }

    #endregion

    #region Playlist

    /// <summary>An ordered list of media items with a name.</summary>
    internal class StandInPlaylist : IWMPPlaylist
    {
        private readonly List<IWMPMedia> pItems = new List<IWMPMedia>();

        internal StandInPlaylist(string name)
        {
            this.name = name ?? string.Empty;
        }

        public int count { get { lock (pItems) return pItems.Count; } }

        public string name { get; set; }

        public IWMPMedia this[int lIndex]
        {
            get
            {
                lock (pItems)
                {
                    if (lIndex < 0 || lIndex >= pItems.Count) throw new ArgumentOutOfRangeException("lIndex");
                    return pItems[lIndex];
                }
            }
        }

        public void appendItem(IWMPMedia pIWMPMedia)
        {
            if (pIWMPMedia == null) throw new ArgumentNullException("pIWMPMedia");
            lock (pItems) pItems.Add(pIWMPMedia);
        }

        public void insertItem(int lIndex, IWMPMedia pIWMPMedia)
        {
            if (pIWMPMedia == null) throw new ArgumentNullException("pIWMPMedia");
            lock (pItems)
            {
                if (lIndex < 0 || lIndex > pItems.Count) throw new ArgumentOutOfRangeException("lIndex");
                pItems.Insert(lIndex, pIWMPMedia);
            }
        }

        public void removeItem(IWMPMedia pIWMPMedia)
        {
            lock (pItems) pItems.Remove(pIWMPMedia);
        }


        public override string ToString()
        {
            return name;
        }
    }

    #endregion

    #region Media library

    /// <summary>
    /// The media library every player of the process shares: the items added to it (ripped tracks among them),
    /// found again by name.
    /// </summary>
    internal class StandInMediaCollection : IWMPMediaCollection
    {
        /// <summary>
        /// The library lives only in this process's memory and starts empty on each run, unlike the
        /// Windows Media Player library, which is kept on disk and still holds its items the next
        /// time.
        /// </summary>
        private static readonly List<IWMPMedia> pItems = new List<IWMPMedia>();

        internal static readonly StandInMediaCollection Instance = new StandInMediaCollection();

        /// <summary>Raised when an item enters the library; each player passes it on as MediaCollectionMediaAdded.</summary>
        internal static event Action<IWMPMedia> pMediaAdded;

        public IWMPMedia add(string bstrURL)
        {
            IWMPMedia media;
            lock (pItems)
            {
                media = pItems.Find(m => string.Equals(m.sourceURL, bstrURL, StringComparison.OrdinalIgnoreCase));
                if (media != null) return media;
                media = new StandInMedia(bstrURL);
                pItems.Add(media);
            }
            Action<IWMPMedia> handler = pMediaAdded;
            if (handler != null) handler(media);
            return media;
        }

        public IWMPPlaylist getByName(string bstrName)
        {
            StandInPlaylist playlist = new StandInPlaylist(bstrName);
            lock (pItems)
            {
                foreach (IWMPMedia media in pItems)
                {
                    if (string.Equals(media.name, bstrName, StringComparison.CurrentCultureIgnoreCase)) playlist.appendItem(media);
                }
            }
            return playlist;
        }
    }

    #endregion
}
