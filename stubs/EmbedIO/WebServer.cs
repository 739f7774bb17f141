// Stand-in for EmbedIO (not served here): WebServer on System.Net.HttpListener, handing requests to its Web API modules.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EmbedIO.WebApi;

namespace EmbedIO
{
    /// <summary>
    /// Lacks EmbedIO's Loading state, which comes between Created and Listening.
    /// </summary>
    public enum WebServerState
    {
        Created,
        Listening,
        Stopped
    }

    public class WebServerStateChangedEventArgs : EventArgs
    {
        public WebServerStateChangedEventArgs(WebServerState newState)
        {
            NewState = newState;
        }

        public WebServerState NewState { get; }
    }

    public class WebServer
    {
        private readonly WebServerOptions options = new WebServerOptions();
        private readonly List<WebApiModule> modules = new List<WebApiModule>();
        private bool cors;

        public WebServer(Action<WebServerOptions> configure)
        {
            configure(options);
        }

        public event EventHandler<WebServerStateChangedEventArgs> StateChanged;

        public WebServerState State { get; private set; } = WebServerState.Created;

        public WebServer WithCors()
        {
            cors = true;
            return this;
        }

        public WebServer WithModule(WebApiModule module)
        {
            modules.Add(module);
            return this;
        }

        public void Start()
        {
            _ = RunAsync(CancellationToken.None);
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            using (var listener = new HttpListener())
            {
                foreach (var prefix in options.UrlPrefixes)
                {
                    listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
                }

                try
                {
                    listener.Start();
                    using (cancellationToken.Register(listener.Stop))
                    {
                        SetState(WebServerState.Listening);
                        while (!cancellationToken.IsCancellationRequested)
                        {
                            var context = await listener.GetContextAsync();
                            _ = Task.Run(() => HandleAsync(context));
                        }
                    }
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                }
                finally
                {
                    SetState(WebServerState.Stopped);
                }
            }
        }

        private void SetState(WebServerState state)
        {
            State = state;
            StateChanged?.Invoke(this, new WebServerStateChangedEventArgs(state));
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                if (cors)
                {
                    response.AddHeader("Access-Control-Allow-Origin", "*");
                    if (context.Request.HttpMethod == "OPTIONS")
                    {
                        response.AddHeader("Access-Control-Allow-Headers", context.Request.Headers["Access-Control-Request-Headers"] ?? "*");
                        response.AddHeader("Access-Control-Allow-Methods", context.Request.Headers["Access-Control-Request-Method"] ?? "*");
                        return;
                    }
                }

                foreach (var module in modules)
                {
                    if (await module.HandleAsync(context))
                    {
                        return;
                    }
                }

                // Only the status is set, unlike EmbedIO, which sends an error page for a request
                // no module handled.
                response.StatusCode = 404;
            }
            catch (Exception e)
            {
                // Sends the raw exception message as the body, unlike EmbedIO's default handler,
                // which answers with its own HTML error page.
                response.StatusCode = 500;
                var body = Encoding.UTF8.GetBytes(e.Message);
                response.OutputStream.Write(body, 0, body.Length);
            }
            finally
            {
                response.Close();
            }
        }
    }
}
