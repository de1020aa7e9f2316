/*
 * Shows a track name and a station (or artist) name on two stacked, ellipsis-trimmed labels inside
 * a panel that fills the control, and raises events so another view can mirror them. SetInfo sets
 * both labels and raises InfoChanged whenever it has subscribers, even if the texts are unchanged.
 * SetTrackName and SetStationName each set one label and raise their own event only when the text
 * really differs. Null names become empty strings before they are compared or shown. The
 * background starts at a default colour and then follows the application's calibration event,
 * which the constructor subscribes to.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.Classes;

namespace MusicManager.Controls
{
    /// <summary>
    /// The upper part of the player: the name of the track that plays and of its station (for a local track, its
    /// artist). The mini player follows it through its events.
    /// </summary>
    internal class PlayerInfoCtrl : ExUserControl
    {
        #region Types

        internal delegate void InfoChangedEventHandler(object sender, string trackName, string stationName);
        internal delegate void TrackChangedEventHandler(object sender, string trackName);
        internal delegate void StationChangedEventHandler(object sender, string stationName);

        #endregion

        #region Events

        /// <summary>
        /// Handlers run synchronously on the thread that called the setter, inside its try block,
        /// so an exception from a handler is logged by the setter rather than passed on.
        /// </summary>
        internal event InfoChangedEventHandler InfoChanged;
        internal event TrackChangedEventHandler TrackChanged;
        internal event StationChangedEventHandler StationChanged;

        #endregion

        #region Controls

        private IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblTrackName;
        private ExLabel lblStationName;

        #endregion

        #region Constructor

        public PlayerInfoCtrl()
        {
            try
            {
                InitializeComponent();
                SetBackColor(ComplexConstants.DefaultBackColor);
                // This is a static event of the application class, so every instance of this
                // control is reached when the first part of calibration completes.
                global::MusicManager.MusicManager.CalibrationPart1Completed += MusicManager_CalibrationPart1Completed;
            }
            catch (Exception ex)
            {
                Logger.LogException("0315370a-05a9-4765-8cb4-cfd532addda5", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlMain = new ExPanel();
            this.lblTrackName = new ExLabel();
            this.lblStationName = new ExLabel();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.lblStationName);
            this.pnlMain.Controls.Add(this.lblTrackName);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "f2ca849a-d48c-4a56-affa-19168e3e20c8";
            this.pnlMain.Size = new Size(400, 44);
            this.pnlMain.TabIndex = 0;
            // 
            // lblTrackName
            // 
            this.lblTrackName.AutoEllipsis = true;
            this.lblTrackName.Dock = DockStyle.Top;
            this.lblTrackName.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTrackName.Location = new Point(0, 0);
            this.lblTrackName.Name = "lblTrackName";
            this.lblTrackName.pCustomizable = true;
            this.lblTrackName.pID = "663d6910-d354-4c06-b22d-3472f148b367";
            this.lblTrackName.Size = new Size(400, 22);
            this.lblTrackName.TabIndex = 0;
            this.lblTrackName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblStationName
            // 
            this.lblStationName.AutoEllipsis = true;
            this.lblStationName.Dock = DockStyle.Top;
            this.lblStationName.Location = new Point(0, 22);
            this.lblStationName.Name = "lblStationName";
            this.lblStationName.pCustomizable = true;
            this.lblStationName.pID = "e005c14f-7db8-4c10-a374-a8e6801f23cc";
            this.lblStationName.Size = new Size(400, 20);
            this.lblStationName.TabIndex = 1;
            this.lblStationName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // PlayerInfoCtrl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "PlayerInfoCtrl";
            this.Size = new Size(400, 44);
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Methods

        /// <summary>Shows the track and the station (or artist) that play.</summary>
        internal void SetInfo(string trackName, string stationName)
        {
            try
            {
                this.lblTrackName.Text = trackName ?? string.Empty;
                this.lblStationName.Text = stationName ?? string.Empty;
                if (InfoChanged != null)
                {
                    // Passes the label texts rather than the arguments, so handlers get the
                    // normalised values and never null.
                    InfoChanged(this, this.lblTrackName.Text, this.lblStationName.Text);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("7c6f8d66-daf4-412a-9cc2-d1615b8323fc", ex);
            }
        }

        /// <summary>Shows a new track of the same station.</summary>
        internal void SetTrackName(string trackName)
        {
            try
            {
                trackName = trackName ?? string.Empty;
                // Comparing after normalising means that SetTrackName(null) while the label shows
                // "" returns here without raising TrackChanged.
                if (this.lblTrackName.Text == trackName)
                {
                    return;
                }

                this.lblTrackName.Text = trackName;
                if (TrackChanged != null)
                {
                    TrackChanged(this, trackName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("1e47e00a-780f-4019-990d-e9793002dfe9", ex);
            }
        }

        /// <summary>Shows another station name for the same track.</summary>
        internal void SetStationName(string stationName)
        {
            try
            {
                stationName = stationName ?? string.Empty;
                // The same check as for the track: a repeated or null-equivalent name leaves the
                // label alone and raises no StationChanged.
                if (this.lblStationName.Text == stationName)
                {
                    return;
                }

                this.lblStationName.Text = stationName;
                if (StationChanged != null)
                {
                    StationChanged(this, stationName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("14858995-d802-4f4f-9a7b-3de86cab3371", ex);
            }
        }

        /// <summary>
        /// Colours both the control and the panel that fills it so that they match.
        /// </summary>
        private void SetBackColor(Color color)
        {
            this.BackColor = color;
            this.pnlMain.BackColor = color;
        }

        private void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator)
        {
            // Takes the panel colour worked out by the calibrator.
            SetBackColor(calibrator.pPanelColor);
        }

        #endregion
    }
}
