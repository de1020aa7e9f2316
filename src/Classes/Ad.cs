using System.Xml.Serialization;

namespace MusicManager.Classes
{
    /// <summary>
    /// A track of the ads database: an ad found by the ripper (a short track between two titles),
    /// a flip-flop (a jingle between two parts of the same title), or a track the user filters (custom track).
    /// Tracks whose original name is in the database are not saved, unless the entry is excluded.
    /// </summary>
    [XmlType("AD")]
    public class Ad
    {
        #region Properties

        /// <summary>File name of the track</summary>
        [XmlElement(ElementName = "NM")]
        public string AdName { get; set; }

        /// <summary>Title the stream gave the track (the key of the database)</summary>
        [XmlElement(ElementName = "ON")]
        public string OriginalName { get; set; }

        [XmlElement(ElementName = "SN")]
        public string StationName { get; set; }

        /// <summary>Where the filtered track was kept (empty when it was not kept)</summary>
        [XmlElement(ElementName = "FP")]
        public string FilePath { get; set; }

        /// <summary>Size of the track in bytes</summary>
        [XmlElement(ElementName = "SZ")]
        public long Size { get; set; }

        /// <summary>Excluded from the filter: the track is saved like any other</summary>
        [XmlElement(ElementName = "EX")]
        public bool Exclude { get; set; }

        /// <summary>A track the user chose to filter, not an ad found by the ripper</summary>
        [XmlElement(ElementName = "CT")]
        public bool CustomTrack { get; set; }

        /// <summary>Found as a flip-flop (not listed in the ads form)</summary>
        [XmlElement(ElementName = "FF")]
        public bool FlipFlop { get; set; }

        /// <summary>Path of the track in the ripper's temporary folder</summary>
        [XmlIgnore]
        public string RipperFilePath { get; set; }

        /// <summary>Folder the ripper saves the station's tracks to</summary>
        [XmlIgnore]
        public string RipToPath { get; set; }

        #endregion

        #region Constructors

        public Ad()
        {
            this.AdName = string.Empty;
            this.OriginalName = string.Empty;
            this.StationName = string.Empty;
            this.FilePath = string.Empty;
            this.RipperFilePath = string.Empty;
            this.RipToPath = string.Empty;
        }

        #endregion
    }
}
