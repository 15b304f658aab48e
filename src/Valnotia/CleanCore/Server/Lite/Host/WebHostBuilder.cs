/*
 * Configures a Watson web server on top of HostBuilder, keeping all DI, configuration and OpenAPI
 * state in the HostServiceContext singleton, so every builder in the process shares it. The
 * constructors install the optional collection and configuration providers and then make sure
 * JsonSerializerOptions is registered. Build runs once: it maps the swagger routes when the
 * document has Info, ties the server's request, response and exception events to the per-address
 * scope counting, and installs a serializer that uses the registered options. Start and StartAsync
 * call Build when needed; Stop keeps that setup, so a later start reuses it.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Writers;
using System.Text.Json;
using WatsonWebserver.Core;
using WatsonWebserver.Lite.Extensions.HostBuilderExtension;
using Valnotia.CleanCore.Server.Lite.Extensions;

namespace Valnotia.CleanCore.Server.Lite.Host;

public class WebHostBuilder : HostBuilder
{
    private bool _built;

    public WebHostBuilder(WebserverSettings settings, Func<HttpContextBase, Task>? defaultRoute = null
        , Func<IServiceCollection>? serviceCollectionProvider = default, Func<ConfigurationManager>? configurationProvider = default) : base(settings, defaultRoute is null ? WebHostBuilder.defaultRoute : defaultRoute)
    {

        if (serviceCollectionProvider is not null)
        {
            HostServiceContext.Current.UseServiceCollectionProvider(serviceCollectionProvider);
        }
        if (configurationProvider is not null)
        {
            HostServiceContext.Current.UseConfigurationProvider(configurationProvider);
        }
        // Runs after the provider is installed so the options land in the supplied collection.
        // Options the caller registered earlier are kept.
        Services.AddJsonOptions();
    }

    public WebHostBuilder(string hostname, int port, bool ssl, Func<HttpContextBase, Task>? defaultRoute = null
        , Func<IServiceCollection>? serviceCollectionProvider = default, Func<ConfigurationManager>? configurationProvider = default) : base(hostname, port, ssl, defaultRoute is null ? WebHostBuilder.defaultRoute : defaultRoute)
    {

        if (serviceCollectionProvider is not null)
        {
            HostServiceContext.Current.UseServiceCollectionProvider(serviceCollectionProvider);
        }
        if (configurationProvider is not null)
        {
            HostServiceContext.Current.UseConfigurationProvider(configurationProvider);
        }
        Services.AddJsonOptions();
    }

    public IServiceCollection Services => HostServiceContext.Current.Services;

    public IServiceProvider ServiceProvider => HostServiceContext.Current.ServiceProvider;

    public IConfiguration Configuration => HostServiceContext.Current.Configuration;

    public OpenApiDocument OpenApiDocument => HostServiceContext.Current.OpenApiDocument;

    /// <summary>
    /// Fallback for unmatched requests when no default route is given: 404 with a plain-text body.
    /// </summary>
    static Func<HttpContextBase, Task> defaultRoute = async ctx => {
        ctx.Response.StatusCode = 404;
        ctx.Response.ContentType = "text/plain";
        await ctx.Response.Send("Not Found");
    };

    public WebserverBase Build()
    {
        if (!_built)
        {
            // The swagger endpoints are mapped only when the caller has set OpenApiDocument.Info.
            if (OpenApiDocument.Info is not null)
            {
                OpenApiDocument.Components = new Microsoft.OpenApi.Models.OpenApiComponents();
                OpenApiDocument.Components.Schemas = HostServiceContext.Current.SchemaRepository.Schemas;
                // The document is serialized as OpenAPI v3 JSON on every request, so paths added
                // after Build still appear. Any origin may fetch it with GET.
                this.MapStaticRoute(WatsonWebserver.Core.HttpMethod.GET, "swagger/swagger.json", async (ctx) => 
                {
                    using var strWriter = new StringWriter();
                    var writer = new OpenApiJsonWriter(strWriter);
                    OpenApiDocument.SerializeAsV3(writer);
                    var content = strWriter.ToString();
                    ctx.Response.Headers.Add("Access-Control-Allow-Origin", "*");
                    ctx.Response.Headers.Add("Access-Control-Allow-Methods", "GET");
                    ctx.Response.StatusCode = 200;
                    await ctx.Response.Send(content ?? "");
                });
                this.MapStaticRoute(WatsonWebserver.Core.HttpMethod.GET, "swagger", async (ctx) =>
                {
                    // The page loads Swagger UI and points it at /swagger/swagger.json, so it must
                    // match the route above.
                    const string indexContent = """
                                                <!doctypehtml><html lang=en><meta charset=UTF-8><title>Swagger UI</title><link href=https://cdnjs.cloudflare.com/ajax/libs/swagger-ui/5.21.0/swagger-ui.min.css rel=stylesheet><body><style>html{box-sizing:border-box;overflow:-moz-scrollbars-vertical;overflow-y:scroll}*,:after,:before{box-sizing:inherit}body{margin:0;background:#fafafa}</style><div id=swagger-ui></div><script charset=UTF-8 src=https://cdnjs.cloudflare.com/ajax/libs/swagger-ui/5.21.0/swagger-ui-bundle.min.js></script><script charset=UTF-8 src=https://cdnjs.cloudflare.com/ajax/libs/swagger-ui/5.21.0/swagger-ui-standalone-preset.min.js></script><script>window.onload=function(){window.ui=SwaggerUIBundle({url:"/swagger/swagger.json",dom_id:"#swagger-ui",deepLinking:!0,presets:[SwaggerUIBundle.presets.apis,SwaggerUIStandalonePreset],plugins:[SwaggerUIBundle.plugins.DownloadUrl],layout:"StandaloneLayout"})}</script>
                                                """;
                    ctx.Response.ContentType = "text/html";
                    ctx.Response.StatusCode = 200;
                    await ctx.Response.Send(indexContent);
                });
            }
  

            // Every received request raises the count for its address, and a sent response or an
            // exception lowers it again.
            Server.Events.RequestReceived += OnRequestReceived;
            Server.Events.ResponseSent += OnResponseSent;
            Server.Events.ExceptionEncountered += OnExceptionEncountered;
            // Reading ServiceProvider here builds and caches the internal provider unless an
            // external one is set, so services registered after Build are not in it.
            Server.Serializer = new JsonSerializationHelper(HostServiceContext.Current.ServiceProvider.GetRequiredService<JsonSerializerOptions>());

            // Stops repeated calls from mapping the routes or subscribing the handlers a second
            // time.
            _built = true;
        }
        return Server;
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        if (!_built)
        {
            Build();
        }
        await Server.StartAsync(cancellationToken);
    }

    public void Start(CancellationToken cancellationToken = default)
    {
        if (!_built)
        {
            Build();
        }
        Server.Start(cancellationToken);
    }

    public void Stop()
    {
        if (_built)
        {
            // The flag stays set: the next Start only starts the server again, so the swagger
            // routes are not mapped and the event handlers not subscribed a second time.
            Server.Stop();
        }
    }

    private void OnExceptionEncountered(object? sender, ExceptionEventArgs e)
    {
        HostServiceContext.Current.DisposeRequestScope(e.Ip);
    }

    private void OnResponseSent(object? sender, ResponseEventArgs e)
    {
        HostServiceContext.Current.DisposeRequestScope(e.Ip);
    }

    private void OnRequestReceived(object? sender, RequestEventArgs e)
    {
        HostServiceContext.Current.CreateRequestScope(e.Ip);
    }

    /// <summary>
    /// The delegate is called on every ServiceProvider read, so it replaces the internal provider
    /// both for the serializer in Build and for new request scopes.
    /// </summary>
    public void SetServiceProvider(Func<IServiceProvider> value)
    {
        HostServiceContext.Current.UseServiceProvider(value);
    }

    /// <summary>
    /// Adapts System.Text.Json to Watson's serializer interface, using the registered options for
    /// both reading and writing.
    /// </summary>
    private class JsonSerializationHelper : ISerializationHelper
    {
        private readonly JsonSerializerOptions _options;

        public JsonSerializationHelper(JsonSerializerOptions options)
        {
            _options = options;
        }

        public T? DeserializeJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, _options);
        }

        public string SerializeJson(object obj, bool pretty = true)
        {
            return JsonSerializer.Serialize(obj, _options);
        }
    }
}
