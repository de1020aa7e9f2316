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
    /// ApplicationStart.CloseSplashScreen cancels it; then closes the splash. The splash is made and shown on the
    /// thread that starts the program (it owns the windows and their drawing); this worker only times the animation:
    /// each step, and the closing, is posted to that thread, which carries it out as soon as it handles its messages.
    /// </summary>
    internal class SplashAnimationHelper : BackgroundWorker
    {
        #region Fields

        private const int AnimationInterval = 150;
        private const uint ShowTime = 300;
        private const uint CloseTime = 300;

        private SplashScreen Splash = null;
        private volatile bool StepPending = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Shows the splash: call it on the program's main thread.
        /// </summary>
        internal SplashAnimationHelper()
        {
            try
            {
                WorkerSupportsCancellation = true;

                Splash = new SplashScreen(Resources.Splash, Resources.EmptyDot, Resources.EmptyMiddleDot,
                    Resources.MiddleDot, Resources.SideDot);
                Splash.Show(FloatingWindow.AnimateMode.Blend, ShowTime);
            }
            catch (Exception ex)
            {
                Logger.LogException("5287fe4a-85cc-43c8-802d-8749ecc7be36", ex);
            }
        }

        #endregion

        #region Work

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                while (!CancellationPending)
                {
                    if (!StepPending)
                    {
                        StepPending = true;
                        PostToSplash(new MethodInvoker(AnimateStep));
                    }

                    Thread.CurrentThread.Join(AnimationInterval);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("44df22d3-7ab3-4a03-9e88-8990f61763d0", ex);
            }
            finally
            {
                PostToSplash(new MethodInvoker(CloseSplash));
            }
        }

        /// <summary>
        /// Has the splash's thread run the action.
        /// </summary>
        private void PostToSplash(MethodInvoker action)
        {
            try
            {
                if (Splash == null || Splash.IsDisposed || !Splash.IsHandleCreated)
                {
                    return;
                }

                Splash.BeginInvoke(action);
            }
            catch (Exception ex)
            {
                Logger.LogException("490b5ab7-265b-44e8-a574-804133d3f037", ex);
            }
        }

        private void AnimateStep()
        {
            try
            {
                if (Splash != null && !Splash.IsDisposed)
                {
                    Splash.IncrementProgress();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("04f172a7-283e-4b75-a79b-bce1590b2644", ex);
            }
            finally
            {
                StepPending = false;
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
            }
            catch (Exception ex)
            {
                Logger.LogException("4d18ebce-c6a0-4fd0-bdb0-a4da965502cb", ex);
            }
        }

        #endregion
    }
}
