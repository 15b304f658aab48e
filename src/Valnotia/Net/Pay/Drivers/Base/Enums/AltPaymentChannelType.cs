/*
 * Alternative payment channels for card-terminal payments, with no Display labels; the first
 * member is 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Pay.Drivers.Base.Enums;
public enum AltPaymentChannelType
{
    Satispay,
    Bitcoin,
    Tinaba,
    Alipay,
    Wechat,
    Postepay,
    BancomatPay,
    CibusPay,
    Bobipa,
    Faip,
    Jpay,
    UnionPay,
    UnionPayQrCode,
}
