/*
 * Models a span of calendar days whose start is not after its end. It is built only through
 * Create, which returns a validation error instead of throwing.
 */
using ErrorOr;
using Valnotia.CleanCore.Domain.ValueObjects;

namespace Valnotia.Net.Framework.Domain.ValueObjects;

public class DateRange : ValueObject
{
    public DateTime StartDate { get; private set; }
    public DateTime EndDate { get; private set; }

    private DateRange() { }

    private DateRange(DateTime startDate, DateTime endDate)
    {
        StartDate = startDate;
        EndDate = endDate;
    }

    /// <summary>
    /// Times that are not UTC are converted first, and an Unspecified kind is treated as local
    /// time. The order check compares the full timestamps before the time of day is dropped. So
    /// 10:00 to 09:00 on the same day fails even though both dates match, while equal instants
    /// pass.
    /// </summary>
    public static ErrorOr<DateRange> Create(DateTime startDate, DateTime endDate)
    {
        // 🔥 Forza UTC
        if (startDate.Kind != DateTimeKind.Utc)
            startDate = startDate.ToUniversalTime();

        if (endDate.Kind != DateTimeKind.Utc)
            endDate = endDate.ToUniversalTime();

        if (startDate > endDate)
            return Error.Validation(nameof(StartDate), "Start date cannot be after end date.");

        return new DateRange(startDate.Date, endDate.Date); // ignoriamo orario per aggregazioni
    }

    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return StartDate;
        yield return EndDate;
    }
}
