/*
 * Runs a repeating timer on a background thread. Each cycle waits Interval milliseconds and then,
 * unless paused, raises ProgressChanged with value 0 as the tick. Start and Stop begin and end the
 * loop.
 */
using System;
using System.ComponentModel;
using System.Threading;

using MusicManager.Classes;

namespace MusicManager.BackgroundWorkers
{
    class CustomTimer : BackgroundWorker
    {
        #region Properties

        int Interval = 100; //milliseconds
        bool Pause = false;

        internal int pInterval
        {
            get { return Interval; }
            set
            {
                // Values below 50, including zero and negatives, become 50. For example, 20
                // becomes 50 and 250 stays 250.
                if (value < 50)
                { Interval = 50; }
                else
                { Interval = value; }
            }
        }
        internal bool pPause { set { Pause = value; } }

        #endregion

        internal CustomTimer()
            : this(100)
        { }
        internal CustomTimer(int interval)
        {
            // The field is set directly here, so the 50 ms floor applies only when setting
            // pInterval.
            Interval = interval;
            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;
        }
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {      
                while (true)
                {
                    // The wait comes before the exit check. So the first tick arrives one interval
                    // after Start, and a stop can take up to one interval to take effect.
                    Thread.CurrentThread.Join(Interval);

                    if (Helper.BackgroundWorkerExited(this))
                    { return; }

                    // A pause skips ticks but keeps the loop running, so clearing pPause resumes
                    // ticks without a restart.
                    if (!Pause)
                    {
                        ReportProgress(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("5b6a79c8-1fe3-4bbf-8028-7d2c04a22d92", ex);
            }
        }

        internal void Start()
        {
            try
            {
                // RunWorkerAsync throws while the worker is running, so a second Start does
                // nothing.
                if (this.IsBusy) { return; }

                this.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("77e446c3-c53d-4d9b-84c1-04e0b021dc89", ex);
            }
        }
        internal void Stop()
        {
            try
            {
                // Only asks the loop to end. The worker stops at the next
                // Helper.BackgroundWorkerExited check after the current wait.
                CancelAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException("0c9807d2-f8f7-4571-a953-3cc939a6d0c1", ex);
            }
        }
    }
}
