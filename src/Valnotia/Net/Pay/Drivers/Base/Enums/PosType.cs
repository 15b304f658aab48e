/*
 * Card-terminal driver kinds, each with a Display label naming its protocol; Argentea is 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Pay.Drivers.Base.Enums;
public enum PosType
{
    [Display(Name = "Protocollo 25 (Argentea)")]
    Argentea,
    [Display(Name = "Protocollo 17 (Ingenico)")]
    Ingenico,
    [Display(Name = "Simulatore")]
    Simulator,
    [Display(Name = "Nexi")]
    Nexi
};
