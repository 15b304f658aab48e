/*
 * Whether a sale is served or takeaway; SERVED is 0 and the default.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum SellingMethod
{
    [Display(Name="Servito")]
    SERVED,
    [Display(Name="Asporto")]
    TAKEAWAY,
}
