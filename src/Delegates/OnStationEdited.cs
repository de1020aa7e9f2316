using MusicManager.Objects;

namespace MusicManager.Delegates
{
    /// <summary>
    /// Raised when a station already in the store is saved again with changed settings
    /// </summary>
    public delegate void OnStationEdited(object sender, FavoriteRadioStation radioStation, PlaylistSet playlistSet);
}
