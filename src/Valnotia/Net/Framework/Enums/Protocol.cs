/*
 * Selects the card-terminal protocol, or a simulator, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum Protocol
{
    [Display(Name="Argentea")]
    Argentea,
    [Display(Name="Protocollo 17")]
    Protocol17,
    [Display(Name="Simulatore")]
    Simulator
}
