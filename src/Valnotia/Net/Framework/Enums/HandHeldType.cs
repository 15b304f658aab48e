/*
 * Roles a handheld device can take, such as waiter, stock, booking or kitchen monitor, numbered
 * explicitly from 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{

    public enum HandHeldType
    {
        [Display(Name = "Cameriere")]
        Waiter = 0,
        [Display(Name = "Magazzino")]
        Stock = 1,
        [Display(Name = "Prenotazione")]
        Booking = 2,
        [Display(Name = "Monitor Cucina")]
        KitchenMonitor = 3
    }

}
