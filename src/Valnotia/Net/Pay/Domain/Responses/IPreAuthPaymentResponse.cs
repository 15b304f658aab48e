/*
 * Result of a pre-authorisation. It repeats most payment result fields and adds card details,
 * voucher fields, IdPreAuth and the PreAuthPaymentType it answers. Only Success and Completed are
 * settable, so a caller can mark the outcome after the result is built, and everything else is
 * read-only.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Responses
{
    public interface IPreAuthPaymentResponse
    {
        string TerminalId { get; }

        string CommandCode { get; }

        bool Success { get; set; }

        string CodeTypeTransaction { get; }

        /// <summary>
        /// Held as a string, the same type as the request's IdPreAuth.
        /// </summary>
        string IdPreAuth { get; }

        string TypeCard { get; }

        string DescriptionCard { get; }
        string CircuitCard { get; }
        string IdAcquirer { get; }

        string Stan { get; }

        int OnlineProgressive { get; }

        string Pan { get; }

        string HostAuthCode { get; }

        DateTime? Date { get; }

        string Error { get; }

        string ActionCode { get; }

        int? Value { get; }

        bool? IsCurrencyChange { get; }

        int? ConversionRate { get; }

        string CurrencyCode { get; }

        string OutcomeDescription { get; }

        string VoucherCode { get; }

        string DetailVoucher { get; }

        string DescriptionVoucher { get; }

        string ProviderCode { get; }

        string ProviderName { get; }
        string AdditionalInfo { get; }
        string Receipt { get; }

        PosPreAuthPaymentType PreAuthPaymentType { get; }
        bool Completed { get; set; }
    }
}
