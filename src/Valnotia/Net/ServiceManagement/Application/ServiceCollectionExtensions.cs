/*
 * Registers the service manager, its restart options and a fallback notifier, then returns a
 * builder whose chained calls add the services to be supervised. Each managed service and each
 * platform proxy is also registered as an IManagedService entry, so the manager can be handed all
 * supervised services as one set. AddServiceManager must be called first, because the other
 * methods extend the builder it returns.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Valnotia.Net.ServiceManagement.Application;

/// <summary>
///     Extensions for the service collection.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    ///     Adds and initializes the service manager to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configureOptions">Action to configure the service manager options.</param>
    /// <returns>The service manager builder to continue the configuration.</returns>
    public static IServiceManagerBuilder AddServiceManager(this IServiceCollection services, Action<ServiceManagerOptions>? configureOptions = null)
    {
        // The defaults are written first and the caller's action runs after them, so any value the
        // caller sets replaces its default and unset values keep it.
        services.Configure<ServiceManagerOptions>(options =>
        {
            options.EnableAutoRestart = true;
            options.MaxRestartAttempts = 4;
            options.InitialRestartDelaySeconds = 3;
            options.RestartBackoffFactor = 1.5;
            options.MaxRestartDelaySeconds = 30;

            configureOptions?.Invoke(options);
        });

        var builder = new ServiceManagerBuilder(services);

        services.AddSingleton<IServiceManager, ServiceManager>();

        // Only registrations already present are checked: a notifier added later is registered as
        // well, and as the last registration it is the one resolved for IServiceNotifier.
        if (!services.Any(s => s.ServiceType == typeof(IServiceNotifier)))
        {
            services.AddSingleton<IServiceNotifier, DefaultNotifier>();
        }

        return builder;
    }

    /// <summary>
    ///     Adds a managed service to the managed services registry.
    /// </summary>
    /// <typeparam name="TServiceImplementation">The managed service type.</typeparam>
    /// <param name="builder">The service manager builder.</param>
    /// <returns>The builder to continue the configuration.</returns>
    public static IServiceManagerBuilder AddManagedService<TServiceImplementation>(this IServiceManagerBuilder builder)
        where TServiceImplementation : class, IManagedService
    {
        builder.Services.AddSingleton<TServiceImplementation>();
        // Adds another IManagedService entry, so each call grows the set of supervised services
        // instead of replacing earlier ones. It forwards to the registration above, so the
        // concrete type and the manager's entry are the same instance.
        builder.Services.AddSingleton<IManagedService>(sp => sp.GetRequiredService<TServiceImplementation>());

        return builder;
    }

    /// <summary>
    ///     Add a native service proxy that makes the native service managed by the service manager
    /// </summary>
    /// <typeparam name="TProxy">The service proxy type</typeparam>
    /// <param name="builder">The service manager builder.</param>
    /// <param name="factory">The factory method that instantiates the service.</param>
    /// <returns>The builder to continue the configuration.</returns>
    public static IServiceManagerBuilder AddNativeServiceProxy<TProxy>(this IServiceManagerBuilder builder, Func<IServiceProvider, TProxy> factory)
        where TProxy : class, IPlatformServiceProxy
    {
        builder.Services.AddSingleton(factory);
        // Both interface registrations forward to the TProxy registration, so the factory runs
        // once and all three types resolve to the same singleton.
        builder.Services.AddSingleton<IManagedService>(sp => sp.GetRequiredService<TProxy>());
        builder.Services.AddSingleton<IPlatformServiceProxy>(sp => sp.GetRequiredService<TProxy>());
        return builder;
    }
}
