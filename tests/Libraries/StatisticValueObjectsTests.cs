/*
 * Checks the DateRange and TimeGrain factories, which return errors instead of throwing, and
 * checks that the statistic dimension definitions match their public fields.
 */
using System.Reflection;
using Valnotia.CleanCore.Domain.ValueObjects;
using Valnotia.Net.Framework.Domain.Definitions;
using Valnotia.Net.Framework.Domain.ValueObjects;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class StatisticValueObjectsTests
{
    [Fact]
    public void DateRange_keeps_the_days_and_rejects_a_start_after_the_end()
    {
        var range = DateRange.Create(new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc), new DateTime(2024, 1, 3, 9, 0, 0, DateTimeKind.Utc)).Value;
        // Times of day are dropped: 1 January 10:00 to 3 January 09:00 keeps only the two dates,
        // so a range with other times on the same days is equal to it.
        Assert.Equal((new DateTime(2024, 1, 1), new DateTime(2024, 1, 3)), (range.StartDate, range.EndDate));
        Assert.Equal(range, DateRange.Create(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2024, 1, 3, 23, 0, 0, DateTimeKind.Utc)).Value);

        var noon = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        Assert.False(DateRange.Create(noon, noon).IsError);
        // Both ends fall on the same day, yet a start one hour after the end is rejected with code
        // StartDate, so the check compares full times.
        Assert.Equal("StartDate", DateRange.Create(noon, noon.AddHours(-1)).FirstError.Code);
    }

    [Fact]
    public void TimeGrain_is_named_checked_and_compared_by_name()
    {
        Assert.Equal("Weekly", TimeGrain.Create("Weekly", "Aggregazione settimanale.").Value.ToString());
        // Grains compare by name only, so a different description still equals Daily.
        Assert.Equal(TimeGrain.Daily, TimeGrain.Create("Daily", "altro").Value);
        // A blank name gives exactly one error, the name error, even though the description is
        // blank too.
        Assert.Equal("name", Assert.Single(TimeGrain.Create(" ", "").Errors).Code);
        Assert.Equal("description", TimeGrain.Create("Weekly", " ").FirstError.Code);
    }

    [Fact]
    public void Dimension_definitions_list_every_field_once_under_its_own_name()
    {
        var fields = typeof(StatisticDimensionDefinitions).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.FieldType == typeof(DomainEntityReferenceType)).Select(f => f.Name);
        Assert.Equal(fields, StatisticDimensionDefinitions.GetAllDefinitions().Select(d => d.Name));
        // The text joins the definition's label with the display value, not with the raw 22.
        Assert.Equal("VAT Rate: 22%", new FactDimension(StatisticDimensionDefinitions.VatRate, "22", "22%").ToString());
    }
}
