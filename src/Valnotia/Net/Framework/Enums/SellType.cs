/*
 * Kinds of sale: normal, free, advance payment or single-use coupon, each labelled; NORMAL, being
 * 0, is the default.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum SellType
{
    [Display(Name="Normale")]
    NORMAL,
    [Display(Name="Omaggio")]
    FREE,
    [Display(Name="Acconto")]
    ADVANCE_PAYMENT,
    [Display(Name="Coupon monouso")]
    COUPON_SINGLE_USE,
}
