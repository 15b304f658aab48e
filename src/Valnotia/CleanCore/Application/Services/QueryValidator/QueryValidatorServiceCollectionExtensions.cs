/*
 * Registers the validator parts for dependency injection. Every concrete class in the given
 * assemblies that implements IValidationRulesProvider becomes a singleton under that interface.
 * After that the registry is added as a singleton and QueryValidatorService as transient.
 * Providers are added as repeated registrations of the same interface, so all of them can be
 * resolved together as a collection.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Valnotia.CleanCore.Domain.Providers;

namespace Valnotia.CleanCore.Application.Services.QueryValidator
{
    /// <summary>
    /// Extension methods for registering query validator services in the IServiceCollection.
    /// </summary>
    public static class QueryValidatorServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the IQueryValidatorService and all implementations of IValidationRulesProvider found in the provided assemblies.
        /// </summary>
        /// <param name="services">The IServiceCollection to add the services to.</param>
        /// <param name="assemblies">One or more assemblies to scan for implementations of IValidationRulesProvider.</param>
        /// <returns>The modified IServiceCollection.</returns>
        public static IServiceCollection AddSecureQueryValidator(
            this IServiceCollection services,
            params System.Reflection.Assembly[] assemblies)
        {
            // Auto-register all implementations of IValidationRulesProvider found in the provided assemblies.
            foreach (var assembly in assemblies)
            {
                // Interfaces and abstract classes are left out because the container cannot create
                // instances of them.
                var providerTypes = assembly.GetTypes()
                    .Where(t => typeof(IValidationRulesProvider).IsAssignableFrom(t) &&
                                !t.IsInterface &&
                                !t.IsAbstract);
                foreach (var providerType in providerTypes)
                {
                    services.AddSingleton(typeof(IValidationRulesProvider), providerType);
                }
                
            }
            // With no assemblies passed, no providers are registered, but the registry and the
            // validator still are.
            services.AddSingleton<IValidationRulesRegistry, ValidationRulesRegistry>();
            // Register the query validator service as transient.
            services.AddTransient<IQueryValidatorService, QueryValidatorService>();
            return services;
        }
    }
}
