/*
 * Builds, once per instance, a fixed table of Shoutcast genres and their sub-genres for the radio
 * filter. The constructor puts the "all" item first in the genre list, then calls Add for each
 * genre, which appends the genre to the ordered list and stores its sub-genres in a
 * case-insensitive dictionary. pGenres hands out a copy of the ordered list, and GetSubGenres
 * builds a fresh list for one genre, so callers can change neither table. Nothing alters the
 * tables after construction.
 */
using System;
using System.Collections.Generic;

namespace MusicManager.Classes
{
    /// <summary>
    /// The genres and sub-genres of the Shoutcast directory, as the radio filter offers them.
    /// The first item of each list stands for "no choice" (search all).
    /// </summary>
    internal class ShoutcastGenres
    {
        #region Constants

        /// <summary>
        /// Kept only as the first item of its list, never as a dictionary key, so it reaches
        /// GetSubGenres as an unknown genre and yields just AllSubGenres.
        /// </summary>
        private const string AllGenres = "All Genres";
        private const string AllSubGenres = "All Sub-genres";

        #endregion

        #region Private Data Members

        /// <summary>
        /// Keeps the order the genres are shown in, which the dictionary alone would not guarantee.
        /// </summary>
        private readonly List<string> Genres = new List<string>();
        /// <summary>
        /// Keyed without regard to case under the current culture, so "rock" finds the sub-genres
        /// of "Rock".
        /// </summary>
        private readonly Dictionary<string, string[]> SubGenres = new Dictionary<string, string[]>(StringComparer.CurrentCultureIgnoreCase);

        #endregion

        #region Properties

        /// <summary>
        /// A new list on each read, so a caller that sorts or edits it leaves the pool's order
        /// untouched.
        /// </summary>
        internal List<string> pGenres { get { return new List<string>(this.Genres); } }

        #endregion

        #region Constructors

