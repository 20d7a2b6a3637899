/*
 * Writes an HTTP/1.1 response to a network stream: a status line, the collected headers plus
 * Connection: close, a blank line, then the body copied from a stream. Headers must be added
 * before Write or WriteString, because the header block is built and sent at that moment. When
 * Range is set and the content can seek, only the requested bytes are sent, with status 206.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace RalroRel.HttpServer
{
    public class HttpResponse
    {
        private const string ContentTypeHeaderName = "Content-Type";
        private const string ContentLengthHeaderName = "Content-Length";
        private const string ExtraHeaderName = "Connection";
        private const string ExtraHeaderValue = "close";
        private const string StatusLinePrefix = "HTTP/1.1 ";
        private const string StatusOk = "200 OK";
        private const string StatusPartialContent = "206 Partial Content";
        private const string LineEnd = "\r\n";

        private readonly NetworkStream _stream;
        private readonly List<HttpHeader> _headers;

        public HttpResponse(NetworkStream stream)
        {
            _stream = stream;
            _headers = new List<HttpHeader>();
        }

        public List<HttpHeader> Headers => _headers;

        /// <summary>
        /// Content-Length counts UTF-8 bytes, not characters, so "é" gives 2.
        /// </summary>
        public void WriteString(string text, string contentType = "text/plain")
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Headers.Add(new HttpHeader(ContentTypeHeaderName, contentType));
            Headers.Add(new HttpHeader(ContentLengthHeaderName, bytes.Length.ToString()));
            using (var content = new MemoryStream(bytes))
            {
                Write(content);
            }
        }

        /// <summary>The request's byte range; a seekable content is then answered with that part only.</summary>
        public HttpRangeHeader Range { get; set; }

        public void Write(Stream content)
        {
            long remaining = -1;
            // Example: 1000-byte content with Start 100 and no End gives end 999 and remaining
            // 900; End 5000 is clamped to 999 as well. A start at or past the length, or an
            // unseekable stream, sends the whole body with status 200.
            if (Range != null && content.CanSeek && Range.Start < content.Length)
            {
                long end = Math.Min(Range.End ?? content.Length - 1, content.Length - 1);
                remaining = end - Range.Start + 1;
                // Drops the full length set by WriteString so only the range length is sent.
                Headers.RemoveAll(h => h.Name == ContentLengthHeaderName);
                Headers.Add(new HttpHeader(ContentLengthHeaderName, remaining.ToString()));
                Headers.Add(new HttpContentRangeHeader(Range.Start, end, content.Length));
                content.Seek(Range.Start, SeekOrigin.Begin);
            }

            string header = BuildHeader();
            // The header block already ends with a line end, so this extra one forms the blank
            // line before the body.
            WriteText(header + LineEnd);
            WriteContent(content, remaining);
        }

        private string BuildHeader()
        {
            string header = GetStatusLine() + LineEnd;
            Headers.Add(new HttpHeader(ExtraHeaderName, ExtraHeaderValue));
            foreach (HttpHeader item in Headers)
            {
                header = header + item?.ToString() + LineEnd;
            }

            return header;
        }

        private string GetStatusLine()
        {
            // A Content-Range header, as added in Write, switches the status from 200 to 206.
            HttpContentRangeHeader contentRange = Headers.OfType<HttpContentRangeHeader>().SingleOrDefault();
            return StatusLinePrefix + (contentRange == null ? StatusOk : StatusPartialContent);
        }

        private void WriteText(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            _stream.Write(bytes, 0, bytes.Length);
        }

        private void WriteContent(Stream content, long remaining)
        {
            byte[] buffer = new byte[32768];
            int read;
            // A remaining of -1 copies until the source ends; a positive count caps each read and
            // stops the loop at zero.
            while (remaining != 0 && (read = content.Read(buffer, 0, remaining < 0 ? buffer.Length : (int)Math.Min(buffer.Length, remaining))) > 0)
            {
                _stream.Write(buffer, 0, read);
                if (remaining > 0) remaining -= read;
            }
        }
    }
}
