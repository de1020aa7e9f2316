/*
 * Lets the user filter radio stations either by genre with a dependent subgenre list or by
 * keyword, switching between them with two radio buttons. The genre list is bound once from
 * ShoutcastGenres, and each genre pick reloads the subgenre list from the same object. Edits raise
 * SelectionChanged, and closing the subgenre drop-down raises SearchStatusChanged. pKeyword and
 * pGenre turn the current state into search terms and return empty when the other mode is active.
 * The keyword box shows placeholder label 427 when empty, clears it on entry and restores it on
 * leave.
 */
using System;
using IxlaNex.Logging;
using System.Windows.Forms;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    /// <summary>
    /// Summary description for RadioFilterCtrl.
    /// </summary>
    public partial class RadioFilterCtrl : ExUserControl
    {
        /// <summary>
        /// The field shares its type's name, so ShoutcastGenres.pGenres and GetSubGenres below act
        /// on this instance.
        /// </summary>
        ShoutcastGenres ShoutcastGenres = new ShoutcastGenres();

        public RadioFilterCtrl()
        {
            InitializeComponent();

            cmbGenre.DataSource = ShoutcastGenres.pGenres;
        }

        // cmbGenre, cmbSubGenre, txtKeyword
        internal ExComboBox pCmbGenre
        {
            get { return cmbGenre; }
        }
        internal ExComboBox pCmbSubGenre
        {
            get { return cmbSubGenre; }
        }
        internal ExTextBox pTxtKeyword
        {
            get { return txtKeyword; }
        }
        internal ExRadioButton pRdbSearchByKeyword
        {
            get { return rdbSearchByKeyword; }
        }
        internal ExRadioButton pRdbSearchByGenre
        {
            get { return rdbSearchByGenre; }
        }
        internal bool pEnableFields
        {
            // Disabling turns every input off. Enabling restores the inputs of the checked mode,
            // with the subgenre box enabled only when a genre past index 0 is chosen.
            set
            {
                rdbSearchByGenre.Enabled = rdbSearchByKeyword.Enabled = value;

                if (value)
                {
                    cmbGenre.Enabled = rdbSearchByGenre.Checked;
                    cmbSubGenre.Enabled = cmbGenre.Enabled && cmbGenre.SelectedIndex > 0;
                    txtKeyword.Enabled = !rdbSearchByGenre.Checked;
                }
                else
                {
                    txtKeyword.Enabled = cmbGenre.Enabled = cmbSubGenre.Enabled = false;
                }
            }
        }
        internal string pKeyword
        {
            get
            {
                // Every occurrence of the placeholder is stripped, so a box still showing only the
                // placeholder yields an empty keyword.
                return !rdbSearchByKeyword.Checked
                    ? string.Empty
                    : txtKeyword.Text.Replace(AuthorizationHelper.GetLabel(427), string.Empty);
            }
        }
        internal string pGenre
        {
            get
            {
                // The most specific choice wins, and index 0 in either list counts as no choice:
                // for example, genre at index 3 with subgenre at index 0 returns the genre's text.
                return !rdbSearchByGenre.Checked
                    ? string.Empty
                    : cmbSubGenre.SelectedIndex > 0
                    ? cmbSubGenre.SelectedItem.ToString()
                    : cmbGenre.SelectedIndex > 0
                    ? cmbGenre.SelectedItem.ToString()
                    : string.Empty;
            }
        }
        private bool KeywordProvided
        {
            // This is false for an empty box and for the untouched placeholder, so neither counts
            // as a keyword.
            get { return !string.IsNullOrEmpty(txtKeyword.Text) && txtKeyword.Text != AuthorizationHelper.GetLabel(427); }
        }

        // events
        internal event EventHandler SelectionChanged;
        internal event EventHandler SearchStatusChanged;
        private void rdbSearchByGenre_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // rdbSearchByGenre's CheckedChanged fires both when it is checked and when it is
                // unchecked, so one handler covers switching in either direction.
                cmbGenre.Enabled = cmbSubGenre.Enabled = rdbSearchByGenre.Checked;
                txtKeyword.Enabled = !rdbSearchByGenre.Checked;

                if (SelectionChanged != null)
                    SelectionChanged(sender, e);
            }
            catch (Exception x)
            {
                Logger.LogException("6afb3783-8cfe-4650-b92c-2abe34968c6a", x);
            }
        }
        private void cmbGenre_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // There is no selection to read, so the method returns before ToString would be
                // called on null.
                if (cmbGenre.SelectedItem == null)
                    return;

                // The subgenres are reloaded and any open list is closed before listeners hear of
                // the new genre.
                cmbSubGenre.DataSource = ShoutcastGenres.GetSubGenres(cmbGenre.SelectedItem.ToString());
                cmbSubGenre.Enabled = cmbGenre.SelectedIndex > 0;
                cmbSubGenre.DroppedDown = false;

                if (SelectionChanged != null)
                    SelectionChanged(sender, e);

                // The focus check leaves code-driven changes alone, and only a user pick in the
                // genre box moves focus to the subgenre box and opens its list.
                if (cmbSubGenre.Enabled && cmbGenre.Focused)
                {
                    cmbSubGenre.Focus();
                    cmbSubGenre.DroppedDown = true;
                } //if
            }
            catch (Exception x)
            {
                Logger.LogException("e6131839-42ee-4513-b541-44e38f279b21", x);
            }
        }
        private void cmbSubGenre_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (SelectionChanged != null)
                    SelectionChanged(sender, e);
            }
            catch (Exception x)
            {
                Logger.LogException("bf13543e-9153-4f05-bd41-4dc7a8be5aa5", x);
            }
        }
        private void cmbSubGenre_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                // This fires on closing the list, apart from SelectionChanged, which fires on each
                // subgenre index change.
                if (SearchStatusChanged != null)
                    SearchStatusChanged(sender, e);
            }
            catch (Exception x)
            {
                Logger.LogException("e8c1f4b6-fd25-490d-abe2-dc041eca1d07", x);
            }
        }
        private void txtKeyword_Enter(object sender, EventArgs e)
        {
            // The placeholder is cleared on entry so typing starts in an empty box.
            if (txtKeyword.Text == AuthorizationHelper.GetLabel(427))
                txtKeyword.Text = string.Empty;
        }
        private void txtKeyword_Leave(object sender, EventArgs e)
        {
            // An empty box gets the placeholder back, which KeywordProvided and pKeyword both
            // ignore.
            if (txtKeyword.Text == string.Empty)
                txtKeyword.Text = AuthorizationHelper.GetLabel(427);
        }
        private void txtKeyword_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Clearing the placeholder on entry or restoring it on leave changes the text but
                // raises nothing, because KeywordProvided is false then.
                if (KeywordProvided && SelectionChanged != null)
                    SelectionChanged(sender, e);
            }
            catch (Exception x)
            {
                Logger.LogException("2e1e4396-3816-4541-8881-95673349faf8", x);
            }
        }
    }//cls
}//ns
