/// <summary>
/// Raised by ExEditableListView when an in-place edit ends.
/// </summary>
public delegate void SubItemEndEditingEventHandler(object sender, SubItemEndEditingEventArgs e);
