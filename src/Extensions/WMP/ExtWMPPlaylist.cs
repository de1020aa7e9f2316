using System;
using AxWMPLib;
using WMPLib;

namespace MusicManager.Extensions.WMP
{
    /// <summary>
    /// Extensions of the player's playlists that keep a list of tracks and its playlist in step.
    /// </summary>
    internal static class ExtWMPPlaylist
    {
        #region Methods

        /// <summary>
        /// Replaces the media of a renamed track by a media of its new path, at the same place of the playlist.
        /// Returns the new media, or null if the track is not in the playlist.
        /// </summary>
        internal static IWMPMedia RenameTrack(this IWMPPlaylist playlist, AxWindowsMediaPlayer wmp, IWMPMedia media, string newPath)
        {
            try
            {
                // Insert before remove, so the new media takes the old one's place and the old one
                // shifts one slot down.
                int index = playlist.IndexOfMedia(media);
                // Null is also returned without a player to create the media.
                if (index < 0 || wmp == null)
                {
                    return null;
                }

                IWMPMedia newMedia = wmp.newMedia(newPath);
                playlist.insertItem(index, newMedia);
                playlist.removeItem(media);
                return newMedia;
            }
            catch (Exception ex)
            {
                Logger.LogException("82545670-7047-4a7c-978f-5c8ea534c100", ex);
            }

            return null;
        }

        /// <summary>
        /// Removes the media of a track from the playlist, if there.
        /// </summary>
        internal static void RemoveTrack(this IWMPPlaylist playlist, IWMPMedia media)
        {
            try
            {
                // It returns quietly when the media is not in the playlist.
                if (playlist.IndexOfMedia(media) < 0)
                {
                    return;
                }

                playlist.removeItem(media);
            }
            catch (Exception ex)
            {
                Logger.LogException("84805651-a143-4896-8703-a8fa666be710", ex);
            }
        }

        /// <summary>
        /// The place of a media in the playlist, -1 if not there.
        /// </summary>
        internal static int IndexOfMedia(this IWMPPlaylist playlist, IWMPMedia media)
        {
            try
            {
                // Null playlist or media reads as "not there".
                if (playlist == null || media == null)
                {
                    return -1;
                }

                for (int i = 0; i < playlist.count; i++)
                {
                    // This uses the player's identity check, not reference equality. The first
                    // matching entry wins.
                    if (media.get_isIdentical(playlist[i]))
                    {
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed lookup also yields -1, so callers cannot tell failure from absence.
                Logger.LogException("1a7bb677-22d6-4687-ba3c-7bdbc4d38d8d", ex);
            }

            return -1;
        }

        #endregion
    }
}
