/*
 * Kinds of print flow for orders: the order itself, an order summary, or a ticket.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum FlowType
    {
        [Display(Name = "Stampa ordine")]
        ORDER_PRINT,
        [Display(Name = "Stampa riepilogo ordine")]
        ORDER_SUMMARY_PRINT,
        [Display(Name = "Stampa talloncino")]
        ORDER_TICKET
    }
}
