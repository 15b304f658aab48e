/*
 * Adds, subtracts and converts a value tagged with a unit. Each operator takes both operands to
 * base values through ConvertToBase, combines them, and divides by the finer operand's
 * ConversionFactor; ConvertTo checks the target unit, then divides the base value by that unit's
 * factor.
 */
using Valnotia.Net.Framework.Enums;

namespace Valnotia.Net.Framework.Extensions;

public record Measure
{
    public Measure(decimal value, Unit unit)
    {
        this.Value = value;
        this.Unit = unit;
    }

    public decimal Value { get; set; }

    public Unit Unit { get; set; }

    /// <summary>
    /// Rounds up: 2.1 and 2.5 both give 3, and -2.5 gives -2.
    /// </summary>
    public int IntValue => Convert.ToInt32(Math.Ceiling(this.Value));

    public static Measure operator -(Measure a, Measure b)
    {
        // The result keeps the unit with the smaller factor, and b's unit on a tie; `with` copies
        // that operand so its Unit carries over.
        if (a.Unit.ConversionFactor() < b.Unit.ConversionFactor())
        {
            return a with
            {
                Value = (a.ConvertToBase().Value - b.ConvertToBase().Value) / a.Unit.ConversionFactor(),
            };
        }
        else
        {
            return b with
            {
                Value = (a.ConvertToBase().Value - b.ConvertToBase().Value) / b.Unit.ConversionFactor(),
            };
        }
    }

    /// <summary>
    /// Picks the result unit the same way as subtraction.
    /// </summary>
    public static Measure operator +(Measure a, Measure b)
    {
        if (a.Unit.ConversionFactor() < b.Unit.ConversionFactor())
        {
            return a with
            {
                Value = (a.ConvertToBase().Value + b.ConvertToBase().Value) / a.Unit.ConversionFactor(),
            };
        }
        else
        {
            return b with
            {
                Value = (a.ConvertToBase().Value + b.ConvertToBase().Value) / b.Unit.ConversionFactor(),
            };
        }
    }

    public static implicit operator decimal(Measure m) => m.Value;

    /// <summary>
    /// Math.Round uses banker's rounding, so 2.5 gives 2 here while IntValue gives 3.
    /// </summary>
    public static implicit operator int(Measure m) => Convert.ToInt32(Math.Round(m.Value));

    public ErrorOr.ErrorOr<Measure> ConvertTo(Unit unit)
    {
        // Returns this same instance, with no checks.
        if (unit == this.Unit) return this;

        if (!unit.AllowConversion())
        {
            return ErrorOr.Error.Validation(nameof(this.Unit), $"{this.Unit.DisplayName()} don't allow conversion.");
        }
        else if (unit.GetUnitType() != this.Unit.GetUnitType())
        {
            return ErrorOr.Error.Validation(nameof(this.Unit), $"Cannot convert to {unit.DisplayName()}.");
        }

        // A base value of 1500 with a target factor of 1000 gives 1.5.
        return new Measure(this.ConvertToBase().Value / unit.ConversionFactor(), unit);
    }
}
