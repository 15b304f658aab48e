/*
 * Holds a terminal's reply to a cancel request as a plain settable object behind ICancelResponse;
 * it has no logic, so every value is whatever the parser assigns.
 */
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;

internal class ArgenteaCancelResponse : ICancelResponse
{
    public bool Completed { get; set; }
    public string? TerminalId { get; set; }
    public string? CommandCode { get; set; }
    public bool Success { get; set; }
    /// <summary>
    /// The payment type enum lives in another namespace and is written fully qualified because it
    /// is not imported.
    /// </summary>
    public Valnotia.Net.Pay.Drivers.Base.Enums.PosPaymentType PaymentType { get; set; }
    public string? IdAcquirer { get; set; }
    public string? Stan { get; set; }
    /// <summary>
    /// Unlike Value and ConversionRate, this is non-nullable and reads 0 when never set.
    /// </summary>
    public int OnlineProgressive { get; set; }
    public string? Pan { get; set; }
    public string? HostAuthCode { get; set; }
    public DateTime? Date { get; set; }
    public string? Error { get; set; }
    public string? ActionCode { get; set; }
    public int? Value { get; set; }
    public bool? IsCurrencyChange { get; set; }
    public string? OutcomeDescription { get; set; }
    public int? ConversionRate { get; set; }
    public string? Receipt { get; set; }
    public string? CurrencyCode { get; set; }
    public string? VoucherCode { get; set; }
    public string? DetailVoucher { get; set; }
    public string? ProviderCode { get; set; }
    public string? DescriptionVoucher { get; set; }
    public string? AdditionalInfo { get; set; }
}
