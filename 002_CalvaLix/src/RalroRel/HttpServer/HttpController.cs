/*
 * Wraps an IHttpController and turns each public instance method marked with HttpMethodAttribute
 * into an HttpMethodInfo. Each one pairs a verb, a UriTemplate and a delegate bound to that
 * controller instance. The reflection runs once, in the constructor. Requests are then matched by
 * verb and path against the entries in the order they were found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace RalroRel.HttpServer
{
    public class HttpMethodInfo
    {
        public HttpMethodInfo(HttpController controller, string verb, UriTemplate template, Func<HttpRequestArgs, Task> handler)
        {
            Controller = controller;
            Verb = verb;
            Template = template;
            Handler = handler;
        }

        public HttpController Controller { get; }

        public string Verb { get; }

        public UriTemplate Template { get; }

        public Func<HttpRequestArgs, Task> Handler { get; }
    }

    /// <summary>
    /// A registered controller with its handler methods, found once through their attributes.
    /// </summary>
    public class HttpController
    {
        /// <summary>
        /// A fixed base that every path is resolved against and matched under, so only the path
        /// decides a match.
        /// </summary>
        private static readonly Uri MatchBase = new Uri("http://localhost");
        private readonly IHttpController _controller;
        private readonly List<HttpMethodInfo> _methods;

        public HttpController(IHttpController controller)
        {
            _controller = controller;
            // A method with several attributes yields one entry per attribute.
            // Delegate.CreateDelegate throws here if a marked method does not fit
            // Func<HttpRequestArgs, Task>.
            _methods = controller.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .SelectMany(method => method.GetCustomAttributes<HttpMethodAttribute>().Select(attribute =>
                    new HttpMethodInfo(this, attribute.Verb, new UriTemplate(attribute.Template),
                        (Func<HttpRequestArgs, Task>)Delegate.CreateDelegate(typeof(Func<HttpRequestArgs, Task>), controller, method))))
                .ToList();
        }

        public string Name => _controller.HttpRequestHandlerId;

        /// <summary>The handler for this verb whose template matches the path; null when none does.</summary>
        public HttpMethodInfo GetHttpMethod(string verb, string path)
        {
            // An empty or null path is treated as "/".
            var uri = new Uri(MatchBase, string.IsNullOrEmpty(path) ? "/" : path);
            // The verb is compared ignoring case; when templates overlap, the first matching entry
            // wins.
            return _methods.FirstOrDefault(m => string.Equals(m.Verb, verb, StringComparison.OrdinalIgnoreCase)
                && m.Template.Match(MatchBase, uri) != null);
        }

        public Task LogRequestError(Exception ex) => _controller.LogRequestError(ex);
    }
}
