/*
 * Receipt paper width, either 80 mm (the default 0) or 57 mm.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum PaperSize
    {
        [Display(Name = "80mm")]
        MM80,
        [Display(Name = "57mm")]
        MM57
    }
}
