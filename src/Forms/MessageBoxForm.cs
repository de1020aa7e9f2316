/*
 * Shows a modal message with an optional image, a chosen set of buttons and an optional "do not
 * show again" check box. Show turns the button set into an ordered array of results with
 * GetResults, then either returns the default at once for a suppressed caption or fills the
 * controls. It then creates the buttons with AddButtons, sizes the form with LayOut and calls
 * ShowDialog. Closing the window when there is no Cancel button is mapped to a result that exists,
 * and a ticked check box records the caption. Errors are logged and give back the default result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using IxlaNex.Controls;

namespace MusicManager.Forms
{
    /// <summary>
    /// The program's message box: an image, the text, the buttons asked for and, when asked, a
    /// "do not show this message again" check box. A message the user chose not to see again (its
    /// caption is the key, see MusicManager.CanMessageBeShown) is not shown: Show returns the
    /// default result at once.
    /// </summary>
    internal class MessageBoxForm : ExForm
    {
        #region Designer Variables

        private System.ComponentModel.IContainer components = null;
        private PictureBox picImage;
        private ExLabel lblText;
        private ExCheckBox chbDoNotShowAgain;
        private FlowLayoutPanel pnlButtons;

        #endregion

        #region Constants

        /// <summary>
        /// Text wraps at this many pixels; LayOut measures against it and caps the label width at
        /// it.
        /// </summary>
        private const int MaxTextWidth = 420;
        /// <summary>
        /// LayOut counts this width plus a 6-pixel gap per button when it works out how wide the
        /// form must be.
        /// </summary>
        private const int ButtonWidth = 80;

        #endregion

        #region Constructor

        internal MessageBoxForm(Form parentForm)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();

                // Without an owner the dialog is centred on the screen.
                if (parentForm == null)
                {
                    StartPosition = FormStartPosition.CenterScreen;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("9aef6cfa-59c6-406d-96f0-a463899b5555", ex);
            }
        }

        #endregion

        #region Methods

        internal DialogResult Show(string text, string caption, MessageBoxButtons buttons, Image image)
        {
            // No check box and a default of None, so the first button's result becomes the
            // default.
            return Show(text, caption, buttons, image, DialogResult.None, false);
        }

        /// <summary>
        /// Shows the message modally and returns the button pressed.
        /// </summary>
        /// <param name="defaultResult">What is returned when the message is not shown (None: the first button's result).</param>
        /// <param name="showDoNotShowAgain">Offer "do not show this message again" (keyed by the caption).</param>
        internal DialogResult Show(string text, string caption, MessageBoxButtons buttons, Image image, DialogResult defaultResult, bool showDoNotShowAgain)
        {
            try
            {
                DialogResult[] results = GetResults(buttons);

                if (defaultResult == DialogResult.None)
                {
                    // For YesNoCancel this makes Yes the default, and the catch also returns it if
                    // a later step fails.
                    defaultResult = results[0];
                }

                // The check is made only when the check box is offered and there is a caption to
                // key it by, so a null or empty caption always shows the dialog.
                if (showDoNotShowAgain && !string.IsNullOrEmpty(caption) && !MusicManager.CanMessageBeShown(caption))
                {
                    return defaultResult;
                }

                Text = caption ?? string.Empty;
                lblText.Text = text ?? string.Empty;
                picImage.Image = image;
                picImage.Visible = image != null;
                chbDoNotShowAgain.Visible = showDoNotShowAgain;

                AddButtons(results);
                LayOut(image != null, showDoNotShowAgain);

                DialogResult result = ShowDialog();

                // Closing the window with its title bar button yields Cancel even when no Cancel
                // button exists. Such a result becomes No when there is a No button, else the
                // first result: YesNo gives No, OK gives OK and AbortRetryIgnore gives Abort.
                if (result == DialogResult.Cancel && Array.IndexOf(results, DialogResult.Cancel) < 0)
                {
                    result = Array.IndexOf(results, DialogResult.No) >= 0 ? DialogResult.No : results[0];
                }

                // The choice is recorded only after the dialog was really shown, whichever button
                // closed it.
                if (showDoNotShowAgain && chbDoNotShowAgain.Checked && !string.IsNullOrEmpty(caption))
                {
                    MusicManager.DoNotShowAgain(caption);
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.LogException("ff5ccc25-8b50-43a1-800d-6be3d5d12e9f", ex);
            }

            return defaultResult;
        }

        /// <summary>
        /// The results of the buttons, in the order they are shown.
        /// </summary>
        internal static DialogResult[] GetResults(MessageBoxButtons buttons)
        {
            // The array order is the on-screen order, left to right; OK and any value not listed
            // fall to a single OK button.
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel:
                    return new DialogResult[] { DialogResult.Retry, DialogResult.Cancel };
                default:
                    return new DialogResult[] { DialogResult.OK };
            }
        }

        private void AddButtons(DialogResult[] results)
        {
            // Clearing first drops buttons left from an earlier Show on the same form.
            pnlButtons.Controls.Clear();

            // the panel flows from right to left: the last button goes in first
            for (int i = results.Length - 1; i >= 0; i--)
            {
                ExButton button = new ExButton();
                button.Name = "btn" + results[i];
                button.Text = results[i].ToString();
                button.DialogResult = results[i];
                button.Size = new Size(ButtonWidth, 23);
                button.UseVisualStyleBackColor = true;
                button.pCustomizable = false;
                pnlButtons.Controls.Add(button);

                // The first result is the leftmost button, the one Enter presses and the first in
                // tab order.
                if (i == 0)
                {
                    AcceptButton = button;
                    button.TabIndex = 0;
                }

                // Escape presses Cancel, or No when there is no Cancel; AbortRetryIgnore gets no
                // cancel button from this loop.
                if (results[i] == DialogResult.Cancel || (results[i] == DialogResult.No && Array.IndexOf(results, DialogResult.Cancel) < 0))
                {
                    CancelButton = button;
                }
            }

            // With one button Escape presses it too; since the panel was cleared, Controls[0] is
            // that button.
            if (results.Length == 1)
            {
                CancelButton = (IButtonControl)pnlButtons.Controls[0];
            }
        }

        /// <summary>
        /// Sizes the text and the form around the image, the text, the check box and the buttons.
        /// </summary>
        private void LayOut(bool hasImage, bool hasCheckBox)
        {
            // With an image the text starts 12 pixels right of it: 12 + 32 + 12 = 56.
            int left = hasImage ? picImage.Right + 12 : 12;
            // The word-break bound gives the wrapped height; the 4 pixels added on each side keep
            // the label from clipping.
            Size textSize = TextRenderer.MeasureText(lblText.Text, lblText.Font, new Size(MaxTextWidth, int.MaxValue), TextFormatFlags.WordBreak);

            lblText.Location = new Point(left, 12);
            lblText.Size = new Size(Math.Min(MaxTextWidth, textSize.Width + 4), textSize.Height + 4);

            int bottom = Math.Max(lblText.Bottom, hasImage ? picImage.Bottom : 0) + 12;
            int right = lblText.Right;

            if (hasCheckBox)
            {
                chbDoNotShowAgain.Location = new Point(left, bottom);
                chbDoNotShowAgain.Size = chbDoNotShowAgain.GetPreferredSize(Size.Empty);
                bottom = chbDoNotShowAgain.Bottom + 8;
                right = Math.Max(right, chbDoNotShowAgain.Right);
            }

            // Three buttons need 3 * (80 + 6) + 6 = 264 pixels.
            int buttonsWidth = pnlButtons.Controls.Count * (ButtonWidth + 6) + 6;
            int width = Math.Max(right + 12, buttonsWidth + 12);

            // The button panel is docked at the bottom, so its height goes below the content. For
            // an image, text 100 wide and two buttons: right is 160, max(172, 190) = 190, raised
            // to the 200 minimum.
            ClientSize = new Size(Math.Max(width, 200), bottom + pnlButtons.Height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer

        /// <summary>
        /// AutoScaleMode None keeps the pixel sizes LayOut computes. The panel flows right to left,
        /// so the first button added sits at the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            this.picImage = new PictureBox();
            this.lblText = new ExLabel();
            this.chbDoNotShowAgain = new ExCheckBox();
            this.pnlButtons = new FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).BeginInit();
            this.SuspendLayout();
            // 
            // picImage
            // 
            this.picImage.Location = new Point(12, 12);
            this.picImage.Name = "picImage";
            this.picImage.Size = new Size(32, 32);
            this.picImage.SizeMode = PictureBoxSizeMode.Zoom;
            this.picImage.TabStop = false;
            // 
            // lblText
            // 
            this.lblText.AutoSize = false;
            this.lblText.Location = new Point(56, 12);
            this.lblText.Name = "lblText";
            this.lblText.pCustomizable = false;
            this.lblText.pID = "lblText.MessageBoxForm..";
            this.lblText.TextAlign = ContentAlignment.TopLeft;
            // 
            // chbDoNotShowAgain
            // 
            this.chbDoNotShowAgain.AutoSize = true;
            this.chbDoNotShowAgain.Name = "chbDoNotShowAgain";
            this.chbDoNotShowAgain.pCustomizable = false;
            this.chbDoNotShowAgain.pID = "chbDoNotShowAgain.MessageBoxForm..";
            this.chbDoNotShowAgain.pSaveSettings = false;
            this.chbDoNotShowAgain.Text = "Do not show this message again";
            this.chbDoNotShowAgain.TabIndex = 1;
            this.chbDoNotShowAgain.Visible = false;
            // 
            // pnlButtons
            // 
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.FlowDirection = FlowDirection.RightToLeft;
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Padding = new Padding(3, 6, 3, 3);
            this.pnlButtons.Size = new Size(300, 38);
            this.pnlButtons.TabIndex = 0;
            // 
            // MessageBoxForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.ClientSize = new Size(300, 100);
            this.Controls.Add(this.picImage);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.chbDoNotShowAgain);
            this.Controls.Add(this.pnlButtons);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBoxForm";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
