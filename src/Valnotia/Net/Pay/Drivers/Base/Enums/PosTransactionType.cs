/*
 * Kinds of card-terminal transaction; Payment, being 0, is the default.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Pay.Drivers.Base.Enums;

public enum PosTransactionType
{
    Payment,
    Refund,
    Cancel,
    PreAuthPayment,
    AssetsRequest
}
