namespace MusicManager.Classes
{
    /// <summary>
    /// Ids of labels in the labels database (LDB.MM), named after their text: AuthorizationHelper.GetLabel((int)ID.X).
    /// </summary>
    internal enum ID
    {
        No_Name_Provided = 518,
        Error = 519,
        Stream_Ripper_Settings = 521,
        Click_to_edit_the_station_tags = 522,
        Rating = 523,
        Min_track_size_TB = 525,
        Just_replace_the_previously_saved_partial_tracks_from_history = 526
    }
}
