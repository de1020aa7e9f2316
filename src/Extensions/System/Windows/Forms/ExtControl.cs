using System.Windows.Forms;

namespace MusicManager.Extensions.System.Windows.Forms
{
    internal static class ExtControl
    {
        /// <summary>
        /// True when the control is shown on the screen: visible, not empty and in a form that is not minimized.
        /// </summary>
        internal static bool IsVisible(this Control ctrl)
        {
            if (ctrl == null || !ctrl.Visible || ctrl.Width <= 0 || ctrl.Height <= 0)
                return false;
            Form form = ctrl.FindForm();
            return form != null && form.WindowState != FormWindowState.Minimized;
        }

        /// <summary>
        /// The form the control is on (null when it is on none yet).
        /// </summary>
        internal static Form GetParentForm(this Control ctrl)
        {
            return ctrl.FindForm();
        }
    }
}
