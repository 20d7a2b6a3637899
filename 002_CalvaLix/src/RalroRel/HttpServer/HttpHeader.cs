/*
 * Models header lines: a plain name and value parsed from "Name: Value", a request Range header
 * read from such a pair, and a Content-Range header built for a partial response.
 */
using System;

namespace RalroRel.HttpServer
{
    /// <summary>
    /// One "Name: Value" line of a request or response head.
    /// </summary>
    public class HttpHeader
    {
        public HttpHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public static HttpHeader Parse(string line)
        {
            // Splits on the first colon only, so in "Host: a:8080" the value keeps "a:8080".
            int colon = line.IndexOf(':');
            // A line without a colon becomes a header whose name is the whole trimmed line and
            // whose value is empty.
            return colon < 0
                ? new HttpHeader(line.Trim(), string.Empty)
                : new HttpHeader(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
        }

        public override string ToString()
        {
            return Name + ": " + Value;
        }
    }

    /// <summary>
    /// A request's "Range: bytes=start-end" header; End is null for an open range.
    /// </summary>
    public class HttpRangeHeader : HttpHeader
    {
        private HttpRangeHeader(string name, string value, long start, long? end)
            : base(name, value)
        {
            Start = start;
            End = end;
        }

        public long Start { get; }

        public long? End { get; }

        /// <summary>
        /// Returns a plain HttpHeader whenever the value is not a readable byte range, so callers
        /// must test the returned type.
        /// </summary>
        public new static HttpHeader Parse(string line)
        {
            HttpHeader header = HttpHeader.Parse(line);
            string value = header.Value;
            if (!value.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
            {
                return header;
            }

            // Only the first range of a list is used: "bytes=0-99,200-299" gives "0" and "99".
            string[] range = value.Substring("bytes=".Length).Split(',')[0].Split('-');
            // A suffix range such as "bytes=-500" has an empty start, fails to parse and falls
            // back to a plain header.
            if (range.Length != 2 || !long.TryParse(range[0].Trim(), out long start))
            {
                return header;
            }

            // "bytes=100-" gives Start 100 and a null End; an unparsable end is also treated as
            // open.
            long? end = long.TryParse(range[1].Trim(), out long last) ? last : (long?)null;
            return new HttpRangeHeader(header.Name, value, start, end);
        }
    }

    /// <summary>
    /// A response's "Content-Range: bytes start-end/total" header; its presence makes the response 206.
    /// </summary>
    public class HttpContentRangeHeader : HttpHeader
    {
        /// <summary>
        /// For example, (0, 99, 1000) produces the value "bytes 0-99/1000".
        /// </summary>
        public HttpContentRangeHeader(long start, long end, long total)
            : base("Content-Range", "bytes " + start + "-" + end + "/" + total)
        {
        }
    }
}
