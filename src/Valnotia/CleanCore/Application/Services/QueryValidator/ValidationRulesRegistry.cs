/*
 * Maps each entity type to the one rules provider whose TargetType names it, and returns a
 * not-found error carrying the type name for types without one.
 */
using ErrorOr;
using Valnotia.CleanCore.Domain.Providers;

namespace Valnotia.CleanCore.Application.Services.QueryValidator;

public class ValidationRulesRegistry : IValidationRulesRegistry
{
    private readonly IReadOnlyDictionary<Type, IValidationRulesProvider> _providers;

    public ValidationRulesRegistry(IEnumerable<IValidationRulesProvider> providers)
    {
        // Lookups use the exact type, with no fallback to base types. Two providers with the same
        // TargetType make ToDictionary throw ArgumentException here.
        _providers = providers.ToDictionary(p => p.TargetType);
    }

    public ErrorOr<IValidationRulesProvider> GetProviderForType(Type entityType)
    {
        if (_providers.TryGetValue(entityType, out var provider))
        {
            return provider.ToErrorOr();
        }

        return System.CleanCoreErrors.QueryValidatorNotFoundForEntityError(entityType.Name);
    }
}
