/*
 * Font for a printed row, either Font A or Font B.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum PrintRowFont
    {
        [Display(Name = "Font A")]
        FontA,
        [Display(Name = "Font B")]
        FontB
    }
}
