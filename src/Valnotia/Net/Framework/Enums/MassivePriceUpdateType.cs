/*
 * How a bulk price change acts: zero the price, clear it, set a value or apply a percentage.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum MassivePriceUpdateType
    {
        [Display(Name = "Azzera")]
        Zero,
        [Display(Name = "Svuota")]
        Clear,
        [Display(Name = "Valore")]
        Value,
        [Display(Name = "Percentuale")]
        Percentage
    }
}
