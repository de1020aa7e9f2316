using System;
using System.Drawing;
using System.Windows.Forms;

namespace MusicManager.Controls
{
    /// <summary>
    /// A borderless, topmost window without a taskbar button that paints itself (PerformPaint) and
    /// can be shown and hidden with an animation (fading, sliding or growing).
    /// </summary>
    internal class FloatingWindow : Form
    {
        #region Enums

        internal enum AnimateMode
        {
            Blend,
            SlideLeftToRight,
            SlideRightToLeft,
            SlideTopToBottom,
            SlideBottomToTop,
            ExpandCollapse
        }

        #endregion

        #region Fields

        private const int AnimationSteps = 20;

        #endregion

        #region Constructor

        internal FloatingWindow()
        {
            try
            {
                this.FormBorderStyle = FormBorderStyle.None;
                this.ShowInTaskbar = false;
                this.TopMost = true;
                this.StartPosition = FormStartPosition.Manual;
                this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            }
            catch (Exception ex)
            {
                Logger.LogException("cc9b534e-bed4-458e-bcb4-aa9384e497ac", ex);
            }
        }

        #endregion

        #region Properties

        internal int pX
        {
            get { return this.Left; }
            set { this.Left = value; }
        }

        internal int pY
        {
            get { return this.Top; }
            set { this.Top = value; }
        }

        internal int pWidth
        {
            get { return this.Width; }
        }

        internal int pHeight
        {
            get { return this.Height; }
        }

        internal Size pSize
        {
            get { return this.Size; }
            set { this.Size = value; }
        }

        /// <summary>
        /// The window's area in its own coordinates.
        /// </summary>
        internal Rectangle pBound
        {
            get { return new Rectangle(Point.Empty, this.Size); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the window, animated over time milliseconds.
        /// </summary>
        internal void ShowAnimate(AnimateMode mode, uint time)
        {
            try
            {
                Rectangle target = this.Bounds;

                this.Animate(mode, time, false, target);
                this.Bounds = target;
                this.Opacity = 1.0;
            }
            catch (Exception ex)
            {
                Logger.LogException("f524d8de-bf0d-4fe8-8350-7ee43cf1b802", ex);
            }
        }

        /// <summary>
        /// Hides the window, animated over time milliseconds, and closes it.
        /// </summary>
        internal void HideAnimate(AnimateMode mode, uint time)
        {
            try
            {
                this.Animate(mode, time, true, this.Bounds);
            }
            catch (Exception ex)
            {
                Logger.LogException("10464436-96fa-4d6f-bd75-9ca8f325030c", ex);
            }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// Paints the window's content.
        /// </summary>
        protected virtual void PerformPaint(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                this.PerformPaint(e);
            }
            catch (Exception ex)
            {
                Logger.LogException("67e0a17e-00f7-47d3-9e53-05639475defd", ex);
            }
        }

        private void Animate(AnimateMode mode, uint time, bool hide, Rectangle target)
        {
            int stepTime = (int)Math.Max(1, time / AnimationSteps);

            if (!hide)
            {
                this.ApplyStep(mode, 0.0, target);
                this.Show();
            }

            for (int step = 1; step <= AnimationSteps; step++)
            {
                double shown = (double)step / AnimationSteps;
                this.ApplyStep(mode, hide ? 1.0 - shown : shown, target);
                this.Refresh();
                Application.DoEvents();
                System.Threading.Thread.Sleep(stepTime);
            }
        }

        /// <summary>
        /// Sets the window for the part shown (0: nothing, 1: all) of the animation.
        /// </summary>
        private void ApplyStep(AnimateMode mode, double shown, Rectangle target)
        {
            int width = Math.Max(1, (int)(target.Width * shown));
            int height = Math.Max(1, (int)(target.Height * shown));

            switch (mode)
            {
                case AnimateMode.Blend:
                    this.Opacity = shown;
                    break;
                case AnimateMode.SlideLeftToRight:
                    this.Bounds = new Rectangle(target.Left, target.Top, width, target.Height);
                    break;
                case AnimateMode.SlideRightToLeft:
                    this.Bounds = new Rectangle(target.Right - width, target.Top, width, target.Height);
                    break;
                case AnimateMode.SlideTopToBottom:
                    this.Bounds = new Rectangle(target.Left, target.Top, target.Width, height);
                    break;
                case AnimateMode.SlideBottomToTop:
                    this.Bounds = new Rectangle(target.Left, target.Bottom - height, target.Width, height);
                    break;
                case AnimateMode.ExpandCollapse:
                    this.Bounds = new Rectangle(target.Left + (target.Width - width) / 2, target.Top + (target.Height - height) / 2, width, height);
                    break;
            }
        }

        #endregion
    }
}
