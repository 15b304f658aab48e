/*
 * Two unit families, Um and Size, each with a Display label; Um is 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum UnitFamily
{
    [Display(Name="Unità di misura")]
    Um,
    [Display(Name="Dimension")]
    Size
}
