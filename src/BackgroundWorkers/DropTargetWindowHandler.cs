using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MusicManager.Controls;

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Lets files be dragged from another program (Windows Explorer) onto the iPod tab. While it runs it follows the
    /// mouse button wherever the mouse is and reports every tick (ProgressChanged, no UserState) so the main window
    /// shows or hides the drop target window over its iPod tab; the files dropped there are reported with the list
    /// of their paths as UserState.
    /// </summary>
    internal class DropTargetWindowHandler : BackgroundWorker
    {
        #region Fields

        private const int MonitorInterval = 200;
        private const string ArgumentSeparator = "@#%#@";

        private readonly object DropLock = new object();
        private List<List<string>> DroppedFiles = new List<List<string>>();
        private DropTargetWindow Window = null;
        private volatile bool MousePressed = false;

        #endregion

        #region Constructor

        internal DropTargetWindowHandler()
        {
            try
            {
                WorkerReportsProgress = true;
                WorkerSupportsCancellation = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("51de98d9-1fd0-4af0-a326-c1626841497a", ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The left mouse button is down (anywhere on the screen), as last seen.
        /// </summary>
        internal bool pMousePressed
        {
            get
            {
                return MousePressed;
            }
        }

        /// <summary>
        /// The drop target window's handle; IntPtr.Zero before it was first shown.
        /// </summary>
        internal IntPtr pDropTargetWindowHandle
        {
            get
            {
                try
                {
                    if (Window != null && !Window.IsDisposed && Window.IsHandleCreated)
                    {
                        return Window.Handle;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("d2f3cc45-9c44-4e74-a958-3514a0296846", ex);
                }
                return IntPtr.Zero;
            }
        }

        internal bool pDropTargetWindowVisible
        {
            get
            {
                return Window != null && !Window.IsDisposed && Window.Visible;
            }
        }

        #endregion

        #region Monitoring

        /// <summary>
        /// Starts following the mouse afresh: forgets the last button state and any drop not handed over yet.
        /// </summary>
        internal void StartGlobalEventMonitoring()
        {
            try
            {
                MousePressed = IsMouseButtonDown();

                lock (DropLock)
                {
                    DroppedFiles.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("067cbd61-9dab-431b-ae37-5a6f716f6825", ex);
            }
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                while (!CancellationPending)
                {
                    MousePressed = IsMouseButtonDown();

                    List<string> files = TakeDroppedFiles();
                    ReportProgress(0, files);

                    Thread.CurrentThread.Join(MonitorInterval);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("8147bae4-dda9-4351-a76f-686aefb17bbb", ex);
            }
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            try
            {
                HideDropTargetWindow();
            }
            catch (Exception ex)
            {
                Logger.LogException("e746b442-1576-47d2-974c-bb756b2c881e", ex);
            }

            base.OnRunWorkerCompleted(e);
        }

        private static bool IsMouseButtonDown()
        {
            try
            {
                return (Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left;
            }
            catch (Exception ex)
            {
                Logger.LogException("eb55c3fc-c04b-4d91-9cbd-7a0942788ae5", ex);
            }
            return false;
        }

        #endregion

        #region Drop target window

        /// <summary>
        /// Shows the drop target window over the area given as "x@#%#@y@#%#@height@#%#@width@#%#@" (screen coordinates),
        /// owned by the window given. Called on the main window's thread.
        /// </summary>
        internal void ShowDropTargetWindow(string args, IntPtr ownerHandle)
        {
            try
            {
                string[] values = args.Split(new string[] { ArgumentSeparator }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length < 4)
                {
                    return;
                }

                Rectangle bounds = new Rectangle(Convert.ToInt32(values[0]), Convert.ToInt32(values[1]),
                    Convert.ToInt32(values[3]), Convert.ToInt32(values[2]));

                if (Window == null || Window.IsDisposed)
                {
                    Window = new DropTargetWindow(ownerHandle, AddDroppedFiles);
                }

                Window.Bounds = bounds;
                Window.Visible = true;
                Window.BringToFront();
            }
            catch (Exception ex)
            {
                Logger.LogException("12c7853e-8ab4-4a43-a717-158cd2eede6c", ex);
            }
        }

        /// <summary>
        /// Hides the drop target window. Called on the main window's thread.
        /// </summary>
        internal void HideDropTargetWindow()
        {
            try
            {
                if (Window != null && !Window.IsDisposed && Window.Visible)
                {
                    Window.Visible = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("09be6b7c-015b-4047-a2c9-d1b5c17e15dc", ex);
            }
        }

        #endregion

        #region Dropped files

        private void AddDroppedFiles(List<string> files)
        {
            try
            {
                lock (DropLock)
                {
                    DroppedFiles.Add(files);
                }

                HideDropTargetWindow();
            }
            catch (Exception ex)
            {
                Logger.LogException("23f55fb9-1aa5-4f2c-a20f-0de973720cb7", ex);
            }
        }

        /// <summary>
        /// The files of the oldest drop not handed over yet; null when there is none.
        /// </summary>
        private List<string> TakeDroppedFiles()
        {
            try
            {
                lock (DropLock)
                {
                    if (DroppedFiles.Count == 0)
                    {
                        return null;
                    }

                    List<string> files = DroppedFiles[0];
                    DroppedFiles.RemoveAt(0);
                    return files;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("4b30eb07-324b-40c4-8133-a7e838bcd6ea", ex);
            }
            return null;
        }

        #endregion

        #region CleanUp

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && Window != null && !Window.IsDisposed)
                {
                    Window.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("2578447e-38ba-4bea-9900-1c0e7862e622", ex);
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
