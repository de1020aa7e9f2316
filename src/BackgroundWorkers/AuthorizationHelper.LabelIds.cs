/*
 * Declares fixed integer label ids for AuthorizationHelper, grouped as the iPod tab's menu and
 * column labels and then its message texts and dialog titles; as const values they are built into
 * each place that uses them.
 */
namespace MusicManager.BackgroundWorkers
{
  partial class AuthorizationHelper
  {
    #region Label Ids

    //iPod tab: context menu (the same labels as ProcessIPodTabEvent compares) and the track list's columns
    internal const int MusicManagerContextPlayLabel = 156;
    /// <summary>
    /// The ids need not follow declaration order: this one is 158 and the next is 157, so only each
    /// constant's own value matters.
    /// </summary>
    internal const int MusicManagerContextSendTransferQueueLabel = 158;
    internal const int MusicManagerContextSendToBurnerLabel = 157;
    internal const int MusicManagerEditMenu = 180;
    internal const int MusicManagerContextEditTags = 172;
    internal const int MusicManagerRemoveFromPlaylistContextMenuItemLabel = 161;
    internal const int MusicManagerContextDeleteLabel = 163;
    internal const int MusicManagerFindDuplicatesMenu = 57;
    internal const int MusicManagerContextCustomize = 155;
    internal const int MusicManagerSearchPlaylistButtonLabel = 288;
    internal const int MusicManagerMasterPlaylistColumn = 403;
    internal const int MusicManagerSizeColumnRealValue = 185;
    /// <summary>
    /// Album, artist, genre and year take the consecutive ids 387 to 390, while the master playlist
    /// and size columns stand apart at 403 and 185.
    /// </summary>
    internal const int MusicManagerAlbumColumn = 387;
    internal const int MusicManagerArtistColumn = 388;
    internal const int MusicManagerGenreColumn = 389;
    internal const int MusicManagerYearColumn = 390;

    //iPod tab: messages
    internal const int MusicManagerPlaylistAlreadyExistsText = 68;
    internal const int MusicManagerIPodPlaylistReadOnlyText = 164;
    internal const int MusicManagerReadOnlyDialogTitle = 165;
    /// <summary>
    /// From here to the end the ids run from 434 to 441 without a gap, and no id in this file
    /// repeats another.
    /// </summary>
    internal const int MusicManagerCantCompleteRequestedActionDialogTitle = 434;
    internal const int MusicManagerCantModifyTrackInUseByCDBurnerText = 435;
    internal const int MusicManagerCantRenameTrackDialogTitle = 436;
    internal const int MusicManageriPodInUseDialogTitle = 437;
    internal const int MusicManagerUnsupportedIPodText = 438;
    internal const int MusicManagerUnsupportedContentText = 439;
    internal const int MusicManageriTunesRunningForIPodMessage = 440;
    internal const int MusicManageriTunesRunningForIPodDialogTitle = 441;

    #endregion
  }
}
