/*
 * Role of an organization in the sales chain: merchant, dealer, distributor, or a distributor's
 * dealer, explicitly numbered from 0 to 3.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum OrganizationType
    {
        [Display(Name = "Esercente")]
        CUSTOMER = 0,
        [Display(Name = "Concessionario")]
        DEALER = 1,
        [Display(Name = "Distributore")]
        DISTRIBUTOR = 2,
        [Display(Name = "Concessionario del Distributore")]
        DISTRIBUTOR_DEALER = 3
    }
}
