// Part of the stand-in servers (see Program.cs): writes HTTP/1.0 responses.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace StandInServer
{
    internal static class StandInResponse
    {
        /// <summary>
        /// Writes the status line and the headers (and the blank line that ends them).
        /// A null contentLength leaves Content-Length out (a stream that lasts until the connection closes).
        /// </summary>
        internal static void WriteHead(Stream output, int status, string reason, string contentType, long? contentLength, IEnumerable<KeyValuePair<string, string>> headers)
        {
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.0 ").Append(status).Append(' ').Append(reason).Append("\r\n");
            head.Append("Server: StandInServer\r\n");
            head.Append("Connection: close\r\n");
            if (contentType != null)
                head.Append("Content-Type: ").Append(contentType).Append("\r\n");
            if (contentLength.HasValue)
                head.Append("Content-Length: ").Append(contentLength.Value).Append("\r\n");
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                    head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }
            head.Append("\r\n");

            byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
            output.Write(bytes, 0, bytes.Length);
        }

        internal static void WriteBytes(Stream output, int status, string reason, string contentType, byte[] body, bool headOnly)
        {
            WriteHead(output, status, reason, contentType, body.Length, null);
            if (!headOnly)
                output.Write(body, 0, body.Length);
            output.Flush();
        }

        internal static void WriteText(Stream output, int status, string reason, string contentType, string body)
        {
            WriteBytes(output, status, reason, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(body), false);
        }
    }
}
