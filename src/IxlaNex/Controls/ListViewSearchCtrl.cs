/*
 * Builds one text field for each valid searchable column and, whenever any field's text changes,
 * turns all the fields' trimmed, lower-cased texts into a map from column index to text, which it
 * passes to the owning ExListView's ApplySearchFilter. Field i always stands for ColumnIndexes[i],
 * so dropped column indexes never shift that pairing. Pressing Down or Enter in a field moves
 * focus to the list, and selects its first item if nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MusicManager;

namespace IxlaNex.Controls
{
    /// <summary>
    /// The search bar an ExListView shows above itself: one field per searchable column, named after
    /// the column; the list keeps the items whose sub-items contain every text typed (case ignored).
    /// </summary>
    internal class ListViewSearchCtrl : ExUserControl
    {
        #region Fields

        private ExListView ListView;
        /// <summary>
        /// Column index for each field, in field order, holding only the indexes that were in range
        /// when the control was built.
        /// </summary>
        private List<int> ColumnIndexes;
        private ResizableEqualTextFieldsCtrl Fields;

        #endregion

        #region Constructor

        internal ListViewSearchCtrl(ExListView listView, List<int> searchableColumnsIndexes)
        {
            try
            {
                this.ListView = listView;
                this.ColumnIndexes = new List<int>();
                this.pEnableContextMenu = false;

                List<string> fieldNames = new List<string>();
                foreach (int index in searchableColumnsIndexes)
                {
                    // Out-of-range indexes get no field: [0, 7, 2] on a 5-column list gives fields
                    // for columns 0 and 2 only.
                    if (index < 0 || index >= listView.Columns.Count)
                    {
                        continue;
                    }

                    this.ColumnIndexes.Add(index);
                    // The label is the header text without ExListView.ArrowUp and ArrowDown, so a
                    // sorted column still shows its plain name.
                    fieldNames.Add(listView.Columns[index].Text.Replace(ExListView.ArrowUp, string.Empty).Replace(ExListView.ArrowDown, string.Empty));
                }

                this.Fields = new ResizableEqualTextFieldsCtrl();
                this.Fields.Name = "fields";
                this.Fields.Dock = DockStyle.Fill;
                // Takes the height of the fields control as it is built, before docking can
                // stretch it.
                this.Height = this.Fields.Height;
                this.Controls.Add(this.Fields);

                this.Fields.Initialize(fieldNames);

                for (int i = 0; i < this.ColumnIndexes.Count; i++)
                {
                    // Hooks fields by position, which relies on Initialize having made one field
                    // for each name in fieldNames.
                    this.Fields.GetField(i).TextChanged += new EventHandler(Field_TextChanged);
                    this.Fields.GetField(i).KeyDown += new KeyEventHandler(Field_KeyDown);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("cb3494c1-2078-4a74-a040-b0ad9fdbbc4a", ex);
            }
        }

        #endregion

        #region Methods

        internal void FocusFirstField()
        {
            try
            {
                // With no valid columns there is no field 0.
                if (this.ColumnIndexes.Count > 0)
                {
                    this.Fields.GetField(0).Focus();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("45dbc5fb-4d44-41f7-901d-48af5ba0cd6c", ex);
            }
        }

        /// <summary>
        /// The texts typed, lower-cased, by column index (empty fields left out).
        /// </summary>
        internal Dictionary<int, string> GetSearchFilter()
        {
            Dictionary<int, string> filter = new Dictionary<int, string>();

            for (int i = 0; i < this.ColumnIndexes.Count; i++)
            {
                string text = this.Fields.GetField(i).Text.Trim().ToLower();
                if (text.Length > 0)
                {
                    // A column index given twice maps to one key, and the later field's text
                    // overwrites the earlier one.
                    filter[this.ColumnIndexes[i]] = text;
                }
            }

            return filter;
        }

        private void Field_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Rebuilds the filter from every field, not just the one that changed; when all
                // fields are blank, an empty filter is passed.
                this.ListView.ApplySearchFilter(this.GetSearchFilter());
            }
            catch (Exception ex)
            {
                Logger.LogException("1603f54b-2e4f-4eff-9a52-19da33423591", ex);
            }
        }

        private void Field_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Enter)
            {
                // Handled stops the text box from also acting on the key.
                e.Handled = true;
                this.ListView.Focus();

                // An existing selection is kept; the first item is selected only when nothing is
                // selected.
                if (this.ListView.Items.Count > 0 && this.ListView.SelectedItems.Count == 0)
                {
                    this.ListView.Items[0].Selected = true;
                }
            }
        }

        #endregion
    }
}
