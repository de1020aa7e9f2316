// Part of the stand-in servers (see Program.cs): stands in for Shoutcast. It serves a few stations:
//   /sbin/tunein-station.pls?id=N   the station's tune-in playlist (PLS), pointing at its stream
//   /sbin/tunein-station.m3u?id=N   the same as an M3U playlist
//   /stream/N                       the station's stream, at the station's own address 127.0.2.N (as each Shoutcast
//                                   station is a server of its own: HttpWebRequest keeps to two connections a host,
//                                   and streams of one host would hold back a third ripper or player):
//                                   MP3 frames (silence) sent at the stream's bit rate;
//                                   with the request header Icy-MetaData: 1, an ICY stream (icy-metaint) whose
//                                   StreamTitle changes at each title of the programme ('Artist A1 - Title A1', see StandInStation)
//   /  /Internet-Radio/<keyword>  /radio/<genre>
//                                   the directory's search pages (HTML as the Shoutcast site had it, which the
//                                   program's ShoutcastSearcher reads): every station, or those whose name or
//                                   genre holds the keyword, or those of the genre
// The answers are HTTP/1.0 200 with the icy-* headers (as Shoutcast 2 and Icecast answer).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StandInServer
{
    internal class ShoutcastStandIn
    {
        internal const string PlaylistPath = "/sbin/tunein-station.";
        internal const string StreamPath = "/stream/";
        internal const string KeywordSearchPath = "/Internet-Radio/";
        internal const string GenreSearchPath = "/radio/";
        internal const int MetaInt = 8192;

        private readonly Dictionary<string, StandInStation> Stations = new Dictionary<string, StandInStation>(StringComparer.OrdinalIgnoreCase);

        internal ShoutcastStandIn()
        {
            // At 128 kbps a second is 16 000 bytes; the smallest minimum track size the program offers is 0.5 MB (about 33 s).
            // 1: songs of 40 s (kept); 2: songs of 40 s and 20 s in turn (kept, dropped: the track size thresholds);
            // 3: songs of 40 s, an ad of 36 s (big enough to be kept but for the ads DB) after every 2 songs
            this.Add(new StandInStation("1", "Stand-in Radio One", "Pop", new double[] { 40 }, 0, 0));
            this.Add(new StandInStation("2", "Stand-in Radio Two", "Rock", new double[] { 40, 20 }, 0, 0));
            this.Add(new StandInStation("3", "Stand-in Radio Three", "Jazz", new double[] { 40 }, 2, 36));
        }

        private void Add(StandInStation station)
        {
            this.Stations.Add(station.Id, station);
        }

        private static string BaseUrl
        {
            get { return "http://127.0.0.1:" + Program.Port.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>The stations' own addresses, where their streams are served</summary>
        internal IEnumerable<IPAddress> StationAddresses
        {
            get
            {
                foreach (StandInStation station in this.Stations.Values)
                    yield return StationAddress(station);
            }
        }

        private static IPAddress StationAddress(StandInStation station)
        {
            return IPAddress.Parse("127.0.2." + station.Id);
        }

        private static string StreamUrl(StandInStation station)
        {
            return "http://" + StationAddress(station) + ":" + Program.Port.ToString(CultureInfo.InvariantCulture) + StreamPath + station.Id;
        }

        #region Handlers

        /// <summary>
        /// The directory page: all the stations at /, those whose name or genre holds the keyword at
        /// /Internet-Radio/keyword, those of the genre at /radio/genre
        /// </summary>
        internal bool HandleDirectory(StandInRequest request, Stream output)
        {
            string keyword = null;
            string genre = null;
            if (request.Path.StartsWith(KeywordSearchPath, StringComparison.OrdinalIgnoreCase))
                keyword = request.Path.Substring(KeywordSearchPath.Length).Trim('/');
            else if (request.Path.StartsWith(GenreSearchPath, StringComparison.OrdinalIgnoreCase))
                genre = request.Path.Substring(GenreSearchPath.Length).Trim('/');
            else if (request.Path != "/")
                return false;

            StringBuilder html = new StringBuilder("<html><head><title>Stand-in Shoutcast directory</title></head><body>\n");
            int listeners = 0;
            foreach (StandInStation station in this.Stations.Values)
            {
                listeners += 10;
                if (keyword != null && station.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) < 0 &&
                    station.Genre.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                if (genre != null && !string.Equals(station.Genre, genre, StringComparison.OrdinalIgnoreCase))
                    continue;

                string name = WebUtility.HtmlEncode(station.Name);
                string nowPlaying = WebUtility.HtmlEncode(station.FirstTitle);
                html.Append("<div class=\"dirlist\">\n");
                html.Append(" <div class=\"dirtype\">MP3</div>\n");
                html.Append(" <div class=\"dirbitrate\">").Append(SilentMp3.BitRate).Append("</div>\n");
                html.Append(" <div class=\"dirgenre\">").Append(WebUtility.HtmlEncode(station.Genre)).Append("</div>\n");
                html.Append(" <div class=\"dirlisteners\">").Append(listeners).Append("</div>\n");
                html.Append(" <a id=\"").Append(station.Id).Append("\" href=\"").Append(PlaylistPath).Append("pls?id=").Append(station.Id)
                    .Append("\" title=\"").Append(name).Append("\">").Append(name).Append("</a>\n");
                html.Append(" <div class=\"playingtext\" title=\"").Append(nowPlaying).Append("\"><nobr title=\"").Append(nowPlaying).Append("\">")
                    .Append(nowPlaying).Append("</nobr></div>\n");
                html.Append(" <div>").Append(BaseUrl).Append(PlaylistPath).Append("m3u?id=").Append(station.Id).Append("  ").Append(StreamUrl(station)).Append("</div>\n");
                html.Append("</div>\n");
            }
            html.Append("</body></html>\n");

            StandInResponse.WriteText(output, 200, "OK", "text/html", html.ToString());
            return true;
        }

        internal bool HandlePlaylist(StandInRequest request, Stream output)
        {
            StandInStation station;
            if (!this.Stations.TryGetValue(request.Query["id"] ?? string.Empty, out station))
                return false;

            string kind = request.Path.Substring(PlaylistPath.Length).ToLowerInvariant();
            string playlist;
            string contentType;
            if (kind == "pls")
            {
                contentType = "audio/x-scpls";
                playlist = "[playlist]\r\nnumberofentries=1\r\n" +
                           "File1=" + StreamUrl(station) + "\r\n" +
                           "Title1=(#1 - 1/100) " + station.Name + "\r\n" +
                           "Length1=-1\r\nVersion=2\r\n";
            }
            else if (kind == "m3u")
            {
                contentType = "audio/x-mpegurl";
                playlist = "#EXTM3U\r\n#EXTINF:-1," + station.Name + "\r\n" + StreamUrl(station) + "\r\n";
            }
            else
                return false;

            StandInResponse.WriteBytes(output, 200, "OK", contentType, Encoding.UTF8.GetBytes(playlist), request.Method == "HEAD");
            return true;
        }

        internal bool HandleStream(StandInRequest request, Stream output)
        {
            StandInStation station;
            if (!this.Stations.TryGetValue(request.Path.Substring(StreamPath.Length).Trim('/'), out station))
                return false;

            bool withMetadata = request.GetHeader("Icy-MetaData") == "1";

            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("icy-notice1", "This stream stands in for a Shoutcast station"),
                new KeyValuePair<string, string>("icy-name", station.Name),
                new KeyValuePair<string, string>("icy-genre", station.Genre),
                new KeyValuePair<string, string>("icy-url", BaseUrl + "/"),
                new KeyValuePair<string, string>("icy-pub", "1"),
                new KeyValuePair<string, string>("icy-br", SilentMp3.BitRate.ToString(CultureInfo.InvariantCulture))
            };
            if (withMetadata)
                headers.Add(new KeyValuePair<string, string>("icy-metaint", MetaInt.ToString(CultureInfo.InvariantCulture)));

            StandInResponse.WriteHead(output, 200, "OK", "audio/mpeg", null, headers);
            output.Flush();
            if (request.Method == "HEAD")
                return true;

            SendProgramme(station, new BufferedStream(output, 16 * 1024), withMetadata);
            return true;
        }

        #endregion

        #region Stream

        /// <summary>
        /// Sends the station's programme until the client goes away, paced at the stream's bit rate (times Program.Speed),
        /// with a metadata block after every MetaInt bytes of sound when the client asked for metadata.
        /// </summary>
        private static void SendProgramme(StandInStation station, Stream output, bool withMetadata)
        {
            SilentMp3 mp3 = new SilentMp3();
            Stopwatch clock = Stopwatch.StartNew();
            long sent = 0;
            int sinceMetadata = 0;
            string lastSentTitle = null;

            foreach (KeyValuePair<string, double> title in station.Programme())
            {
                int frames = (int)Math.Ceiling(title.Value / SilentMp3.FrameSeconds);
                for (int f = 0; f < frames; f++)
                {
                    int length;
                    byte[] frame = mp3.NextFrame(out length);

                    int offset = 0;
                    while (offset < length)
                    {
                        int count = withMetadata ? Math.Min(length - offset, MetaInt - sinceMetadata) : length - offset;
                        output.Write(frame, offset, count);
                        offset += count;
                        sinceMetadata += count;
                        sent += count;

                        if (withMetadata && sinceMetadata == MetaInt)
                        {
                            WriteMetadata(output, title.Key == lastSentTitle ? null : title.Key);
                            lastSentTitle = title.Key;
                            sinceMetadata = 0;
                        }
                    }

                    // keep to the bit rate: wait while ahead of the clock
                    double due = clock.Elapsed.TotalSeconds * SilentMp3.BytesPerSecond * Program.Speed;
                    if (sent > due + SilentMp3.BytesPerSecond / 4)
                    {
                        output.Flush();
                        Thread.Sleep(Math.Max(1, (int)((sent - due) * 1000 / (SilentMp3.BytesPerSecond * Program.Speed))));
                    }
                }
            }
        }

        /// <summary>
        /// Writes a metadata block: its length in 16-byte units, then StreamTitle padded with zeros
        /// (a single zero byte when the title did not change).
        /// </summary>
        private static void WriteMetadata(Stream output, string title)
        {
            if (title == null)
            {
                output.WriteByte(0);
                return;
            }

            byte[] text = Encoding.UTF8.GetBytes("StreamTitle='" + title + "';StreamUrl='';");
            int blocks = (text.Length + 15) / 16;
            byte[] block = new byte[1 + blocks * 16];
            block[0] = (byte)blocks;
            Array.Copy(text, 0, block, 1, text.Length);
            output.Write(block, 0, block.Length);
        }

        #endregion
    }
}
