/*
 * Grid or list layout, each with a Display label; GRID is 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum ViewType
{
    [Display(Name="Griglia")]
    GRID,
    [Display(Name="Elenco")]
    LIST,
}
