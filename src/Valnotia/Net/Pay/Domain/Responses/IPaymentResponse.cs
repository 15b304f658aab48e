/*
 * Result of a card payment, mostly read-only. ZtUid, Completed, Success, DiscountedValue,
 * ExtraLines and Tip have setters, so callers can adjust or add these after the result is created.
 * Amounts are ints, and the nullable ones may be missing.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Responses
{

    public interface IPaymentResponse
    {
        string ZtUid { get; set; }

        bool Completed { get; set; }

        string TerminalId { get; }

        string CommandCode { get; }

        bool Success { get; set; }

        PosPaymentType PaymentType { get; }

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

        string DetailVoucher { get; }
        string ProviderCode { get; }

        string ProviderName { get; }
        string AdditionalInfo { get; }
        string Receipt { get; }

        List<string> ReceiptRows { get; }

        bool? Extended { get; }

        int? DiscountedValue { get; set; }

        List<ExtraLine> ExtraLines { get; set; }
        public int? Tip { get; set; } 
    }

    /// <summary>
    /// Line kinds with explicit values that skip 3 to 8, so casting any other int gives an unnamed
    /// value.
    /// </summary>
    public enum ExtraLineType
    {
        Normal = 0,
        DoubleHeight = 1,
        Condensed = 2,
        BarCode = 9
    }

}
