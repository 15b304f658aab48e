/*
 * Read-only inputs for a pre-authorisation. PreAuthPaymentType picks the kind of operation, and
 * IdPreAuth is a string like the IdPreAuth in IPreAuthPaymentResponse.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Requests
{
    public interface IPreAuthPaymentRequest
    {
        string TerminalId { get; }

        public int Value { get; }

        public string AdditionalData { get; }

        public string AdditionalDataGT { get; }

        public PosPreAuthPaymentType PreAuthPaymentType { get; }

        public string IdPreAuth { get; }
    }
}
