/*
 * Two labels carry the same text one after the other. Each timer tick moves both left by a step.
 * When the leading label has fully left the left edge, it jumps behind the trailing one, so the
 * text wraps without a gap beyond TextDistance. Scrolling happens only when the text is wider than
 * the panel, and it waits for a pause after each text change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MusicManager;

namespace IxlaNex.Controls
{
	/// <summary>
	/// Scrolls the rotating text from the right to the left 
	/// -like in a stock ticker-
	/// </summary>
	internal class TextRotator : ExPanel
	{
		private ExLabel Lbl1 = new ExLabel();
		private ExLabel Lbl2 = new ExLabel();
		/// <summary>
		/// Ticks before this time do nothing. The RotatingText setter moves it forward on every
		/// change.
		/// </summary>
		private DateTime PauseScrollUntil = DateTime.Now;
		private Timer ScrollTimer = new Timer();

		public TextRotator()
		{
			this.Size = new System.Drawing.Size(70, 13);
			RotatingText = "Text Rotator";
			TextDistance = 20;
			// The initial text was assigned before this value was set, so that first change used a
			// pause of zero.
			PauseScrollAfterTextChangeInMilliseconds = 3000;

			StartLocation = new Point(0, 0);
			TextDistance = 20;
			// ScrollSpeed is the timer interval in milliseconds. With a 1 px step, 30 ms per step
			// is about 33 px per second.
			ScrollSpeed = 30;
			ScrollStepInPixels = 1;

			Lbl1.Location = StartLocation;
			// The second label starts just past the right edge, out of view.
			Lbl2.Location = new Point(this.Width, 0);
			Lbl1.AutoSize = true;
			Lbl2.AutoSize = true;
			this.Controls.Add(Lbl1);
			this.Controls.Add(Lbl2);
			
			ScrollTimer.Enabled = true;
			ScrollTimer.Tick += new EventHandler(ScrollTimer_Tick);
			this.SizeChanged += new EventHandler(ScrollableLabel_SizeChanged);
		}
		[Category("Appearance")]
		public string RotatingText
		{
			get
			{
				return Lbl1.Text;
			}
			set
			{
				// Assigning the same text returns early, so it neither resets the scroll position
				// nor restarts the pause.
				if (Lbl1.Text == value)
					return;

				Lbl1.Location = StartLocation;
				// Hiding Lbl2 makes EnsureProperPositioning place it one gap behind Lbl1 again if
				// the new text needs scrolling.
				Lbl2.Visible = false;
				PauseScrollUntil = DateTime.Now.AddMilliseconds(PauseScrollAfterTextChangeInMilliseconds);
				
				Lbl1.Text = value;
				Lbl2.Text = value;
				EnsureProperPositioning();
				Lbl1.SetToolTip(value);
				Lbl2.SetToolTip(value);
			}
		}
		[Category("Appearance")]
		public int TextDistance { get; set; }
		[Category("Appearance")]
		public Point StartLocation { get; set; }
		[Category("Appearance")]
		public int PauseScrollAfterTextChangeInMilliseconds { get; set; }
		[Category("Appearance")]
		public int ScrollStepInPixels { get; set; }
		[Category("Appearance")]
		public int ScrollSpeed
		{
			get { return ScrollTimer.Interval; }
			set { ScrollTimer.Interval = value; }
		}
		[Category("Appearance")]
		public System.Drawing.Font RotatingTextFont
		{
			get { return Lbl1.Font; }
			set
			{
				Lbl1.Font = value;
				Lbl2.Font = value;
				EnsureProperPositioning();
			}
		}
		private bool CanScroll
		{
			// Only text wider than the control scrolls. Shorter text stays at StartLocation.
			get { return Lbl1.PreferredWidth > this.Width; }
		}
		private void PerformScrollStep()
		{
			try
			{
				EnsureProperPositioning();
				if (!CanScroll)
					return;


				Label lblLowerX = null;
				Label lblHigherX = null;
				if (Lbl1.Location.X < Lbl2.Location.X)
				{
					lblLowerX = Lbl1;
					lblHigherX = Lbl2;
				}
				else
				{
					lblLowerX = Lbl2;
					lblHigherX = Lbl1;
				}

				// With widths of 100 and a distance of 20, a leader at -100 and a follower at 20,
				// the leader moves to 20+100+20=140. The step then gives 139 and 19.
				if (lblLowerX.Location.X + lblLowerX.PreferredWidth <= 0)
					lblLowerX.Location = new Point(lblHigherX.Location.X + lblHigherX.PreferredWidth + TextDistance, lblLowerX.Location.Y);

				lblLowerX.Location = new Point(lblLowerX.Location.X - ScrollStepInPixels, lblLowerX.Location.Y);
				lblHigherX.Location = new Point(lblHigherX.Location.X - ScrollStepInPixels, lblHigherX.Location.Y);
			}
			catch(Exception ex)
			{
				Logger.LogException("78060478-fa7c-4c22-bcf5-e7c48b3e3664", ex);
			}
		}
		private void EnsureProperPositioning()
		{
			try
			{
				// Lbl2's visibility marks scroll mode. Text that fits parks Lbl1 and hides Lbl2.
				// On entering scroll mode, Lbl2 is placed one gap behind Lbl1. While Lbl2 is
				// visible, positions are left as they are so scrolling can continue.
				if (!CanScroll)
				{
					Lbl1.Location = StartLocation;
					Lbl2.Visible = false;
				}
				else if (!Lbl2.Visible)
				{
					Lbl1.Location = StartLocation;
					Lbl2.Visible = true;
					Lbl2.Location = new Point(Lbl1.Location.X + Lbl1.PreferredWidth + TextDistance, Lbl2.Location.Y);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("3f93ed28-025b-4a90-8cc5-37354e00e3bd", ex);
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ScrollTimer.Dispose();
			}
			base.Dispose(disposing);
		}
		private void ScrollTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				if (DateTime.Now < PauseScrollUntil)
					return;
				PerformScrollStep();
			}
			catch(Exception ex)
			{
				Logger.LogException("efeeea5e-2290-4743-ac93-b52726ddcc04",ex);
			}
		}
		private void ScrollableLabel_SizeChanged(object sender, EventArgs e)
		{
			try
			{
				EnsureProperPositioning();
				// Setting Height raises SizeChanged again, but on that second pass the heights
				// match, so it does not loop.
				if (this.Height != Lbl1.PreferredHeight)
					this.Height = Lbl1.PreferredHeight;
			}
			catch (Exception ex)
			{
				Logger.LogException("cced30f9-c188-45de-a50d-618720eab6ce", ex);
			}
		}
	}
}
