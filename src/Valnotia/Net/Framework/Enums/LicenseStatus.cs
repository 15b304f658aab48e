/*
 * Lifecycle state of a licence, from active through inactive, suspended and expired to dismissed;
 * Active is the default value 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum LicenseStatus
    {
        [Display(Name = "Attivo")]
        Active,
        [Display(Name = "Inattivo")]
        Inactive,
        [Display(Name = "Sospeso")]
        Suspended,
        [Display(Name = "Scaduto")]
        Expired,
        [Display(Name = "Dismesso")]
        Dismissed
    }
}
