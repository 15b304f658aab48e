/*
 * Categories under which widgets are grouped: bill, orders, payments, turn, promotions, fiscal and
 * base, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum WidgetGroup
{
    [Display(Name="Conto")]
    Bill,
    [Display(Name="Ordini")]
    Order,
    [Display(Name="Pagamenti")]
    Payment,
    [Display(Name="Turno")]
    Turn,
    [Display(Name="Promozioni")]
    Fidelity,
    [Display(Name="Fiscali")]
    Fiscal,
    [Display(Name="Base")]
    Base
}
