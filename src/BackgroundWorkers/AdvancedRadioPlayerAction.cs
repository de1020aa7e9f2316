namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// What the advanced radio player (a ripper whose tracks are played as they are ripped) is asked to do
    /// with the radio playlist item it took over
    /// </summary>
    internal enum AdvancedRadioPlayerAction
    {
        /// <summary>Nothing pending: the radio playlist item shows its own text</summary>
        None,

        /// <summary>Buffering, then playing the station</summary>
        Play,

        /// <summary>Saving the track that plays to the rip folder</summary>
        SaveTrack,

        /// <summary>Dropping the track that plays (thumbs down)</summary>
        ThumbsDown
    }
}
