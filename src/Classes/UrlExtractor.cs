/*
 * Finds a playable stream address for a radio station and keeps the station's stored addresses
 * current. Extract tries three sources in order: the station's last played address, the next
 * working entry of its stored playlist addresses, and a freshly downloaded playlist file, with up
 * to seven download attempts. TestURL probes each candidate by opening the stream and waiting for
 * a complete in-band metadata block. GetNextValidURL walks AvailableURLs from CurrentURLIndex, so
 * repeated calls continue where the last one stopped. Results are read through the p-prefixed
 * properties, and BackgroundWorker polling lets each stage stop early.
 */
namespace MusicManager.Classes
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using global::MusicManager.BackgroundWorkers;
    using global::MusicManager.Objects;

    /// <summary>
    /// Class contains methods to extract playlist file and to test URLs
    /// </summary>
    internal class UrlExtractor
    {
        /// <summary>
        /// Enumerates test URL result
        /// </summary>
        private enum TestURLResult
        {
            /// <summary>
            /// Success
            /// </summary>
            Success,

            /// <summary>
            /// Failed to Connect
            /// </summary>
            FailedToConnect,

            /// <summary>
            /// Failed
            /// </summary>
            Failed
        }

        /// <summary>
        /// Current url index
        /// </summary>
        private int CurrentURLIndex = 0;

        /// <summary>
        /// Determines if FavoriteRadioStation has been updated
        /// </summary>
        private bool UpdatedFRS = false;

        /// <summary>
        /// Caller reference
        /// </summary>
        private BackgroundWorker Caller = null;

        /// <summary>
        /// Station name
        /// </summary>
        private string StationName = string.Empty;

        /// <summary>
        /// FavoriteRadioStation object
        /// </summary>
        private FavoriteRadioStation FRS = null;

        /// <summary>
        /// List of available URLs extracted from playlist file
        /// </summary>
        private List<string> AvailableURLs = new List<string>();

        /// <summary>
        /// Playlist url
        /// </summary>
        private string PlaylistFileId = string.Empty;

        /// <summary>
        /// Extracted url
        /// </summary>
        private string Url = string.Empty;

        /// <summary>
        /// Defines number of attempts
        /// </summary>
        private int AttemptsToRetrieveURL = 1;

        #region Properties
        /// <summary>
        /// Gets station name
        /// </summary>
        internal string pStationName
        {
            // Holds the name header read by the most recent TestURL call that got a response, so
            // after a failed probe it can belong to a different address than pExtractedURL.
            get
            {
                return this.StationName;
            }
        }

        /// <summary>
        /// Gets FavoriteRadioStation
        /// </summary>
        internal FavoriteRadioStation pFRS
        {
            get
            {
                // Returns FRS as last written back by Extract or GetNextValidURL; check
                // pUpdatedFRS before persisting it.
                return this.FRS;
            }
        }

        /// <summary>
        /// Gets a value indicating whether UpdatedFRS
        /// </summary>
        internal bool pUpdatedFRS
        {
            get
            {
                // True only when the last Extract or GetNextValidURL call wrote a new
                // LastPlayedUrl into FRS; both methods reset it to false on entry.
                return this.UpdatedFRS;
            }
        }

        /// <summary>
        /// Gets extracted url
        /// </summary>
        internal string pExtractedURL
        {
            get
            {
                // Empty until Extract finds a working address, and still empty when every stage
                // fails.
                return this.Url;
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Creates a new instance of UrlExtractor
        /// </summary>
        /// <param name="caller">Caller reference</param>
        /// <param name="playlistFileId">Playlist url</param>
        /// <param name="frs">FavoriteRadioStation object</param>
        internal UrlExtractor(BackgroundWorker caller, string playlistFileId, FavoriteRadioStation frs)
        {
            this.Caller = caller;
            this.PlaylistFileId = playlistFileId;
            this.FRS = frs;

            // When the station already carries stored playlist addresses, its own PlaylistFileId
            // replaces the argument and AvailableURLs is seeded from that list, so GetNextValidURL
            // can be called without first running Extract.
            if (this.FRS != null && this.FRS.PlaylistUrLs != null)
            {
                this.PlaylistFileId = this.FRS.PlaylistFileId;
                foreach (string s in this.FRS.PlaylistUrLs)
                {
                    this.AvailableURLs.Add(s);
                }
            }
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// Extracts url
        /// </summary>
        internal void Extract()
        {
            // Reset so a caller never sees a stale true from an earlier call; only the finally
            // block below or GetNextValidURL sets it again.
            this.UpdatedFRS = false;
            // Marks that the address came from a newly downloaded playlist, which is the only case
            // in which step 4 rewrites the stored PlaylistUrLs.
            bool gotItAlready = false;
            string tempStationName = string.Empty;

            try
            {
                // step #1: check previously used url
                if (this.FRS != null && !string.IsNullOrEmpty(this.FRS.LastPlayedUrl))
                {
                    // A working last address returns at once; the finally block still runs and
                    // stores it again as LastPlayedUrl without touching the playlist list.
                    if (TestURL(this.FRS.LastPlayedUrl) == TestURLResult.Success)
                    {
                        this.Url = this.FRS.LastPlayedUrl;
                        return;
                    }
                }

                // step #2: get previous url
                if (Helper.BackgroundWorkerExited(Caller))
                {
                    return;
                }
                else if (string.IsNullOrEmpty(Url) && this.FRS != null && this.FRS.PlaylistUrLs != null && this.FRS.PlaylistUrLs.Count > 0)
                {
                    // The list is rebuilt from the station because an earlier ExtractRadioURLs
                    // call on this instance may have cleared or replaced the constructor's copy.
                    this.AvailableURLs.Clear();
                    foreach (string s in FRS.PlaylistUrLs)
                    {
                        this.AvailableURLs.Add(s);
                    }

                    // CurrentURLIndex is not reset here, so on a reused instance the walk starts
                    // after the last address handed out; a full pass without success wraps the
                    // index to 0 and yields an empty string, falling through to step 3.
                    this.Url = GetNextValidURL(string.Empty);
                    if (!string.IsNullOrEmpty(this.Url))
                    {
                        return;
                    }
                }

                // step #3: try to get new urls
                while (!string.IsNullOrEmpty(PlaylistFileId) && AttemptsToRetrieveURL < 8)
                {
                    if (Helper.BackgroundWorkerExited(Caller))
                    {
                        return;
                    }

                    // Each attempt downloads the playlist from a prefix taken from label 345
                    // joined with PlaylistFileId. AttemptsToRetrieveURL starts at 1 and the loop
                    // stops below 8, giving at most seven attempts; the counter is a field that is
                    // never reset, so a second Extract on the same instance gets only the attempts
                    // that remain.
                    Url = ExtractRadioURLs(AuthorizationHelper.GetLabel(345) + PlaylistFileId);

                    if (!string.IsNullOrEmpty(Url))
                    {
                        gotItAlready = true;
                        break;
                    }

                    this.AttemptsToRetrieveURL++;
                }
                
                // The station name is derived from the chosen address only after a fresh download,
                // for the name check in step 4.
                if (gotItAlready && !Helper.BackgroundWorkerExited(Caller) && this.FRS != null)
                {
                    tempStationName = Helper.StationNameFromURL(this.Url);
                }
            }
            catch (Exception ex)
            {
                // Any failure here is logged and swallowed; Url keeps whatever value it had, and
                // the finally block still decides whether to update FRS.
                Logger.LogException("6ef33b43-8c88-4eeb-9aca-df6f569fd7b9", ex);
            }
            finally
            {
                try
                {
                    // step #4: update last played url and play list urls
                    if (!Helper.BackgroundWorkerExited(Caller) && !string.IsNullOrEmpty(this.Url) && this.FRS != null)
                    {
                        // This point is reached only when the worker is still running, an address
                        // was found and a station object exists; otherwise UpdatedFRS stays false.
                        FavoriteRadioStation frs = this.FRS;

                        frs.LastPlayedUrl = this.Url;
                        if (gotItAlready)
                        {
                            // The downloaded list is kept only if the derived name and
                            // OriginalStationName overlap, compared case-insensitively in both
                            // directions. For example, an original name "Rock" and a derived name
                            // "classicrock" match. An empty derived name or a disjoint pair sets
                            // the stored list to null, and an empty OriginalStationName always
                            // keeps the list.
                            if (string.IsNullOrEmpty(tempStationName) || 
                               (!string.IsNullOrEmpty(frs.OriginalStationName) && !tempStationName.ToLower().Contains(frs.OriginalStationName.ToLower()) && !frs.OriginalStationName.ToLower().Contains(tempStationName.ToLower())))
                            {
                                frs.PlaylistUrLs = null;
                            }
                            else
                            {
                                // A new list is built instead of assigning AvailableURLs, so later
                                // changes to AvailableURLs do not alter what the station stores.
                                frs.PlaylistUrLs = new List<string>();
                                foreach (string s in this.AvailableURLs)
                                {
                                    frs.PlaylistUrLs.Add(s);
                                }
                            }
                        }

                        this.FRS = frs;
                        this.UpdatedFRS = true;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while writing back reports FRS as not updated, even if some fields
                    // were already changed.
                    this.UpdatedFRS = false;
                    Logger.LogException("f3c5527e-f6b1-4448-af2b-005172ada6af", ex);
                }
            }
        }

        /// <summary>
        /// Returns next valid url
        /// </summary>
        /// <param name="urlToExclude">Url to exclude</param>
        /// <returns>Returns next valid url</returns>
        internal string GetNextValidURL(string urlToExclude)
        {
            // uri is never given an address, so every path that does not return a tested address
            // ends with an empty string.
            string uri = string.Empty;
            UpdatedFRS = false;
            try
            {
                int j = 0;
                // Only the entry at CurrentURLIndex is examined. Because a non-working entry
                // advances the index together with j, the loop tests entries in order from
                // CurrentURLIndex to the end. For example, with three entries and CurrentURLIndex
                // 1, entries 1 and 2 are tested; if both fail the index reaches 3, equals j, and
                // is reset to 0 below.
                foreach (string temp in AvailableURLs)
                {
                    if (Helper.BackgroundWorkerExited(Caller))
                    {
                        break;
                    }

                    if (j == this.CurrentURLIndex)
                    {
                        // never use urls that we failed to connect to before
                        if (urlToExclude.ToLower() != AvailableURLs[j].ToLower())
                        {
                            // An entry equal to urlToExclude, ignoring case, is skipped without a
                            // network probe but still uses up its index position.
                            TestURLResult result = TestURL(AvailableURLs[j]);
                            if (result == TestURLResult.Success)
                            {
                                // The index moves past the returned entry so the next call resumes
                                // with the following address.
                                this.CurrentURLIndex++;
                                if (!string.IsNullOrEmpty(temp) && FRS != null)
                                {
                                    FavoriteRadioStation frs = this.FRS;
                                    frs.LastPlayedUrl = temp;
                                    this.FRS = frs;
                                    this.UpdatedFRS = true;
                                }

                                return temp;
                            }
                            else if (result == TestURLResult.FailedToConnect)
                            {
                                uri = string.Empty;
                            }
                        }

                        this.CurrentURLIndex++;
                    }

                    j++;
                }

                // Reached when the pass ran off the end without a success, so the next call starts
                // again from the first entry.
                if (j == this.CurrentURLIndex)
                {
                    this.CurrentURLIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("dddab9df-f434-4ad4-ba5a-d5647e769c87", ex);
            }

            return uri;
        }

        /// <summary>
        /// Extracts the radio url from the playlist
        /// </summary>
        /// <param name="playListFile">Url of the playlist to use.</param>
        /// <returns>Extracted url</returns>
        private string ExtractRadioURLs(string playListFile)
        {
            string filename = string.Empty;
            string text = string.Empty;
            // The index and list are reset because the downloaded playlist replaces whatever
            // addresses this instance held.
            this.CurrentURLIndex = 0;
            AvailableURLs.Clear();

            try
            {
                try
                {
                    WebClient webClient = new WebClient();
                    // The playlist is saved to a temporary file first and then read line by line.
                    filename = Helper.GetTempFileName();
                    webClient.DownloadFile(playListFile, filename);

                    using (StreamReader st = new StreamReader(filename))
                    {
                        // The first line is read and discarded without being inspected, so an
                        // address on line one is never collected.
                        text = st.ReadLine();
                        if (Helper.BackgroundWorkerExited(Caller))
                        {
                            return string.Empty;
                        }

                        while (!st.EndOfStream)
                        {
                            text = st.ReadLine();
                            if (text.Replace(" ", string.Empty).ToLower().StartsWith("file") || text.Trim().ToLower().StartsWith("http"))
                            {
                                int i = text.ToLower().IndexOf("http");
                                if (i < 0)
                                {
                                    continue;
                                }

                                text = text.Substring(i);
                                AvailableURLs.Add(text);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any download or read failure ends this attempt with an empty string, which
                    // makes Extract try again.
                    return string.Empty;
                }
            }
            finally
            {
                // The temporary file name is handed to MemManager.AddFile whether reading
                // succeeded or not.
                MusicManager.MemManager.AddFile(filename);
            }

            // Probes the new list from its first entry.
            return GetNextValidURL(string.Empty);
        }

        /// <summary>
        /// Test url stability.
        /// </summary>
        /// <param name="url">URL to test</param>
        /// <returns>Returns test url result</returns>
        private TestURLResult TestURL(string url)
        {
            try
            {
                DateTime start = DateTime.MinValue;
                string ssPath = "/";
                HttpWebRequest URLParse = null;
                int metaInt = 0;
                int wordCount = 0;
                int byteSkip = 0;
                string bufferC = string.Empty;
                string tempW = null;
                // The response is read in chunks of at most 1024 bytes.
                Byte[] buff = new Byte[1024];
                URLParse = (HttpWebRequest)WebRequest.Create(url);
                URLParse.Headers.Clear();
                // The header collection is cleared and then filled with a request line and a
                // label-264 header set to "1"; the user agent and timeout come from shared
                // settings.
                URLParse.Headers.Add("GET", ssPath + " HTTP/1.0");
                URLParse.Headers.Add(AuthorizationHelper.GetLabel(264), "1");
                URLParse.UserAgent = AuthorizationHelper.GetLabel(263);
                URLParse.Timeout = RipperCore.ReadSocketTimeout;
                using (HttpWebResponse responseP = (HttpWebResponse)URLParse.GetResponse())
                {
                    // Three labelled response headers are read: a metadata interval that must be
                    // positive, the station name and a bit rate. Any of them missing or empty
                    // gives Failed, and a non-numeric interval throws and also ends in Failed
                    // through the outer catch.
                    metaInt = Convert.ToInt32(responseP.GetResponseHeader(AuthorizationHelper.GetLabel(258)));
                    // StationName is stored before the check, so it is overwritten even when the
                    // probe fails.
                    StationName = responseP.GetResponseHeader(AuthorizationHelper.GetLabel(260));
                    string bitRate = responseP.GetResponseHeader(AuthorizationHelper.GetLabel(261));
                    if (metaInt <= 0 || string.IsNullOrEmpty(StationName) || string.IsNullOrEmpty(bitRate))
                    {
                        return TestURLResult.Failed;
                    }

                    // The five-second limit is measured from here, after the headers arrived.
                    start = DateTime.Now;
                    Stream receiveStreamP = responseP.GetResponseStream();
                    try
                    {
                        receiveStreamP.ReadTimeout = RipperCore.ReadSocketTimeout;
                        int count;
                        while (true)
                        {
                            // A read of zero means the stream ended, and the method falls through
                            // to Failed.
                            count = receiveStreamP.Read(buff, 0, buff.Length);
                            if (count <= 0)
                            {
                                break;
                            }

                            for (int i = 0; i < count; i++)
                            {
                                // The check uses the Seconds component of the elapsed time, and
                                // only this timeout produces FailedToConnect.
                                var span = DateTime.Now - start;
                                if (span.Seconds > 5)
                                {
                                    return TestURLResult.FailedToConnect;
                                }

                                // While byteSkip is positive, each byte is appended to bufferC as
                                // a character of the metadata text, and the block is complete when
                                // the count reaches zero. tempW is null and never set, so the
                                // first completed block is unequal to it and returns Success.
                                if (byteSkip != 0)
                                {
                                    bufferC += Convert.ToChar(buff[i]);
                                    byteSkip--;
                                    if (byteSkip == 0)
                                    {
                                        if (!bufferC.Equals(tempW))
                                        {
                                            return TestURLResult.Success;
                                        }
                                        else
                                        {
                                            bufferC = string.Empty;
                                        }
                                    }
                                }
                                else if (wordCount++ >= metaInt)
                                {
                                    // wordCount is post-incremented, so metaInt stream bytes pass
                                    // before the next byte is read as a length in 16-byte units.
                                    // With metaInt 8192, the byte at offset 8192 is read, and a
                                    // value of 3 means 48 metadata bytes follow. A length of zero
                                    // leaves byteSkip at 0, and counting starts over.
                                    byteSkip = Convert.ToInt32(buff[i]) * 16;
                                    wordCount = 0;
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (receiveStreamP != null)
                        {
                            // The stream is disposed even on the early Success or FailedToConnect
                            // returns.
                            receiveStreamP.Dispose();
                        }
                    }
                }
            }
            catch
            {
            }

            // Every exception, including time-outs from the request or the read, is swallowed
            // above and reported as Failed.
            return TestURLResult.Failed;
        }
        #endregion
    }
}
