/*
 * Combines a track bar and two image buttons into a volume control whose value, range and settings
 * flags all pass straight through to the track bar. Each change the track bar reports through
 * ValueChanged is relayed to VolumeChanged subscribers as an integer. Colours start at the
 * application default and switch to the panel colour whenever the static calibration event fires.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using MusicManager.Classes;
using MusicManager.Forms;
using System.Runtime.CompilerServices;

namespace IxlaNex.Controls.MiniPlayer
{
    public partial class VolumeCtrl : ExUserControl
    {
        public delegate void OnVolumeChangedHandler(object sender, Int32 newValue);

        /// <summary>
        /// This is the backing delegate for VolumeChanged. The Synchronized accessors lock on the
        /// instance, so concurrent add and remove calls cannot lose a handler.
        /// </summary>
        private OnVolumeChangedHandler VolumeChangedHandler;

        public event OnVolumeChangedHandler VolumeChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.VolumeChangedHandler = (OnVolumeChangedHandler)Delegate.Combine(this.VolumeChangedHandler, value); 
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove 
            { 
                this.VolumeChangedHandler = (OnVolumeChangedHandler)Delegate.Remove(this.VolumeChangedHandler, value); 
            }
        }

        #region perties
        public int pVolume
        {
            get { return this.tbVolume.Value; }
            set { this.tbVolume.Value = value; }
        }

        public int pMinimumVolume
        {
            get { return this.tbVolume.Minimum; }
            set { this.tbVolume.Minimum = value; }
        }

        public int pMaximumVolume
        {
            get { return this.tbVolume.Maximum; }
            set { this.tbVolume.Maximum = value; }
        }

        public bool pSaveSettings
        {
            get { return this.tbVolume.pSaveSettings; }
            set { tbVolume.pSaveSettings = value; }
        }
        public bool pCanResetSettings
        {
            get { return this.tbVolume.pCanResetSettings; }
            set { tbVolume.pCanResetSettings = value; }
        }

        internal string pVolumeToolTip
        {
            set
            {
                this.tbVolume.SetToolTip(value);
            }
        }

        /// <summary>
        /// Hides the base Enabled so the track bar is switched on or off together with the control,
        /// with the track bar set first.
        /// </summary>
        public new bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                this.tbVolume.Enabled = value;
                base.Enabled = value;
            }
        }
        #endregion

        public VolumeCtrl()
        {
            InitializeComponent();
            this.BackColor=ComplexConstants.DefaultBackColor;
            this.pnlMain.BackColor = ComplexConstants.DefaultBackColor;
            this.SetButtonsColor(ComplexConstants.DefaultBackColor);
            
            MusicManager.MusicManager.CalibrationPart1Completed += new MusicManager.MusicManager.OnCalibrationPart1CompletedHanlder(MusicManager_CalibrationPart1Completed);
        }

        private void SetButtonsColor(Color color)
        {
            this.btnMaxVolume.ForeColor = this.btnMaxVolume.BackColor = color;
            this.btnMute.ForeColor = this.btnMute.BackColor = color;
            this.tbVolume.BackColor = color;
        }

        /// <summary>
        /// The decimal argument is ignored: subscribers receive the track bar's current integer
        /// Value, with the track bar as sender. The null check skips the call when nobody is
        /// subscribed.
        /// </summary>
        private void tbVolume_ValueChanged(object sender, decimal value)
        {
            if (this.VolumeChangedHandler != null)
                this.VolumeChangedHandler(sender, this.tbVolume.Value);
        }

        void btnMute_MouseClick(object sender, MouseEventArgs e)
        {
            // Mute sets the track bar to its Minimum, which is 0 in the designer but follows
            // pMinimumVolume. No event is raised directly here.
            this.tbVolume.Value = this.tbVolume.Minimum;
        }

        void btnMaxVolume_MouseClick(object sender, MouseEventArgs e)
        {
            this.tbVolume.Value = this.tbVolume.Maximum;
        }

        /// <summary>
        /// Calibration recolours only the buttons and the track bar; the control and its panel keep
        /// the colour set in the constructor.
        /// </summary>
        void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator)
        {
            this.SetButtonsColor(calibrator.pPanelColor);
        }
    }
}
