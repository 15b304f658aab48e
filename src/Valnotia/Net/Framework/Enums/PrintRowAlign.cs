/*
 * Horizontal alignment of a printed row: left, center or right, with Left being 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum PrintRowAlign
    {
        [Display(Name = "Sinistra")]
        Left,
        [Display(Name = "Centro")]
        Center,
        [Display(Name = "Destra")]
        Right
    }
}
