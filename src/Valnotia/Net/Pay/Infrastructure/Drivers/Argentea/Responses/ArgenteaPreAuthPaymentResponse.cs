/*
 * Holds the result of a pre-authorisation as settable properties behind IPreAuthPaymentResponse.
 * Unlike the payment response, it keeps Receipt only as raw text with no derived row list. It adds
 * card and pre-authorisation identifiers such as IdPreAuth, CircuitCard and TypeCard.
 */
using System;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;

public class ArgenteaPreAuthPaymentResponse : IPreAuthPaymentResponse
{
    public ArgenteaPreAuthPaymentResponse()
    {
        // Date defaults to the local time at construction, so it is not null unless a caller sets
        // it to null.
        Date = DateTime.Now;
    }

    public bool Completed { get; set; }
    public string? TerminalId { get; set; }
    public string? CommandCode { get; set; }
    public bool Success { get; set; }
    public PosPreAuthPaymentType PreAuthPaymentType { get; set; }
    public string? IdAcquirer { get; set; }
    public string? Stan { get; set; }
    public int OnlineProgressive { get; set; }
    public string? Pan { get; set; }
    public string? DescriptionResponse { get; set; }
    public string? HostAuthCode { get; set; }
    public DateTime? Date { get; set; }
    public string? Error { get; set; }
    public string? Data { get; set; }
    public string? ActionCode { get; set; }
    public int? Value { get; set; }
    public bool? IsCurrencyChange { get; set; }
    public int? ConversionRate { get; set; }
    public string? Receipt { get; set; }
    public string? CurrencyCode { get; set; }
    public string? MessageType { get; set; }
    public string? OutcomeDescription { get; set; }
    public string? VoucherCode { get; set; }
    public string? DetailVoucher { get; set; }
    public string? ProviderCode { get; set; }
    public string? ProviderName { get; set; }
    public string? AdditionalInfo { get; set; }
    public string? DescriptionVoucher { get; set; }
    public string? CodeTypeTransaction { get; set; }
    /// <summary>
    /// Shares its name with the property on ArgenteaPreAuthPaymentRequest, so a value read here can
    /// be set on a later request.
    /// </summary>
    public string? IdPreAuth { get; set; }
    public string? CircuitCard { get; set; }
    public string? TypeCard { get; set; }
    public string? DescriptionCard { get; set; }
}
