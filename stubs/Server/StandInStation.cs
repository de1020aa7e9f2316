// Part of the stand-in servers (see Program.cs): a stand-in Shoutcast station and its programme,
// an endless list of titles ('Artist A1 - Title A1'..., with ad breaks on some stations), each lasting some seconds.
using System.Collections.Generic;

namespace StandInServer
{
    internal class StandInStation
    {
        internal const string AdTitleSuffix = " - Advertisement";

        internal string Id { get; private set; }
        internal string Name { get; private set; }
        internal string Genre { get; private set; }

        /// <summary>Seconds of the songs, in turn (song N lasts SongSeconds[(N - 1) % length])</summary>
        private readonly double[] SongSeconds;

        /// <summary>An ad break after every AdEvery songs (0: no ads)</summary>
        private readonly int AdEvery;
        private readonly double AdSeconds;

        internal StandInStation(string id, string name, string genre, double[] songSeconds, int adEvery, double adSeconds)
        {
            this.Id = id;
            this.Name = name;
            this.Genre = genre;
            this.SongSeconds = songSeconds;
            this.AdEvery = adEvery;
            this.AdSeconds = adSeconds;
        }

        internal string FirstTitle
        {
            get { return SongTitle(1); }
        }

        internal string AdTitle
        {
            get { return this.Name + AdTitleSuffix; }
        }

        /// <summary>The stations play songs of their own: 'Artist A1 - Title A1' on station 1, 'Artist B1 - Title B1' on station 2...</summary>
        private string SongTitle(int song)
        {
            string number = (char)('A' + (int.Parse(this.Id) - 1) % 26) + song.ToString();
            return "Artist " + number + " - Title " + number;
        }

        /// <summary>
        /// The programme from its start: each title with the seconds it lasts.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, double>> Programme()
        {
            for (int song = 1; ; song++)
            {
                yield return new KeyValuePair<string, double>(
                    SongTitle(song), this.SongSeconds[(song - 1) % this.SongSeconds.Length]);

                if (this.AdEvery > 0 && song % this.AdEvery == 0)
                    yield return new KeyValuePair<string, double>(this.AdTitle, this.AdSeconds);
            }
        }
    }
}
