using System.Windows.Forms;

/// <summary>
/// The end of an in-place edit: the text entered (the handler may change it), Cancel to keep the
/// sub-item as it was, and AutoChangeItemText (true by default) to let the list write the text into
/// the sub-item.
/// </summary>
public class SubItemEndEditingEventArgs : SubItemEventArgs
{
    public SubItemEndEditingEventArgs(ListViewItem item, int subItemIndex, string displayText, bool cancel)
        : base(item, subItemIndex)
    {
        this.DisplayText = displayText;
        this.Cancel = cancel;
        this.AutoChangeItemText = true;
    }

    public string DisplayText { get; set; }

    public bool Cancel { get; set; }

    public bool AutoChangeItemText { get; set; }
}
