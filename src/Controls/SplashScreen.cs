/*
 * Paints a splash window: the background image filled through a texture brush, a middle dot with
 * up to five dot images on each side, and a fixed loading caption. Show sizes the window to the
 * background image, builds the brush and centers the window on the primary screen, so it must run
 * before painting unless pBackgroundImage was set. Each IncrementProgress call moves the side-dot
 * counter that PickSideImage reads and then invalidates, so the next paint shows the changed row.
 */
namespace MusicManager.Controls
{
    internal class SplashScreen : FloatingWindow
    {
        /// <summary>
        /// Only stores the images; the brush, size and position are set later by Show or the
        /// pBackgroundImage setter.
        /// </summary>
        public SplashScreen(System.Drawing.Image backgroundImage,
            System.Drawing.Image emptyDot,
            System.Drawing.Image emptyMiddleDot,
            System.Drawing.Image middleDot, System.Drawing.Image sideDot)
        {
            this.BackgroundImage = backgroundImage;
            this.EmptyDot = emptyDot;
            this.MiddleDot = middleDot;
            this.EmptyMiddleDot = emptyMiddleDot;
            this.SideDot = sideDot;
        }

        private uint Time = 500;
        
        private System.Drawing.SolidBrush TextBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Silver);
        private System.Drawing.Font TextFont =
            new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 9.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
        private string MessageText = "";
        internal string pMessageText { get { return this.MessageText; } set { this.MessageText = value; } }

        private int Progress;
        internal int pProgress { get { return this.Progress; } set { this.Progress = value; this.Invalidate(); } }

        private FloatingWindow.AnimateMode Mode;
        private System.Drawing.TextureBrush Brush;
        System.Drawing.Rectangle RScreen;
        private System.Drawing.StringFormat StringFormat;
        private System.Drawing.Image BackgroundImage;
        internal System.Drawing.Image pBackgroundImage
        {
            get { return this.BackgroundImage; }
            set
            {
                this.BackgroundImage = value;
                // The brush and window size are rebuilt from the new image, so the value must not
                // be null.
                this.Brush = new System.Drawing.TextureBrush(this.BackgroundImage);
                this.pSize = this.BackgroundImage.Size;
                this.Invalidate();
            }
        }

        internal void Show(FloatingWindow.AnimateMode mode, uint time)
        {
            this.Brush = new System.Drawing.TextureBrush(this.BackgroundImage);
            this.Mode = mode;
            this.Time = time;
            this.pSize = this.BackgroundImage.Size;
            this.RScreen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

            if (this.StringFormat == null)
            {
                this.StringFormat = new System.Drawing.StringFormat();
                this.StringFormat.Alignment = System.Drawing.StringAlignment.Near;
                this.StringFormat.LineAlignment = System.Drawing.StringAlignment.Near;
                this.StringFormat.Trimming = System.Drawing.StringTrimming.EllipsisWord;
            }

            // With a 1920x1080 primary screen at the origin and a 400x300 window, pX = 0 + 960 -
            // 200 = 760 and pY = 0 + 540 - 150 = 390.
            this.pX = RScreen.Left + (RScreen.Width / 2) - (this.pWidth / 2);
            this.pY = RScreen.Top + (RScreen.Height / 2) - (this.pHeight / 2);

            // A time of zero shows the window at once without animation.
            if (time > 0)
                this.ShowAnimate(mode, time);
            else this.Show();
        }

        /// <summary>
        /// Step added to DisplayedNumOfSideDots: -1 while collapsing in ExpandCollapse, and always
        /// reset to 1 in ExpandReverseCollapse.
        /// </summary>
        private int Incrementor = 1;
        internal enum ProgressEffect { ExpandCollapse, ExpandReverseCollapse };
        /// <summary>
        /// Not assigned in this class, so it keeps the enum default, ExpandCollapse.
        /// </summary>
        private ProgressEffect Effect;
        private System.Drawing.Image EmptyDot;
        private System.Drawing.Image EmptyMiddleDot;
        private System.Drawing.Image MiddleDot;
        private System.Drawing.Image SideDot;
        private const int SpaceBetweenDots = 3;
        /// <summary>
        /// Filled side dots per side, counted outward from the middle dot, from 0 to
        /// MaxNumOfSideDots.
        /// </summary>
        private int DisplayedNumOfSideDots = 0;
        private const int MaxNumOfSideDots = 5;
        /// <summary>
        /// Flipped on each full cycle of ExpandReverseCollapse; while true, PickSideImage swaps
        /// filled and empty dots.
        /// </summary>
        private bool DirectionReversed;

        internal void IncrementProgress()
        {
            if(this.Effect == ProgressEffect.ExpandCollapse)
                this.IncrementProgressExpandCollapse();
            else this.IncrementProgressExpandReverseCollapse();
        }

