// Stand-in for EmbedIO (not served here): WebApiModule, calling the controller method whose Route matches and writing its result as JSON.
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using EmbedIO.Routing;
using Newtonsoft.Json;

namespace EmbedIO.WebApi
{
    public class WebApiModule
    {
        private readonly string baseRoute;
        private readonly List<(HttpVerbs Verb, string Path, MethodInfo Method, Func<WebApiController> Create)> routes = new List<(HttpVerbs, string, MethodInfo, Func<WebApiController>)>();

        public WebApiModule(string baseRoute)
        {
            this.baseRoute = baseRoute.TrimEnd('/');
        }

        public void RegisterController<TController>() where TController : WebApiController, new()
        {
            foreach (var method in typeof(TController).GetMethods())
            {
                var route = method.GetCustomAttribute<RouteAttribute>();
                if (route != null)
                {
                    routes.Add((route.Verb, baseRoute + route.Route, method, () => new TController()));
                }
            }
        }

        internal async Task<bool> HandleAsync(HttpListenerContext context)
        {
            foreach (var route in routes)
            {
                // Paths must match exactly, unlike EmbedIO, which matches route templates with
                // placeholders such as {id}.
                if (route.Path == context.Request.Url.AbsolutePath && route.Verb.ToString().Equals(context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                {
                    var controller = route.Create();
                    controller.HttpContext = context;
                    // Called with no arguments, unlike EmbedIO, which binds route, query and body
                    // data to method parameters.
                    var result = route.Method.Invoke(controller, BindingFlags.DoNotWrapExceptions, null, null, null);
                    if (result is Task task)
                    {
                        await task;
                        result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
                    }

                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    return true;
                }
            }

            return false;
        }
    }
}
