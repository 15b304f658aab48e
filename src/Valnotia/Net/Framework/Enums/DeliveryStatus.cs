/*
 * Outcome of a delivery attempt; members are numbered implicitly from 0, so Sent is the default
 * value.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum DeliveryStatus
    {
        [Display(Name = "Inviato")]
        Sent,
        [Display(Name = "Fallito")]
        Failed,
        [Display(Name = "Bounced")]
        Bounced,
        [Display(Name = "Sconosciuto")]
        Unknown,
    }
}