        internal ShoutcastGenres()
        {
            try
            {
                // Goes first so that index 0 of pGenres is the search-all choice.
                this.Genres.Add(AllGenres);

                this.Add("Alternative", "Adult Alternative", "Britpop", "Classic Alternative", "College", "Dancepunk", "Dream Pop", "Emo", "Goth", "Grunge", "Hardcore", "Indie Pop", "Indie Rock", "Industrial", "LoFi", "Modern Rock", "New Wave", "Noise Pop", "Post Punk", "Power Pop", "Punk", "Ska", "Xtreme");
                this.Add("Blues", "Acoustic Blues", "Cajun and Zydeco", "Chicago Blues", "Contemporary Blues", "Country Blues", "Delta Blues", "Electric Blues");
                this.Add("Classical", "Baroque", "Chamber", "Choral", "Classical Period", "Early Classical", "Impressionist", "Modern", "Opera", "Piano", "Romantic", "Symphony");
                this.Add("Country", "Alt Country", "Americana", "Bluegrass", "Classic Country", "Contemporary Bluegrass", "Contemporary Country", "Honky Tonk", "Hot Country Hits", "Western");
                this.Add("Decades", "30s", "40s", "50s", "60s", "70s", "80s", "90s", "00s");
                this.Add("Easy Listening", "Exotica", "Light Rock", "Lounge", "Orchestral Pop", "Polka", "Space Age Pop");
                this.Add("Electronic", "Acid House", "Ambient", "Big Beat", "Breakbeat", "Dance", "Demo", "Disco", "Downtempo", "Drum and Bass", "Dubstep", "Electro", "Garage", "Hard House", "House", "IDM", "Jungle", "Progressive", "Techno", "Trance", "Tribal", "Trip Hop");
                this.Add("Folk", "Alternative Folk", "Contemporary Folk", "Folk Rock", "New Acoustic", "Old Time", "Traditional Folk", "World Folk");
                this.Add("Inspirational", "Christian", "Christian Metal", "Christian Rap", "Christian Rock", "Classic Christian", "Contemporary Gospel", "Gospel", "Praise and Worship", "Sermons and Services", "Southern Gospel", "Traditional Gospel");
                this.Add("International", "African", "Arabic", "Asian", "Bollywood", "Brazilian", "Caribbean", "Celtic", "Chinese", "European", "Filipino", "French", "Greek", "Hawaiian and Pacific", "Hebrew", "Hindi", "Indian", "Japanese", "Klezmer", "Korean", "Mediterranean", "Middle Eastern", "North American", "Russian", "Soca", "South American", "Tamil", "Turkish", "Worldbeat", "Zouk");
                this.Add("Jazz", "Acid Jazz", "Avant Garde", "Big Band", "Bop", "Classic Jazz", "Cool Jazz", "Fusion", "Hard Bop", "Latin Jazz", "Smooth Jazz", "Swing", "Vocal Jazz", "World Fusion");
                this.Add("Latin", "Bachata", "Banda", "Bossa Nova", "Cumbia", "Latin Dance", "Latin Pop", "Latin Rock", "Mariachi", "Merengue", "Ranchera", "Reggaeton", "Regional Mexican", "Salsa", "Tango", "Tejano", "Tropicalia");
                this.Add("Metal", "Black Metal", "Classic Metal", "Extreme Metal", "Grindcore", "Hair Metal", "Heavy Metal", "Metalcore", "Power Metal", "Progressive Metal", "Rap Metal");
                // With no sub-genres the params array is empty, so GetSubGenres("Misc") returns
                // only "All Sub-genres".
                this.Add("Misc");
                this.Add("New Age", "Environmental", "Ethnic Fusion", "Healing", "Meditation", "Spiritual");
                this.Add("Pop", "Adult Contemporary", "Barbershop", "Bubblegum Pop", "Dance Pop", "Idols", "JPOP", "Oldies", "Soft Rock", "Teen Pop", "Top 40", "World Pop");
                // A sub-genre may repeat across genres, such as College here and under
                // Alternative, since each genre holds its own array.
                this.Add("Public Radio", "College", "News", "Sports", "Talk");
                this.Add("Rap", "Alternative Rap", "Dirty South", "East Coast Rap", "Freestyle", "Gangsta Rap", "Hip Hop", "Mixtapes", "Old School", "Turntablism", "Underground Hip Hop", "West Coast Rap");
                this.Add("Reggae", "Contemporary Reggae", "Dancehall", "Dub", "Pop Reggae", "Ragga", "Reggae Roots", "Rock Steady");
                this.Add("Rock", "Adult Album Alternative", "British Invasion", "Classic Rock", "Garage Rock", "Glam", "Hard Rock", "Jam Bands", "Piano Rock", "Prog Rock", "Psychedelic", "Rock & Roll", "Rockabilly", "Singer/Songwriter", "Surf");
                this.Add("Seasonal and Holiday", "Anniversary", "Birthday", "Christmas", "Halloween", "Hanukkah", "Honeymoon", "Valentine", "Wedding", "Winter");
                this.Add("Soundtracks", "Anime", "Kids", "Original Score", "Showtunes", "Video Game Music");
                this.Add("Talk", "BlogTalk", "Comedy", "Community", "Educational", "Government", "News", "Old Time Radio", "Other Talk", "Political", "Scanner", "Spoken Word", "Sports", "Technology");
                this.Add("Themes", "Adult", "Best Of", "Chill", "Eclectic", "Experimental", "Female", "Heartache", "Instrumental", "LGBT", "Love and Romance", "Party Mix", "Patriotic", "Rainy Day Mix", "Reality", "Sexy", "Shuffle", "Travel Mix", "Tribute", "Trippy", "Work Mix");
            }
            catch (Exception ex)
            {
                // If an Add throws, the genres added so far stay and the rest are missing.
                Logger.LogException("17adaeb7-4a0b-4b87-8399-d6e85de73318", ex);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The sub-genres of a genre, after the "all" item (only the "all" item for a genre without sub-genres)
        /// </summary>
        internal List<string> GetSubGenres(string genre)
        {
            List<string> result = new List<string>();
            try
            {
                // Added before the lookup, so even a null, empty or unknown genre yields a
                // one-item list.
                result.Add(AllSubGenres);

                string[] subGenres;
                // The IsNullOrEmpty check keeps a null key away from TryGetValue, which would
                // throw on it.
                if (!string.IsNullOrEmpty(genre) && this.SubGenres.TryGetValue(genre, out subGenres))
                    result.AddRange(subGenres);
            }
            catch (Exception ex)
            {
                Logger.LogException("585e59ba-f3a4-4be5-b62f-29edc0419e83", ex);
            }

            // Returned even after a logged error, holding whatever was added up to that point.
            return result;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Adding the same genre twice would list it twice in Genres while its dictionary entry
        /// kept only the last array.
        /// </summary>
        private void Add(string genre, params string[] subGenres)
        {
            this.Genres.Add(genre);
            // The indexer rather than Add, so a repeated name overwrites instead of throwing.
            this.SubGenres[genre] = subGenres;
        }

        #endregion
    }
}
