/*
 * When VAT becomes chargeable: immediate, deferred or split, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum VatChargeability
{
    [Display(Name="Immediata")]
    Immediate,
    [Display(Name="Differita")]
    Deferred,
    [Display(Name="Scissione")]
    Split
}
