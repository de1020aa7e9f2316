/*
 * At design time, draws a gray outline around an ImageButton that has no NormalImage, so the empty
 * control stays visible.
 */
using System.Windows.Forms.Design;

namespace IxlaNex.Controls
{
    public class ImageButtonDesigner : System.Windows.Forms.Design.ControlDesigner
    {
        protected override void OnPaintAdornments(System.Windows.Forms.PaintEventArgs pe)
        {
            ImageButton ibutton = Control as ImageButton;
            if (ibutton != null
                && ibutton.NormalImage == null)
            {
                System.Drawing.Rectangle rect = pe.ClipRectangle;
                // DrawRectangle covers Width+1 by Height+1 pixels, so one is taken off each.
                --rect.Width;
                --rect.Height;
                pe.Graphics.DrawRectangle(
                    System.Drawing.Pens.Gray,
                    rect);
            }
        }
    }
}
