/*
 * Pairs a parsed request with the response that writes to the same connection, as passed to a
 * controller's handler.
 */
using System;

namespace RalroRel.HttpServer
{
    public class HttpRequestArgs : EventArgs
    {
        public HttpRequestArgs(HttpRequest request, HttpResponse response)
        {
            Request = request;
            Response = response;
        }

        public HttpRequest Request { get; private set; }

        public HttpResponse Response { get; private set; }
    }
}
