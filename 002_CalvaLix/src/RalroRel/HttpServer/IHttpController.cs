using System;
using System.Threading.Tasks;

namespace RalroRel.HttpServer
{
    /// <summary>
    /// A set of request handlers served under "/&lt;HttpRequestHandlerId&gt;/": each public method
    /// marked with <see cref="HttpMethodAttribute"/> handles one verb and path template.
    /// </summary>
    public interface IHttpController
    {
        string HttpRequestHandlerId { get; }

        Task LogRequestError(Exception ex);
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class HttpMethodAttribute : Attribute
    {
        public HttpMethodAttribute(string verb, string template)
        {
            Verb = verb;
            Template = template;
        }

        public string Verb { get; }

        public string Template { get; }
    }
}
