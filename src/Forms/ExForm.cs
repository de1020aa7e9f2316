using System;
using System.Windows.Forms;

namespace MusicManager.Forms
{
    /// <summary>
    /// The base of the program's forms: it knows the form it was opened from (shown centred on it,
    /// as its owner), and reports F1 through F1Pressed so that the main window opens the help topic
    /// of the form in front.
    /// </summary>
    public class ExForm : Form
    {
        #region Events

        /// <summary>
        /// F1 was pressed on any ExForm (sender is that form).
        /// </summary>
        internal static event EventHandler F1Pressed;

        #endregion

        #region Fields

        private Form ParentFormValue;

        #endregion

        #region Constructors

        protected ExForm()
            : this(null)
        {
        }

        internal ExForm(Form parentForm)
        {
            try
            {
                ParentFormValue = parentForm;
                // Lets the form see key presses before the focused control does.
                KeyPreview = true;

                if (parentForm != null)
                {
                    StartPosition = FormStartPosition.CenterParent;
                    ShowInTaskbar = false;
                    // A dialog opened from a topmost window must be topmost too, or it would open
                    // behind it.
                    TopMost = parentForm.TopMost;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("727a0ca3-7f49-4579-ba6f-72dd77974654", ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The form this one was opened from (null for the main window).
        /// </summary>
        internal Form pParentForm
        {
            get { return ParentFormValue; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the form modally, owned by the form it was opened from when that one is on screen.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            try
            {
                // Only a live, visible owner other than this form is used. Otherwise the dialog is
                // shown without an owner.
                if (ParentFormValue != null && !ParentFormValue.IsDisposed && ParentFormValue.Visible && ParentFormValue != this)
                {
                    return base.ShowDialog(ParentFormValue);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a53b2e45-6b1e-462c-aff1-bdcbd5d6a784", ex);
            }

            // Also reached when the owned call threw. This method uses new, not override, so a
            // call through a Form-typed reference skips these checks.
            return base.ShowDialog();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            try
            {
                // F1 is taken only while something listens to F1Pressed. Returning true stops the
                // default help handling; with no listener, F1 goes on to the base form.
                if (keyData == Keys.F1 && F1Pressed != null)
                {
                    F1Pressed(this, EventArgs.Empty);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a70703ff-5eb4-42de-a850-a90b035a24a0", ex);
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion
    }
}
