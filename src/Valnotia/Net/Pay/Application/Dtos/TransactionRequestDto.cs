/*
 * Transfer shape of the payment request that started a transaction: terminal, cashier, payment and
 * channel types, value, pre-auth link, discount and tip options. TransactionMapper and
 * TransactionRequestDtoMapper both copy all fifteen properties to and from TransactionRequest.
 */
using ProjectR.Attributes;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Application.Dtos;

/// <summary>
/// Marks this class for ProjectR as the transfer shape of TransactionRequest. Value, PaymentType
/// and Type are non-nullable, so they carry their type defaults when the caller omits them.
/// </summary>
[Dto<TransactionRequest>]
public class TransactionRequestDto
{
    /// <summary>
    /// Gets or sets the terminal id.
    /// </summary>
    public string? TerminalId { get; set; }

    /// <summary>
    /// Gets or sets the cashier id.
    /// </summary>
    public string? CashierId { get; set; }

    /// <summary>
    /// Gets or sets the payment type.
    /// </summary>
    public PosPaymentType PaymentType { get; set; }

    /// <summary>
    /// Gets or sets the value of the transaction.
    /// </summary>
    public int Value { get; set; }

    /// <summary>
    /// Gets or sets the additional data.
    /// </summary>
    public string? AdditionalData { get; set; }

    /// <summary>
    /// Gets or sets the alternative payment channel type.
    /// </summary>
    public AltPaymentChannelType? ChannelType { get; set; }

    /// <summary>
    /// Gets or sets the fidelty code on the receipt
    /// </summary>
    public string? FidelityCode { get; set; }

    /// <summary>
    /// Gets the transaction type.
    /// </summary>
    public PosTransactionType Type { get; set; }

    /// <summary>
    /// Gets the pos id.
    /// </summary>
    public string? PosId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether it works also in the case of empty values.
    /// </summary>
    public bool? Extended { get; set; }

    /// <summary>
    /// Copied unchanged in both directions by both mappers.
    /// </summary>
    public string? AdditionalDataGT { get; set; }

    /// <summary>
    /// Gets or sets the pre auth transaction reference.
    /// </summary>
    public string? IdPreAuth { get; set; }

    /// <summary>
    /// Gets or sets the pre auth payment type.
    /// </summary>
    public PosPreAuthPaymentType? PreAuthPaymentType { get; set; }

    /// <summary>
    /// Gets or sets the amount to discount.
    /// </summary>
    public int? DiscountableValue { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether use tip.
    /// </summary>
    public bool? UseTip { get; set; }
}
