/*
 * Holds a payment request and renders it as a fixed-width command string; of its properties, only
 * TerminalId and Value reach that string.
 */
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Extensions;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;

public class ArgenteaPaymentRequest : IPaymentRequest, IProtocolRequest
{
    public string? TerminalId { get; set; }
    public string? CashierId { get; set; }
    public PosPaymentType PaymentType { get; set; }
    public int Value { get; set; }
    public int? DiscountableValue { get; set; }
    public string? AdditionalData { get; set; }
    public AltPaymentChannelType? ChannelType { get; set; }
    public string? FidelityCode { get; set; }
    public string? ContractCode { get; set; }
    public bool? Extended { get; set; }
    public bool? UseTip { get; set; }

    public string ToProtocol()
    {
        // TerminalId and Value are each zero-padded to 8 with 0I between them, then come 0 and 35
        // zeros: TerminalId 12 and Value 1050 give 000000120I000010500 and 35 zeros, 54
        // characters. A Value of over 8 digits makes the string longer.
        return $"{TerminalId!.PadLeft((int)PosMessageSizes.TerminalId, '0')}0I{Value.ToString().PadLeft(8, '0')}0{"".PadLeft(9, '0')}{"".PadLeft(26, '0')}";
    }
}
