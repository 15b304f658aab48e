/*
 * Registers the web-server service as a singleton IManagedService and returns the builder so calls
 * can be chained.
 */
using Microsoft.Extensions.DependencyInjection;

using Valnotia.Net.ServiceManagement.Application;

namespace Valnotia.Net.ServiceManagement.Infrastructure.Services
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceManagerBuilder AddHttpService(this IServiceManagerBuilder builder)
        {
            // Each call adds another registration. WebHostBuilder and the logger must be
            // resolvable from the container.
            builder.Services.AddSingleton<IManagedService, HttpService>();
            return builder;
        }
    }
}
