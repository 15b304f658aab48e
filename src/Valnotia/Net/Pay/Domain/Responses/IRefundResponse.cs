/*
 * Result of a refund, with the same identifiers, amount and currency fields as a payment result.
 * Unlike the payment result, Success is read-only here, and only Completed can be set after
 * creation.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Responses
{

    public interface IRefundResponse
    {

        bool Completed { get; set; }

        string TerminalId { get; }

        string CommandCode { get; }

        bool Success { get; }

        string Pan { get; }
        string HostAuthCode { get; }

        string IdAcquirer { get; }
        DateTime? Date { get; }

        PosPaymentType PaymentType { get; }

        string Stan { get; }

        int OnlineProgressive { get; }

        string Error { get; }

        string ActionCode { get; }

        /// <summary>
        /// Nullable, so a result can carry no amount.
        /// </summary>
        int? Value { get; }

        bool? IsCurrencyChange { get; }

        string OutcomeDescription { get; }

        int? ConversionRate { get; }

        string Receipt { get; }

        string CurrencyCode { get; }

        string DetailVoucher { get; }

        string ProviderCode { get; }

        string ProviderName { get; }

        string AdditionalInfo { get; }
    }

}