        /// <summary>
        /// Starting from 0 the count runs 1, 2, 3, 4, 5, then 4, 3, 2, 1, 0, then 1 again, so the
        /// filled dots grow outward and shrink back.
        /// </summary>
        internal void IncrementProgressExpandCollapse()
        {
            if (this.DisplayedNumOfSideDots >= MaxNumOfSideDots)
            {
                this.Incrementor = -1;
                this.DisplayedNumOfSideDots = MaxNumOfSideDots - 1;
            }
            else if (this.DisplayedNumOfSideDots <= 0)
            {
                this.Incrementor = 1;
                this.DisplayedNumOfSideDots = 1;
            }
            else this.DisplayedNumOfSideDots += this.Incrementor;
            this.Invalidate();
        }

        /// <summary>
        /// The count runs 1 to 5 and then restarts at 1 with DirectionReversed flipped, so one pass
        /// fills dots outward and the next empties them outward.
        /// </summary>
        internal void IncrementProgressExpandReverseCollapse()
        {
            if (this.DisplayedNumOfSideDots >= MaxNumOfSideDots)
            {
                this.DirectionReversed = !this.DirectionReversed;
                this.DisplayedNumOfSideDots = 1;
                this.Incrementor = 1;
            }
            else if (this.DisplayedNumOfSideDots <= 0)
            {
                this.Incrementor = 1;
                this.DisplayedNumOfSideDots = 1;
            }
            else this.DisplayedNumOfSideDots += this.Incrementor;
            this.Invalidate();
        }

        internal void Close(FloatingWindow.AnimateMode mode, uint time)
        {
            this.HideAnimate(mode, time);
        }

        protected override void PerformPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Painting needs a created window; without a handle nothing is drawn.
            if (this.Handle == System.IntPtr.Zero)
                return;

            System.Drawing.Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            g.FillRectangle(this.Brush, this.pBound);

            this.PlaceDots(g);

            // Drawn at a fixed offset: 22 pixels left of the horizontal center and 16 pixels above
            // the bottom edge.
            g.DrawString("l o a d i n g . . .", this.TextFont,
                this.TextBrush,
                (this.pWidth / 2) - 22, this.pHeight - 16);
        }

        /// <summary>
        /// The middle dot is centered, then each of the five indices draws a left and a right dot,
        /// moving both cursors outward, so index 0 sits nearest the middle.
        /// </summary>
        private void PlaceDots(System.Drawing.Graphics g)
        {
            int y;
            System.Drawing.Image tempImg = this.MiddleDot;

            int x = this.pWidth / 2 - (tempImg.Width / 2);
            y = this.pHeight / 2 - (tempImg.Height / 2);
            g.DrawImageUnscaledAndClipped(tempImg,
                new System.Drawing.Rectangle(x, y,
                    tempImg.Width,
                    tempImg.Height));

            int leftX, rightX;
            leftX = x;
            // With a middle dot 10 wide at x = 195 and side dots 8 wide, the left cursor gives
            // dots at 184, 173 and so on, and the right cursor starts at 200 and gives 211, 222
            // and so on.
            rightX = x + (tempImg.Width / 2);

            for (int i = 0; i < MaxNumOfSideDots; i++)
            {
                tempImg = this.PickSideImage(i);

                // Recomputed per image so side dots of a different height stay vertically
                // centered.
                y = this.pHeight / 2 - (tempImg.Height / 2);

                this.PlaceOneSetOfDots(g, ref leftX, ref rightX, y, tempImg);
            }
        }

        private System.Drawing.Image PickSideImage(int i)
        {
            System.Drawing.Image tempImg = null;
            if (this.Effect == ProgressEffect.ExpandCollapse)
            {
                if (i < this.DisplayedNumOfSideDots)
                    tempImg = this.SideDot;
                else tempImg = this.EmptyDot;
            }
            else if (this.Effect == ProgressEffect.ExpandReverseCollapse)
            {
                // Reversed, the inner dots below the count are empty and the outer ones filled.
                if (DirectionReversed)
                {
                    if (i < this.DisplayedNumOfSideDots)
                        tempImg = this.EmptyDot;
                    else tempImg = this.SideDot;

                }
                else
                {
                    if (i < this.DisplayedNumOfSideDots)
                        tempImg = this.SideDot;
                    else tempImg = this.EmptyDot;
                }
            }
            return tempImg;
        }

        private void PlaceOneSetOfDots(System.Drawing.Graphics g, 
            ref int xLeft, ref int xRight, int y, System.Drawing.Image image)
        {
            // Both cursors are passed by ref, so each pair starts where the previous pair ended.
            this.PlaceLeftSideDot(g, ref xLeft, y, image);
            this.PlaceRightSideDot(g, ref xRight, y, image);
        }

        private void PlaceLeftSideDot(System.Drawing.Graphics g, ref int x,
            int y, System.Drawing.Image image)
        {
            x = x - (SpaceBetweenDots + image.Width);
            g.DrawImageUnscaledAndClipped(image,
                new System.Drawing.Rectangle(x, y,
                        image.Width,
                        image.Height));
        }

        private void PlaceRightSideDot(System.Drawing.Graphics g,
            ref int x, int y, System.Drawing.Image image)
        {
            x = x + (SpaceBetweenDots + image.Width);
            g.DrawImageUnscaledAndClipped(image,
                new System.Drawing.Rectangle(x, y,
                        image.Width,
                        image.Height));
        }
    }
}
