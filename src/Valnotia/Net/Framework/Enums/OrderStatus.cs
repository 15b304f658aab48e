/*
 * Payment state of an order: pending, paid, canceled or expired, with PENDING being the default 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum OrderStatus
    {
        [Display(Name = "In attesa")]
        PENDING,
        [Display(Name = "Pagato")]
        PAID,
        [Display(Name = "Annullato")]
        CANCELED,
        [Display(Name = "Scaduto")]
        EXPIRED
    }
}
