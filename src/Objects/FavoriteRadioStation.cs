using System;
using System.Collections.Generic;
using MusicManager.Classes;

namespace MusicManager.Objects
{
    /// <summary>
    /// A favorite radio station: what the radio playlist, the ripper and the favorite forms work on.
    /// SettingsDatabase keeps it as its serializable struct SettingsDatabase.FavoriteRadioStation.
    /// </summary>
    public class FavoriteRadioStation
    {
        #region Properties

        /// <summary>Name the user gave the favorite</summary>
        public string StationName { get; set; }

        /// <summary>Name the station gave itself (icy-name), used to check that a playlist still points at it</summary>
        public string OriginalStationName { get; set; }

        /// <summary>Id of the station's playlist file in the Shoutcast directory</summary>
        public string PlaylistFileId { get; set; }

        /// <summary>Stream address that played last</summary>
        public string LastPlayedUrl { get; set; }

        /// <summary>Stream addresses read from the station's playlist file</summary>
        public List<string> PlaylistUrLs { get; set; }

        /// <summary>Index of the minimum track size (StringConstants.MinTrackSizes)</summary>
        public int MinTrackSize { get; set; }

        public int Rating { get; set; }

        public bool OverrideDefaultRipperSettings { get; set; }

        public bool SmartReplace { get; set; }

        /// <summary>Tags given to the tracks ripped from this station</summary>
        public global::MusicManager.BackgroundWorkers.ID3Base.ID3Tags? Tags { get; set; }

        /// <summary>Playlist sets the station belongs to</summary>
        public List<PlaylistSet> PlaylistSets { get; set; }

        #endregion

        #region Constructors

        public FavoriteRadioStation()
        {
            this.StationName = string.Empty;
            this.OriginalStationName = string.Empty;
            this.PlaylistFileId = string.Empty;
            this.LastPlayedUrl = string.Empty;
            this.PlaylistSets = new List<PlaylistSet>();
        }

        internal FavoriteRadioStation(SettingsDatabase.FavoriteRadioStation station)
            : this()
        {
            try
            {
                this.StationName = station.StationName;
                this.OriginalStationName = station.OriginalStationName;
                this.PlaylistFileId = station.PlaylistFileId;
                this.LastPlayedUrl = station.LastPlayedURL;
                this.PlaylistUrLs = station.PlaylistURLs;
                this.MinTrackSize = station.MinTrackSize;
                this.Rating = station.Rating;
                this.OverrideDefaultRipperSettings = station.OverrideDefaultRipperSettings;
                this.SmartReplace = station.SmartReplace;
                this.Tags = station.Tags;

                if (station.PlaylistSets != null)
                {
                    foreach (SettingsDatabase.PlaylistSet playlistSet in station.PlaylistSets)
                    {
                        PlaylistSet set = new PlaylistSet { Name = playlistSet.Name };
                        if (!this.PlaylistSets.Contains(set))
                            this.PlaylistSets.Add(set);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("1828c184-db57-44e0-a7da-49a626f12242", ex);
            }
        }

        #endregion

        #region Overriden

        public override string ToString()
        {
            return this.StationName;
        }

        #endregion
    }
}
