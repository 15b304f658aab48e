/*
 * How an invoice relates to another document, such as a purchase, contract, agreement, delivery or
 * linked invoice; None is the default value 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum InvoiceType
    {
        [Display(Name = "Nessuno")]
        None,
        [Display(Name = "Acquisto")]
        Purchase,
        [Display(Name = "Contratto")]
        Contract,
        [Display(Name = "Convenzione")]
        Agreement,
        [Display(Name = "Consegna")]
        Delivery,
        [Display(Name = "Collegata")]
        Linked
    }
}
