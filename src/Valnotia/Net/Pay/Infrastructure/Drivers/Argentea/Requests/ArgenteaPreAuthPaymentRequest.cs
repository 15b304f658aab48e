/*
 * Renders a pre-authorisation request as a fixed-width string that carries its two additional data
 * fields.
 */
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;

public class ArgenteaPreAuthPaymentRequest : IPreAuthPaymentRequest, IProtocolRequest
{
    public string? TerminalId { get; set; }
    public PosPreAuthPaymentType PreAuthPaymentType { get; set; }
    public int Value { get; set; }
    public string? AdditionalData { get; set; }
    public string? AdditionalDataGT { get; set; }
    public string? IdPreAuth { get; set; }

    public string ToProtocol()
    {
        // Matches the payment layout up to Value, then adds 1 and both data fields right-padded
        // with zeros to 128, for 275 characters. Both fields must be non-null, and longer values
        // are not cut.
        return $"{TerminalId!.PadLeft((int)PosMessageSizes.TerminalId, '0')}0I{Value.ToString().PadLeft(8, '0')}1{AdditionalData!.PadRight((int)PosMessageSizes.AdditionalDyanmicData, '0')}{AdditionalDataGT!.PadRight((int)PosMessageSizes.AdditionalDyanmicData, '0')}";
    }
}
