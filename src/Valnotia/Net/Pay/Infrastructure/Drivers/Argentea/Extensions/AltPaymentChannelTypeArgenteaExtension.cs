/*
 * Maps each alternative payment channel to the code the terminal protocol uses for it.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Extensions;

public static class AltPaymentChannelTypeArgenteaExtension
{
    public static string ToArgenteaProtocol(this AltPaymentChannelType channelType)
    {
        // There is no default arm, so a channel not listed here throws SwitchExpressionException.
        // Codes 12 and 13 are two characters long; the rest are one.
        return channelType switch
        {
            AltPaymentChannelType.Alipay => "4",
            AltPaymentChannelType.Bobipa => "3",
            AltPaymentChannelType.BancomatPay => "6",
            AltPaymentChannelType.Faip => "7",
            AltPaymentChannelType.Jpay => "8",
            AltPaymentChannelType.Satispay => "9",
            AltPaymentChannelType.UnionPay => "12",
            AltPaymentChannelType.UnionPayQrCode => "13",
        };
    }
}
