/*
 * Kinds of line on a bill, covering normal sales, department sales, returns, cover charges,
 * fidelity top-ups, discounts, surcharges and tobacco. Members are numbered implicitly, so
 * Standard is the default value 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum ItemType
    {
        [Display(Name = "Standard")]
        Standard,
        [Display(Name = "Vendita reparto")]
        DepartmentSell,
        [Display(Name = "Reso")]
        Returned,
        [Display(Name = "Coperto")]
        CoverCharge,
        [Display(Name = "Ricarica Fidelity")]
        FidelityCharge,
        [Display(Name = "Sconto")]
        Discount,
        [Display(Name = "Maggiorazione")]
        Surcharge,
        [Display(Name = "Tabacchi")]
        Tobacco,
    }
}
