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
        private const string ContentTypeHeaderName = "CONTENT_TYPE_HEADER";
        private const string ContentLengthHeaderName = "CONTENT_LENGTH_HEADER";
        private const string ExtraHeaderName = "EXTRA_HEADER";
        private const string ExtraHeaderValue = "EXTRA_HEADER_VALUE";
        private const string StatusLinePrefix = "STATUS_PREFIX ";
        private const string StatusOk = "STATUS_OK";
        private const string StatusPartialContent = "STATUS_PARTIAL";

        private readonly NetworkStream _stream;
        private readonly List<HttpHeader> _headers;

        public HttpResponse(NetworkStream stream)
        {
            _stream = stream;
            _headers = new List<HttpHeader>();
        }

        public List<HttpHeader> Headers => _headers;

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

        public void Write(Stream content)
        {
            string header = BuildHeader();
            WriteText(header + Environment.NewLine);
            WriteContent(content);
        }

        private string BuildHeader()
        {
            string header = GetStatusLine() + Environment.NewLine;
            Headers.Add(new HttpHeader(ExtraHeaderName, ExtraHeaderValue));
            foreach (HttpHeader item in Headers)
            {
                header = header + item?.ToString() + Environment.NewLine;
            }

            return header;
        }

        private string GetStatusLine()
        {
            HttpContentRangeHeader contentRange = Headers.OfType<HttpContentRangeHeader>().SingleOrDefault();
            return StatusLinePrefix + (contentRange == null ? StatusOk : StatusPartialContent);
        }

        private void WriteText(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            _stream.Write(bytes, 0, bytes.Length);
        }

        private void WriteContent(Stream content)
        {
            byte[] buffer = new byte[32768];
            int read;
            while ((read = content.Read(buffer, 0, buffer.Length)) > 0)
            {
                _stream.Write(buffer, 0, read);
            }
        }
    }
}
