using System;
using System.Windows.Forms;

/// <summary>
/// A sub-item of an ExEditableListView (the item and the index of the sub-item in it).
/// </summary>
public class SubItemEventArgs : EventArgs
{
    public SubItemEventArgs(ListViewItem item, int subItemIndex)
    {
        this.Item = item;
        this.SubItemIndex = subItemIndex;
    }

    public ListViewItem Item { get; private set; }

    public int SubItemIndex { get; private set; }
}
