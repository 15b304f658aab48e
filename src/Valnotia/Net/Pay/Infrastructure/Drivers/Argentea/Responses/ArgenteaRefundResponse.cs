/*
 * Holds the result of a refund as settable properties behind IRefundResponse. It is internal, so
 * only this assembly can create it or use it as its concrete type.
 */
using System;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;

internal class ArgenteaRefundResponse : IRefundResponse
{
    public bool Completed { get; set; }
    public string? TerminalId { get; set; }
    public string? CommandCode { get; set; }
    public bool Success { get; set; }
    public PosPaymentType PaymentType { get; set; }
    public string? IdAcquirer { get; set; }
    public string? Stan { get; set; }
    public int OnlineProgressive { get; set; }
    public string? Pan { get; set; }
    public string? HostAuthCode { get; set; }
    /// <summary>
    /// No constructor sets Date, so it stays null until assigned, unlike the payment and
    /// pre-authorisation responses, which default it to the local time.
    /// </summary>
    public DateTime? Date { get; set; }
    public string? Error { get; set; }
    public string? ActionCode { get; set; }
    public int? Value { get; set; }
    public bool? IsCurrencyChange { get; set; }
    public string? OutcomeDescription { get; set; }
    public int? ConversionRate { get; set; }
    public string? Receipt { get; set; }
    public string? CurrencyCode { get; set; }
    public string? DetailVoucher { get; set; }
    public string? ProviderCode { get; set; }
    public string? ProviderName { get; set; }
    public string? AdditionalInfo { get; set; }
    public string? CodeTypeTransaction { get; set; }
}
