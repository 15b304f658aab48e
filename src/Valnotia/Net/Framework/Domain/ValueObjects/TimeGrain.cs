/*
 * Names the time granularity of an aggregation, either as one of four predefined grains or as a
 * grain built through Create with validation. The only equality component is Name, so two grains
 * with the same name but different descriptions compare equal. ToString shows just the name.
 */
using ErrorOr;
using Valnotia.CleanCore.Domain.ValueObjects;

namespace Valnotia.Net.Framework.Domain.ValueObjects;

public class TimeGrain : ValueObject
{
    public const string TotalName = "Total";
    public const string DailyName = "Daily";
    public const string MonthlyName = "Monthly";
    public const string YearlyName = "Yearly";

    public string Name { get; private set; } = null!;
    public string Description { get; private set; } = null!;

    private TimeGrain()
    {
    }

    private TimeGrain(string name, string description)
    {
        Name = name;
        Description = description;
    }

    /// <summary>
    /// Each access builds a new instance rather than returning a shared one.
    /// </summary>
    public static TimeGrain Total => new(TotalName, "Aggregazione su tutto l'intervallo temporale.");
    public static TimeGrain Daily => new(DailyName, "Aggregazione giornaliera.");
    public static TimeGrain Monthly => new(MonthlyName, "Aggregazione mensile.");
    public static TimeGrain Yearly => new(YearlyName, "Aggregazione annuale.");


    /// <summary>
    /// Checks the name before the description, so when both are blank only the name error is
    /// returned. Whitespace-only text counts as blank.
    /// </summary>
    public static ErrorOr<TimeGrain> Create(string name, string description)
        => string.IsNullOrWhiteSpace(name)
            ? Error.Validation(nameof(name), "Il nome del TimeGrain non può essere nullo o vuoto.")
            : string.IsNullOrWhiteSpace(description)
                ? Error.Validation(nameof(description), "La descrizione del TimeGrain non può essere nulla o vuota.")
                : new TimeGrain( name, description);



    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return Name;
    }

    public override string ToString() => Name;
}
