/*
 * Classifies each Unit into a UnitType and from that a UnitFamily, and gives each unit a factor to
 * its kind's base unit plus a short code and a display name. ParseUnit and StringKey map between
 * units and their short codes in opposite directions. ConvertToBase and ConvertToSmallest turn a
 * Measure into its base unit or into a whole amount of a smaller unit. All of them rely on
 * GetUnitType, ConversionFactor and NextSmallerUnit agreeing on the same groups of units.
 */
using Valnotia.Net.Framework.Enums;

namespace Valnotia.Net.Framework.Extensions;

public static class UnitExtension
{
    /// <summary>
    /// Every Unit value must appear in one arm here; an unlisted value throws, and that exception
    /// also reaches Units, AllowConversion, BaseUnit and GetUnitFamily. Count-like units fall under
    /// Unit, and multiples such as Set, Pair and Dozen fall under Serie.
    /// </summary>
    public static UnitType GetUnitType(this Unit unit)
    {
        return unit switch
        {
            Unit.Milligram or
                Unit.Gram or
                Unit.Ettogram or
                Unit.Kilogram => UnitType.Weight,

            Unit.Milliliter or
                Unit.Centiliter or
                Unit.Deciliter or
                Unit.Liter or
                Unit.Decaliter or
                Unit.Ettoliter => UnitType.Volume,

            Unit.Minute or
                Unit.Hour or
                Unit.Day or
                Unit.Month or
                Unit.Year => UnitType.Duration,

            Unit.Centimeter or
                Unit.Meter or
                Unit.Kilometer => UnitType.Length,

            Unit.Squaremeter => UnitType.Area,

            Unit.Cubemeter => UnitType.Capacity,

            Unit.Piece or
                Unit.Each or
                Unit.Bottle or
                Unit.Can or
                Unit.Barrel or
                Unit.Envelope or
                Unit.Bag or
                Unit.Carton or
                Unit.Casse or
                Unit.Crate or
                Unit.Cylinder or
                Unit.Container or
                Unit.Alchool or
                Unit.Bigbarrel or
                Unit.Packet or
                Unit.Pack or
                Unit.Pallet or
                Unit.Roll or
                Unit.Box or
                Unit.Ironcrate or
                Unit.Tube => UnitType.Unit,

            Unit.Set or
                Unit.Pair or
                Unit.Dozen or
                Unit.Beam or
                Unit.Bunch => UnitType.Serie,

            _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
        };
    }

    /// <summary>
    /// Only the six measurable kinds can be converted; Unit and Serie return false, so
    /// ConvertToSmallest leaves counts of items untouched.
    /// </summary>
    public static bool AllowConversion(this UnitType type)
    {
        return type is UnitType.Capacity or
            UnitType.Area or
            UnitType.Length or
            UnitType.Volume or
            UnitType.Weight or
            UnitType.Duration;
    }

    public static bool AllowConversion(this Unit unit)
    {
        return AllowConversion(unit.GetUnitType());
    }

    /// <summary>
    /// Calls GetUnitType on every Unit value, so a value missing from that switch makes this throw.
    /// ToList evaluates the filter at once, so callers get a finished list rather than a lazy
    /// query.
    /// </summary>
    public static IEnumerable<Unit> Units(this UnitType type)
    {
        return Enum
            .GetValues(typeof(Unit))
            .Cast<Unit>()
            .Where(u => u.GetUnitType() == type)
            .ToList();
    }

    /// <summary>
    /// Returns every unit of the same kind, the given unit included; for example Gram gives
    /// Milligram, Gram, Ettogram and Kilogram.
    /// </summary>
    public static IEnumerable<Unit> Units(this Unit unit)
    {
        return unit
            .GetUnitType()
            .Units();
    }

    /// <summary>
    /// Returns null for Unit, and Serie also reaches null through the discard arm, so callers
    /// must treat count units as having no base.
    /// </summary>
    public static Unit? BaseUnit(this UnitType type)
    {
        return type switch
        {
            UnitType.Weight => Unit.Kilogram,
            UnitType.Volume => Unit.Liter,
            UnitType.Duration => Unit.Day,
            UnitType.Length => Unit.Meter,
            UnitType.Area => Unit.Squaremeter,
            UnitType.Capacity => Unit.Cubemeter,
            UnitType.Unit => null,
            _ => null
        };
    }

    public static Unit? BaseUnit(this Unit unit)
    {
        return unit.GetUnitType().BaseUnit();
    }

