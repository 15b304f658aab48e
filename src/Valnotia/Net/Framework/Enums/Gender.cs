/*
 * Gender of a person, with Unknown as a third choice; M is the default.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum Gender
    {
        [Display(Name = "Maschio")]
        M,
        [Display(Name = "Femmina")]
        F,
        [Display(Name = "Sconosciuto")]
        Unknown
    }
}
