/*
 * Sources of the query rules: one provider per entity type and the registry that finds it.
 */
using ErrorOr;
using Valnotia.CleanCore.Domain.Entities;

namespace Valnotia.CleanCore.Domain.Providers
{
    public interface IValidationRulesProvider
    {
        Type TargetType { get; }
        ValidationRules GetRules();
    }

    public interface IValidationRulesRegistry
    {
        ErrorOr<IValidationRulesProvider> GetProviderForType(Type entityType);
    }
}
