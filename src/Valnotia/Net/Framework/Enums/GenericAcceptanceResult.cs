/*
 * Result of a request that can be accepted or refused, with explicit values 0 to 3 and Italian
 * labels.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum GenericAcceptanceResult
    {
        [Display(Name = "Accettato")]
        Accepted = 0,
        [Display(Name = "Rifiutato")]
        Declined = 1,
        [Display(Name = "In attesa")]
        Pending = 2,
        [Display(Name = "Annullato")]
        Cancelled = 3
    }
}
