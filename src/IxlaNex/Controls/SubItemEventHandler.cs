/// <summary>
/// Raised by ExEditableListView when a sub-item is clicked for editing.
/// </summary>
public delegate void SubItemEventHandler(object sender, SubItemEventArgs e);
