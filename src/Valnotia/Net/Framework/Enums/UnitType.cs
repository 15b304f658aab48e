/*
 * What a unit measures: plain units, series, volume, area, length, capacity, weight or duration,
 * each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum UnitType
{
    [Display(Name="Unità")]
    Unit,
    [Display(Name="Serie")]
    Serie,
    [Display(Name="Volume")]
    Volume,
    [Display(Name="Area")]
    Area,
    [Display(Name="Lunghezza")]
    Length,
    [Display(Name="Capacità")]
    Capacity,
    [Display(Name="Peso")]
    Weight,
    [Display(Name="Durata")]
    Duration
}
