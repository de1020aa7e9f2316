using System;
using System.Drawing;
using System.Windows.Forms;

using MusicManager.Forms;

namespace MusicManager.Classes
{
    /// <summary>
    /// MessageBox.Show for the program: the message is shown in a MessageBoxForm in front of the
    /// program's top form (on that form's thread when called from another one).
    /// </summary>
    internal static class CustomMessageBox
    {
        #region Delegates

        private delegate DialogResult ShowHandler(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool showDoNotShowAgain);

        #endregion

        #region Methods

        internal static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(text, caption, buttons, icon, false);
        }

        /// <summary>
        /// Shows the message and returns the button pressed.
        /// </summary>
        /// <param name="showDoNotShowAgain">Offer "do not show this message again" (keyed by the caption); a message
        /// the user chose not to see again returns the first button's result without being shown.</param>
        internal static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool showDoNotShowAgain)
        {
            try
            {
                Form owner = GetOwner();

                if (owner != null && owner.InvokeRequired)
                {
                    return (DialogResult)owner.Invoke(new ShowHandler(Show), text, caption, buttons, icon, showDoNotShowAgain);
                }

                using (MessageBoxForm form = new MessageBoxForm(owner))
                {
                    return form.Show(text, caption, buttons, GetImage(icon), DialogResult.None, showDoNotShowAgain);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("1183cef1-a2d1-494f-b968-1e17f18d27b7", ex);
            }

            return DialogResult.None;
        }

        /// <summary>
        /// The image of a message box icon.
        /// </summary>
        internal static Image GetImage(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return SystemIcons.Error.ToBitmap();
                case MessageBoxIcon.Question:
                    return SystemIcons.Question.ToBitmap();
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning.ToBitmap();
                case MessageBoxIcon.Information:
                    return SystemIcons.Information.ToBitmap();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The active form of the program, else its last visible form (null when none is shown).
        /// </summary>
        private static Form GetOwner()
        {
            try
            {
                Form active = Form.ActiveForm;
                if (active != null && !active.IsDisposed && Application.OpenForms.Count > 0)
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form == active)
                        {
                            return active;
                        }
                    }
                }

                for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                {
                    Form form = Application.OpenForms[i];
                    if (!form.IsDisposed && form.Visible && !(form is Controls.FloatingWindow))
                    {
                        return form;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("c84a962b-9c18-47cc-9263-2f3ba9be78cd", ex);
            }

            return null;
        }

        #endregion
    }
}
