/*
 * An image-only button that paints one of four images stretched over its client area, chosen by a
 * ButtonState that the mouse and enabled-state overrides keep current. Images are stored in a
 * dictionary keyed by state; a missing or null image paints nothing but the back colour. Flash
 * makes NormalImage alternate between HoverImage and the original on a 300 ms timer, then puts the
 * original back. The constructor also subscribes to MusicManager.CalibrationPart1Completed, which
 * sets the fore and back colours to the calibrated panel colour.
 */
namespace IxlaNex.Controls {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing.Drawing2D;
	using System.Collections.Generic;
	using MusicManager;
	using MusicManager.Classes;

	[
		Designer(typeof(ImageButtonDesigner)),
		ToolboxBitmap(typeof(Button))
	]
	public class ImageButton :
		Control, IBaseControl {
		private enum ButtonState {
			Normal,
			Hover,
			Pushed,
			Disabled
		};

		private BaseControlWrapper Wrapper;

		// Private variables.
		private ButtonState State = ButtonState.Normal;
		/// <summary>
		/// The property getters add a null entry for a state on first read, so a key can exist with
		/// no image; OnPaint checks for both.
		/// </summary>
		private Dictionary<ButtonState, Image> Images = new Dictionary<ButtonState, Image>();
		private Timer FlashTimer = new Timer();
		/// <summary>
		/// FlashCount is the number of flashes still to show; FlashIteration is 1 when the next
		/// tick shows the hover image, 2 when it restores the original and 3 when a cycle has
		/// ended.
		/// </summary>
		private int FlashIteration, FlashCount;
		/// <summary>
		/// The NormalImage captured when Flash starts, restored between flashes and at the end.
		/// </summary>
		private Image BeforeFlashImage;
 
		public ImageButton() {
			// UserPaint with AllPaintingInWmPaint puts all drawing in OnPaint.
			// SupportsTransparentBackColor must be on before BackColor becomes Color.Transparent,
			// which a control without that style rejects.
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			this.BackColor = Color.Transparent;

			// Each timer tick advances the flash by one step, every 300 ms.
			this.FlashTimer.Interval = 300;
			this.FlashTimer.Tick += new EventHandler(FlashTimer_Tick);

			this.Wrapper = new BaseControlWrapper(this);

			// Handler that copies the calibrated panel colour into this button's colours.
			MusicManager.CalibrationPart1Completed += new MusicManager.OnCalibrationPart1CompletedHanlder(MusicManager_CalibrationPart1Completed);
		}

		#region IBaseControl vars
		public string pID {
			get {
				return this.Wrapper.pID;
			}
			set {
				this.Wrapper.pID = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string pUniqueID {
			get {
				return this.Wrapper.pUniqueID;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Form pParentForm {
			get {
				return this.Wrapper.pParentForm;
			}
		}

		public string pTooltipID {
			get;
			set;
		}

		public void SetToolTip(string caption) {
			this.Wrapper.SetToolTip(caption);
		}
		#endregion

		#region Public properties
		[DefaultValue(null)]
		public Image NormalImage {
			get {
				if(!this.Images.ContainsKey(ButtonState.Normal)) {
					this.Images.Add(ButtonState.Normal, null);
				}

				return this.Images[ButtonState.Normal];
			}

			set {
				this.Images[ButtonState.Normal] = value;
				this.Invalidate();
			}
		}

		[DefaultValue(null)]
		public Image HoverImage {
			get {
				if(!this.Images.ContainsKey(ButtonState.Hover)) {
					this.Images.Add(ButtonState.Hover, null);
				}

				return this.Images[ButtonState.Hover];
			}

			set {
				this.Images[ButtonState.Hover] = value;
				this.Invalidate();
			}
		}

		[DefaultValue(null)]
		public Image PushedImage {
			get {
				if(!this.Images.ContainsKey(ButtonState.Pushed)) {
					this.Images.Add(ButtonState.Pushed, null);
				}

				return this.Images[ButtonState.Pushed];
			}

			set {
				this.Images[ButtonState.Pushed] = value;
				this.Invalidate();
			}
		}

		[DefaultValue(null)]
		public Image DisabledImage {
			get {
				if(!this.Images.ContainsKey(ButtonState.Disabled)) {
					this.Images.Add(ButtonState.Disabled, null);
				}

				return this.Images[ButtonState.Disabled];
			}

			set {
				this.Images[ButtonState.Disabled] = value;
				this.Invalidate();
			}
		}

		protected override Size DefaultSize {
			get {
				return new Size(70, 23);
			}
		}
		#endregion

		#region Overridden methods
		private void DrawImage(Graphics g, Image image) {
			Rectangle r = this.ClientRectangle;
			// The image is stretched to the client rectangle without keeping its aspect ratio.
			g.DrawImage(image, r);
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.CompositingQuality = CompositingQuality.HighQuality;
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;

			g.Clear(this.BackColor);

			if(this.Images.ContainsKey(this.State)) {
				Image activeImage = this.Images[this.State];

				if(activeImage != null) {
					DrawImage(g, activeImage);
				}
			}
		}

		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);

			// A disabled button stays disabled on mouse leave and is only repainted.
			if(this.State == ButtonState.Disabled) {
				this.Invalidate();
				return;
			}

			this.State = ButtonState.Normal;
			this.Invalidate();
		}
	
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			if(this.State == ButtonState.Disabled) {
				this.Invalidate();
				return;
			}

			// Hover is set only while the left button is not held, so dragging a pushed button
			// keeps it Pushed; the state check avoids invalidating on every move once hovering.
			if(e.Button != MouseButtons.Left && this.State != ButtonState.Hover) {
				this.State = ButtonState.Hover;
				this.Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			if(e.Button != MouseButtons.Left) {
				return;
			}

			this.State = ButtonState.Pushed;
			this.Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			if(this.State == ButtonState.Disabled) {
				this.Invalidate();
				return;
			}
			 
			// After release the state returns to Normal, not Hover, even with the pointer still
			// over the button; the next mouse move sets Hover.
			this.State = ButtonState.Normal;
			this.Invalidate();
		}

		protected override void OnEnabledChanged(EventArgs e) {
			base.OnEnabledChanged(e);
			// Disabling shows the disabled image; enabling always returns to Normal, whatever
			// state the button had before it was disabled.
			if(!this.Enabled) {
				this.State = ButtonState.Disabled;
				this.Invalidate();
				return;
			}

			this.State = ButtonState.Normal;
			this.Invalidate();
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Raises Click through base.OnClick without any mouse input or visual state change.
		/// </summary>
		public void PerformClicked() {
			base.OnClick(EventArgs.Empty);
		}

		/// <summary>
		/// Trace for count 2: tick 1 shows hover, tick 2 the original, tick 3 resets the cycle with
		/// count 1 and shows hover, tick 4 stops and restores. Count N of 2 or more gives N hover
		/// flashes; a count of 1 or less restores on the first tick without ever flashing.
		/// </summary>
		public void Flash(int count) {
			this.FlashCount = count;
			this.FlashIteration = 1;
			this.BeforeFlashImage = this.NormalImage;
			this.FlashTimer.Start();
		}
		#endregion

		#region Private methods
		private void FlashTimer_Tick(object sender, EventArgs e) {
			// Last step: stop the timer and put back the image captured by Flash; the NormalImage
			// setter repaints.
			if(this.FlashCount <= 1) {
				this.FlashTimer.Stop();
				this.NormalImage = this.BeforeFlashImage;
				return;
			}

			// Iteration 3 means a hover and restore pair has finished, so the cycle restarts and
			// one flash is used up.
			if(this.FlashIteration > 2) {
				this.FlashIteration = 1;
				this.FlashCount--;
			}
			SetFlashImage();
			this.FlashIteration++;
		}

		private void SetFlashImage() {
			// Swapping NormalImage repaints the button only while its state is Normal, since
			// OnPaint draws the image for the current state.
			if(this.FlashIteration == 1) {
				this.NormalImage = this.HoverImage;
			}
			else if(this.FlashIteration == 2) {
				this.NormalImage = this.BeforeFlashImage;
			}
		}

		private void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator) {
			// The chained assignment gives both colours the same calibrated value.
			this.ForeColor = this.BackColor = calibrator.pPanelColor;
		}
		#endregion
	}
}
