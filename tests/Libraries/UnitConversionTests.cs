/*
 * Checks Measure conversion within one kind of unit, the refusals across kinds or to count units,
 * and the code, family and base-unit lookups of every Unit.
 */
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Framework.Extensions;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class UnitConversionTests
{
    [Fact]
    public void Measure_converts_within_its_kind()
    {
        Assert.Equal(new Measure(1500M, Unit.Gram), new Measure(1.5M, Unit.Kilogram).ConvertTo(Unit.Gram).Value);
        Assert.Equal(new Measure(250M, Unit.Gram), new Measure(0.25M, Unit.Kilogram).ConvertToSmallest());
        // Adding kilograms and grams gives the sum in grams: 1000 g plus 250 g is 1250 g.
        Assert.Equal(new Measure(1250M, Unit.Gram), new Measure(1M, Unit.Kilogram) + new Measure(250M, Unit.Gram));
        // Half a day is 12 hours, so Hour is the smallest time unit; a Dozen has nothing smaller
        // and stays as it is.
        Assert.Equal(new Measure(12M, Unit.Hour), new Measure(0.5M, Unit.Day).ConvertToSmallest());
        Assert.Equal(new Measure(1.5M, Unit.Dozen), new Measure(1.5M, Unit.Dozen).ConvertToSmallest());
    }

    [Fact]
    public void Conversion_across_kinds_or_to_counts_is_refused()
    {
        var toMass = new Measure(1M, Unit.Liter).ConvertTo(Unit.Kilogram);
        var toCount = new Measure(1M, Unit.Liter).ConvertTo(Unit.Bottle);

        Assert.True(toMass.IsError);
        // Messages name units by their Italian display names; a count unit as target gets a
        // different message, which names the source unit instead.
        Assert.Equal("Cannot convert to Chilogrammo.", toMass.FirstError.Description);
        Assert.Equal("Litro don't allow conversion.", toCount.FirstError.Description);
    }

    [Fact]
    public void Every_unit_has_a_kind_and_a_code_that_parses_back()
    {
        foreach (var unit in Enum.GetValues<Unit>())
        {
            // Each unit's key parses back to the unit, and its next smaller unit is of the same
            // kind.
            Assert.Equal(unit, unit.StringKey().ParseUnit());
            Assert.Equal(unit.GetUnitType(), unit.NextSmallerUnit().GetUnitType());
            Assert.NotEmpty(unit.StringValue());
        }
        Assert.Equal(Unit.Each, "EA".ParseUnit());
        // An unknown code returns the default that was passed in.
        Assert.Equal(Unit.Box, "??".ParseUnit(Unit.Box));
        Assert.Equal(UnitFamily.Metric, Unit.Cubemeter.GetUnitFamily());
        Assert.Equal(UnitFamily.Imperial, Unit.Dozen.GetUnitFamily());
        Assert.Equal(Unit.Day, Unit.Year.BaseUnit());
        // Casse has no base unit.
        Assert.Null(Unit.Casse.BaseUnit());
    }
}
