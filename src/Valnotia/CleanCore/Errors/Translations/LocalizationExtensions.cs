/*
 * Wires error translation into dependency injection: localization services, one shared registry, a
 * translator, and one resource-backed source per module. The registry receives every registered
 * source at once, so all modules must be added before it is first resolved.
 */
using Microsoft.Extensions.Localization;
using Valnotia.CleanCore.Errors;
using Valnotia.CleanCore.Errors.Translations;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// DI Extensions with "Adapter" logic.
/// </summary>
public static class LocalizationExtensions
{
    /// <summary>
    /// Registers the Global Error Translation services and automatically discovers standard module translators.
    /// </summary>
    public static IServiceCollection AddGlobalErrorTranslation(this IServiceCollection services)
    {
        // 1. Enable Infrastructure
        services.AddLocalization(); 
        
        // 2. Register the Registry
        services.AddSingleton<TranslationRegistry>();
        // Transient is cheap here because the translator only holds the singleton registry.
        services.AddTransient<IErrorTranslator, ErrorTranslator>();

        // 3. ADAPTERS: Hardcoded registration for Clean Core (since it's the same repo)
        // External apps use 'AddModuleErrorTranslations' for their own resources.
        AddModuleErrorTranslations<CleanCoreErrorsResources>(services);

        return services;
    }

    /// <summary>
    /// Registers a module's generic resource source. 
    /// This is how external apps add their own translations without recompiling CleanCore.
    /// </summary>
    public static IServiceCollection AddModuleErrorTranslations<TResource>(this IServiceCollection services)
    {
        // Each call adds another source rather than replacing one. Registering the same resource
        // type twice makes the registry see duplicate codes and throw.
        services.AddSingleton<IErrorTranslationSource, ResxTranslationSource<TResource>>();
        return services;
    }
}
