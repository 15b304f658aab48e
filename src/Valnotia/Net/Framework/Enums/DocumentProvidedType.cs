/*
 * Kind of source document a record refers to, such as a purchase order, contract, convention,
 * receipt or invoice, each with an Italian label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum DocumentProvidedType
    {
        [Display(Name = "Ordine d'acquisto")]
        PurchaseOrder,
        [Display(Name = "Contratto")]
        Contract,
        [Display(Name = "Convenzione")]
        Convention,
        [Display(Name = "Ricevuta")]
        StatementOfReceipt,
        [Display(Name = "Fattura")]
        Invoice
    }
}
