/*
 * Reasons for a suspension: missed payment, violation or other, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum SuspensionReason
{
    [Display(Name="Mancato Pagamento")]
    Payment, 
    [Display(Name="Violazione")]
    Violation, 
    [Display(Name="Altro")]
    Other
}
