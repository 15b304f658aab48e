/*
 * How many order tickets get printed: one per product, one per order, one per category, or one per
 * unit of product quantity.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum OrderTicketPrintMode
    {
        [Display(Name = "Uno per prodotto")]
        OnePerProduct,
        [Display(Name = "Uno per ordine")]
        OnePerOrder,
        [Display(Name = "Uno per categoria")]
        OnePerCategory,
        [Display(Name = "Uno per quantità prodotto")]
        OnePerProductQuantity
    }
}
