using System;
using System.Windows.Forms;
using AxWMPLib;
using WMPLib;

namespace MusicManager.Classes
{
    /// <summary>
    /// Lets the application process its pending events now and then during a long loop of the UI thread, while the
    /// player plays: the hosted Windows Media Player control lives on the UI thread and would stall otherwise.
    /// </summary>
    internal class ApplicationEventProcessor
    {
        #region Members

        /// <summary>Least time between two processings of the pending events (milliseconds).</summary>
        private const int ProcessingInterval = 200;

        private DateTime LastProcessing = DateTime.Now;

        #endregion

        #region Methods

        /// <summary>
        /// Processes the pending events if the player is busy with a media and the last processing is old enough.
        /// </summary>
        internal void DoEvents(AxWindowsMediaPlayer wmp)
        {
            try
            {
                if ((DateTime.Now - this.LastProcessing).TotalMilliseconds < ProcessingInterval)
                {
                    return;
                }

                this.LastProcessing = DateTime.Now;
                if (wmp == null || !PlayerActive(wmp.playState))
                {
                    return;
                }

                Application.DoEvents();
            }
            catch (Exception ex)
            {
                Logger.LogException("75989217-d4bd-481b-832d-a146bf60997e", ex);
            }
        }

        private static bool PlayerActive(WMPPlayState state)
        {
            return state == WMPPlayState.wmppsPlaying ||
                   state == WMPPlayState.wmppsBuffering ||
                   state == WMPPlayState.wmppsTransitioning ||
                   state == WMPPlayState.wmppsWaiting ||
                   state == WMPPlayState.wmppsScanForward ||
                   state == WMPPlayState.wmppsScanReverse;
        }

        #endregion
    }
}
