using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;

using IxlaNex.Logging;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    /// <summary>
    /// User control for selecting a range.
    /// </summary>
    public class RangeSelectorCtrl : ExUserControl
    {
        private const int MaxWaitIntervalCount = 5;

        private int AdjustmentStep;
        private int WaitIntervalCount;

        private System.Windows.Forms.Timer UpdateTimer = new System.Windows.Forms.Timer();

        private IContainer components;
        private MACTrackBar tbRange;
        private ExPanel pnlMain;
        private ImageButton btnStepBack;
        private ImageButton btnStepForward;

        #region Events

        /// <summary>
        /// Event fired when the value of the trackbar has changed.
        /// </summary>
        public event EventHandler ValueChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the default value of the trackbar.
        /// </summary>
        [TypeConverter(typeof(System.ComponentModel.StringConverter))]
        [Localizable(false)]
        [Bindable(true)]
        public object pDefaultValue
        {
            get { return tbRange.pDefaultValue; }
            set { tbRange.pDefaultValue = value; }
        }

        /// <summary>
        /// Gets/sets the minimum value of the trackbar.
        /// </summary>
        public int Minimum
        {
            get
            {
                return tbRange.Minimum;
            }
            set
            {
                tbRange.Minimum = value;
            }
        }

        /// <summary>
        /// Gets/sets the maximum value of the trackbar.
        /// </summary>
        public int Maximum
        {
            get
            {
                return tbRange.Maximum;
            }
            set
            {
                tbRange.Maximum = value;
            }
        }

        /// <summary>
        /// Gets/sets the value of the trackbar.
        /// </summary>
        public int Value
        {
            get
            {
                return tbRange.Value;
            }
            set
            {
                tbRange.pValue = value;
            }
        }
        /// <summary>
        /// Gets/sets the tooltip ID of the underlying trackbar.
        /// </summary>
        public string pTrackBarTooltipID
        {
            get
            {
                return tbRange.pTooltipID;
            }
            set
            {
                tbRange.pTooltipID = value;
            }
        }

        /// <summary>
        /// Gets/sets the enabled state of the control.
        /// </summary>
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // The trackbar is set explicitly as well as the base state.
                tbRange.Enabled = value;
                base.Enabled = value;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the RangeSelectorCtrl class.
        /// </summary>
        public RangeSelectorCtrl()
        {
            // Must run first: SetBackColor and the tbRange subscription below use controls created
            // here.
            InitializeComponent();

            UpdateTimer.Interval = 50;
            UpdateTimer.Tick += new EventHandler(UpdateTimer_Tick);

            // Default colour until the calibration event supplies the panel colour.
            SetBackColor(ComplexConstants.DefaultBackColor);

            tbRange.ValueChanged += new IxlaNex.Controls.ValueChangedHandler(this.tbRange_ValueChanged); 

            // Static event, so the handler may run at any time after construction; failures are
            // logged rather than thrown into the raiser.
            MusicManager.MusicManager.CalibrationPart1Completed += new MusicManager.MusicManager.OnCalibrationPart1CompletedHanlder(MusicManager_CalibrationPart1Completed);
        }

        /// <summary>
        /// Applies the calibrated panel color once the first calibration part has completed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="calibrator"></param>
        private void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator)
        {
            try
            {
                SetBackColor(calibrator.pPanelColor);
            }
            catch (Exception ex) { Logger.LogException("8444f519-327f-4de3-923b-c84cb4ac698d", ex); }
        }
        #region Events

        /// <summary>
        /// Handles the ValueChanged event of the tbRange control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbRange_ValueChanged(object sender, decimal value)
        {
            if (ValueChanged != null)
            {
                // Forwards the trackbar as sender, not this control, and drops the new value;
                // listeners read Value instead.
                ValueChanged(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Reduces the Value of the trackbar by SmallChange.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStepBack_Click(object sender, EventArgs e)
        {
            try
            {
                if (tbRange.Value <= tbRange.Minimum)
                {
                    return;
                }
                // A short press also raises Click, so this single step applies even when the timer
                // never got past its delay.
                tbRange.Value -= tbRange.SmallChange;
            }
            catch (Exception ex) { Logger.LogException("1dcc497b-716d-404e-8486-5959ca5c0fb4", ex); }
        }

        /// <summary>
        /// Increases the Value of the trackbar by SmallChange.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStepForward_Click(object sender, EventArgs e)
        {
            try
            {
                if (tbRange.Value >= tbRange.Maximum)
                {
                    return;
                }
                tbRange.Value += tbRange.SmallChange;
            }
            catch (Exception ex) { Logger.LogException("49a6c508-8180-49ea-a8b2-9daa12f9da1c", ex); }
        }

        /// <summary>
        /// Adjusts the trackbar depending on the AdjustmentStep if the button is being 
        /// pressed and held.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // At a limit the tick returns before counting, so holding a button at its end
                // neither steps nor advances the start-up delay.
                if ((AdjustmentStep > 0 && tbRange.Value >= tbRange.Maximum) || (AdjustmentStep < 0 && tbRange.Value <= tbRange.Minimum))
                {
                    return;
                }

                // Start-up delay for press-and-hold: at a 50 ms interval the first five ticks only
                // count, so the first repeat step lands on the sixth tick, about 300 ms after
                // MouseDown. After that the value moves one AdjustmentStep every 50 ms, e.g. 20
                // steps per second.
                if (WaitIntervalCount < MaxWaitIntervalCount)
                {
                    WaitIntervalCount++;
                    return;
                }

                // AdjustmentStep is negative for the back button, so this one line serves both
                // directions.
                tbRange.Value += AdjustmentStep;
            }
            catch (Exception ex) { Logger.LogException("88304a17-6697-46ce-8888-6c718e230a23", ex); }
        }

        /// <summary>
        /// Sets the adjustment step to small change in backward direction when the mouse left button 
        /// is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStepBack_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // The step is taken from SmallChange at press time, so a SmallChange change during
                // a hold takes effect on the next press.
                AdjustmentStep = tbRange.SmallChange * (-1);
                UpdateTimer.Start();
            }
            catch (Exception ex) { Logger.LogException("5b96969a-f814-4a53-b535-e015cb9663bd", ex); }
        }

        /// <summary>
        /// Resets everything back to original when the mouse left button is released from the button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStepBack_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // Stop before clearing the step so no further tick can apply a stale
                // AdjustmentStep; resetting WaitIntervalCount makes the next press wait the full
                // delay again.
                UpdateTimer.Stop();
                AdjustmentStep = 0;
                WaitIntervalCount = 0;
            }
            catch (Exception ex) { Logger.LogException("5c7c8c36-771e-4ae1-a0b1-f66f19109496", ex); }
        }

        /// <summary>
        /// Sets the adjustment step to small change in forward direction when the mouse left button 
        /// is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStepForward_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                AdjustmentStep = tbRange.SmallChange;
                UpdateTimer.Start();
            }
            catch (Exception ex) { Logger.LogException("56cb7d99-4925-4e84-b34c-5a8f7af855bc", ex); }
        }

        /// <summary>
        /// Resets everything back to original when the mouse left button is released from the button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStepForward_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                UpdateTimer.Stop();
                AdjustmentStep = 0;
                WaitIntervalCount = 0;
            }
            catch (Exception ex) { Logger.LogException("0ba7e733-2279-4b9b-8aef-77f032a34232", ex); }
        }
        #endregion


        /// <summary>
        /// Sets the back color of the control.
        /// </summary>
        /// <param name="color"></param>
        private void SetBackColor(Color color)
        {
            // ForeColor is set to the same colour as BackColor, as in the designer values below.
            btnStepBack.ForeColor = btnStepBack.BackColor = color;
            btnStepForward.ForeColor = btnStepForward.BackColor = color;
            this.BackColor = color;
            pnlMain.BackColor = color;
        }

        /// <summary>
        /// Releases the resources used by the control.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is only created when the designer adds container-owned parts, so it can
            // be null here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout of the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new ExPanel();
            this.btnStepForward = new ImageButton();
            this.btnStepBack = new ImageButton();
            this.tbRange = new MACTrackBar();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();

            // pnlMain
            this.pnlMain.Controls.Add(this.btnStepForward);
            this.pnlMain.Controls.Add(this.btnStepBack);
            this.pnlMain.Controls.Add(this.tbRange);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "b09e4d30-f112-4c6b-8a33-57ced1c55199";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new Size(132, 16);
            this.pnlMain.TabIndex = 1;

            // btnStepForward
            this.btnStepForward.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnStepForward.BackColor = SystemColors.ControlLight;
            this.btnStepForward.DisabledImage = MusicManager.Properties.Resources.SmallStepForwardDisabled;
            this.btnStepForward.ForeColor = SystemColors.ControlLight;
            this.btnStepForward.HoverImage = MusicManager.Properties.Resources.SmallStepForwardHover;
            this.btnStepForward.Location = new Point(116, 3);
            this.btnStepForward.Name = "btnStepForward";
            this.btnStepForward.NormalImage = MusicManager.Properties.Resources.SmallStepForwardNormal;
            this.btnStepForward.pID = "41b46eaa-fc61-45ed-9b29-566b76693177";
            this.btnStepForward.pTooltipID = "uCKXoJfanzmGvwzvqcxdA";
            this.btnStepForward.PushedImage = MusicManager.Properties.Resources.SmallStepForwardPressed;
            this.btnStepForward.Size = new Size(16, 10);
            this.btnStepForward.TabIndex = 2;
            this.btnStepForward.Click += new EventHandler(this.btnStepForward_Click);
            this.btnStepForward.MouseDown += new MouseEventHandler(this.btnStepForward_MouseDown);
            this.btnStepForward.MouseUp += new MouseEventHandler(this.btnStepForward_MouseUp);

            // btnStepBack
            this.btnStepBack.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnStepBack.BackColor = SystemColors.ControlLight;
            this.btnStepBack.DisabledImage = MusicManager.Properties.Resources.SmallStepBackDisabled;
            this.btnStepBack.ForeColor = SystemColors.ControlLight;
            this.btnStepBack.HoverImage = MusicManager.Properties.Resources.SmallStepBackHover;
            this.btnStepBack.Location = new Point(0, 3);
            this.btnStepBack.Name = "btnStepBack";
            this.btnStepBack.NormalImage = MusicManager.Properties.Resources.SmallStepBackNormal;
            this.btnStepBack.pID = "8a7baa19-b342-4d94-9c2f-85377e4280c4";
            this.btnStepBack.pTooltipID = "dkzsuEFYlzWudmWwtNeaOw";
            this.btnStepBack.PushedImage = MusicManager.Properties.Resources.SmallStepBackPressed;
            this.btnStepBack.Size = new Size(16, 10);
            this.btnStepBack.TabIndex = 0;
            this.btnStepBack.Click += new EventHandler(this.btnStepBack_Click);
            this.btnStepBack.MouseDown += new MouseEventHandler(this.btnStepBack_MouseDown);
            this.btnStepBack.MouseUp += new MouseEventHandler(this.btnStepBack_MouseUp);

            // tbRange
            this.tbRange.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbRange.BackColor = Color.Transparent;
            this.tbRange.BorderColor = SystemColors.ActiveBorder;
            this.tbRange.Cursor = Cursors.Hand;
            this.tbRange.Font = new Font("Verdana", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbRange.ForeColor = Color.FromArgb(123, 125, 123);
            this.tbRange.IndentWidth = 1;
            this.tbRange.Location = new Point(16, 0);
            this.tbRange.Maximum = 100;
            this.tbRange.Minimum = 0;
            this.tbRange.Name = "tbRange";
            this.tbRange.pCanResetSettings = true;
            this.tbRange.pDefaultValue = "0";
            this.tbRange.pID = "e3445c47-9192-476d-8481-7165f58cbe1b";
            this.tbRange.pSaveSettings = true;
            this.tbRange.pTooltipID = null;
            this.tbRange.pValue = 0;
            this.tbRange.Size = new Size(100, 16);
            this.tbRange.TabIndex = 1;
            this.tbRange.TextTickStyle = TickStyle.None;
            this.tbRange.TickColor = Color.FromArgb(148, 146, 148);
            this.tbRange.TickHeight = 4;
            this.tbRange.TickStyle = TickStyle.None;
            this.tbRange.TrackerColor = Color.FromArgb(0, 49, 174);
            this.tbRange.TrackerSize = new Size(12, 12);
            this.tbRange.TrackLineAfterHeight = 3;
            this.tbRange.TrackLineAfterTrackerColor = Color.Black;
            this.tbRange.TrackLineBeforeTrackerColor = Color.FromArgb(0, 49, 174);
            this.tbRange.TrackLineBeforeTrackerHeight = 3;
            this.tbRange.Value = 0;

            // RangeSelectorCtrl
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "RangeSelectorCtrl";
            this.Size = new Size(132, 16);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }
    }//eoc
}//eons
