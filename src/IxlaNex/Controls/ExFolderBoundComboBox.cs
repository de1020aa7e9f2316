/*
 * Lists the names of a base folder's subfolders in an editable combo box and uses the typed or
 * picked text as its value. The list is rebuilt each time pBaseFolder is set and each time the
 * drop-down opens, so folders made or removed in the meantime show up. Each rebuild saves the text
 * first and puts it back afterwards, so what the user typed survives the reload. Any exception
 * during a rebuild is logged and swallowed.
 */
using System;
using System.IO;
using MusicManager;

namespace IxlaNex.Controls
{
    /// <summary>
    /// An editable combo box whose list holds the names of the subfolders of pBaseFolder; its value
    /// is the text typed or picked.
    /// </summary>
    public class ExFolderBoundComboBox : ExComboBox
    {
        #region Fields

        /// <summary>
        /// Never null, because the setter maps null to empty. An empty path fails Directory.Exists,
        /// so the list then stays empty.
        /// </summary>
        private string BaseFolder = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// The folder whose subfolders are listed.
        /// </summary>
        public string pBaseFolder
        {
            get { return this.BaseFolder; }
            set
            {
                // Setting the property reloads the list right away.
                this.BaseFolder = value ?? string.Empty;
                this.LoadFolders();
            }
        }

        public override object pValue
        {
            // The value is the raw text, which need not match any listed folder.
            get { return this.Text; }
            set
            {
                // A null value leaves the current text in place instead of clearing it.
                if (value != null)
                {
                    this.Text = value.ToString();
                }
            }
        }

        #endregion

        #region Methods

        protected override void OnDropDown(EventArgs e)
        {
            // Reloading before base.OnDropDown means the list that opens shows the folders as they
            // are now.
            this.LoadFolders();
            base.OnDropDown(e);
        }

        /// <summary>
        /// Lists the subfolders of pBaseFolder, keeping the text.
        /// </summary>
        private void LoadFolders()
        {
            try
            {
                // Saved before the items are cleared and restored after the list is rebuilt.
                string text = this.Text;

                // Because EndUpdate sits in a finally block, drawing resumes even if reading the
                // folders throws.
                this.BeginUpdate();
                try
                {
                    this.Items.Clear();

                    if (Directory.Exists(this.BaseFolder))
                    {
                        string[] folders = Directory.GetDirectories(this.BaseFolder);
                        // The sort is case-insensitive in the current culture, so "beta" comes
                        // before "Zeta".
                        Array.Sort(folders, StringComparer.CurrentCultureIgnoreCase);

                        foreach (string folder in folders)
                        {
                            // Only the last path segment is listed: a full path ending in "Rock"
                            // shows as "Rock".
                            this.Items.Add(Path.GetFileName(folder));
                        }
                    }
                }
                finally
                {
                    this.EndUpdate();
                }
                this.Text = text;
            }
            catch (Exception ex)
            {
                // When an exception is caught here, the text restore above is skipped.
                Logger.LogException("070b298b-428a-45fc-91a2-811ae2a61da6", ex);
            }
        }

        #endregion
    }
}
