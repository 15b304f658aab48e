/*
 * Cancellation kinds Card, Mute and Nocard, with no Display labels; Card is 0.
 */
using System.ComponentModel.DataAnnotations;
namespace Valnotia.Net.Pay.Drivers.Base.Enums;

public enum CancelType
{
    Card,
    Mute, 
    Nocard
}
