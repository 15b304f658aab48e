/*
 * Registers the application information provider as a singleton, so its details are computed once
 * per container and shared by every consumer.
 */
using Microsoft.Extensions.DependencyInjection;
using Valnotia.Net.Framework.Data.Providers;
using Valnotia.Net.Framework.Domain.Services;


namespace Microsoft.Extensions.DependencyInjection;

public static class ApplicationInfoProviderExtensions
{
    public static IServiceCollection AddApplicationInfoProvider(this IServiceCollection services)
    {
        services.AddSingleton<IApplicationInfoProvider, ApplicationInfoProvider>();
        return services;
    }
}
