/*
 * Size steps X1 to X8 for a printed row; implicit numbering makes each value one less than its
 * step number, with X1 being 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum PrintRowSize
    {
        [Display(Name = "X1")]
        X1,
        [Display(Name = "X2")]
        X2,
        [Display(Name = "X3")]
        X3,
        [Display(Name = "X4")]
        X4,
        [Display(Name = "X5")]
        X5,
        [Display(Name = "X6")]
        X6,
        [Display(Name = "X7")]
        X7,
        [Display(Name = "X8")]
        X8
    }
}
