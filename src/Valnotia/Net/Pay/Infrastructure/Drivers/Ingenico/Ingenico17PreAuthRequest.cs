/*
 * Renders a pre-authorisation command as fixed-position text: zero-padded terminal id, command
 * letters, an eight-digit amount, a fixed 1, then two 128-character data fields right-padded with
 * zeros.
 */
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico
{
    internal class Ingenico17PreAuthRequest : IPreAuthPaymentRequest, IProtocolRequest
    {
        public string TerminalId { get; set; }
        public PosPreAuthPaymentType PreAuthPaymentType { get; set; }
        public int Value { get; set; }
        public string AdditionalData { get; set; }
        public string AdditionalDataGT { get; set; }
        public string IdPreAuth { get; set; }

        public String ToProtocol()
        {
            // Padding never truncates, so longer values lengthen the message, and a null
            // TerminalId or data field throws.
            return $"{TerminalId.PadLeft(8, '0')}0I{Value.ToString().PadLeft(8, '0')}1{AdditionalData.PadRight(128, '0')}{AdditionalDataGT.PadRight(128, '0')}";
        }
    }
}