    /// <summary>
    /// Multiplying a value in this unit by the factor gives the value in the kind's base unit, for
    /// example 250 g * 0.001 = 0.25 kg. Time uses the day as base, so Minute is 1/1440 and Hour is
    /// 1/24 (repeating decimals rounded to decimal precision), while Month counts as 30 days and
    /// Year as 365. Count and group units all return 1, which leaves their values
    /// unchanged.
    /// </summary>
    public static decimal ConversionFactor(this Unit unit)
    {
        return unit switch
        {
            Unit.Milligram => 0.000001M,
            Unit.Gram => 0.001M,
            Unit.Ettogram => 0.1M,
            Unit.Kilogram => 1M,

            Unit.Milliliter => 0.001M,
            Unit.Centiliter => 0.01M,
            Unit.Deciliter => 0.1M,
            Unit.Liter => 1M,
            Unit.Decaliter => 10M,
            Unit.Ettoliter => 100M,

            Unit.Minute => 0.0006944444444444444444444444M,
            Unit.Hour => 0.0416666666666666666666666667M,
            Unit.Day => 1M,
            Unit.Month => 30M,
            Unit.Year => 365M,

            Unit.Centimeter => 0.01M,
            Unit.Meter => 1M,
            Unit.Kilometer => 1000M,

            Unit.Squaremeter => 1M,

            Unit.Cubemeter => 1M,

            Unit.Set or
            Unit.Piece or
            Unit.Each or
            Unit.Bottle or
            Unit.Can or
            Unit.Barrel or
            Unit.Envelope or
            Unit.Bag or
            Unit.Carton or
            Unit.Casse or
            Unit.Crate or
            Unit.Cylinder or
            Unit.Container or
            Unit.Alchool or
            Unit.Bigbarrel or
            Unit.Packet or
            Unit.Pack or
            Unit.Pallet or
            Unit.Roll or
            Unit.Box or
            Unit.Ironcrate or
            Unit.Tube or
            Unit.Pair or
            Unit.Dozen or
            Unit.Beam or
            Unit.Bunch => 1.0M,

            _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
        };
    }

