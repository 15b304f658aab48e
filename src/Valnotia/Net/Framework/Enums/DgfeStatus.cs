/*
 * Fill level of the DGFE, from OK through nearly full (WARNING) to FULL.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum DgfeStatus
    {
        [Display(Name = "OK")]
        OK,
        [Display(Name = "Quasi pieno")]
        WARNING,
        [Display(Name = "Pieno")]
        FULL
    }
}
