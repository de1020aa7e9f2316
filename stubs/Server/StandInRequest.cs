// Part of the stand-in servers (see Program.cs): an HTTP request as the handlers see it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;

namespace StandInServer
{
    /// <summary>
    /// Parses one HTTP request from the stream byte by byte. Each byte of the request line and
    /// headers becomes one char, a repeated header keeps only its last value, and a line is cut at
    /// 64 K characters. The body is read only by Content-Length, so a chunked body is not read; if
    /// the stream ends early, the body is zero past what arrived.
    /// </summary>
    internal class StandInRequest
    {
        private const int MaxHeaderBytes = 64 * 1024;

        internal string Method { get; private set; }

        /// <summary>Path and query as sent</summary>
        internal string RawUrl { get; private set; }

        /// <summary>Path without the query, decoded</summary>
        internal string Path { get; private set; }

        internal NameValueCollection Query { get; private set; }

        internal Dictionary<string, string> Headers { get; private set; }

        internal byte[] Body { get; private set; }

        internal string GetHeader(string name)
        {
            string value;
            return this.Headers.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Reads the request line, the headers and the body (by Content-Length); null when the client sent nothing.
        /// </summary>
        internal static StandInRequest Read(Stream stream)
        {
            string requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine))
                return null;

            string[] parts = requestLine.Split(' ');
            if (parts.Length < 2)
                return null;

            StandInRequest request = new StandInRequest
            {
                Method = parts[0].ToUpperInvariant(),
                RawUrl = parts[1],
                Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            };

            int queryStart = request.RawUrl.IndexOf('?');
            request.Path = HttpUtility.UrlDecode(queryStart < 0 ? request.RawUrl : request.RawUrl.Substring(0, queryStart));
            request.Query = HttpUtility.ParseQueryString(queryStart < 0 ? string.Empty : request.RawUrl.Substring(queryStart + 1));

            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }

            int length;
            if (int.TryParse(request.GetHeader("Content-Length"), out length) && length > 0)
            {
                byte[] body = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int count = stream.Read(body, read, length - read);
                    if (count <= 0)
                        break;
                    read += count;
                }
                request.Body = body;
            }
            else
                request.Body = new byte[0];

            return request;
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            while (line.Length < MaxHeaderBytes)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return line.Length == 0 ? null : line.ToString();
                if (b == '\n')
                    break;
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }
    }
}
