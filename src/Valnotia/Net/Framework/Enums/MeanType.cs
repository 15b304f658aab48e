/*
 * Whether an item is a good or a service.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum MeanType
    {
        [Display(Name = "Bene")]
        GOOD,
        [Display(Name = "Servizio")]
        SERVICE
    }
}
