/*
 * Identifies one value of a statistical dimension on a fact by its dimension type, external key
 * and display value. All three are equality components, so two instances match only when every one
 * of them matches.
 */
using ErrorOr;
using Valnotia.CleanCore.Domain.ValueObjects;

namespace Valnotia.Net.Framework.Domain.ValueObjects;

public class FactDimension : ValueObject
{
    public DomainEntityReferenceType DomainEntityType { get; private set; } = null!; // e.g. "Product"
    public string? ExternalKey { get; private set; } = null!;  // e.g. "P001"
    public string DimensionValue { get; private set; } = null!;  // e.g. "Espresso"

    private FactDimension() { }
                                
    public FactDimension(DomainEntityReferenceType domainEntityType, string externalKey, string dimensionValue)
    {
        DomainEntityType = domainEntityType;
        ExternalKey = externalKey;
        DimensionValue = dimensionValue;
    }

    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return DomainEntityType;
        yield return ExternalKey!;
        yield return DimensionValue;
    }

    /// <summary>
    /// With the Product definition and the value Espresso this gives "Product: Espresso", because
    /// it uses the type's description rather than its name.
    /// </summary>
    public override string ToString()
        => DomainEntityType.Description + ": " + DimensionValue;
}
