/*
 * Pre-authorisation steps with fixed numbers 1 to 5 and 9; the default value 0 names no member.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Pay.Drivers.Base.enums;

public enum PosPreAuthPaymentType
{
    Apertura = 1,
    Estensione = 2,
    Chiusura = 3,
    DelayCharge = 4,
    NoShow = 5,
    Storno = 9,
}
