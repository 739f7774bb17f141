// Stand-in for EmbedIO (not served here): Route, the HTTP method and path a controller method answers.
using System;

namespace EmbedIO.Routing
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RouteAttribute : Attribute
    {
        /// <summary>
        /// The route is stored unchecked here. EmbedIO parses it and throws on an invalid route.
        /// </summary>
        public RouteAttribute(HttpVerbs verb, string route)
        {
            Verb = verb;
            Route = route;
        }

        public HttpVerbs Verb { get; }

        public string Route { get; }
    }
}
