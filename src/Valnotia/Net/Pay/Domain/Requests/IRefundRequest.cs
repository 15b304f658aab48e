/*
 * Refund inputs, all read-only except AdditionalData, which may be set after the request is built.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Requests
{
    public interface IRefundRequest
    {
        string TerminalId { get; }

        string CashierId { get; }

        int Value { get; }

        PosPaymentType PaymentType { get; }

        string AdditionalData { get; set; }
    }
}
