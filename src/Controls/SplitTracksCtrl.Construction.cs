using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;

namespace MusicManager.Controls
{
    internal partial class SplitTracksCtrl
    {
        #region Construction

        /// <summary>
        /// Creates the Split tab: its layout, its own player for finding the split position,
        /// the splitter and the timer that follows the play position.
        /// </summary>
        public SplitTracksCtrl()
        {
            try
            {
                InitializeComponent();

                // Must exist before AddTrack and TagWritingInProgress, which both use it.
                this.MusicExplorers = new List<MusicExplorerCtrl>();
                this.viewTipsCtrl.pTips = Tips.GetSplitTabTips();

                // The player of the Split tab (the main player keeps playing its own track).
                this.WMP = new WMPLib.WindowsMediaPlayer();
                // With autoStart off, assigning URL when a track is selected only loads it.
                // Playback starts only through controls.play.
                this.WMP.settings.autoStart = false;
                // Starts at the volume control's value; volumeCtrl_VolumeChanged keeps the two in
                // step after that.
                this.WMP.settings.volume = this.volumeCtrl.pVolume;
                this.WMP.PlayStateChange += this.WMP_PlayStateChange;

                // The splitter runs in the background and reports its percentage.
                this.TrackSplitter = new TrackSplitter();
                this.TrackSplitter.ProgressChanged += this.TrackSplitter_ProgressChanged;
                this.TrackSplitter.RunWorkerCompleted += this.TrackSplitter_RunWorkerCompleted;

                // Ten ticks a second: the seek bar counts tenths of a second (ProgressBarMultiplier).
                this.TimerTrackBarSeek = new CustomTimer(1000 / ProgressBarMultiplier);
                this.TimerTrackBarSeek.ProgressChanged += this.TimerTrackBarSeek_ProgressChanged;

                this.tbSeek.ValueChanged += this.tbSeek_ValueChanged;
                this.tbSeek.MouseDown += this.tbSeek_MouseDown;
                this.tbSeek.MouseUp += this.tbSeek_MouseUp;
                this.tbSeek.MouseEnter += this.tbSeek_MouseEnter;
                this.tbSeek.MouseLeave += this.tbSeek_MouseLeave;

                // Only the seek bar follows the calibrated panel color.
                MusicManager.CalibrationPart1Completed += new MusicManager.OnCalibrationPart1CompletedHanlder(this.MusicManager_CalibrationPart1Completed);
            }
            catch (Exception exc)
            {
                Logger.LogException("ca9bc445-ecef-4349-9282-f4f0cb3c5f2e", exc);
            }
        }

        #endregion
    }
}
