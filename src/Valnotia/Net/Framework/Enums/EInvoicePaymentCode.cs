/*
 * Payment method codes MP01 to MP22 for electronic invoices, with each label pairing the code with
 * its Italian meaning. Members are numbered implicitly, so MP01 is 0 and each MPnn has the integer
 * value nn minus 1. The member name, not the integer, matches the code text shown in the label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
	public enum EInvoicePaymentCode
	{
        [Display(Name = "MP01 - Contanti")]
        MP01, 
        [Display(Name = "MP02 - Assegno")]
        MP02, 
        [Display(Name = "MP03 - Assegno circolare")]
        MP03, 
        [Display(Name = "MP04 - Contanti presso Tesoreria")]
        MP04,
        [Display(Name = "MP05 - Bonifico")]
        MP05,
        [Display(Name = "MP06 - Vaglia cambiario")]
        MP06,
        [Display(Name = "MP07 - Bollettino bancario")]
        MP07,
        [Display(Name = "MP08 - Carta di credito")]
        MP08,
        [Display(Name = "MP09 - RID")]
        MP09,
        [Display(Name = "MP10 - RID utenze")]
        MP10,
        [Display(Name = "MP11 - RID veloce")]
        MP11,
        [Display(Name = "MP12 - Riba")]
        MP12,
        [Display(Name = "MP13 - MAV")]
        MP13,
        [Display(Name = "MP14 - Quietanza erario stato")]
        MP14,
        [Display(Name = "MP15 - Giroconto su conti di contabilità speciale")]
        MP15,
        [Display(Name = "MP16 - Domiciliazione bancaria")]
        MP16,
        [Display(Name = "MP17 - Domiciliazione postale")]
        MP17,
        [Display(Name = "MP18 - Bollettino postale")]
        MP18,
        [Display(Name = "MP19 - Sepa direct debit")]
        MP19,
        [Display(Name = "MP20 - Sepa direct debit core")]
        MP20,
        [Display(Name = "MP21 - Sepa direct debit B2B")]
        MP21,
        /// <summary>
        /// MP22 is the last member, at value 21; a code appended after it takes 22 and leaves every
        /// existing value unchanged.
        /// </summary>
        [Display(Name = "MP22 - Trattenute su somme già riscosse")]
        MP22
    }
}
