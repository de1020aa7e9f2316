using System;
using System.ComponentModel;
using MusicManager.Objects;

namespace MusicManager.Classes.WMPHostSupport
{
    /// <summary>
    /// Finds in the background the stream address of a station the player plays directly (a station of the radio
    /// list or a favorite), from its playlist file: the player starts the stream when it is done.
    /// </summary>
    internal class WMPHelper : BackgroundWorker
    {
        #region Properties

        /// <summary>Key of the station in the radio list.</summary>
        internal string pKey { get; private set; }

        internal string pStationName { get; private set; }

        /// <summary>Id of the station's playlist file (the key of a favorite).</summary>
        internal string pPlaylistFileId { get; private set; }

        /// <summary>The favorite played, null for a station of the radio list.</summary>
        internal FavoriteRadioStation pFRS { get; private set; }

        /// <summary>True where finding the address updated the favorite's addresses.</summary>
        internal bool pUpdatedFRS { get; private set; }

        /// <summary>The stream address found; empty if none could be reached.</summary>
        internal string pURL { get; private set; }

        #endregion

        #region Constructor

        internal WMPHelper(string key, string stationName, string playlistFileId, FavoriteRadioStation frs)
        {
            this.pKey = key;
            this.pStationName = stationName;
            this.pPlaylistFileId = playlistFileId;
            this.pFRS = frs;
            this.pURL = string.Empty;
            this.WorkerSupportsCancellation = true;
        }

        #endregion

        #region Background work

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                UrlExtractor extractor = new UrlExtractor(this, this.pPlaylistFileId, this.pFRS);
                extractor.Extract();
                if (this.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                this.pURL = extractor.pExtractedURL ?? string.Empty;
                this.pUpdatedFRS = extractor.pUpdatedFRS;
                if (extractor.pUpdatedFRS && extractor.pFRS != null)
                {
                    this.pFRS = extractor.pFRS;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ea9a18a0-4dc2-4998-bca5-583703526bec", ex);
            }
        }

        #endregion
    }
}
