// Stand-in for EmbedIO (not served here): WebApiController, made for each request, with that request's context.
using System.Net;

namespace EmbedIO.WebApi
{
    public abstract class WebApiController
    {
        public HttpListenerContext HttpContext { get; internal set; }

        public HttpListenerRequest Request => HttpContext.Request;
    }
}
