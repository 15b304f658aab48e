/*
 * Kinds of terminal: handheld, cash desk or kiosk, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum TerminalType
{
    [Display(Name="Palmare")]
    HandHeld,
    [Display(Name="Cassa")]
    CashDesk,
    [Display(Name="Kiosk")]
    Kiosk
}
