/*
 * Holds the result of a payment on the terminal as settable properties behind IPaymentResponse.
 * Only two members are derived: ReceiptRows, which is rebuilt from Receipt on every read, and
 * Date, which starts at the local time of construction.
 */
using System;
using System.Collections.Generic;
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;

public partial class ArgenteaPaymentResponse : IPaymentResponse
{
    public ArgenteaPaymentResponse()
    {
        // Date holds a value even if nothing later sets it; the refund response has no such
        // default.
        Date = DateTime.Now;
    }

    public string? ZtUid { get; set; }
    public bool Completed { get; set; }
    public string? TerminalId { get; set; }
    public string? CommandCode { get; set; }
    public bool Success { get; set; }
    public PosPaymentType PaymentType { get; set; }
    public string? IdAcquirer { get; set; }
    public string? Stan { get; set; }
    public int OnlineProgressive { get; set; }
    public DateTime? Date { get; set; }
    public string? Error { get; set; }
    public string? ActionCode { get; set; }
    public int? Value { get; set; }
    public bool? IsCurrencyChange { get; set; }
    public int? ConversionRate { get; set; }
    public string? Receipt { get; set; }
    /// <summary>
    /// Recomputed from Receipt on every read through GetReceiptRows, so changing Receipt changes
    /// the rows.
    /// </summary>
    public List<string> ReceiptRows => Receipt.GetReceiptRows();
    public string? CurrencyCode { get; set; }
    public string? MessageType { get; set; }
    public string? DetailVoucher { get; set; }
    public string? ProviderCode { get; set; }
    public string? ProviderName { get; set; }
    public string? AdditionalInfo { get; set; }
    public string? CodeTypeTransaction { get; set; }
    public int? TransactionValue { get; set; }
    public int? TransactionValueDecimals { get; set; }
    public bool? Extended { get; set; }
    public string? ExtraMessages { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<ExtraLine> ExtraLines { get; set; } = [];
}
