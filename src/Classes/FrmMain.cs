namespace MusicManager.Classes
{
    /// <summary>
    /// Ids of the main window's labels in the labels database (LDB.MM), read with AuthorizationHelper.GetLabel.
    /// </summary>
    internal static class FrmMain
    {
        internal static class Label
        {
            #region Settings Keys

            internal const int MusicTabFolderRecalculatedBefore = 497;

            #endregion
        }
    }
}
