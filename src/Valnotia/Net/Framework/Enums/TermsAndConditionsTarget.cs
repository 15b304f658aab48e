/*
 * What a terms-and-conditions text covers: service use, privacy or a licence order, each labelled.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum TermsAndConditionsTarget
{
    [Display(Name="Utilizzo del servizio")]
    ServiceUse,
    [Display(Name="Privacy")]
    Privacy,
    [Display(Name="Ordine di licenza")]
    LicenseOrder
}
