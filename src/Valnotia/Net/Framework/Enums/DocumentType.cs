/*
 * Types of sales document issued at the till, numbered explicitly from 0 to 14 with Italian
 * labels, so each value stays fixed whatever the order of the members.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum DocumentType
    {
        [Display(Name = "Ricevuta")]
        Receipt = 0,
        [Display(Name = "Intestato")]
        Named = 1,
        [Display(Name ="Parlante")]
        Talking = 2,
        [Display(Name = "Reso")]
        ReturnReceipt = 3,
        [Display(Name = "Annullo")]
        CancelReceipt = 4,
        [Display(Name = "Fattura")]
        Invoice = 5,
        [Display(Name = "Nota di credito")]
        CreditNote = 6,
        [Display(Name = "Preconto")]
        Prebill = 7,
        /// <summary>
        /// Members 8 to 13 form two sets of three not-collected variants: plain, followed by
        /// invoice, and followed by invoice with s.s.n. Values 11 to 13 are the paid counterparts
        /// of 8 to 10.
        /// </summary>
        [Display(Name = "Non riscosso")]
        NotCollected = 8,
        [Display(Name = "Non riscosso segue fattura")]
        NotCollectedInvoice = 9,
        [Display(Name = "Non riscosso segue fattura con s.s.n.")]
        NotCollectedInvoiceSsn = 10,
        [Display(Name = "Non riscosso pagato")]
        NotCollectedPaid = 11,
        [Display(Name = "Non riscosso segue fattura pagato")]
        NotCollectedInvoicePaid = 12,
        [Display(Name = "Non riscosso segue fattura con s.s.n. pagato")]
        NotCollectedInvoiceSsnPaid = 13,
        [Display(Name = "Ricevuta di pagamento")]
        PaymentReceipt = 14,
    }
}
