/*
 * Stand-in for the WatsonWebserver.Core package, which NuGet does not serve here: a small working
 * replacement with only the members this program calls (settings, context, request, response,
 * routes, events and the server base), and the package's default response headers, which let
 * any origin read the replies. The server itself is in WatsonWebserver.Lite.cs.
 */
using System.Collections.Specialized;

namespace WatsonWebserver.Core
{
    /// <summary>
    /// Requests with a verb outside this enum, HEAD among them (the package's own enum does have
    /// HEAD), never reach a route here: HandleAsync answers them with 405.
    /// </summary>
    public enum HttpMethod { GET, PUT, POST, DELETE, PATCH, OPTIONS }

    public class WebserverSettings
    {
        public WebserverSettings() { }

        public WebserverSettings(string hostname, int port, bool ssl = false)
        {
            Hostname = hostname;
            Port = port;
            Ssl = ssl;
        }

        public string Hostname { get; set; } = "localhost";
        public int Port { get; set; } = 8000;
        public bool Ssl { get; set; }

        /// <summary>The listener prefix.</summary>
        public string Prefix => $"{(Ssl ? "https" : "http")}://{Hostname}:{Port}/";

        /// <summary>Headers added to every response unless previously set.</summary>
        public HeaderSettings Headers { get; set; } = new();
    }

    /// <summary>As in the package, the default headers allow any origin.</summary>
    public class HeaderSettings
    {
        /// <summary>
        /// Only the allow-origin entry is set here. The package's defaults also carry further
        /// headers, such as the CORS allowed methods and headers.
        /// </summary>
        public Dictionary<string, string> DefaultHeaders { get; set; } = new() { ["Access-Control-Allow-Origin"] = "*" };
    }

    public interface ISerializationHelper
    {
        T? DeserializeJson<T>(string json);
        string SerializeJson(object obj, bool pretty = true);
    }

    public abstract class HttpContextBase
    {
        public HttpRequestBase Request { get; set; } = null!;
        public HttpResponseBase Response { get; set; } = null!;
    }

    public class SourceDetails
    {
        public string IpAddress { get; set; } = "";
    }

    public class UrlDetails
    {
        public string RawWithoutQuery { get; set; } = "/";
        /// <summary>Values of the {name} placeholders of the parameter route that matched.</summary>
        public NameValueCollection Parameters { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    }

    public class QueryDetails
    {
        public NameValueCollection Elements { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    }

    public abstract class HttpRequestBase
    {
        public HttpMethod Method { get; set; }
        public SourceDetails Source { get; set; } = new();
        public UrlDetails Url { get; set; } = new();
        public QueryDetails Query { get; set; } = new();
        public NameValueCollection Headers { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public byte[] DataAsBytes { get; set; } = [];
    }

    public abstract class HttpResponseBase
    {
        public int StatusCode { get; set; } = 200;
        public string? ContentType { get; set; }
        public NameValueCollection Headers { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public bool ResponseSent { get; protected set; }

        public abstract Task<bool> Send(string data, CancellationToken token = default);
        public abstract Task<bool> Send(CancellationToken token = default);
    }

    public class RequestEventArgs(HttpContextBase ctx) : EventArgs
    {
        public string Ip { get; } = ctx.Request.Source.IpAddress;
    }

    public class ResponseEventArgs(HttpContextBase ctx) : RequestEventArgs(ctx);

    public class ExceptionEventArgs(HttpContextBase ctx) : RequestEventArgs(ctx);

    public class WebserverEvents
    {
        public event EventHandler<RequestEventArgs>? RequestReceived;
        public event EventHandler<ResponseEventArgs>? ResponseSent;
        public event EventHandler<ExceptionEventArgs>? ExceptionEncountered;

        internal void HandleRequestReceived(object sender, RequestEventArgs args) => RequestReceived?.Invoke(sender, args);
        internal void HandleResponseSent(object sender, ResponseEventArgs args) => ResponseSent?.Invoke(sender, args);
        internal void HandleExceptionEncountered(object sender, ExceptionEventArgs args) => ExceptionEncountered?.Invoke(sender, args);
    }

    /// <summary>
    /// Routes in the order they are tried: preflight (OPTIONS), static, parameter, default.
    /// </summary>
    public class WebserverRoutes
    {
        /// <summary>
        /// The package also has pre-routing, content, dynamic and authentication stages. Here only
        /// preflight, static, parameter and default routes exist.
        /// </summary>
        internal readonly List<(HttpMethod Method, string Path, Func<HttpContextBase, Task> Handler)> Static = [];
        internal readonly List<(HttpMethod Method, string[] Segments, Func<HttpContextBase, Task> Handler)> Parameter = [];

        public Func<HttpContextBase, Task>? Preflight { get; set; }
        public Func<HttpContextBase, Task> Default { get; set; }

        public WebserverRoutes(Func<HttpContextBase, Task> defaultRoute) => Default = defaultRoute;

        internal static string Normalize(string path) => "/" + path.Trim('/').ToLowerInvariant();

        internal Func<HttpContextBase, Task> Match(HttpRequestBase request)
        {
            if (request.Method == HttpMethod.OPTIONS && Preflight is not null) return Preflight;
            var path = Normalize(request.Url.RawWithoutQuery);
            foreach (var route in Static)
                if (route.Method == request.Method && route.Path == path) return route.Handler;
            var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            // A route with fewer {name} segments wins, so "/items/many" is tried before "/items/{id}".
            foreach (var route in Parameter.OrderBy(r => r.Segments.Count(part => part.StartsWith('{'))))
            {
                if (route.Method != request.Method) continue;
                var values = MatchSegments(route.Segments, segments);
                if (values is null) continue;
                request.Url.Parameters = values;
                return route.Handler;
            }
            return Default;
        }

        /// <summary>
        /// A {name} segment takes any value; a trailing {name?} segment may be missing.
        /// </summary>
        private static NameValueCollection? MatchSegments(string[] template, string[] segments)
        {
            var values = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < template.Length; i++)
            {
                var part = template[i];
                var isParameter = part.StartsWith('{') && part.EndsWith('}');
                if (i >= segments.Length)
                {
                    if (isParameter && part.EndsWith("?}")) continue;
                    return null;
                }
                if (isParameter) values[part.Trim('{', '}', '?')] = Uri.UnescapeDataString(segments[i]);
                else if (!string.Equals(part, segments[i], StringComparison.OrdinalIgnoreCase)) return null;
            }
            return segments.Length <= template.Length ? values : null;
        }
    }

    public abstract class WebserverBase : IDisposable
    {
        protected WebserverBase(WebserverSettings settings, Func<HttpContextBase, Task> defaultRoute)
        {
            Settings = settings;
            Routes = new WebserverRoutes(defaultRoute);
        }

        public WebserverSettings Settings { get; set; }
        public WebserverRoutes Routes { get; }
        public WebserverEvents Events { get; } = new();
        public ISerializationHelper? Serializer { get; set; }
        public abstract bool IsListening { get; }

        public abstract void Start(CancellationToken token = default);
        public abstract Task StartAsync(CancellationToken token = default);
        public abstract void Stop();
        public virtual void Dispose() => Stop();
    }
}
