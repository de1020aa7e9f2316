using System;
using System.Drawing;
using System.Windows.Forms;
using MusicManager;

namespace IxlaNex.Controls
{
    /// <summary>
    /// A list view whose sub-items are edited in place: a click on the item that was already selected
    /// raises SubItemClicked (once the double-click time has passed without a second click); the
    /// handler calls StartEditing with an edit control, which is laid over the sub-item. Enter or
    /// leaving the control ends the edit with the text entered, Escape ends it unchanged; the end raises
    /// SubItemEndEditing, whose handler may cancel it.
    /// </summary>
    public class ExEditableListView : ListView
    {
        #region Events

        public event SubItemEventHandler SubItemClicked;

        public event SubItemEndEditingEventHandler SubItemEndEditing;

        #endregion

        #region Fields

        private Control EditControl;
        private ListViewItem EditItem;
        private int EditSubItemIndex = -1;
        private bool EndingEdit;

        /// <summary>
        /// After an edit started (pEditStartTime) the edit control keeps the focus this long.
        /// </summary>
        private const int EditStartGracePeriod = 1000;

        private ListViewItem ItemSelectedBeforeClick;
        private Timer ClickTimer = new Timer();
        private SubItemEventArgs PendingClick;

        #endregion

        #region Constructor

        public ExEditableListView()
        {
            try
            {
                this.ClickTimer.Tick += new EventHandler(ClickTimer_Tick);
            }
            catch (Exception ex)
            {
                Logger.LogException("6ac80023-c0e8-49c1-ad26-9a7492e4cf45", ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Whether the sub-items may be edited (read by the SubItemClicked handlers).
        /// </summary>
        public bool Editable { get; set; }

        /// <summary>
        /// The item being edited (null when no edit is in progress).
        /// </summary>
        internal ListViewItem pEditItem
        {
            get { return this.EditItem; }
        }

        /// <summary>
        /// When an edit was started from code (e.g. as a recording starts): for a moment after it the
        /// edit control takes the focus back instead of ending the edit when it loses it.
        /// </summary>
        internal DateTime pEditStartTime { get; set; }

        /// <summary>
        /// The index of the sub-item being edited (-1 when no edit is in progress).
        /// </summary>
        internal int pEditSubitemIndex
        {
            get { return this.EditSubItemIndex; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Lays editControl over the sub-item, with the sub-item's text, and gives it the focus.
        /// </summary>
        public void StartEditing(Control editControl, ListViewItem item, int subItemIndex)
        {
            try
            {
                if (editControl == null || item == null || item.ListView != this || subItemIndex < 0 || subItemIndex >= item.SubItems.Count)
                {
                    return;
                }

                this.EndEditing(true);

                if (editControl.Parent != this.Parent)    // laid over the list from its parent: Mono draws the list's items over the list's own child controls
                {
                    this.Parent.Controls.Add(editControl);
                }

                item.EnsureVisible();
                editControl.Bounds = this.Parent.RectangleToClient(this.RectangleToScreen(this.GetSubItemBounds(item, subItemIndex)));
                editControl.Text = item.SubItems[subItemIndex].Text;

                this.EditControl = editControl;
                this.EditItem = item;
                this.EditSubItemIndex = subItemIndex;

                editControl.Visible = true;
                editControl.BringToFront();
                editControl.Focus();

                if (editControl is TextBoxBase)
                {
                    ((TextBoxBase)editControl).SelectAll();
                }

                editControl.Leave += new EventHandler(EditControl_Leave);
                editControl.PreviewKeyDown += new PreviewKeyDownEventHandler(EditControl_PreviewKeyDown);
                editControl.KeyDown += new KeyEventHandler(EditControl_KeyDown);
            }
            catch (Exception ex)
            {
                Logger.LogException("5eaffe0e-8c80-407a-94b3-8230232f0da5", ex);
            }
        }

        /// <summary>
        /// Ends the edit in progress: with the text entered (acceptChanges) or unchanged.
        /// </summary>
        public void EndEditing(bool acceptChanges)
        {
            if (this.EditControl == null || this.EndingEdit)
            {
                return;
            }

            this.EndingEdit = true;

            Control editControl = this.EditControl;
            ListViewItem item = this.EditItem;
            int subItemIndex = this.EditSubItemIndex;

            try
            {
                editControl.Leave -= new EventHandler(EditControl_Leave);
                editControl.PreviewKeyDown -= new PreviewKeyDownEventHandler(EditControl_PreviewKeyDown);
                editControl.KeyDown -= new KeyEventHandler(EditControl_KeyDown);

                string originalText = item.SubItems[subItemIndex].Text;
                SubItemEndEditingEventArgs e = new SubItemEndEditingEventArgs(item, subItemIndex,
                                                                              acceptChanges ? editControl.Text : originalText,
                                                                              !acceptChanges);

                if (acceptChanges && e.DisplayText != originalText && this.SubItemEndEditing != null)
                {
                    this.SubItemEndEditing(this, e);
                }

                if (!e.Cancel && e.AutoChangeItemText && subItemIndex < item.SubItems.Count)
                {
                    item.SubItems[subItemIndex].Text = e.DisplayText;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("6195397c-6d6d-42b5-a870-d7b859a28662", ex);
            }
            finally
            {
                this.EditControl = null;
                this.EditItem = null;
                this.EditSubItemIndex = -1;
                this.EndingEdit = false;

                try
                {
                    bool hadFocus = editControl.ContainsFocus;
                    editControl.Visible = false;

                    if (hadFocus)
                    {
                        this.Focus();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("865afbd2-4cb7-4868-b242-60306ec9a0cf", ex);
                }
            }
        }

        /// <summary>
        /// Ends the edit in progress with the text entered and edits another sub-item of the item.
        /// </summary>
        internal void EditNextItem(ListViewItem item, Control nextEditControl, int subItemIndex)
        {
            try
            {
                this.EndEditing(true);
                this.StartEditing(nextEditControl, item, subItemIndex);
            }
            catch (Exception ex)
            {
                Logger.LogException("e74865c4-002e-4b44-842c-c758bf0d7106", ex);
            }
        }

        /// <summary>
        /// The sub-item's area in the list's client coordinates (the columns as they are shown).
        /// </summary>
        internal Rectangle GetSubItemBounds(ListViewItem item, int subItemIndex)
        {
            Rectangle itemBounds = item.GetBounds(ItemBoundsPortion.Entire);

            if (this.View != View.Details || subItemIndex >= this.Columns.Count)
            {
                return itemBounds;
            }

            ColumnHeader column = this.Columns[subItemIndex];
            int x = itemBounds.Left;

            foreach (ColumnHeader other in this.Columns)
            {
                if (other.DisplayIndex < column.DisplayIndex)
                {
                    x += other.Width;
                }
            }

            Rectangle bounds = new Rectangle(x, itemBounds.Top, column.Width, itemBounds.Height);

            if (bounds.Left < 0)
            {
                bounds.Width += bounds.Left;
                bounds.X = 0;
            }

            if (bounds.Right > this.ClientSize.Width)
            {
                bounds.Width = this.ClientSize.Width - bounds.Left;
            }

            return bounds;
        }

        /// <summary>
        /// The index of the sub-item at the point (client coordinates), -1 when there is none.
        /// </summary>
        internal int GetSubItemIndexAt(Point point, out ListViewItem item)
        {
            item = this.GetItemAt(point.X, point.Y);

            if (item == null)
            {
                return -1;
            }

            for (int i = 0; i < item.SubItems.Count && i < Math.Max(1, this.Columns.Count); i++)
            {
                if (this.GetSubItemBounds(item, i).Contains(point))
                {
                    return i;
                }
            }

            return -1;
        }

        protected virtual void OnSubItemClicked(SubItemEventArgs e)
        {
            if (this.SubItemClicked != null)
            {
                this.SubItemClicked(this, e);
            }
        }

        #endregion

        #region Overrides

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.ClickTimer.Stop();
            this.ItemSelectedBeforeClick = this.SelectedItems.Count == 1 ? this.SelectedItems[0] : null;

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            try
            {
                if (e.Button != MouseButtons.Left || e.Clicks > 1)
                {
                    return;
                }

                ListViewItem item;
                int subItemIndex = this.GetSubItemIndexAt(e.Location, out item);

                if (item == null || subItemIndex < 0 || item != this.ItemSelectedBeforeClick || this.SelectedItems.Count != 1)
                {
                    return;
                }

                this.PendingClick = new SubItemEventArgs(item, subItemIndex);
                this.ClickTimer.Interval = SystemInformation.DoubleClickTime + 1;
                this.ClickTimer.Start();
            }
            catch (Exception ex)
            {
                Logger.LogException("38235aad-26b9-41ba-8266-967002feabf0", ex);
            }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            this.ClickTimer.Stop();
            this.PendingClick = null;

            base.OnDoubleClick(e);
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            this.EndEditing(false);
            base.OnColumnClick(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            this.EndEditing(false);
            base.OnSizeChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ClickTimer.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Event handlers

        private void ClickTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                this.ClickTimer.Stop();

                SubItemEventArgs click = this.PendingClick;
                this.PendingClick = null;

                if (click != null && click.Item.ListView == this && click.Item.Selected)
                {
                    this.OnSubItemClicked(click);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f5aed84d-8287-4344-8925-d1af3310a373", ex);
            }
        }

        private void EditControl_Leave(object sender, EventArgs e)
        {
            try
            {
                Control editControl = this.EditControl;

                if (editControl != null && (DateTime.Now - this.pEditStartTime).TotalMilliseconds < EditStartGracePeriod)
                {
                    this.BeginInvoke(new MethodInvoker(delegate { if (this.EditControl == editControl) { editControl.Focus(); } }));
                    return;
                }

                this.EndEditing(true);
            }
            catch (Exception ex)
            {
                Logger.LogException("05f1fc91-b2df-495e-b337-25a9b5bcdae2", ex);
            }
        }

        private void EditControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                e.IsInputKey = true;
            }
        }

        private void EditControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = e.SuppressKeyPress = true;
                this.EndEditing(true);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.Handled = e.SuppressKeyPress = true;
                this.EndEditing(false);
            }
        }

        #endregion
    }
}
