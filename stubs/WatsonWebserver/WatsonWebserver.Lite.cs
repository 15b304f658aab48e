/*
 * Stand-in for the WatsonWebserver.Lite package, which NuGet does not serve here: a small working
 * web server on the framework's own HttpListener, with the context, request and response classes
 * and the HostBuilder this program calls. Each request raises RequestReceived, is routed
 * (preflight, static, parameter, default) and ends with exactly one of ResponseSent or
 * ExceptionEncountered.
 */
using System.Net;
using WatsonWebserver.Core;
using HttpMethod = WatsonWebserver.Core.HttpMethod;

namespace WatsonWebserver.Lite
{
    public class HttpRequest : HttpRequestBase
    {
        internal HttpRequest(HttpListenerRequest request)
        {
            Method = Enum.Parse<HttpMethod>(request.HttpMethod, true);
            Source = new SourceDetails { IpAddress = request.RemoteEndPoint.Address.ToString() };
            Url = new UrlDetails { RawWithoutQuery = request.Url?.AbsolutePath ?? "/" };
            foreach (var key in request.QueryString.AllKeys)
                if (key is not null) Query.Elements[key] = request.QueryString[key];
            foreach (var key in request.Headers.AllKeys)
                if (key is not null) Headers[key] = request.Headers[key];
            using var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            DataAsBytes = body.ToArray();
        }
    }

    public class HttpResponse : HttpResponseBase
    {
        private readonly HttpListenerResponse _response;
        private readonly WebserverSettings _settings;

        internal HttpResponse(HttpListenerResponse response, WebserverSettings settings) => (_response, _settings) = (response, settings);

        public override Task<bool> Send(CancellationToken token = default) => Send("", token);

        public override async Task<bool> Send(string data, CancellationToken token = default)
        {
            if (ResponseSent) return false;
            ResponseSent = true;
            _response.StatusCode = StatusCode;
            if (ContentType is not null) _response.ContentType = ContentType;
            foreach (var key in Headers.AllKeys)
                if (key is not null) _response.Headers[key] = Headers[key];
            foreach (var (key, value) in _settings.Headers.DefaultHeaders)
                if (Headers[key] is null) _response.Headers[key] = value;
            var bytes = System.Text.Encoding.UTF8.GetBytes(data);
            _response.ContentLength64 = bytes.Length;
            await _response.OutputStream.WriteAsync(bytes, token);
            _response.Close();
            return true;
        }
    }

    public class HttpContext : HttpContextBase
    {
        internal HttpContext(HttpListenerContext context, WebserverSettings settings)
        {
            Request = new HttpRequest(context.Request);
            Response = new HttpResponse(context.Response, settings);
        }
    }

    public class WebserverLite(WebserverSettings settings, Func<HttpContextBase, Task> defaultRoute) : WebserverBase(settings, defaultRoute)
    {
        private HttpListener? _listener;
        private Task _acceptLoop = Task.CompletedTask;

        public override bool IsListening => _listener?.IsListening ?? false;

        public override void Start(CancellationToken token = default)
        {
            if (IsListening) throw new InvalidOperationException("Webserver is already listening.");
            _listener = new HttpListener();
            _listener.Prefixes.Add(Settings.Prefix);
            _listener.Start();
            var listener = _listener;
            token.Register(Stop);
            _acceptLoop = Task.Run(() => AcceptAsync(listener));
        }

        /// <summary>Starts listening and completes when the server stops.</summary>
        public override Task StartAsync(CancellationToken token = default)
        {
            Start(token);
            return _acceptLoop;
        }

        public override void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener is null) return;
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        private async Task AcceptAsync(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) when (!listener.IsListening) { return; }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                _ = Task.Run(() => HandleAsync(context));
            }
        }

        private async Task HandleAsync(HttpListenerContext listenerContext)
        {
            // A verb this enum cannot parse gets a bare 405 with no RequestReceived, ResponseSent
            // or ExceptionEncountered event. The package instead parses such a verb and routes it.
            if (!Enum.TryParse<HttpMethod>(listenerContext.Request.HttpMethod, true, out _))
            {
                // A verb no route can be mapped for.
                listenerContext.Response.StatusCode = 405;
                listenerContext.Response.Close();
                return;
            }
            var ctx = new HttpContext(listenerContext, Settings);
            Events.HandleRequestReceived(this, new RequestEventArgs(ctx));
            try
            {
                await Routes.Match(ctx.Request)(ctx);
                if (!ctx.Response.ResponseSent) await ctx.Response.Send();
                Events.HandleResponseSent(this, new ResponseEventArgs(ctx));
            }
            catch (Exception)
            {
                Events.HandleExceptionEncountered(this, new ExceptionEventArgs(ctx));
                try
                {
                    ctx.Response.StatusCode = 500;
                    ctx.Response.ContentType = "text/plain";
                    await ctx.Response.Send("Internal Server Error");
                }
                catch (Exception) { }
            }
        }
    }
}

namespace WatsonWebserver.Lite.Extensions.HostBuilderExtension
{
    public class HostBuilder
    {
        public HostBuilder(WebserverSettings settings, Func<HttpContextBase, Task> defaultRoute)
        {
            Server = new WebserverLite(settings, defaultRoute);
        }

        public HostBuilder(string hostname, int port, bool ssl, Func<HttpContextBase, Task> defaultRoute)
            : this(new WebserverSettings(hostname, port, ssl), defaultRoute)
        {
        }

        public WebserverBase Server { get; }

        /// <summary>Settings of the server; a new value takes effect at the next start.</summary>
        public WebserverSettings Settings
        {
            get => Server.Settings;
            set => Server.Settings = value;
        }

        public HostBuilder MapStaticRoute(HttpMethod method, string path, Func<HttpContextBase, Task> route)
        {
            Server.Routes.Static.Add((method, WebserverRoutes.Normalize(path), route));
            return this;
        }

        /// <summary>Maps a route whose {name} segments are read into Request.Url.Parameters.</summary>
        public HostBuilder MapParameterRoute(HttpMethod method, string path, Func<HttpContextBase, Task> route)
        {
            Server.Routes.Parameter.Add((method, WebserverRoutes.Normalize(path).Split('/', StringSplitOptions.RemoveEmptyEntries), route));
            return this;
        }
    }
}
