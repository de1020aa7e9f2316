/*
 * Runs radio station searches by loading a results page in an ExWebBrowser and scraping station
 * entries from its DOM into a dictionary keyed by each entry's element id. Search builds the
 * request address and navigates, and the DocumentCompleted handler extracts stations once per
 * search and raises DocumentCompleted. Sort and ShowMore act on the page already loaded, by
 * clicking an element or invoking a page script, and then set a pending flag. The ProgressTimer's
 * ProgressChanged handler polls those flags, scrapes the page again and raises SortOrderChanged or
 * ShowMoreCompleted once the list has changed or an attempt limit has passed. Initialize must run
 * before any other call, and every tag name, attribute, id, script and address comes from
 * AuthorizationHelper.GetLabel.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using ErrorLogger;
using System.Collections.Generic;


namespace MusicManager.Classes
{
    internal class ShoutcastSearcher
    {
        #region Constructor and Destructor

        /// <summary>
        /// Cancels the poller and disposes the browser when the object is collected. The empty
        /// catch keeps any exception from escaping the finalizer, including the null WebBrowser
        /// left when Initialize never ran.
        /// </summary>
        ~ShoutcastSearcher()
        {
            try
            {
                ProgressTimer.CancelAsync();
                WebBrowser.Dispose();
            }
            catch
            {

            }
        }

        #endregion

        #region Global Variables

        /// <summary>
        /// Number of polls without growth that are tolerated before a pending show-more is reported
        /// anyway. ShowMoreFinished tests with '&gt;', so it gives up on the 12th poll, after 11
        /// unsuccessful ones.
        /// </summary>
        private const Int32 ShowMoreFinishedMaxAttempts = 10;
        /// <summary>
        /// The same limit for a pending sort, applied in SortFinished with the same '&gt;' test.
        /// </summary>
        private const Int32 SortFinishedMaxAttempts = 10;

        /// <summary>
        /// Set only by GenerateShoutCastRequest. It decides which element ids and scripts Sort and
        /// ShowMore use, and how genre and now-playing text are read.
        /// </summary>
        private RadioSearchType SearchType;
        private ExWebBrowser WebBrowser;
        private RadioSortType SortType = RadioSortType.Listeners;
        private String Keyword = String.Empty;
        private String Genre = String.Empty;
        private Int32 ElementCount;
        /// <summary>
        /// Keyed by PlaylistFileId, which is the element id of the station's link, so a repeated id
        /// keeps only its last entry. After each scrape the whole dictionary is replaced rather
        /// than merged.
        /// </summary>
        private Dictionary<String, RadioStation> StationList = new Dictionary<string, RadioStation>();
        /// <summary>
        /// Set once the first matching page has been handled, so later DocumentCompleted raises for
        /// the same search are ignored; Search clears it.
        /// </summary>
        private Boolean RadioSearchComplete;
        private Boolean RadioSearchCancelled;
        private Boolean ShoutcastDown;
        /// <summary>
        /// Sort sets this and ShowMore sets the flag below; the timer handlers clear them once the
        /// page change is detected. While a flag is set, each poll scrapes the page again.
        /// </summary>
        private Boolean SortInProgress;
        private Boolean ShowMoreInProgress;
        /// <summary>
        /// These two counters count consecutive unfinished polls. Search does not reset them; they
        /// return to zero only when a finished check returns true.
        /// </summary>
        private Int32 ShowMoreFinishedAttempts;
        private Int32 SortFinishedAttempts;
        /// <summary>
        /// Poller whose ProgressChanged drives HandleShowMoreCompletedEvent and
        /// HandleSortOrderChangedEvent; it is started in Initialize and cancelled in the finalizer.
        /// </summary>
        private CustomTimer ProgressTimer = new CustomTimer(500);

        #endregion

        #region Properties

        internal enum RadioSortType
        {
            StationName,
            Genre,
            BitRate,
            Listeners
        }

        internal enum RadioSearchType
        {
            Default,
            Genre,
            Keyword
        }

        internal enum RadioSearchResult
        {
            Success,
            NoResults,
            ShoutcastDown
        }

        /// <summary>
        /// One scraped station. BitRate and Listeners stay 0 when their text is absent, and
        /// IsValidStation drops any entry with a BitRate of 0 or without a name or id.
        /// </summary>
        internal struct RadioStation
        {
            internal String StationName;
            internal String NowPlaying;
            internal Int32 BitRate;
            internal String PlaylistFileId;
            internal String Genre;
            internal Int32 Listeners;
        }

        /// <summary>
        /// Returns the live field, not a copy, so a Clear in Search or CancelSearch also empties
        /// what a caller holds, until a new scrape replaces the field.
        /// </summary>
        internal Dictionary<String, RadioStation> pStationList { get { return StationList; } }
        internal Boolean pShoutcastDown { get { return ShoutcastDown; } set { ShoutcastDown = value; } }
        internal RadioSearchResult pSearchResult
        {
            get
            {
                // ShoutcastDown counts only when nothing was found: a 5xx error with stations
                // already scraped still reports Success.
                if (ShoutcastDown && StationList.Count == 0) return RadioSearchResult.ShoutcastDown;
                if (StationList.Count == 0) return RadioSearchResult.NoResults;
                return RadioSearchResult.Success;
            }
        }
        internal RadioSearchType pSearchType { get { return SearchType; } }

        #endregion

        #region Type Delegates

        /// <summary>
        /// canShowMore carries the result of CanShowMore, evaluated against the page after
        /// extraction.
        /// </summary>
        internal delegate void DocumentCompletedEventHandler(Object sender, Dictionary<String, RadioStation> stationList, RadioSearchResult searchResult, Boolean canShowMore);
        internal delegate void NavigateErrorEventHandler(Object sender, WebBrowserNavigateErrorEventArgs e);
        internal delegate void SortOrderChangedEventHandler(Object sender, Dictionary<String, RadioStation> stationList, RadioSortType sortType);
        internal delegate void ShowMoreCompletedEventHandler(Object sender, Dictionary<String, RadioStation> stationList, Boolean canShowMore);

        #endregion

        #region Events Declarations

        private DocumentCompletedEventHandler DocumentCompletedHandler;
        /// <summary>
        /// Each event uses explicit accessors over a private delegate field, and the field is
        /// invoked directly after a null check.
        /// </summary>
        internal event DocumentCompletedEventHandler DocumentCompleted
        {
            add { DocumentCompletedHandler += value; }
            remove { DocumentCompletedHandler -= value; }
        }

        private NavigateErrorEventHandler NavigateErrorHandler;
        internal event NavigateErrorEventHandler NavigateError
        {
            add { NavigateErrorHandler += value; }
            remove { NavigateErrorHandler -= value; }
        }

        private ShowMoreCompletedEventHandler ShowMoreCompletedHandler;
        internal event ShowMoreCompletedEventHandler ShowMoreCompleted
        {
            add { ShowMoreCompletedHandler += value; }
            remove { ShowMoreCompletedHandler -= value; }
        }

        private SortOrderChangedEventHandler SortOrderChangedHandler;
        internal event SortOrderChangedEventHandler SortOrderChanged
        {
            add { SortOrderChangedHandler += value; }
            remove { SortOrderChangedHandler -= value; }
        }

        #endregion

        #region Events Handlers

        /// <summary>
        /// Turns the first fully loaded result page of a search into StationList and raises
        /// DocumentCompleted at most once per Search.
        /// </summary>
        private void WebBrowser_DocumentCompleted(Object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                // ReadyState filters out partial loads, and RadioSearchComplete filters out
                // repeated raises for the same search.
                if (RadioSearchComplete || WebBrowser.ReadyState != WebBrowserReadyState.Complete) return;
                // Only pages whose address starts with the base request address from label 422
                // count, compared case-insensitively; other pages are ignored without setting the
                // flag.
                if (!e.Url.ToString().ToLower().StartsWith(AuthorizationHelper.GetLabel(422).ToLower())) return;

                // The browser is stopped and the search marked done before the cancel check, so a
                // cancelled search is also closed and no later raise can pick it up.
                WebBrowser.Stop();
                RadioSearchComplete = true;

                if (RadioSearchCancelled) return;

                // ExtractStations returns null after a failure, having set ShoutcastDown; the
                // empty dictionary keeps a null list away from pSearchResult and from subscribers.
                StationList = ExtractStations() ?? new Dictionary<string, RadioStation>();

                // Here the browser is passed as sender, whereas ShowMoreCompleted and
                // SortOrderChanged pass this object.
                if (DocumentCompletedHandler != null) DocumentCompletedHandler(WebBrowser, StationList, pSearchResult, CanShowMore());
            }
            catch (Exception ex)
            {
                Logger.LogException("b3869f83-c66a-48e2-8ea4-85c8de6c6b86", ex);
            }
        }

        private void WebBrowser_NavigateError(Object sender, WebBrowserNavigateErrorEventArgs e)
        {
            try
            {
                // Subscribers are notified before the status is examined, so they see
                // ShoutcastDown as it stood before this error.
                if (NavigateErrorHandler != null) NavigateErrorHandler(sender, e);

                // We are not able to connect to Shoutcast
                if (e.StatusCode >= 500)
                {
                    // Any 5xx status, such as 503, sets the flag; a 404 leaves it unchanged.
                    // Search clears it for the next request.
                    ShoutcastDown = true;
                    Logger.LogMessage(e.StatusCode.ToString(), "e660136d-264b-4a13-9489-fbba26608b07");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("c7a74004-db28-440e-a622-8c33f7c8bfae", ex);
            }
        }

        private void ProgressTimer_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // The pause flag stays set while both checks run and is cleared in finally, so an
                // exception cannot leave the timer paused.
                ProgressTimer.pPause = true;
                // Show-more is checked before sort, so when both flags are set one poll can raise
                // both events, each after its own fresh scrape.
                HandleShowMoreCompletedEvent();
                HandleSortOrderChangedEvent();
            }
            catch (Exception ex)
            {
                Logger.LogException("d0b11761-e80a-4a65-ab25-f838f8bf3b28", ex);
            }
            finally
            {
                ProgressTimer.pPause = false;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must be called once before Search, Sort, ShowMore or CancelSearch. All of them
        /// dereference WebBrowser, and without it they would only log a NullReferenceException.
        /// </summary>
        internal void Initialize()
        {
            try
            {
                WebBrowser = new ExWebBrowser();
                // Keeps script error dialogs on the results page from interrupting the scrape.
                WebBrowser.ScriptErrorsSuppressed = true;
                WebBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(WebBrowser_DocumentCompleted);
                WebBrowser.NavigateError += new WebBrowserNavigateErrorEventHandler(WebBrowser_NavigateError);

                ProgressTimer.ProgressChanged += new ProgressChangedEventHandler(ProgressTimer_ProgressChanged);
                // Polling starts at once, but the handlers return immediately until Sort or
                // ShowMore sets a flag.
                ProgressTimer.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("92226e8e-4c1e-45e7-9734-4116cdf9d795", ex);
            }
        }

        /// <summary>
        /// Resets all per-search state and starts navigation. The results arrive later through
        /// WebBrowser_DocumentCompleted, not as a return value.
        /// </summary>
        internal void Search(String keyword, String genre)
        {
            try
            {
                Genre = genre;
                Keyword = keyword;
                StationList.Clear();
                RadioSearchCancelled = false;
                RadioSearchComplete = false;
                ShoutcastDown = false;
                // Clearing the pending flags stops a late poll from treating the new page as the
                // outcome of an earlier sort or show-more.
                ShowMoreInProgress = SortInProgress = false;

                // This call also sets SearchType, which the later scraping and the ids chosen by
                // Sort and ShowMore depend on.
                String requestUrl = GenerateShoutCastRequest(keyword, genre);
                // Assigning Url starts the navigation; with an empty keyword and genre the base
                // address itself is requested.
                WebBrowser.Url = new Uri(requestUrl);
            }
            catch (Exception ex)
            {
                Logger.LogException("4dc9aea2-2233-46f8-97ca-438e2a6ac675", ex);
            }
        }

        /// <summary>
        /// Sorts the stations shown on the search page
        /// </summary>
        /// <param name="sortType">The column by which to sort the stations (Station Name, Genre, Bit Rate, Listeners)</param>
        internal Boolean Sort(RadioSortType sortType)
        {
            try
            {
                // Stored so that SortOrderChanged can report which column was requested.
                SortType = sortType;
                // Set before the click so that the next poll compares the page against the current
                // StationList.
                SortInProgress = true;

                // Each column has one exact element id for each search type. The second argument
                // is the Default-type id, used as a case-insensitive id prefix when the exact id
                // is missing, so in Default mode both arguments are the same label.
                if (sortType == RadioSortType.BitRate)
                {
                    if (SearchType == RadioSearchType.Default) return ClickElement(AuthorizationHelper.GetLabel(3), AuthorizationHelper.GetLabel(3));
                    else if (SearchType == RadioSearchType.Genre) return ClickElement(AuthorizationHelper.GetLabel(124), AuthorizationHelper.GetLabel(3));
                    else if (SearchType == RadioSearchType.Keyword) return ClickElement(AuthorizationHelper.GetLabel(125), AuthorizationHelper.GetLabel(3));
                }
                else if (sortType == RadioSortType.Genre)
                {
                    if (SearchType == RadioSearchType.Default) return ClickElement(AuthorizationHelper.GetLabel(129), AuthorizationHelper.GetLabel(129));
                    else if (SearchType == RadioSearchType.Genre) return ClickElement(AuthorizationHelper.GetLabel(214), AuthorizationHelper.GetLabel(129));
                    else if (SearchType == RadioSearchType.Keyword) return ClickElement(AuthorizationHelper.GetLabel(215), AuthorizationHelper.GetLabel(129));
                }
                else if (sortType == RadioSortType.Listeners)
                {
                    if (SearchType == RadioSearchType.Default) return ClickElement(AuthorizationHelper.GetLabel(216), AuthorizationHelper.GetLabel(216));
                    else if (SearchType == RadioSearchType.Genre) return ClickElement(AuthorizationHelper.GetLabel(239), AuthorizationHelper.GetLabel(216));
                    else if (SearchType == RadioSearchType.Keyword) return ClickElement(AuthorizationHelper.GetLabel(240), AuthorizationHelper.GetLabel(216));
                }
                else if (sortType == RadioSortType.StationName)
                {
                    if (SearchType == RadioSearchType.Default) return ClickElement(AuthorizationHelper.GetLabel(242), AuthorizationHelper.GetLabel(242));
                    else if (SearchType == RadioSearchType.Genre) return ClickElement(AuthorizationHelper.GetLabel(243), AuthorizationHelper.GetLabel(242));
                    else if (SearchType == RadioSearchType.Keyword) return ClickElement(AuthorizationHelper.GetLabel(244), AuthorizationHelper.GetLabel(242));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f58b48cf-9323-47d7-9ec4-4a76528d49b4", ex);
            }
            // Reached only when an exception was thrown or no branch matched the sortType and
            // SearchType pair.
            SortInProgress = false;
            return false;
        }

        /// <summary>
        /// Asks the page to load more stations by invoking a page script chosen by SearchType;
        /// HandleShowMoreCompletedEvent detects completion later.
        /// </summary>
        internal void ShowMore()
        {
            try
            {
                // Snapshot of the DOM size. The poll only scrapes again once Document.All.Count
                // differs from it, for example 1200 elements before the script and 1450 after it
                // adds rows.
                ElementCount = WebBrowser.Document.All.Count;
                ShowMoreInProgress = true;

                if (SearchType == RadioSearchType.Default)
                {
                    WebBrowser.Document.InvokeScript(AuthorizationHelper.GetLabel(245));
                }
                else if (SearchType == RadioSearchType.Genre)
                {
                    WebBrowser.Document.InvokeScript(AuthorizationHelper.GetLabel(246));
                }
                else if (SearchType == RadioSearchType.Keyword)
                {
                    WebBrowser.Document.InvokeScript(AuthorizationHelper.GetLabel(247));
                }
            }
            catch (Exception ex)
            {
                // Cleared on failure, for instance when no document is loaded, so the poller does
                // not wait for a script that never ran.
                ShowMoreInProgress = false;
                Logger.LogException("24af5559-c6bf-4026-8343-a8c2cc4c0b97", ex);
            }
        }

        /// <summary>
        /// RadioSearchComplete is left as it is, so a later matching DocumentCompleted still closes
        /// the search but skips extraction and raises nothing.
        /// </summary>
        internal void CancelSearch()
        {
            try
            {
                RadioSearchCancelled = true;
                WebBrowser.Stop();
                // Clears the dictionary in place, so a reference taken earlier from pStationList
                // is emptied too.
                StationList.Clear();
            }
            catch (Exception ex)
            {
                Logger.LogException("0956886d-9042-43ab-866e-3c707d066acf", ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Appends an encoded keyword or genre suffix to the base address from label 422, and
        /// records SearchType as it goes. Keyword wins when both are given: keyword "rock" with
        /// genre "jazz" gives a Keyword search whose URL ignores the genre.
        /// </summary>
        private String GenerateShoutCastRequest(String keyword, String genre)
        {
            String request = AuthorizationHelper.GetLabel(422);

            if (!String.IsNullOrEmpty(keyword))
            {
                SearchType = RadioSearchType.Keyword;
                // HttpUtility.UrlEncode turns spaces into '+' and escapes reserved characters, so
                // "classic rock" is sent as "classic+rock".
                keyword = HttpUtility.UrlEncode(keyword);
                request += AuthorizationHelper.GetLabel(248) + keyword;  
            }
            else if (!String.IsNullOrEmpty(genre))
            {
                SearchType = RadioSearchType.Genre;
                genre = HttpUtility.UrlEncode(genre);
                request += AuthorizationHelper.GetLabel(340) + genre;
            }
            else
            {
                SearchType = RadioSearchType.Default;
            }
            
            return request;
        }

        /// <summary>
        /// Scrapes the whole loaded page into a new dictionary. If the walk throws, for example
        /// when Document or Body is null, it sets ShoutcastDown and returns null.
        /// </summary>
        private Dictionary<String, RadioStation> ExtractStations()
        {
            try
            {
                Dictionary<String, RadioStation> stationList = new Dictionary<string, RadioStation>();
                // Every element under the body with the tag from label 337 is tried as a station
                // block, nested ones included; TryExtractStation filters them by class.
                foreach (HtmlElement element in GetHtmlElementsByName(WebBrowser.Document.Body, AuthorizationHelper.GetLabel(337)))
                {
                    RadioStation? station = TryExtractStation(element);
                    // Entries are keyed by element id, so a later block with the same id replaces
                    // the earlier entry.
                    if (IsValidStation(station)) stationList[station.Value.PlaylistFileId.ToString()] = station.Value;
                }

                return stationList;
            }
            catch (Exception ex)
            {
                ShoutcastDown = true;
                Logger.LogException("01a01559-0dd8-4b93-803d-2f913a96e828", ex);
            }
            return null;
        }

        /// <summary>
        /// Walks depth-first in document order and yields descendants of parent, not parent itself,
        /// whose tag matches elementName ignoring case. The recursive call already filters by tag,
        /// so the inner check passes every element that call yields.
        /// </summary>
        private IEnumerable<HtmlElement> GetHtmlElementsByName(HtmlElement parent, String elementName)
        {
            foreach (HtmlElement child in parent.Children)
            {
                if (child.TagName.ToLower() == elementName.ToLower()) yield return child;
                if (child.Children.Count > 0)
                {
                    foreach (HtmlElement firstLevelChild in GetHtmlElementsByName(child, elementName))
                    {
                        if (firstLevelChild.TagName.ToLower() == elementName.ToLower()) yield return firstLevelChild;
                    }
                }
            }
        }

        /// <summary>
        /// Yields every descendant of parent in the same depth-first order, without any filter.
        /// </summary>
        private IEnumerable<HtmlElement> GetAllHtmlElements(HtmlElement parent)
        {
            foreach (HtmlElement child in parent.Children)
            {
                yield return child;
                if (child.Children.Count > 0)
                {
                    foreach (HtmlElement element in GetAllHtmlElements(child))
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts an element as a station block only if it has inner HTML and its class attribute,
        /// named by label 365, equals label 338. Any exception is logged and the element is
        /// skipped.
        /// </summary>
        private RadioStation? TryExtractStation(HtmlElement element)
        {
            try
            {
                if (String.IsNullOrEmpty(element.InnerHtml)) return null;

                String classAtt = element.GetAttribute(AuthorizationHelper.GetLabel(365));
                // Only the attribute value is lowercased, so the match can succeed only when label
                // 338 is itself lowercase.
                if (String.IsNullOrEmpty(classAtt) || classAtt.ToLower() != AuthorizationHelper.GetLabel(338)) return null;
                return ProcessStationBlock(element);
            }
            catch (Exception e)
            {
                Logger.LogException("04375e72-8dfc-4d8f-ad2c-fa531a353dbc", e);
                return null;
            }
        }


        /// <summary>
        /// Fills a station in three stages: stats, then link id and name, then now-playing text.
        /// Each stage receives the struct from the previous one, and a null from either of the
        /// first two stops processing.
        /// </summary>
        private RadioStation? ProcessStationBlock(HtmlElement stationBlock)
        {
            try
            {
                RadioStation? result = ExtractStationStats(stationBlock);
                if (result == null) return null;

                result = ExtractIdAndStationName(stationBlock, result.Value);
                if (result == null) return null;

                return ExtractNowPlaying(stationBlock, result.Value);
            }
            catch (Exception ex)
            {
                Logger.LogException("5c387931-7b65-4c4d-8106-907699e4765c", ex);    
            }
            return null;
        }

        /// <summary>
        /// Takes the first element with the tag from label 335 that has inner HTML, a name
        /// attribute from label 346, and an href from label 339 whose lowercased value contains
        /// label 341. Returns null if no element qualifies.
        /// </summary>
        private RadioStation? ExtractIdAndStationName(HtmlElement stationBlock, RadioStation station)
        {
            foreach (HtmlElement element in GetHtmlElementsByName(stationBlock, AuthorizationHelper.GetLabel(335)))
            {
                String href = element.GetAttribute(AuthorizationHelper.GetLabel(339));
                String name = element.GetAttribute(AuthorizationHelper.GetLabel(346));

                if (String.IsNullOrEmpty(element.InnerHtml) || String.IsNullOrEmpty(name) || String.IsNullOrEmpty(href) || !href.ToLower().Contains(AuthorizationHelper.GetLabel(341))) continue;
                station.StationName = name;
                // The key is the element's own id, not anything parsed from href. An element
                // without an id gives an empty PlaylistFileId, which IsValidStation rejects.
                station.PlaylistFileId = element.Id;
                return station;
            }
            return null;
        }

        /// <summary>
        /// Adds now-playing text when the block has an element with tag label 337 and class label
        /// 342. Without it the station comes back unchanged, so this stage never rejects a station.
        /// </summary>
        private RadioStation ExtractNowPlaying(HtmlElement stationBlock, RadioStation station)
        {
            String className = AuthorizationHelper.GetLabel(342);
            HtmlElement div = GetElementByClassName(stationBlock, AuthorizationHelper.GetLabel(337), className);
            if (div == null) return station;

            // Keyword results hold the text in the first nested element with tag label 344; other
            // search types read attribute label 346 from the container itself. Either path may
            // leave NowPlaying null.
            if (SearchType == RadioSearchType.Keyword)
            {
                foreach (HtmlElement nobr in GetHtmlElementsByName(div, AuthorizationHelper.GetLabel(344)))
                {
                    station.NowPlaying = nobr.GetAttribute(AuthorizationHelper.GetLabel(346));
                    break;
                }
            }
            else
            {
                station.NowPlaying = div.GetAttribute(AuthorizationHelper.GetLabel(346));
            }
            return station;
        }

        /// <summary>
        /// Reads the numeric and genre columns, each of which is optional. A block is rejected if
        /// its bit rate is present but unparseable, or if it has a label 351 element whose text
        /// lacks label 352.
        /// </summary>
        private RadioStation? ExtractStationStats(HtmlElement stationBlock)
        {
            RadioStation station = new RadioStation();

            HtmlElement div = GetElementByClassName(stationBlock, AuthorizationHelper.GetLabel(337), AuthorizationHelper.GetLabel(351));
            if (div != null && !div.InnerText.ToLower().Contains(AuthorizationHelper.GetLabel(352))) return null;

            div = GetElementByClassName(stationBlock, AuthorizationHelper.GetLabel(337), AuthorizationHelper.GetLabel(353));
            // Int32.TryParse needs plain digits: "128" gives 128, while "128 kbps" fails and drops
            // the station. A missing element leaves BitRate at 0, which IsValidStation later
            // rejects.
            if (div != null && !Int32.TryParse(div.InnerText, out station.BitRate)) return null;

            // Genre searches stamp every station with the searched genre instead of reading a
            // genre column.
            if (SearchType == RadioSearchType.Genre) station.Genre = Genre;
            else
            {
                div = GetElementByClassName(stationBlock, AuthorizationHelper.GetLabel(337), AuthorizationHelper.GetLabel(354));
                if (div != null) station.Genre = div.InnerText;
            }

            div = GetElementByClassName(stationBlock, AuthorizationHelper.GetLabel(337), AuthorizationHelper.GetLabel(355));
            // A parse failure is tolerated here: TryParse leaves Listeners at 0 and the station is
            // kept.
            if (div != null) Int32.TryParse(div.InnerText, out station.Listeners);
            return station;
        }

        /// <summary>
        /// Returns the first element in document order with the given tag whose class attribute
        /// equals className ignoring case, or null if there is none.
        /// </summary>
        private HtmlElement GetElementByClassName(HtmlElement parent, String tagName, String className)
        {
            String classAtt = AuthorizationHelper.GetLabel(365);
            className = className.ToLower();

            foreach (HtmlElement div in GetHtmlElementsByName(parent, tagName))
            {
                String value = div.GetAttribute(classAtt);
                if (!String.IsNullOrEmpty(value) && value.ToLower() == className) return div;
            }
            return null;
        }

        /// <summary>
        /// Final check in ExtractStations: a station needs a positive bit rate, an id to key it by,
        /// and a name.
        /// </summary>
        private Boolean IsValidStation(RadioStation? station)
        {
            if (station == null) return false;
            if (station.Value.BitRate <= 0) return false;
            if (String.IsNullOrEmpty(station.Value.PlaylistFileId)) return false;
            if (String.IsNullOrEmpty(station.Value.StationName)) return false;
            return true;
        }

        /// <summary>
        /// Clicks the element with the exact id, or else the first element whose id starts with
        /// partialElementId. True means the member from label 356 was invoked, not that the page
        /// has re-sorted.
        /// </summary>
        private Boolean ClickElement(String exactElementId, String partialElementId)
        {
            try
            {
                HtmlElement element = WebBrowser.Document.All[exactElementId];
                if (element == null) element = FindElementByIDLikeSearch(partialElementId);
                if (element == null) return false;

                element.InvokeMember(AuthorizationHelper.GetLabel(356));
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("79c07cfb-a9e5-4418-aecf-6f783e5423f2", ex);
            }
            return false;
        }

        /// <summary>
        /// Matches id prefixes ignoring case, over all document elements in order. Elements without
        /// an id are skipped, and any failure gives null.
        /// </summary>
        private HtmlElement FindElementByIDLikeSearch(String id)
        {
            try
            {
                foreach (HtmlElement element in WebBrowser.Document.All)
                {
                    if (String.IsNullOrEmpty(element.Id)) continue;
                    if (element.Id.ToLower().StartsWith(id.ToLower())) return element;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("c569bf0c-988a-4114-a19d-c3df6b33dbb5", ex);
            }
            return null;
        }

        /// <summary>
        /// Tests the body HTML against the pattern from label 357, ignoring case; a missing
        /// document or any other failure reports false.
        /// </summary>
        private Boolean CanShowMore()
        {
            try
            {
                Regex rgx = new Regex(AuthorizationHelper.GetLabel(357), RegexOptions.IgnoreCase);
                return rgx.IsMatch(WebBrowser.Document.Body.InnerHtml);
            }
            catch (Exception ex)
            {
                Logger.LogException("3c103c8a-83f3-4977-a516-bf0b2e819d59", ex);
            }
            return false;
        }

        /// <summary>
        /// Runs on every poll. It scrapes again only after the DOM size has moved away from the
        /// snapshot taken in ShowMore, and it reports only stations that were not already in
        /// StationList.
        /// </summary>
        private void HandleShowMoreCompletedEvent()
        {
            try
            {
                if (!ShowMoreInProgress || ElementCount == WebBrowser.Document.All.Count) return;
                // Cleared before the scrape, so an exception leaves nothing pending; it is set
                // again below while the list has not grown.
                ShowMoreInProgress = false;

                Dictionary<String, RadioStation> newList = ExtractStations();
                // ElementCount is not updated on this path, so each following poll scrapes again
                // for as long as the count still differs.
                if (!ShowMoreFinished(StationList, newList)) { ShowMoreInProgress = true; return; }
                // New baseline for the next ShowMore call.
                ElementCount = WebBrowser.Document.All.Count;

                // Only stations missing from the old list are reported, so 20 old and 35 scraped
                // gives 15. When the attempt limit forced completion without growth, this
                // dictionary can be empty.
                Dictionary<String, RadioStation> newTracks = new Dictionary<string, RadioStation>();
                foreach (String key in newList.Keys)
                {
                    if (!StationList.ContainsKey(key)) newTracks[key] = newList[key];
                }
                // StationList becomes the full scrape, holding the old and new stations together.
                StationList = newList;
                if (ShowMoreCompletedHandler != null) ShowMoreCompletedHandler(this, newTracks, CanShowMore());
            }
            catch (Exception ex)
            {
                Logger.LogException("6f78371d-160d-42d1-8e0d-e0c90f34c86d", ex);
            }
        }

        /// <summary>
        /// While a sort is pending, it scrapes on every poll and raises SortOrderChanged with the
        /// full list once SortFinished reports a change or gives up.
        /// </summary>
        private void HandleSortOrderChangedEvent()
        {
            try
            {
                if (!SortInProgress) return;

                Dictionary<String, RadioStation> newList = ExtractStations();
                if (!SortFinished(StationList, newList)) { SortInProgress = true; return; }

                SortInProgress = false;
                StationList = newList;
                if (SortOrderChangedHandler != null) SortOrderChangedHandler(this, StationList, SortType);
            }
            catch (Exception ex)
            {
                Logger.LogException("5893a59e-5092-41f8-bf33-a1e6d7c0fb0f", ex);
            }
        }

        /// <summary>
        /// A show-more counts as done when the new scrape has more stations than the current list,
        /// or when the attempt limit has passed. A null newList throws, is logged, and counts as
        /// not done.
        /// </summary>
        private Boolean ShowMoreFinished(Dictionary<String, RadioStation> currentList, Dictionary<String, RadioStation> newList)
        {
            try
            {
                if (ShowMoreFinishedAttempts > ShowMoreFinishedMaxAttempts)
                {
                    ShowMoreFinishedAttempts = 0;
                    return true;
                }

                if (newList.Count > currentList.Count)
                {
                    ShowMoreFinishedAttempts = 0;
                    return true;
                }

                ShowMoreFinishedAttempts += 1;
            }
            catch (Exception ex)
            {
                Logger.LogException("fd27cfdc-ba76-48f6-ae81-bd9771106a2a", ex);
            }
            return false;
        }

        private Boolean SortFinished(Dictionary<String, RadioStation> currentList, Dictionary<String, RadioStation> newList)
        {
            try
            {
                if (SortFinishedAttempts > SortFinishedMaxAttempts)
                {
                    SortFinishedAttempts = 0;
                    return true;
                }

                // With 0 or 1 stations, or with a changed station count, there is no order to
                // compare, so the sort is treated as done at once.
                if (currentList.Keys.Count <= 1 || newList.Keys.Count <= 1 || currentList.Keys.Count != newList.Keys.Count)
                {
                    SortFinishedAttempts = 0;
                    return true;
                }

                // The counter is raised before comparing and reset to 0 below if the order has
                // changed.
                SortFinishedAttempts += 1;
                Int32 length = currentList.Keys.Count;

                String[] currentKeys = new String[length];
                String[] newKeys = new String[length];

                currentList.Keys.CopyTo(currentKeys, 0);
                newList.Keys.CopyTo(newKeys, 0);

                // Keys are compared in each dictionary's enumeration order, and the sort counts as
                // done at the first index where they differ; current A,B,C against new C,B,A
                // differs at index 0.
                for (Int32 n = 0; n < length; n++)
                {
                    if (currentKeys[n] != newKeys[n])
                    {
                        SortFinishedAttempts = 0;
                        return true;
                    }
                }

                // Same stations in the same order means the page has not re-sorted yet, so the
                // poll keeps waiting.
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogException("87d45c8d-6b2d-4d5e-a4df-b80bf0896621", ex);
            }
            return false;
        }

        #endregion
    }
}
