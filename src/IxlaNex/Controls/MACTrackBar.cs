/*
 * Draws and drives a horizontal slider whose integer value stays within Minimum..Maximum. Every
 * change goes through the Value setter, which clamps, repaints, and raises ValueChanged only when
 * the clamped result differs from the current value. The mouse, the wheel, the keys, the Minimum
 * and Maximum setters and pValue all use that setter. Painting maps values to pixels along a track
 * inset by IndentWidth plus half the tracker width, and XToValue inverts that mapping for clicks
 * and drags. pAutoColorCalibrate subscribes to a static calibration event, which Dispose removes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MusicManager;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    /// <summary>
    /// A horizontal track bar drawn in the Mac style: a track line (one colour before the tracker,
    /// another after it), an aqua pill tracker and optional ticks. Dragged with the mouse, moved with
    /// the arrow keys, page keys and the wheel.
    /// </summary>
    public class MACTrackBar : Control, IExControl
    {
        #region Events

        /// <summary>
        /// Raised with the new value after it has been stored and the bar invalidated. It is not
        /// raised when an assignment clamps to the value already held.
        /// </summary>
        public event ValueChangedHandler ValueChanged;

        #endregion

        #region Fields

        /// <summary>
        /// Created at the end of the constructor. The id, settings and tooltip members delegate to
        /// it.
        /// </summary>
        private ExControlWrapper Wrapper;
        /// <summary>
        /// The Minimum and Maximum setters keep MinimumValue &lt;= MaximumValue and pull
        /// CurrentValue back inside the range.
        /// </summary>
        private int MinimumValue = 0;
        private int MaximumValue = 10;
        private int CurrentValue = 0;
        /// <summary>
        /// Records whether the calibration handler is attached, so the setter adds or removes it
        /// only when the flag actually changes.
        /// </summary>
        private bool AutoColorCalibrate = false;

        #endregion

        #region Constructor

        public MACTrackBar()
        {
            try
            {
                // UserPaint with double buffering lets OnPaint draw everything without flicker.
                // ResizeRedraw repaints on resize because the track length depends on the width.
                // Selectable lets the bar take focus for keys.
                this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                              ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.Selectable, true);

                this.SmallChange = 1;
                this.LargeChange = 5;
                this.IndentWidth = 6;
                this.IndentHeight = 6;
                this.TickHeight = 2;
                this.TickStyle = TickStyle.None;
                this.TextTickStyle = TickStyle.None;
                this.TickColor = Color.FromArgb(148, 146, 148);
                this.BorderColor = SystemColors.ActiveBorder;
                this.TrackerColor = Color.FromArgb(24, 130, 198);
                this.TrackerSize = new Size(16, 16);
                this.TrackLineBeforeTrackerColor = Color.FromArgb(24, 130, 198);
                this.TrackLineAfterTrackerColor = Color.Black;
                this.TrackLineBeforeTrackerHeight = 3;
                this.TrackLineAfterHeight = 3;

                this.Wrapper = new ExControlWrapper(this);
            }
            catch (Exception ex)
            {
                Logger.LogException("d1625b4c-430c-4a28-a90c-c349b42b5573", ex);
            }
        }

        #endregion

        #region Properties

        public int Minimum
        {
            get { return this.MinimumValue; }
            set
            {
                this.MinimumValue = value;
                // Raising Minimum above Maximum pulls Maximum up. For example, 0..10 with Minimum
                // = 15 becomes 15..15.
                if (this.MaximumValue < value)
                {
                    this.MaximumValue = value;
                }

                // Reassigning the current value re-clamps it into the new range. If clamping moves
                // it, ValueChanged is raised.
                this.Value = this.CurrentValue;
                this.Invalidate();
            }
        }

        public int Maximum
        {
            get { return this.MaximumValue; }
            set
            {
                this.MaximumValue = value;
                // Lowering Maximum below Minimum pulls Minimum down. For example, 0..10 with
                // Maximum = -3 becomes -3..-3.
                if (this.MinimumValue > value)
                {
                    this.MinimumValue = value;
                }

                this.Value = this.CurrentValue;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The value, kept between Minimum and Maximum; a change raises ValueChanged.
        /// </summary>
        public int Value
        {
            get { return this.CurrentValue; }
            set
            {
                // With 0..10, assigning 14 gives 10. If the value is already 10, the setter
                // returns without repainting or raising the event.
                int newValue = Math.Max(this.MinimumValue, Math.Min(this.MaximumValue, value));
                if (newValue == this.CurrentValue)
                {
                    return;
                }

                this.CurrentValue = newValue;
                this.Invalidate();

                if (this.ValueChanged != null)
                {
                    this.ValueChanged(this, newValue);
                }
            }
        }

        /// <summary>
        /// The step for the arrow keys and for each wheel event.
        /// </summary>
        public int SmallChange { get; set; }

        /// <summary>
        /// The step for PageUp and PageDown. DrawTicks also uses it as the tick spacing.
        /// </summary>
        public int LargeChange { get; set; }

        /// <summary>
        /// Space left and right of the track.
        /// </summary>
        public int IndentWidth { get; set; }

        /// <summary>
        /// Space above and below the track.
        /// </summary>
        public int IndentHeight { get; set; }

        /// <summary>
        /// Where the tick marks go relative to the tracker. None draws no marks.
        /// </summary>
        public TickStyle TickStyle { get; set; }

        /// <summary>
        /// Where the tick values are written (None: not written).
        /// </summary>
        public TickStyle TextTickStyle { get; set; }

        /// <summary>
        /// The length of each tick mark in pixels.
        /// </summary>
        public int TickHeight { get; set; }

        public Color TickColor { get; set; }

        /// <summary>
        /// Colour of the border (drawn only around the focused bar).
        /// </summary>
        public Color BorderColor { get; set; }

        public Color TrackerColor { get; set; }

        public Size TrackerSize { get; set; }

        public Color TrackLineBeforeTrackerColor { get; set; }

        public Color TrackLineAfterTrackerColor { get; set; }

        public int TrackLineBeforeTrackerHeight { get; set; }

        public int TrackLineAfterHeight { get; set; }

        /// <summary>
        /// Take the panel colour of the colour calibration as back colour.
        /// </summary>
        public bool pAutoColorCalibrate
        {
            get { return this.AutoColorCalibrate; }
            set
            {
                // Subscribing only on the false-to-true change avoids attaching the handler twice.
                // While attached, the static event holds a reference to this bar.
                if (value && !this.AutoColorCalibrate)
                {
                    MusicManager.MusicManager.CalibrationPart1Completed += new MusicManager.MusicManager.OnCalibrationPart1CompletedHanlder(MusicManager_CalibrationPart1Completed);
                }
                else if (!value && this.AutoColorCalibrate)
                {
                    // Removal works with a fresh delegate because delegates for the same method
                    // and target compare equal.
                    MusicManager.MusicManager.CalibrationPart1Completed -= new MusicManager.MusicManager.OnCalibrationPart1CompletedHanlder(MusicManager_CalibrationPart1Completed);
                }

                this.AutoColorCalibrate = value;
            }
        }

        protected override Size DefaultSize
        {
            // The size a new bar gets when no size is set.
            get { return new Size(200, 30); }
        }

        #endregion

        #region IBaseControl Members

        public string pID { get { return this.Wrapper.pID; } set { this.Wrapper.pID = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string pUniqueID { get { return this.Wrapper.pUniqueID; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Form pParentForm { get { return this.Wrapper.pParentForm; } }

        public string pTooltipID { get; set; }

        public void SetToolTip(string caption)
        {
            this.Wrapper.SetToolTip(caption);
        }

        #endregion

        #region IExControl Members

        public object pValue
        {
            get { return this.Value; }
            set
            {
                int number;
                // Only integers are accepted. Clamping and the ValueChanged event come from the
                // Value setter.
                if (value != null && int.TryParse(value.ToString(), out number))
                {
                    this.Value = number;
                }
            }
        }

        [Bindable(true)]
        [Localizable(false)]
        [TypeConverter(typeof(StringConverter))]
        public object pDefaultValue
        {
            get { return this.Wrapper.pDefaultValue; }
            set { this.Wrapper.pDefaultValue = value; }
        }

        public bool pSaveSettings { get { return this.Wrapper.pSaveSettings; } set { this.Wrapper.pSaveSettings = value; } }

        public bool pCanResetSettings { get { return this.Wrapper.pCanResetSettings; } set { this.Wrapper.pCanResetSettings = value; } }

        public void LoadSettings()
        {
            // The stored value goes through pValue, so it is parsed and clamped like any other
            // assignment.
            this.pValue = this.Wrapper.GetSettings();
        }

        public void SaveSettings()
        {
            this.Wrapper.SaveSettings();
        }

        public void SaveSettings(object value)
        {
            this.Wrapper.SaveSettings(value);
        }

        public void ResetSettings()
        {
            this.Wrapper.ResetSettings();
        }

        public object GetSettings(object defaultValue)
        {
            return this.Wrapper.GetSettings(defaultValue);
        }

        #endregion

        #region Painting

        /// <summary>
        /// The left end and the length of the track the tracker's centre moves along.
        /// </summary>
        private void GetTrack(out int left, out int length)
        {
            // The tracker's centre moves between left and left + length, so the whole pill stays
            // inside the indents. For example, with width 200, IndentWidth 6 and a 16-pixel
            // tracker, left = 14 and length = 172.
            left = this.IndentWidth + this.TrackerSize.Width / 2;
            // Kept at least 1 so XToValue never divides by zero on a very narrow control.
            length = Math.Max(1, this.ClientSize.Width - 2 * left);
        }

        private int ValueToX(int value)
        {
            int left, length;
            this.GetTrack(out left, out length);

            // When the range is empty, every value maps to the left end, which also avoids
            // dividing by zero.
            if (this.MaximumValue == this.MinimumValue)
            {
                return left;
            }

            // The product is computed as a long so wide ranges cannot overflow an int. With 0..10
            // and the example track, value 5 gives 14 + 5*172/10 = 100.
            return left + (int)((long)(value - this.MinimumValue) * length / (this.MaximumValue - this.MinimumValue));
        }

        private int XToValue(int x)
        {
            int left, length;
            this.GetTrack(out left, out length);

            // Clicks in the indents or beyond the track clamp to Minimum or Maximum. With the
            // example track, x = 100 gives (100-14)/172 = 0.5, which is value 5.
            double ratio = Math.Max(0.0, Math.Min(1.0, (x - left) / (double)length));
            // Rounding snaps to the nearest value instead of always rounding down.
            return this.MinimumValue + (int)Math.Round(ratio * (this.MaximumValue - this.MinimumValue));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            try
            {
                Graphics g = e.Graphics;
                // The track, ticks and tracker are all centred on this vertical midline.
                int middle = this.ClientSize.Height / 2;
                int left, length;
                this.GetTrack(out left, out length);
                int trackerX = this.ValueToX(this.CurrentValue);

                using (SolidBrush before = new SolidBrush(this.TrackLineBeforeTrackerColor))
                using (SolidBrush after = new SolidBrush(this.TrackLineAfterTrackerColor))
                {
                    // The first colour runs from the left end to the tracker centre and the second
                    // from there to the track end. A height of 0 is drawn as 1.
                    g.FillRectangle(before, left, middle - this.TrackLineBeforeTrackerHeight / 2, trackerX - left, Math.Max(1, this.TrackLineBeforeTrackerHeight));
                    g.FillRectangle(after, trackerX, middle - this.TrackLineAfterHeight / 2, left + length - trackerX, Math.Max(1, this.TrackLineAfterHeight));
                }

                this.DrawTicks(g, left, length, middle);

                RectangleF tracker = new RectangleF(trackerX - this.TrackerSize.Width / 2f, middle - this.TrackerSize.Height / 2f,
                                                    this.TrackerSize.Width, this.TrackerSize.Height);
                // A disabled bar draws its tracker in ControlDark, ignoring TrackerColor.
                Color trackerColor = this.Enabled ? this.TrackerColor : SystemColors.ControlDark;
                DrawMACStyleHelper.DrawAquaPillSingleLayer(g, tracker, trackerColor, Orientation.Horizontal);

                // The border appears only while the bar is focused and focus cues are shown.
                // OnGotFocus and OnLostFocus invalidate so it appears and disappears.
                if (this.Focused && this.ShowFocusCues)
                {
                    using (Pen border = new Pen(this.BorderColor))
                    {
                        g.DrawRectangle(border, 0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("e94a8266-ce01-4fb8-87e0-a44af20a243f", ex);
            }
        }

        private void DrawTicks(Graphics g, int left, int length, int middle)
        {
            // Neither marks nor labels are wanted, so nothing is drawn.
            if (this.TickStyle == TickStyle.None && this.TextTickStyle == TickStyle.None)
            {
                return;
            }

            int range = this.MaximumValue - this.MinimumValue;
            // Ticks fall every LargeChange from Minimum. With 0..10 and LargeChange 5 they sit at
            // 0, 5 and 10. With LargeChange 3 they sit at 0, 3, 6 and 9, with no tick at Maximum.
            int step = Math.Max(1, this.LargeChange);
            // Ticks sit just outside the tracker's height, one pixel above it or one pixel below
            // it.
            int tickTop = middle - this.TrackerSize.Height / 2 - this.TickHeight - 1;
            int tickBottom = middle + this.TrackerSize.Height / 2 + 1;

            using (Pen pen = new Pen(this.TickColor))
            using (SolidBrush textBrush = new SolidBrush(this.ForeColor))
            {
                for (int value = this.MinimumValue; value <= this.MaximumValue; value += step)
                {
                    // Uses the same mapping as ValueToX, so each tick lines up with where the
                    // tracker would stand at that value.
                    int x = range == 0 ? left : left + (int)((long)(value - this.MinimumValue) * length / range);

                    if (this.TickStyle == TickStyle.TopLeft || this.TickStyle == TickStyle.Both)
                    {
                        g.DrawLine(pen, x, tickTop, x, tickTop + this.TickHeight);
                    }

                    if (this.TickStyle == TickStyle.BottomRight || this.TickStyle == TickStyle.Both)
                    {
                        g.DrawLine(pen, x, tickBottom, x, tickBottom + this.TickHeight);
                    }

                    if (this.TextTickStyle != TickStyle.None)
                    {
                        string text = value.ToString();
                        SizeF size = g.MeasureString(text, this.Font);
                        // BottomRight puts labels under the lower ticks. TopLeft and Both put them
                        // above the upper ticks.
                        float y = this.TextTickStyle == TickStyle.BottomRight ? tickBottom + this.TickHeight : tickTop - size.Height;
                        // Each label is centred horizontally on its tick.
                        g.DrawString(text, this.Font, textBrush, x - size.Width / 2, y);
                    }
                }
            }
        }

        #endregion

        #region Mouse and keys

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left && this.Enabled)
            {
                // Focus enables the keys. Capture keeps move events coming while the pointer is
                // outside the control, so a drag keeps working past either end.
                this.Focus();
                this.Capture = true;
                this.Value = this.XToValue(e.X);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Follows the pointer only during a left-button drag that started on this bar.
            if (this.Capture && e.Button == MouseButtons.Left)
            {
                this.Value = this.XToValue(e.X);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Releases the capture whichever button was released, which ends the drag.
            this.Capture = false;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (this.Enabled)
            {
                // Each wheel event moves by exactly one SmallChange, whatever the delta's size.
                // Rolling forward (positive delta) increases the value.
                this.Value += Math.Sign(e.Delta) * this.SmallChange;
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Arrow keys would normally move focus to another control. Marking them as input keys
            // sends them to OnKeyDown instead.
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }

            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            switch (e.KeyCode)
            {
                case Keys.Left:
                case Keys.Down:
                    // Stepping past either end is harmless, because the Value setter clamps.
                    this.Value -= this.SmallChange;
                    break;
                case Keys.Right:
                case Keys.Up:
                    this.Value += this.SmallChange;
                    break;
                case Keys.PageDown:
                    this.Value -= this.LargeChange;
                    break;
                case Keys.PageUp:
                    this.Value += this.LargeChange;
                    break;
                case Keys.Home:
                    // Home and End jump straight to the ends of the range.
                    this.Value = this.MinimumValue;
                    break;
                case Keys.End:
                    this.Value = this.MaximumValue;
                    break;
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Repaints so the focus border is drawn; OnLostFocus repaints to remove it.
            this.Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
        }

        #endregion

        #region Calibration

        private void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator)
        {
            try
            {
                // The back colour follows the panel colour of each completed calibration.
                this.BackColor = calibrator.pPanelColor;
            }
            catch (Exception ex)
            {
                Logger.LogException("86b36a3c-ce81-4406-84bf-4f59cfc5cad9", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Turning the flag off through the property detaches the handler, so the static event
            // stops referencing the disposed bar.
            if (disposing && this.AutoColorCalibrate)
            {
                this.pAutoColorCalibrate = false;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
