/*
 * An order is either open or sent, with Open being the default 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum OrderState
    {
        [Display(Name = "Aperto")]
        Open,
        [Display(Name = "Inviato")]
        Sent,
    }
}
