using MusicManager.Objects;

namespace MusicManager.Delegates
{
    /// <summary>
    /// Raised when a station is added to a playlist set of the store (and, with the same signature, when it is removed from one)
    /// </summary>
    public delegate void OnStationAdded(object sender, FavoriteRadioStation radioStation, PlaylistSet playlistSet);
}
