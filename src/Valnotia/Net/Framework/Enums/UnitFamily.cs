/*
 * Unit families, Um and Size, then Metric and Imperial as UnitExtension.GetUnitFamily gives them,
 * each with a Display label; Um is 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum UnitFamily
{
    [Display(Name="Unità di misura")]
    Um,
    [Display(Name="Dimension")]
    Size,
    [Display(Name="Metrico")]
    Metric,
    [Display(Name="Imperiale")]
    Imperial
}
