namespace IxlaNex.Controls
{
    /// <summary>
    /// Handles ExWebBrowser.NavigateError
    /// </summary>
    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);
}
