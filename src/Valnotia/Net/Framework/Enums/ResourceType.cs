/*
 * Names kinds of resource, such as tables, operators, printers, drawers and terminals, each with a
 * plural Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum ResourceType
{
    /// <summary>
    /// NONE is 0, so an unset value reads as no resource kind.
    /// </summary>
    [Display(Name="Nessuno")]
    NONE,
    [Display(Name="Tavoli")]
    TABLE,
    [Display(Name="Operatori")]
    OPERATOR,
    [Display(Name="Strutture")]
    STRUCTURE,
    [Display(Name="Dispositivi")]
    APPLIANCE,
    [Display(Name="Fattorini")]
    DELIVERYBOY,
    [Display(Name="Stampanti")]
    PRINTER,
    [Display(Name="Palmari")]
    HANDHELD,
    [Display(Name="Cassetti")]
    DRAWER,
    [Display(Name="Totem")]
    TOTEM,
    [Display(Name="Terminali")]
    TERMINAL,
    [Display(Name="POS")]
    POS
}
