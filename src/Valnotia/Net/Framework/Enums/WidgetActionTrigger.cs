/*
 * Gesture that fires a widget action: tap, long tap or double tap, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum WidgetActionTrigger
{
    [Display(Name="Tocco")]
    OnClick,
    [Display(Name="Tocco prolungato")]
    OnLongClick,
    [Display(Name="Tocco Doppio")]
    OnDoubleClick
}
