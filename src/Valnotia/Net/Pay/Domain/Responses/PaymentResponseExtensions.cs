/*
 * Builds the ZTUid payload text from a payment response and an amount. It concatenates the
 * terminal id, the date as yyyyMMddHHmm, the amount and the host auth code, with no separators. A
 * missing terminal id, date or auth code gives a validation error instead.
 */
using ErrorOr;

namespace Valnotia.Net.Pay.Domain.Responses;

public static class PaymentResponseExtensions
{
    public static ErrorOr<string> CalculateZTUidPayload(this IPaymentResponse response, int amount)
    {
        if (response.TerminalId == null
            || response.Date == null
            || response.HostAuthCode == null)
        {
            return Error.Validation("Impossible", "Data is not sufficient to calculate ZTUid");
        }
        
        var valueText = $"{amount}";
        var txt = $"{response.TerminalId}{response.Date.Value:yyyyMMddHHmm}{valueText}{response.HostAuthCode}";
        
        // The date part is always 12 characters, so the terminal id and auth code together must
        // add at least 12 more. For amount 1500 the minimum total is 20 + 4 + 4 = 28.
        if (txt.Length < 20 + valueText.Length + 4)
        {
            return Error.Validation("Invalid.Input", "Data collected is inconsistent to calculate ZTUid");
        }

        return txt;
    }
}
