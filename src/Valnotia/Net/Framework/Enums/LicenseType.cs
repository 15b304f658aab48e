/*
 * Licence tier: free, demo or standard, each with an Italian label, with Free being 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum LicenseType
    {
        [Display(Name = "Gratuito")]
        Free,
        [Display(Name = "Demo")]
        Demo,
        [Display(Name = "Standard")]
        Standard
    }
}
