using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using MusicManager.Controls;
using MusicManager.Properties;

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Shows the splash screen while the main window loads and animates its dots until
    /// ApplicationStart.CloseSplashScreen cancels it; then closes the splash. The splash lives on this worker's
    /// thread, which pumps its messages, so it keeps moving while the main thread is busy.
    /// </summary>
    internal class SplashAnimationHelper : BackgroundWorker
    {
        #region Fields

        private const int AnimationInterval = 150;
        private const uint ShowTime = 300;
        private const uint CloseTime = 300;

        private SplashScreen Splash = null;

        #endregion

        #region Constructor

        internal SplashAnimationHelper()
        {
            try
            {
                WorkerSupportsCancellation = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("31c4fd13-44f7-441a-ad48-2523f91b16c2", ex);
            }
        }

        #endregion

        #region Work

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                Splash = new SplashScreen(Resources.Splash, Resources.EmptyDot, Resources.EmptyMiddleDot,
                    Resources.MiddleDot, Resources.SideDot);
                Splash.Show(FloatingWindow.AnimateMode.Blend, ShowTime);

                while (!CancellationPending)
                {
                    Splash.IncrementProgress();
                    Application.DoEvents();
                    Thread.CurrentThread.Join(AnimationInterval);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("36c46e26-2344-4642-96c2-70ba4c29d868", ex);
            }
            finally
            {
                CloseSplash();
            }
        }

        private void CloseSplash()
        {
            try
            {
                if (Splash == null || Splash.IsDisposed)
                {
                    return;
                }

                Splash.Close(FloatingWindow.AnimateMode.Blend, CloseTime);
                Splash.Dispose();
                Splash = null;
            }
            catch (Exception ex)
            {
                Logger.LogException("d750fc5d-c937-42a4-9b75-ab38d3daee92", ex);
            }
        }

        #endregion
    }
}