    /// <summary>
    /// Sorts units by their UnitType alone: mass, volume, length, area and cubage give Metric, and
    /// time, Unit and Serie give Imperial.
    /// </summary>
    public static UnitFamily GetUnitFamily(this Unit unit)
    {
        return unit.GetUnitType() switch
        {
            UnitType.Weight or
            UnitType.Volume or
            UnitType.Length or
            UnitType.Area or
            UnitType.Capacity => UnitFamily.Metric,

            UnitType.Duration or
            UnitType.Unit or
            UnitType.Serie => UnitFamily.Imperial,

            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "m" is Minute, "M" is Month and "mt" is Meter. Any
    /// string not listed, including null, returns defaults, or Piece when defaults is null. Both
    /// "EA" and "CAD" give Each, but StringKey writes "CAD", so "EA" does not come back unchanged
    /// after a round trip.
    /// </summary>
    public static Unit ParseUnit(this string value, Unit? defaults = null)
    {
        return value switch
        {
            "mg" => Unit.Milligram,
            "g" => Unit.Gram,
            "hg" => Unit.Ettogram,
            "kg" => Unit.Kilogram,

            "ml" => Unit.Milliliter,
            "cl" => Unit.Centiliter,
            "dl" => Unit.Deciliter,
            "l" => Unit.Liter,
            "dal" => Unit.Decaliter,
            "hl" => Unit.Ettoliter,

            "m" => Unit.Minute,
            "h" => Unit.Hour,
            "d" => Unit.Day,
            "M" => Unit.Month,
            "Y" => Unit.Year,

            "cm" => Unit.Centimeter,
            "mt" => Unit.Meter,
            "km" => Unit.Kilometer,

            "mq" => Unit.Squaremeter,

            "mc" => Unit.Cubemeter,

            "PCS" => Unit.Piece,
            "EA" or
            "CAD" => Unit.Each,
            "BO" => Unit.Bottle,
            "CAN" => Unit.Can,
            "BA" => Unit.Barrel,
            "EN" => Unit.Envelope,
            "BG" => Unit.Bag,
            "CB" => Unit.Carton,
            "CS" => Unit.Casse,
            "CR" => Unit.Crate,
            "CYL" => Unit.Cylinder,
            "CON" => Unit.Container,
            "PF" => Unit.Alchool,
            "BU" => Unit.Bigbarrel,
            "PA" => Unit.Packet,
            "PK" => Unit.Pack,
            "PAL" => Unit.Pallet,
            "ROL" => Unit.Roll,
            "BOX" => Unit.Box,
            "CI" => Unit.Ironcrate,
            "TU" => Unit.Tube,
            "SET" => Unit.Set,
            "PAR" => Unit.Pair,
            "DOZ" => Unit.Dozen,
            "BE" => Unit.Beam,
            "BH" => Unit.Bunch,

            _ => defaults ?? Unit.Piece
        };
    }

    /// <summary>
    /// Gives a display name, mostly the enum member name through nameof; a few units return a
    /// spaced text instead. Unlisted values throw.
    /// </summary>
    public static string StringValue(this Unit unit)
    {
        return unit switch
        {
            Unit.Milligram => nameof(Unit.Milligram),
            Unit.Gram => nameof(Unit.Gram),
            Unit.Ettogram => nameof(Unit.Ettogram),
            Unit.Kilogram => nameof(Unit.Kilogram),

            Unit.Milliliter => nameof(Unit.Milliliter),
            Unit.Centiliter => nameof(Unit.Centiliter),
            Unit.Deciliter => nameof(Unit.Deciliter),
            Unit.Liter => nameof(Unit.Liter),
            Unit.Decaliter => nameof(Unit.Decaliter),
            Unit.Ettoliter => nameof(Unit.Ettoliter),

            Unit.Minute => nameof(Unit.Minute),
            Unit.Hour => nameof(Unit.Hour),
            Unit.Day => nameof(Unit.Day),
            Unit.Month => nameof(Unit.Month),
            Unit.Year => nameof(Unit.Year),

            Unit.Centimeter => nameof(Unit.Centimeter),
            Unit.Meter => nameof(Unit.Meter),
            Unit.Kilometer => nameof(Unit.Kilometer),

            Unit.Squaremeter => "Square Meter",

            Unit.Cubemeter => "Cubic Meter",

            Unit.Piece => nameof(Unit.Piece),
            Unit.Set => nameof(Unit.Set),
            Unit.Each => nameof(Unit.Each),
            Unit.Bottle => nameof(Unit.Bottle),
            Unit.Can => nameof(Unit.Can),
            Unit.Barrel => nameof(Unit.Barrel),
            Unit.Envelope => nameof(Unit.Envelope),
            Unit.Bag => nameof(Unit.Bag),
            Unit.Carton => nameof(Unit.Carton),
            Unit.Casse => nameof(Unit.Casse),
            Unit.Crate => nameof(Unit.Crate),
            Unit.Cylinder => nameof(Unit.Cylinder),
            Unit.Container => nameof(Unit.Container),
            Unit.Alchool => "Alchool units",
            Unit.Bigbarrel => "Big barrel",
            Unit.Packet => nameof(Unit.Packet),
            Unit.Pack => nameof(Unit.Pack),
            Unit.Pallet => nameof(Unit.Pallet),
            Unit.Roll => nameof(Unit.Roll),
            Unit.Box => nameof(Unit.Box),
            Unit.Ironcrate => "Iron crate",
            Unit.Tube => nameof(Unit.Tube),
            Unit.Pair => nameof(Unit.Pair),
            Unit.Dozen => nameof(Unit.Dozen),
            Unit.Beam => nameof(Unit.Beam),
            Unit.Bunch => nameof(Unit.Bunch),

            _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
        };
    }

    /// <summary>
    /// Inverse of ParseUnit: for every unit listed here, ParseUnit(StringKey(u)) returns u, so a
    /// code changed here must be changed there too.
    /// </summary>
    public static string StringKey(this Unit unit)
    {
        return unit switch
        {
            Unit.Milligram => "mg",
            Unit.Gram => "g",
            Unit.Ettogram => "hg",
            Unit.Kilogram => "kg",

            Unit.Milliliter => "ml",
            Unit.Centiliter => "cl",
            Unit.Deciliter => "dl",
            Unit.Liter => "l",
            Unit.Decaliter => "dal",
            Unit.Ettoliter => "hl",

            Unit.Minute => "m",
            Unit.Hour => "h",
            Unit.Day => "d",
            Unit.Month => "M",
            Unit.Year => "Y",

            Unit.Centimeter => "cm",
            Unit.Meter => "mt",
            Unit.Kilometer => "km",

            Unit.Squaremeter => "mq",

            Unit.Cubemeter => "mc",

            Unit.Piece => "PCS",
            Unit.Each => "CAD",
            Unit.Bottle => "BO",
            Unit.Can => "CAN",
            Unit.Barrel => "BA",
            Unit.Envelope => "EN",
            Unit.Bag => "BG",
            Unit.Carton => "CB",
            Unit.Casse => "CS",
            Unit.Crate => "CR",
            Unit.Cylinder => "CYL",
            Unit.Container => "CON",
            Unit.Alchool => "PF",
            Unit.Bigbarrel => "BU",
            Unit.Packet => "PA",
            Unit.Pack => "PK",
            Unit.Pallet => "PAL",
            Unit.Roll => "ROL",
            Unit.Box => "BOX",
            Unit.Ironcrate => "CI",
            Unit.Tube => "TU",
            Unit.Set => "SET",
            Unit.Pair => "PAR",
            Unit.Dozen => "DOZ",
            Unit.Beam => "BE",
            Unit.Bunch => "BH",

            _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
        };
    }

    /// <summary>
    /// Scales the value by the unit's factor and switches to the base unit. For example 3 hl
    /// becomes 3 * 100 = 300 l. Count units have factor 1 and no base, so they keep both their
    /// value and their unit.
    /// </summary>
    public static Measure ConvertToBase(this Measure measure)
    {
        var factor = measure.Unit.ConversionFactor();
        // When BaseUnit is null the original unit stays, so the result always has a unit.
        var unit = measure.Unit.BaseUnit() ?? measure.Unit;

        return new Measure(measure.Value * factor, unit);
    }

    /// <summary>
    /// Returns the next smaller unit of the same kind, one step down rather than the smallest one.
    /// Milligram, Milliliter, Minute, Centimeter and every unit without a listed step map to
    /// themselves, and ConvertToSmallest stops when that happens.
    /// </summary>
    public static Unit NextSmallerUnit(this Unit unit)
    {
        return unit switch
        {
            Unit.Gram => Unit.Milligram,
            Unit.Ettogram => Unit.Gram,
            Unit.Kilogram => Unit.Ettogram,

            Unit.Centiliter => Unit.Milliliter,
            Unit.Deciliter => Unit.Centiliter,
            Unit.Liter => Unit.Deciliter,
            Unit.Decaliter => Unit.Liter,
            Unit.Ettoliter => Unit.Decaliter,

            Unit.Hour => Unit.Minute,
            Unit.Day => Unit.Hour,
            Unit.Month => Unit.Day,
            Unit.Year => Unit.Month,

            Unit.Meter => Unit.Centimeter,
            Unit.Kilometer => Unit.Meter,

            _ => unit
        };
    }

    /// <summary>
    /// Steps down one unit at a time until the value is whole. For example 0.25 kg goes to base
    /// 0.25 kg, then 0.25 / 0.1 = 2.5 hg; 2.5 is not whole, so 2.5 hg goes to base 0.25 kg, then
    /// 0.25 / 0.001 = 250 g, which is whole and is returned.
    /// </summary>
    public static Measure ConvertToSmallest(this Measure measure)
    {
        var smallerUnit = measure.Unit.NextSmallerUnit();

        // Stops the recursion. Units that cannot be converted (counts of items) return untouched.
        // Whole values and units with no smaller step return at once. At the bottom unit a
        // fraction is still left, so the result takes the measure's IntValue; 0.5 mg, for
        // instance, ends here.
        if (!measure.Unit.AllowConversion())
        {
            return measure;
        }
        if (measure.Value % 1 is 0 || smallerUnit == measure.Unit)
        {
            return measure with { Value = measure.IntValue };
        }

        // Goes through the base unit because ConversionFactor only relates each unit to the base.
        // Dividing the base value by the smaller unit's factor gives the value in that smaller
        // unit.
        var baseMeasure = measure.ConvertToBase();

        // The with expression keeps any other Measure properties and replaces only Value and Unit.
        // Each call moves one step closer to the bottom unit, where the stop test above must
        // succeed. The quotient is rounded to 20 decimals, so a repeating factor such as Hour's
        // 1/24 still gives whole values (0.5 day is 12 hours, not 11.999...).
        return (baseMeasure with { Value = Math.Round(baseMeasure.Value / smallerUnit.ConversionFactor(), 20), Unit = smallerUnit })
            .ConvertToSmallest();
    }
}
