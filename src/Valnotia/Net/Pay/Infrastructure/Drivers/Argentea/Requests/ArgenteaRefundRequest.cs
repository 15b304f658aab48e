/*
 * Renders a refund request whose string holds only the terminal id.
 */
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;

public class ArgenteaRefundRequest : IRefundRequest, IProtocolRequest 
{
    public string? TerminalId { get; set; }
    public string? CashierId { get; set; }
    public string? AdditionalData { get; set; }
    public PosPaymentType PaymentType { get; set; }
    public int Value { get; set; }
    public string ToProtocol()
    {
        // Same layout as the cancel string: the zero-padded 8-digit TerminalId plus 0S, so 1234
        // gives 000012340S.
        return TerminalId!.PadLeft((int)PosMessageSizes.TerminalId, '0') + "0S";
    }
}
