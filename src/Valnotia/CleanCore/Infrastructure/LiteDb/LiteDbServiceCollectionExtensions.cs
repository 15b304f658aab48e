/*
 * Registers the LiteDB services for one application. It builds a single LiteDbOptions object
 * immediately by running the caller's delegate once, and registers that object as a singleton
 * IOptions. It also adds the name provider and a factory singleton. The factory is created lazily
 * by a delegate that captures the application name, so its storage folder is fixed and its summary
 * logged only when ILiteDbFactory is first resolved. Calling this method again adds further
 * registrations, and the container returns the last one whenever a single service is resolved.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Valnotia.CleanCore.Infrastructure.LiteDb.Factories;
using Valnotia.CleanCore.Infrastructure.LiteDb.Options;
using Valnotia.CleanCore.Infrastructure.LiteDb.Providers;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Provides extension methods for <see cref="IServiceCollection"/> to register and configure LiteDB services.
/// </summary>
public static class LiteDbServiceCollectionExtensions
{
    /// <summary>
    /// Configures the LiteDB options, the database name provider and the database factory.
    /// </summary>
    /// <param name="services">The service collection to which services will be added.</param>
    /// <param name="applicationName">The unique name of the application (Required).</param>
    /// <param name="configureOptions">A delegate used to configure <see cref="LiteDbOptions"/> (e.g., database names per entity).</param>
    /// <returns>The <see cref="IServiceCollection"/> to allow for method chaining.</returns>
    /// <remarks>
    /// This implementation makes an explicit distinction between configuring the data context <b>for</b> a module versus configuring it <i>within</i> a module's own startup sequence, which has different risks.
    /// <para><b>Usage scenario 1: Preparing the context for a module</b></para>
    /// This is the recommended approach for building a single, modular application. This method acts as the <b>configuration phase</b>. Its responsibility is to register and configure the dependencies that modules need, especially the main <see cref="ILiteDbFactory"/>.
    /// By doing this once in the main application host, you guarantee that a single, consistent context is available in the DI container. Subsequently, all modules can safely use the <see cref="ILiteDbFactory"/> to register their specific <b>entity cache providers</b> (e.g., <c>AddSingleton&lt;LiteProvider&lt;MyEntity&gt;&gt;(...)</c>). This is the correct and safest way to use a shared database context.
    /// <para><b>Usage scenario 2: Configuring the context within a module</b></para>
    /// This method can also be called from within a module's <see cref="IModularApplicationDescriptor.RegisterServices"/> method to add or override configuration.
    /// <b>WARNING:</b> This should be done with extreme caution in a shared database scenario, as it operates on the global service registry and can cause hard-to-diagnose startup failures.
    /// Consider these key limitations:
    /// <list type="bullet">
    /// <item>
    /// <b>Startup Order is Critical:</b> The <see cref="ALiteDbContext"/> relies on the <see cref="ILiteDbFactory"/> being registered by the main host. If the IoC container resolves services and calls their <see cref="IModularApplicationDescriptor.RegisterServices"/> methods out of order, the context will fail to initialize, breaking the module.
    /// </item>
    /// <item>
    /// <b>Configuration Conflicts:</b> Using this method creates a second source of truth for database isolation. If the module is registered with a different <c>applicationName</c> than the host application, the module could create its own isolated LiteDB instance while other modules use the host's instance. This can lead to functional breakage where different parts of the application cannot see each other's data, even though all their cache providers technically compile and run.
    /// </item>
    /// <item>
    /// <b>Storage Folder Scope</b>: Configurating your module with a different application name from the host application can lead to different storage folders being used, which in turn leads to functional breakage when you try to access the application data.
    /// </item>
    /// </list>
    /// Therefore, use the concrete context class strategy only when a module needs to be nearly perfectly isolated, such as a third-party application that cannot be integrated into a modular version.
    /// </remarks>
    public static IServiceCollection AddLiteDbContext(
        this IServiceCollection services,
        string applicationName,
        Action<LiteDbOptions>? configureOptions = null)
    {
        // Guard clause for the fundamental requirement of an application name.
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            // Empty and whitespace-only names such as "  " are rejected as well as null, because
            // the name becomes a folder segment of the storage path. The exception is
            // ArgumentNullException in every case.
            throw new ArgumentNullException(
                nameof(applicationName),
                "Application name cannot be null or empty. This is required for database isolation.");
        }

        // 1. Create an empty options instance.
        var defaultOptions = new LiteDbOptions();

        // 2. Invoke the user's configuration action to populate the instance's settings,
        // such as DefaultDatabaseName.
        configureOptions?.Invoke(defaultOptions);

        // 3. Register IOptions<LiteDbOptions> to enable DI of options.
        services.AddSingleton(Options.Options.Create(defaultOptions));

        // 4. Register the database name provider to resolve database names per entity type.
        // We still need this to know which .db file to use for each entity.
        services.AddSingleton<ILiteDbDatabaseNameProvider, LiteDbDatabaseNameProvider>();

        // 5. Inject applicationName into the factory constructor
        services.AddSingleton<ILiteDbFactory>(sp =>
        {
            // This delegate runs on the first resolve of ILiteDbFactory, not during registration.
            // If ILogger<LiteDbFactory> cannot be built, GetRequiredService throws only at that
            // point.
            var logger = sp.GetRequiredService<ILogger<LiteDbFactory>>();
            // This carries the whole options object, the same instance the name
            // provider reads. The factory's summary therefore lists exactly the bindings the
            // provider will answer with.
            var options = sp.GetRequiredService<IOptions<LiteDbOptions>>();
            // The closure captures applicationName, which becomes a folder under the per-user
            // application data root; for example "Notes" gives Valnotia/Notes/LiteData. The
            // singleton lifetime means one factory, and so one cache of open databases, per
            // container.
            return new LiteDbFactory(applicationName, logger, options);
        });

        // Returning the same collection lets further registrations chain after this call.
        return services;
    }
}
