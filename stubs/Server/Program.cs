// Stands in for the servers that Music Manager talks to and that can't be reached here:
// the Shoutcast stations (ICY streams with their .pls/.m3u tune-in playlists, ShoutcastStandIn.cs)
// and, in its own file, the MMService account web service.
// One console program, listening on 127.0.0.1 at the port given on its command line (default 8765), and at the
// same port on each stand-in station's own loopback address (127.0.2.N, see ShoutcastStandIn):
//   StandInServer [port] [--speed N]
// --speed N sends the streams N times faster than real time (for tests; default 1).
// Each request is routed by its path to the handler of its prefix (see Routes).
// The tests start it in their own process (Start, Stop).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandInServer
{
    /// <summary>
    /// Handles a request; returns false when the request is not one it knows (the server then answers 404).
    /// </summary>
    internal delegate bool RequestHandler(StandInRequest request, Stream output);

    internal static class Program
    {
        internal const int DefaultPort = 8765;

        /// <summary>Requests go to the handler of the longest matching path prefix (case-insensitive).</summary>
        private static readonly List<KeyValuePair<string, RequestHandler>> Routes = new List<KeyValuePair<string, RequestHandler>>();

        internal static int Port { get; private set; }

        /// <summary>How many times faster than real time the streams are sent.</summary>
        internal static double Speed { get; private set; }

        private static readonly List<TcpListener> Listeners = new List<TcpListener>();

        private static int Main(string[] args)
        {
            int port = DefaultPort;
            double speed = 1;
            for (int i = 0; i < args.Length; i++)
            {
                int value;
                if (args[i] == "--speed" && i + 1 < args.Length && double.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out speed) && speed > 0)
                    i++;
                else if (int.TryParse(args[i], out value) && value > 0 && value < 65536)
                    port = value;
                else
                {
                    Console.Error.WriteLine("usage: StandInServer [port] [--speed N]");
                    return 2;
                }
            }

            try
            {
                Start(port, speed);
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("StandInServer: cannot listen on port " + port + ": " + ex.Message);
                return 1;
            }

            Console.WriteLine("StandInServer listening on http://127.0.0.1:" + Port + "/ (speed " + Speed.ToString(CultureInfo.InvariantCulture) + ")");
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Listens on 127.0.0.1 and on the stations' own addresses at the port, each listener answering on its own threads.
        /// </summary>
        internal static void Start(int port, double speed)
        {
            Port = port;
            Speed = speed;
            Routes.Clear();

            ShoutcastStandIn shoutcast = new ShoutcastStandIn();
            AddRoute(ShoutcastStandIn.PlaylistPath, shoutcast.HandlePlaylist);
            AddRoute(ShoutcastStandIn.StreamPath, shoutcast.HandleStream);
            AddRoute(ShoutcastStandIn.KeywordSearchPath, shoutcast.HandleDirectory);
            AddRoute(ShoutcastStandIn.GenreSearchPath, shoutcast.HandleDirectory);
            AddRoute("/", shoutcast.HandleDirectory);
            AddRoute(AccountService.ServicePath, new AccountService().HandleCall);

            List<IPAddress> addresses = new List<IPAddress> { IPAddress.Loopback };
            addresses.AddRange(shoutcast.StationAddresses);
            try
            {
                foreach (IPAddress address in addresses)
                {
                    TcpListener listener = new TcpListener(address, Port);
                    listener.Start();
                    Listeners.Add(listener);
                    new Thread(Accept) { IsBackground = true }.Start(listener);
                }
            }
            catch (SocketException)
            {
                Stop();
                throw;
            }
        }

        /// <summary>
        /// Stops listening (the streams being sent end when their clients go away).
        /// </summary>
        internal static void Stop()
        {
            foreach (TcpListener listener in Listeners)
                listener.Stop();
            Listeners.Clear();
        }

        private static void Accept(object state)
        {
            TcpListener listener = (TcpListener)state;
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Thread thread = new Thread(Serve) { IsBackground = true };
                    thread.Start(client);
                }
            }
            catch (SocketException)
            {
                // stopped
            }
            catch (ObjectDisposedException)
            {
                // stopped
            }
        }

        internal static void AddRoute(string pathPrefix, RequestHandler handler)
        {
            Routes.Add(new KeyValuePair<string, RequestHandler>(pathPrefix, handler));
            Routes.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
        }

        private static void Serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                try
                {
                    client.NoDelay = true;
                    NetworkStream stream = client.GetStream();
                    StandInRequest request = StandInRequest.Read(stream);
                    if (request == null)
                        return;

                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " " + request.Method + " " + request.RawUrl);

                    foreach (KeyValuePair<string, RequestHandler> route in Routes)
                    {
                        if (request.Path.StartsWith(route.Key, StringComparison.OrdinalIgnoreCase) && route.Value(request, stream))
                            return;
                    }

                    StandInResponse.WriteText(stream, 404, "Not Found", "text/plain", "Not found: " + request.Path + "\n");
                }
                catch (IOException)
                {
                    // the client went away
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("StandInServer: " + ex);
                }
            }
        }
    }
}
