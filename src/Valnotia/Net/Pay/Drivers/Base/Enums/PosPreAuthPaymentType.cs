/*
 * Pre-authorisation steps with fixed numbers 1 to 5 and 9; the default value 0 is UnAuthorized, no
 * step chosen.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Pay.Drivers.Base.Enums;

public enum PosPreAuthPaymentType
{
    UnAuthorized = 0,
    Apertura = 1,
    Estensione = 2,
    Chiusura = 3,
    DelayCharge = 4,
    NoShow = 5,
    Storno = 9,
}
