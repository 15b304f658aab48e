/*
 * Text styles a printed row may use, each with a Display label; None, being 0, is the default.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum RowStyle
{
    [Display(Name="Nessuno")]
    None, 
    [Display(Name="Font B")]
    FontB,
    [Display(Name="Grassetto")]
    Bold,
    [Display(Name="Corsivo")]
    Italic,
    [Display(Name="Sottolineato")]
    Underline,
    [Display(Name="Invertito")]
    Inverted
}
