/*
 * Parses one HTTP request from a TCP client as soon as it is constructed: the request line gives
 * the verb, the first path segment as controller name, the rest of the path and the query, then
 * header lines are read up to the first blank one. The body stays unread on the stream until
 * GetContentBody is called, and MapTemplateUri fills BoundVariables once a handler's template is
 * known. Close releases both the stream and the client.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace RalroRel.HttpServer
{
    public class HttpRequest
    {
        private const string RangeHeaderName = "Range";
        private const string ContentLengthHeaderName = "Content-Length";
        private const string MissingContentLengthMessage = "The request has no Content-Length header.";
        private const string LineEnd = "\n";
        private const string BaseAddress = "http://placeholder.example";

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly List<HttpHeader> _headers;

        public HttpRequest(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
            _headers = new List<HttpHeader>();
            ParseRequest();
        }

        public string Path { get; private set; }

        public string Controller { get; private set; }

        public string Verb { get; private set; }

        public string QueryString { get; private set; }

        public NameValueCollection BoundVariables { get; set; }

        public NameValueCollection QueryVariables { get; set; }

        public ReadOnlyCollection<HttpHeader> Headers => new ReadOnlyCollection<HttpHeader>(_headers);

        public NetworkStream Stream => _stream;

        private void ParseRequest()
        {
            // For "GET /api/items/5?x=1 HTTP/1.1" Verb becomes GET, Controller api, Path /items/5
            // and QueryString x=1; a line without a space makes Split(' ')[1] throw out of the
            // constructor.
            string requestLine = ReadString();
            Verb = requestLine.Split(' ')[0];
            Path = requestLine.Split(' ')[1];

            string relativePath = Path.TrimStart('/');
            Controller = relativePath.Split('/', '?')[0];
            // Path keeps its leading slash after the controller is cut off, so /items/5 is what
            // later reaches the template match.
            Path = relativePath.Substring(Controller.Length);

            if (Path.Contains('?'))
            {
                string[] parts = Path.Split('?');
                Path = parts[0];
                QueryString = parts[1];
            }

            // Decoding happens after the query split, so an encoded %3F stays part of the path
            // instead of starting a query.
            Path = HttpUtility.UrlDecode(Path);

            if (QueryString != null)
            {
                QueryVariables = HttpUtility.ParseQueryString(QueryString);
            }

            string line;
            // An empty line ends the headers; a closed stream also yields an empty string and so
            // ends the loop.
            while ((line = ReadString()) != string.Empty)
            {
                HttpHeader header = HttpHeader.Parse(line);
                if (string.Equals(header.Name, RangeHeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    // Range headers are reparsed as HttpRangeHeader so the server can find them by
                    // type and hand them to the response.
                    header = HttpRangeHeader.Parse(line);
                }

                _headers.Add(header);
            }
        }

        private long GetContentLength()
        {
            // A duplicate Content-Length makes SingleOrDefault throw, a missing one throws
            // NotSupportedException, and a non-numeric value fails in long.Parse.
            HttpHeader header = _headers.SingleOrDefault(h => string.Equals(h.Name, ContentLengthHeaderName, StringComparison.OrdinalIgnoreCase));
            if (header == null)
            {
                throw new NotSupportedException(MissingContentLengthMessage);
            }

            return long.Parse(header.Value);
        }

        public string GetContentBody()
        {
            long contentLength = GetContentLength();
            int totalRead = 0;
            byte[] buffer = new byte[2024];
            using (var body = new MemoryStream())
            {
                // Stops once Content-Length bytes have arrived or the stream ends early, returning
                // whatever came.
                while (totalRead < contentLength)
                {
                    int read = Stream.Read(buffer, 0, buffer.Length);
                    if (read == 0)
                    {
                        break;
                    }

                    body.Write(buffer, 0, read);
                    totalRead += read;
                }

                return Encoding.UTF8.GetString(body.ToArray());
            }
        }

        public string ReadString()
        {
            var builder = new StringBuilder();
            // Reads one byte at a time so nothing past the line end is taken from the stream; each
            // byte maps to one char directly.
            while (!builder.ToString().EndsWith(LineEnd))
            {
                int value = Stream.ReadByte();
                if (value < 0)
                {
                    break;
                }

                builder.Append((char)value);
            }

            // Both the newline and a preceding carriage return are removed, so CRLF and bare LF
            // lines give the same text.
            return builder.ToString().TrimEnd('\n').TrimEnd('\r');
        }

        public void Close()
        {
            _stream?.Close();
            _client?.Close();
        }

        internal void MapTemplateUri(UriTemplate template)
        {
            // Both URIs share BaseAddress, so only Path decides whether the template matches.
            UriTemplateMatch match = template.Match(new Uri(BaseAddress), new Uri(BaseAddress + Path));
            BoundVariables = match.BoundVariables;
        }
    }
}
