/*
 * Transfer shape of a stored payment transaction. It holds the original request, host and acquirer
 * results, receipt, amounts and audit fields. Almost every field is nullable so a partially filled
 * dto can be sent for building. TransactionMapper then supplies defaults for Id, Success,
 * OnlineProgressive and ExtraLines.
 */
using System.Collections.Generic;
using Valnotia.CleanCore.Application.Dtos;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Application.Dtos;

public class TransactionDto : EntityDto<string, TransactionDto>, IEntityDto<string, TransactionDto>
{
    public string? ZTUid { get; set; }
    /// <summary>
    /// Declared non-null but left null here; TransactionMapper also sets it to null when the record
    /// has no request.
    /// </summary>
    public TransactionRequestDto Request { get; set; } = null!;
    /// <summary>
    /// When building a record, null here becomes false, so an unknown outcome is stored as a
    /// failure.
    /// </summary>
    public bool? Success { get; set; }
    public string? IdAcquirer { get; set; }
    public string? Stan { get; set; }
    /// <summary>
    /// When building a record, null here becomes 0.
    /// </summary>
    public int? OnlineProgressive { get; set; }
    public string? Pan { get; set; }
    public string? HostAuthCode { get; set; }
    public DateTime? Date { get; set; }
    public string? Error { get; set; }
    public string? ActionCode { get; set; }
    public bool? IsCurrencyChange { get; set; }
    public int? ConversionRate { get; set; }
    public string? CurrencyCode { get; set; }
    public string? OutcomeDescription { get; set; }
    public string? DetailVoucher { get; set; }
    /// <summary>
    /// Only filled when projecting a record; building ignores it.
    /// </summary>
    public VoucherDetails? VoucherDetails { get; set; }
    public string? ProviderCode { get; set; }
    public string? ProviderName { get; set; }
    public string? AdditionalInfo { get; set; }
    /// <summary>
    /// Hides the base entity's Id with a nullable one, which is also the IEntityDto Id (so the
    /// route id that an update sets reaches it). TransactionMapper reads and writes this property,
    /// and a null value makes building generate a new Ulid.
    /// </summary>
    public new string? Id { get; set; }
    /// <summary>
    /// These audit fields are filled by projection only; values sent in are not copied onto the
    /// built record.
    /// </summary>
    public DateTimeOffset? CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public DateTimeOffset? LastModifiedAt { get; set; }
    public string? LastModifiedBy { get; set; }
    public DateTimeOffset? DeletedAt { get; set; }
    public string? DeletedBy { get; set; }

    /// <summary>
    /// Receipt of the transaction.
    /// </summary>
    public string? Receipt { get; set; }

    /// <summary>
    /// Gets the rows of the receipt.
    /// </summary>
    public List<string>? ReceiptRows => Receipt.GetReceiptRows();

    /// <summary>
    /// Id of the terminal where the transaction was made.
    /// </summary>
    public string? TerminalId { get; set; }

    /// <summary>
    /// Total amount of the transaction.
    /// </summary>
    public int? Amount { get; set; }

    /// <summary>
    /// Id of the pre auth related to the transaction if this is a pre auth completion.
    /// </summary>
    public string? IdPreAuth { get; set; }

    /// <summary>
    /// List of extra lines to print on the print depending on the extra data included in the POS response (eg. IsCashback, ..).
    /// </summary>
    public List<ExtraLine> ExtraLines { get; set; } = [];

    /// <summary>
    /// If a discount is applied this contains the amount of the transaction discounted.
    /// </summary>
    public int? DiscountedValue { get; set; }

    /// <summary>
    /// If a tip is applied this contains the tip amount.
    /// </summary>
    public int? Tip { get; set; }
}
