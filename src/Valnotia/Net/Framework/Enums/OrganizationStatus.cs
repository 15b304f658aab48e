/*
 * Account state of an organization: active, inactive, suspended or deleted, with Active being the
 * default 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum OrganizationStatus
    {
        [Display(Name = "Attiva")]
        Active,
        [Display(Name = "Inattiva")]
        Inactive,
        [Display(Name = "Sospesa")]
        Suspended,
        [Display(Name = "Cancellata")]
        Deleted
    }
}
