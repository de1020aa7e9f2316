/*
 * Adds a NavigateError event to WebBrowser by connecting a COM sink to the DWebBrowserEvents2
 * connection point of the ActiveX browser object. CreateSink runs when WebBrowser attaches to that
 * object; it builds the sink and keeps the connection cookie. DetachSink disconnects it before the
 * base detaches its own sink. On a failed navigation the sink wraps the arguments, raises the
 * event through OnNavigateError and hands the handlers' Cancel back to the browser.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using IxlaNex.Logging;

namespace IxlaNex.Controls
{
    /// <summary>
    /// A WebBrowser that also reports the navigations that fail (NavigateError), which the
    /// WebBrowser control keeps to itself: it listens to the DWebBrowserEvents2 events of the
    /// underlying browser object.
    /// </summary>
    public class ExWebBrowser : WebBrowser
    {
        #region Private Fields

        /// <summary>
        /// Holds the live connection; null means there is nothing to disconnect.
        /// </summary>
        private AxHost.ConnectionPointCookie Cookie;
        /// <summary>
        /// Kept referenced for as long as the connection exists.
        /// </summary>
        private WebBrowserEventSink EventSink;

        #endregion

        #region Events

        public event WebBrowserNavigateErrorEventHandler NavigateError;

        #endregion

        #region Overriden

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void CreateSink()
        {
            // The base sink is set up first, so the standard WebBrowser events work even if the
            // code below fails.
            base.CreateSink();

            try
            {
                // Without an ActiveX browser (an engine other than Internet Explorer) there is nothing to listen to
                object activeXInstance = this.ActiveXInstance;
                if (activeXInstance == null)
                    return;

                this.EventSink = new WebBrowserEventSink(this);
                // Advising the sink can throw; the exception is logged, and the control then works
                // without NavigateError.
                this.Cookie = new AxHost.ConnectionPointCookie(activeXInstance, this.EventSink, typeof(DWebBrowserEvents2));
            }
            catch (Exception ex)
            {
                Logger.LogException("df2fad39-e51d-40fa-a140-cea08d495c21", ex);
            }
        }

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void DetachSink()
        {
            try
            {
                // Null when CreateSink returned early or failed, so disconnecting is skipped.
                if (this.Cookie != null)
                {
                    this.Cookie.Disconnect();
                    this.Cookie = null;
                }
                this.EventSink = null;
            }
            catch (Exception ex)
            {
                Logger.LogException("991a059b-f4c6-403a-8cf4-5947a30b66fd", ex);
            }

            // Runs even if disconnecting threw, so the base sink is always detached.
            base.DetachSink();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Exceptions from handlers are logged here and do not propagate back into the COM call
        /// from the browser.
        /// </summary>
        protected virtual void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            try
            {
                if (this.NavigateError != null)
                    this.NavigateError(this, e);
            }
            catch (Exception ex)
            {
                Logger.LogException("7d03265f-15d5-4a35-b10c-8c65c457a3bf", ex);
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// The events interface of the Internet Explorer browser object (only NavigateError is listened to)
        /// </summary>
        [ComImport]
        [Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        [TypeLibType(TypeLibTypeFlags.FHidden)]
        public interface DWebBrowserEvents2
        {
            /// <summary>
            /// The dispatch id is what routes the browser's NavigateError call to this method;
            /// other events of the interface are not declared here.
            /// </summary>
            [DispId(271)]
            void NavigateError(
                [In, MarshalAs(UnmanagedType.IDispatch)] object pDisp,
                [In] ref object url,
                [In] ref object frame,
                [In] ref object statusCode,
                [In, Out] ref bool cancel);
        }

        /// <summary>
        /// Receives the browser object's events and hands them to the ExWebBrowser
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        private class WebBrowserEventSink : DWebBrowserEvents2
        {
            /// <summary>
            /// Set once by the constructor; the sink only ever reports to this browser.
            /// </summary>
            private readonly ExWebBrowser Owner;

            internal WebBrowserEventSink(ExWebBrowser owner)
            {
                this.Owner = owner;
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                try
                {
                    // Convert turns the boxed COM values into plain types: a null url or frame
                    // becomes an empty string, and a boxed status such as 404 becomes the int 404.
                    WebBrowserNavigateErrorEventArgs e = new WebBrowserNavigateErrorEventArgs(
                        Convert.ToString(url), Convert.ToString(frame), Convert.ToInt32(statusCode), cancel);

                    this.Owner.OnNavigateError(e);
                    // Writing back through the ref parameter is how the browser learns to cancel;
                    // if an exception is thrown, cancel keeps the value the browser passed in.
                    cancel = e.Cancel;
                }
                catch (Exception ex)
                {
                    Logger.LogException("b4a6dc5a-70c4-4e9c-a807-96fc785e4ac1", ex);
                }
            }
        }

        #endregion
    }
}
