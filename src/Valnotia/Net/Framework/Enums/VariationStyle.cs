/*
 * How a variation changes an item: added, removed, more of, less of or modified, each with a
 * Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum VariationStyle
{
    [Display(Name="Aggiunta")]
    Addition,
    [Display(Name="Rimozione")]
    Removal,
    [Display(Name="Abbondanza")]
    PlentyOf,
    [Display(Name="Scarsità")]
    LittleOf,
    [Display(Name="Modifica")]
    Modification
}
