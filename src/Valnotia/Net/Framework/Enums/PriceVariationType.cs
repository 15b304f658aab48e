/*
 * Whether a price variation lowers the price (discount) or raises it (surcharge).
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum PriceVariationType
    {
        [Display(Name = "Sconto")]
        Discount,
        [Display(Name = "Maggiorazione")]
        Surcharge
    }
}
