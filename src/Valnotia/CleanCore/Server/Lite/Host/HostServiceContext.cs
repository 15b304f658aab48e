/*
 * Holds the process-wide host state: the DI service collection and provider, the configuration,
 * the OpenAPI document and schema generator, and one service scope per client address. Services,
 * Configuration and ServiceProvider each use a provider delegate when one is installed and fall
 * back to internal instances otherwise. The constructor registers IConfiguration and merges an
 * embedded appsettings.json into the internal configuration. Request scopes are reference-counted
 * per address: CreateRequestScope adds one, DisposeRequestScope removes one and disposes the scope
 * at zero, and GetRequestScope lets handlers resolve from the scope in between.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Valnotia.CleanCore.Server.Lite.OpenApiSchemaGenerator;

namespace Valnotia.CleanCore.Server.Lite.Host;

internal sealed class HostServiceContext
{
    private Func<ConfigurationManager>? _configurationProvider;
    /// <summary>
    /// Keyed by client address; the int counts the requests from that address that currently share
    /// the scope.
    /// </summary>
    private ConcurrentDictionary<string, ValueTuple<IServiceScope, int>> _scopes = [];
    private static HostServiceContext? _instance;
    private Func<IServiceCollection>? _serviceCollectionProvider;
    private readonly Lazy<ConfigurationManager> _configuration;
    private IServiceProvider _serviceProvider = default!;
    private Func<IServiceProvider>? _serviceProviderProvider;
    private readonly ServiceCollection _services = new();

    public IServiceCollection Services => _serviceCollectionProvider?.Invoke() ?? _services;

    public ConfigurationManager Configuration => _configurationProvider?.Invoke() ?? _configuration.Value;

    public IServiceProvider ServiceProvider
    {
        get
        {
            if (_serviceProviderProvider is not null)
            {
                return _serviceProviderProvider();
            }
            // Built once and cached, so registrations added to Services after the first read never
            // reach this provider.
            _serviceProvider ??= Services.BuildServiceProvider();
            return _serviceProvider;
        }
    }
    public OpenApiDocument OpenApiDocument => _openApiDocument;
    private SchemaRepository _schemaRepository = new(null);
    public SchemaRepository SchemaRepository => _schemaRepository;
    public Action<SchemaGeneratorOptions> ConfigureSchemaGeneratorOptions { get; set; } = null!;
    private SchemaGenerator _schemaGenerator = null!;

    public SchemaGenerator SchemaGenerator
    {
        get
        {
            if (_schemaGenerator is null)
            {
                var options = new SchemaGeneratorOptions
                {
                    UseAllOfToExtendReferenceSchemas = true,
                    UseAllOfForInheritance = true,
                    UseOneOfForPolymorphism = true
                };
                ConfigureSchemaGeneratorOptions?.Invoke(options);
                // Builds a separate provider only to read the registered JsonSerializerOptions, so
                // schemas follow the serializer's naming. It throws if the options are not
                // registered, and ConfigureSchemaGeneratorOptions must be set before the first
                // read because the generator is cached.
                var jsonOptions = Services.BuildServiceProvider().GetRequiredService<JsonSerializerOptions>();
                _schemaGenerator = new SchemaGenerator(options, new JsonSerializerDataContractResolver(jsonOptions));
            }
            return _schemaGenerator;
        }
    }

    private readonly OpenApiDocument _openApiDocument = new()
    {
        Paths = new OpenApiPaths()
    };

    private HostServiceContext()
    {
        _scopes = new ConcurrentDictionary<string, ValueTuple<IServiceScope, int>>();

        var configuration = new Lazy<ConfigurationManager>(() => new ConfigurationManager());
        // No collection provider can be installed yet, so this registration always goes into the
        // internal collection. It resolves the lazy internal manager, not a configuration provider
        // installed later.
        Services.AddSingleton<IConfiguration>((sp) => configuration.Value);
        _configuration = configuration;
        var resourceAssembly = Assembly.GetExecutingAssembly()!;
        var appSettingsResourceName = $"{resourceAssembly.GetName().Name}.appsettings.json";
        Stream? appSettingsStream = resourceAssembly.GetManifestResourceStream(appSettingsResourceName);
        if (appSettingsStream is null)
        {
            // Falls back to the application's (entry assembly's) embedded appsettings.json when
            // the executing assembly has none.
            resourceAssembly = Assembly.GetEntryAssembly();
            appSettingsResourceName = $"{resourceAssembly?.GetName().Name}.appsettings.json";
            appSettingsStream = resourceAssembly?.GetManifestResourceStream(appSettingsResourceName);
        }

        if (appSettingsStream is not null)
        {
            using Stream appSettings = appSettingsStream;
            var appSettingsConfiguration = new ConfigurationBuilder()
                .AddJsonStream(appSettings)
                .Build();

            // The stream is read in the constructor, so the settings are already loaded when the
            // constructor returns. Without an embedded file the configuration starts empty.
            Configuration.AddConfiguration(appSettingsConfiguration);
        }
    }

    public static HostServiceContext Current => _instance ??= new HostServiceContext();

    internal void UseServiceCollectionProvider(Func<IServiceCollection> serviceCollectionProvider)
    {
        _serviceCollectionProvider = serviceCollectionProvider;
    }

    internal void CreateRequestScope(string ip)
    {
        // Requests from one address overlap, so counting and disposing run one at a time.
        lock (_scopes)
        _scopes.AddOrUpdate(ip, key => new ValueTuple<IServiceScope, int>(ServiceProvider.CreateScope(), 1), (key, value) =>
        {
            return new ValueTuple<IServiceScope, int> (value.Item1, value.Item2 + 1);
        });
    }

    internal void DisposeRequestScope(string ip)
    {
        // An address with no entry is ignored, so an extra release for the same request does
        // nothing.
        lock (_scopes)
        if (_scopes.TryGetValue(ip, out (IServiceScope ServiceScope, int RequestCounter) scopeInfo))
        {
            
            var (serviceScope, requestCounter) = scopeInfo;
            requestCounter--;
            if (requestCounter > 0)
            {
                _scopes[ip] = (serviceScope, requestCounter);
            }
            else
            {
                scopeInfo.ServiceScope.Dispose();
                _scopes.Remove(ip, out _);
            }
        }
    }

    /// <summary>
    /// Returns null when no request from that address is in progress.
    /// </summary>
    public IServiceScope? GetRequestScope(string ip)
    {
        if(_scopes.TryGetValue(ip, out (IServiceScope ServiceScope, int RequestCounter) scopeInfo))
        {
            return scopeInfo.ServiceScope;
        }
        return default;
    }

    internal void UseConfigurationProvider(Func<ConfigurationManager> configurationProvider)
    {
        _configurationProvider = configurationProvider;
    }

    internal void UseServiceProvider(Func<IServiceProvider> serviceProviderProvider)
    {
        _serviceProviderProvider = serviceProviderProvider;
    }
}
