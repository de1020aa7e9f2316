/*
 * Runs an external checker program on a background thread and waits until it exits. pSharepodValid
 * then reports whether it exited with code 7. OnDoWork launches the process and polls HasExited
 * every 200 ms, so the worker finishes only when the program has ended.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

using MusicManager.Classes;
using MusicManager.Extensions.System;

namespace MusicManager.BackgroundWorkers
{
    class SharepodChecker : BackgroundWorker
    {
        private Process SharepodCheckerProcess;

        #region Properties

        /// <summary>
        /// Reads false while there is no process or it is still running, so the value is only
        /// meaningful after the worker completes.
        /// </summary>
        internal bool pSharepodValid
        {
            get
            {
                if (SharepodCheckerProcess == null || !SharepodCheckerProcess.HasExited) { return false; }

                return (SharepodCheckerProcess.ExitCode == 7);
            }
        }

        #endregion

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                LaunchSharepodCheckerProcess();
                // The field stays null only if the launch failed before the Process object was
                // created.
                if (SharepodCheckerProcess == null) { return; }

                while (!SharepodCheckerProcess.HasExited)
                {
                    Thread.CurrentThread.Join(200);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f4bde03a-c6a8-409a-b3fa-6ce7706dc4d3", ex);
            }
        }

        private void LaunchSharepodCheckerProcess()
        {
            try
            {
                string path = Path.Combine(Paths.ProgramFilesBin, AuthorizationHelper.GetLabel(609));
                // A fixed token and two labels joined by '<' characters; the whole string then
                // goes through PutQuotesAround.
                string arguments = "5ab096e7-8284-4ac7-a44e-57b7dcc49e38" + 
                    '<' + AuthorizationHelper.GetLabel(139) + 
                    '<' + AuthorizationHelper.GetLabel(140);

                SharepodCheckerProcess = new Process();

                SharepodCheckerProcess.StartInfo.FileName = path;
                SharepodCheckerProcess.StartInfo.Arguments = arguments.PutQuotesAround();

                // A failure to start is only logged, and pSharepodValid is not true unless the
                // process later exits with code 7.
                SharepodCheckerProcess.Start();
            }
            catch (Exception ex)
            {
                Logger.LogException("90ad204a-05e4-465e-b293-83087a5c0813", ex);
            }
        }
    }
}
