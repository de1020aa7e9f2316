using System;

namespace IxlaNex.Controls
{
    /// <summary>
    /// A navigation of ExWebBrowser that failed: the address, the frame and the status code
    /// (an HTTP status such as 404 or 503, or a negative WinInet/URLMon error code)
    /// </summary>
    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        #region Properties

        public string Url { get; private set; }

        public string Frame { get; private set; }

        public int StatusCode { get; private set; }

        /// <summary>Set to stop the browser from showing its own error page</summary>
        public bool Cancel { get; set; }

        #endregion

        #region Constructors

        public WebBrowserNavigateErrorEventArgs(string url, string frame, int statusCode, bool cancel)
        {
            this.Url = url;
            this.Frame = frame;
            this.StatusCode = statusCode;
            this.Cancel = cancel;
        }

        #endregion
    }
}
