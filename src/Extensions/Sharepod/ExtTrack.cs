/*
 * Extension methods on an iTunesDB Track. They build a display file name and convert the track's
 * metadata into an ID3Tags object, with the placeholder text for unknown album, artist and genre
 * removed.
 */
using static MusicManager.BackgroundWorkers.ID3Base;
using SharePodLib.Parsers.iTunesDB;
using System;
using System.IO;

namespace MusicManager.Extensions.Sharepod
{
	internal static class ExtTrack
	{
		internal static string GetTrackNameWithExtension(this Track track)
		{
			// GetExtension keeps the leading dot, so title "Song" with path "x.mp3" gives
			// "Song.mp3".
			return track.Title + Path.GetExtension(track.FilePath);
		}
		internal static ID3Tags GetTags(this Track track)
		{
			short? year = null;
			// A year of zero or less is stored as null instead of a number.
			if (track.Year > 0)
				year = (short) track.Year;
			return new ID3Tags
				{
					Album = track.GetFormattedAlbum(),
					Artist = track.GetFormattedArtist(),
					Bitrate = track.Bitrate,
					Duration = track.Length.Seconds,
					Genre = track.GetFormattedGenre(),
					IsVideo = track.IsVideo,
					Year = year,

				};

		}
		internal static string GetFormattedAlbum (this Track track)
		{
			if (string.IsNullOrEmpty(track.Album))
				return track.Album;
			// Replacing with null deletes each occurrence of the placeholder, so "Unknown Album"
			// becomes "". Null or empty input is returned before Replace so it is never called on
			// null.
			return track.Album.Replace("Unknown Album", null);
		}
		internal static string GetFormattedArtist(this Track track)
		{
			if (string.IsNullOrEmpty(track.Artist))
				return track.Artist;
			return track.Artist.Replace("Unknown Artist", null);
		}
		internal static string GetFormattedGenre(this Track track)
		{
			if (string.IsNullOrEmpty(track.Genre))
				return track.Genre;
			return track.Genre.Replace("Unknown Genre", null);
		}
	}
}
