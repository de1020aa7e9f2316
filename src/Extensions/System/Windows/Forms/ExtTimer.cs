using System;
using System.Windows.Forms;

namespace MusicManager.Extensions.System.Windows.Forms
{
    internal static class ExtTimer
    {
        /// <summary>
        /// Starts the timer when it exists and is not running.
        /// </summary>
        internal static void StartSafe(this Timer timer)
        {
            try
            {
                if (timer != null && !timer.Enabled)
                    timer.Start();
            }
            catch (Exception ex)
            {
                Logger.LogException("7c9c51cc-7b14-4d95-9565-95ad69907704", ex);
            }
        }

        /// <summary>
        /// Stops the timer when it exists and is running.
        /// </summary>
        internal static void StopSafe(this Timer timer)
        {
            try
            {
                if (timer != null && timer.Enabled)
                    timer.Stop();
            }
            catch (Exception ex)
            {
                Logger.LogException("79a88d90-0700-4f23-a729-f53d8dacb039", ex);
            }
        }
    }
}
