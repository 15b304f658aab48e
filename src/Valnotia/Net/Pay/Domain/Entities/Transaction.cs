/*
 * Payment-terminal transaction entity keyed by a Ulid string. It holds the originating request and
 * the outcome fields copied from terminal responses. One UpdateFrom method exists per response
 * kind, and each sets Success only when there is no error and the response is both completed and
 * successful. It can build the ZTUid payload from its own data once TerminalId, Date, HostAuthCode
 * and Amount are filled. Receipt rows and voucher details are derived on every read from Receipt
 * and DetailVoucher.
 */
using ErrorOr;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Domain.Entities;

public class Transaction : BaseEntity<string, Transaction>
{
    /// <summary>
    /// Initialised empty so readers never see null, even after the parameterless constructor.
    /// </summary>
    public List<ExtraLine> ExtraLines { get; set; } = [];
    
    public Transaction() : base(Ulid.NewUlid().ToString())
    {
    }

    public Transaction(TransactionRequest request) : base(Ulid.NewUlid().ToString())
    {
        Request = request;
    }

    /// <summary>
    /// Restores a transaction with a known id. A null extraLines argument is stored as an empty
    /// list.
    /// </summary>
    public Transaction(string id, TransactionRequest request, bool success, string idAcquirer, string stan, int onlineProgressive, string pan, string hostAuthCode, DateTime? date, string error, string actionCode, bool? isCurrencyChange, int? conversionRate, string currencyCode, string outcomeDescription, string voucherCode, string detailVoucher, string descriptionVoucher, string providerCode, string providerName, string additionalInfo, string receipt , string terminalId, int? amount, string idPreAuth, List<ExtraLine>? extraLines = null) : base(id)
    {
        Request = request;
        Success = success;
        IdAcquirer = idAcquirer;
        Stan = stan;
        OnlineProgressive = onlineProgressive;
        Pan = pan;
        HostAuthCode = hostAuthCode;
        Date = date;
        Error = error;
        ActionCode = actionCode;
        IsCurrencyChange = isCurrencyChange;
        ConversionRate = conversionRate;
        CurrencyCode = currencyCode;
        OutcomeDescription = outcomeDescription;
        DetailVoucher = detailVoucher;
        ProviderCode = providerCode;
        ProviderName = providerName;
        AdditionalInfo = additionalInfo;
        Receipt = receipt;
        TerminalId = terminalId;
        Amount = amount;
        IdPreAuth = idPreAuth;
        ExtraLines = extraLines ?? [];
    }
    
    /// <summary>
    /// Same payload as the response extension, but it takes the amount from this transaction. A
    /// null Amount is a validation error as well.
    /// </summary>
    public ErrorOr<string> CalculateZTUidPayload()
    {
        if (TerminalId == null || Date == null || HostAuthCode == null)
        {
            return ErrorOr.Error.Validation("Impossible", "Data is not sufficient to calculate ZTUid");
        }
        
        if (Amount == null)
        {
            return ErrorOr.Error.Validation("Impossible", "Data is not sufficient to calculate ZTUid");
        }
        
        var valueText = $"{Amount.Value}";
        var txt = TerminalId + Date.Value.ToString("yyyyMMddHHmm") + valueText + HostAuthCode;
        
        // Needs at least 24 characters besides the amount. For Amount 1500, txt must be at least
        // 28 characters long.
        if (txt.Length < 20 + valueText.Length + 4)
        {
            return ErrorOr.Error.Validation("Invalid.Input", "Data collected is inconsistent to calculate ZTUid");
        }

        return txt;
    }
    
	public string? ZTUid { get; set; }
	public int? Amount { get; set; }
	public string? IdPreAuth { get; set; }
    public string? TerminalId { get; set; }
    public TransactionRequest? Request { get; set; }
    public bool Success { get; set; }
    public string? IdAcquirer { get; set; }
    public string? Stan { get; set; }
    public int OnlineProgressive { get; set; }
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
    /// Parsed through VoucherDetails' implicit string conversion on each access. It is null when
    /// DetailVoucher is empty or does not match the voucher pattern.
    /// </summary>
    public VoucherDetails? VoucherDetails => DetailVoucher;
    public string? ProviderCode { get; set; }
    public string? ProviderName { get; set; }
    public string? AdditionalInfo { get; set; }
    public string? Receipt { get; set; }
    public int? DiscountedValue { get; set; }
    public int? Tip { get; set; }

    /// <summary>
    /// Recomputed from Receipt on every access. It is never null: a null Receipt gives an empty
    /// list.
    /// </summary>
    public List<string>? ReceiptRows => ReceiptExtensions.GetReceiptRows(Receipt);
    
    /// <summary>
    /// Without a Request the transaction is valid as is. Otherwise the request's validation errors
    /// are returned in place of the transaction.
    /// </summary>
    public override ErrorOr<Transaction> Validate()
    {
        if (this.Request != null)
        {
            return Request.Validate().Then(_ => this);
        }

        return this;
    }
    
    /// <summary>
    /// Copies every outcome field, including ZTUid and ExtraLines by reference, but leaves Request
    /// unchanged.
    /// </summary>
    public override ErrorOr<Transaction> InnerUpdate(Transaction entity)
    {
        Pan = entity.Pan;
        HostAuthCode = entity.HostAuthCode;
        Date = entity.Date;
        Error = entity.Error;
        ActionCode = entity.ActionCode;
        IsCurrencyChange = entity.IsCurrencyChange;
        ConversionRate = entity.ConversionRate;
        CurrencyCode = entity.CurrencyCode;
        OutcomeDescription = entity.OutcomeDescription;
        DetailVoucher = entity.DetailVoucher;
        ProviderCode = entity.ProviderCode;
        ProviderName = entity.ProviderName;
        AdditionalInfo = entity.AdditionalInfo;
        Success = entity.Success;
        Receipt = entity.Receipt;
        Stan = entity.Stan;
        OnlineProgressive = entity.OnlineProgressive;
        IdAcquirer = entity.IdAcquirer;
        TerminalId = entity.TerminalId;
        Amount = entity.Amount;
        IdPreAuth = entity.IdPreAuth;
        ZTUid = entity.ZTUid;
        ExtraLines = entity.ExtraLines;
        DiscountedValue = entity.DiscountedValue;
        Tip = entity.Tip;

        return this;
    }

    public ErrorOr<Transaction> UpdateFromPaymentResponse(IPaymentResponse paymentResponse)
    {
        Pan = paymentResponse.Pan;
        HostAuthCode = paymentResponse.HostAuthCode;
        // A response without a date gets the current local time. Date is therefore never null
        // after any UpdateFrom call, which satisfies the ZTUid date check.
        Date = paymentResponse.Date ?? DateTime.Now; 
        Error = paymentResponse.Error;
        ActionCode = paymentResponse.ActionCode;
        IsCurrencyChange = paymentResponse.IsCurrencyChange;
        ConversionRate = paymentResponse.ConversionRate;
        CurrencyCode = paymentResponse.CurrencyCode;
        OutcomeDescription = paymentResponse.OutcomeDescription;
        DetailVoucher = paymentResponse.DetailVoucher;
        ProviderCode = paymentResponse.ProviderCode;
        ProviderName = paymentResponse.ProviderName;
        AdditionalInfo = paymentResponse.AdditionalInfo;
        Stan = paymentResponse.Stan;
        OnlineProgressive = paymentResponse.OnlineProgressive;
        IdAcquirer = paymentResponse.IdAcquirer;
        TerminalId = paymentResponse.TerminalId;
        // Error must already be assigned above, because a terminal error message makes the
        // transaction unsuccessful even when the response reports success.
        Success = this.Error == null && paymentResponse.Completed && paymentResponse.Success;
        Receipt = paymentResponse.Receipt;
        Amount = paymentResponse.Value;
        // A null ExtraLines in the response is stored as an empty list.
        ExtraLines = paymentResponse.ExtraLines ?? [];
        DiscountedValue = paymentResponse.DiscountedValue;
        Tip = paymentResponse.Tip;

        return this;
    }


    /// <summary>
    /// Unlike the payment update, this leaves ExtraLines, DiscountedValue, Tip and IdPreAuth
    /// unchanged.
    /// </summary>
    public ErrorOr<Transaction> UpdateFromRefundResponse(IRefundResponse refundResponse)
    {
        Pan = refundResponse.Pan;
        HostAuthCode = refundResponse.HostAuthCode;
        Date = refundResponse.Date ?? DateTime.Now; 
        Error = refundResponse.Error;
        ActionCode = refundResponse.ActionCode;
        IsCurrencyChange = refundResponse.IsCurrencyChange;
        ConversionRate = refundResponse.ConversionRate;
        CurrencyCode = refundResponse.CurrencyCode;
        OutcomeDescription = refundResponse.OutcomeDescription;
        DetailVoucher = refundResponse.DetailVoucher;
        ProviderCode = refundResponse.ProviderCode;
        ProviderName = refundResponse.ProviderName;
        AdditionalInfo = refundResponse.AdditionalInfo;
        Stan = refundResponse.Stan;
        OnlineProgressive = refundResponse.OnlineProgressive;
        IdAcquirer = refundResponse.IdAcquirer;
        Success = this.Error == null && refundResponse.Completed && refundResponse.Success;
        Receipt = refundResponse.Receipt;
        TerminalId = refundResponse.TerminalId;
        Amount = refundResponse.Value;

        return this;
    }

    /// <summary>
    /// Copies a smaller set of fields. HostAuthCode, Amount and the currency and voucher fields
    /// keep their earlier values.
    /// </summary>
    public ErrorOr<Transaction> UpdateFromCancelResponse(ICancelResponse cancelResponse)
    {
        Pan = cancelResponse.Pan;
        Date = cancelResponse.Date ?? DateTime.Now;
        Error = cancelResponse.Error;
        ActionCode = cancelResponse.ActionCode;
        Stan = cancelResponse.Stan;
        OnlineProgressive = cancelResponse.OnlineProgressive;
        IdAcquirer = cancelResponse.IdAcquirer;
        TerminalId = cancelResponse.TerminalId;
        Success = this.Error == null && cancelResponse.Completed && cancelResponse.Success;
        Receipt = cancelResponse.Receipt;

        return this;
    }

    /// <summary>
    /// Like the payment update, but it also stores IdPreAuth from the response.
    /// </summary>
    public ErrorOr<Transaction> UpdateFromPreAuthPaymentResponse(IPreAuthPaymentResponse preAuthPaymentResponse)
    {
        Pan = preAuthPaymentResponse.Pan;
        HostAuthCode = preAuthPaymentResponse.HostAuthCode;
        Date = preAuthPaymentResponse.Date ?? DateTime.Now; 
        Error = preAuthPaymentResponse.Error;
        ActionCode = preAuthPaymentResponse.ActionCode;
        IsCurrencyChange = preAuthPaymentResponse.IsCurrencyChange;
        ConversionRate = preAuthPaymentResponse.ConversionRate;
        CurrencyCode = preAuthPaymentResponse.CurrencyCode;
        OutcomeDescription = preAuthPaymentResponse.OutcomeDescription;
        DetailVoucher = preAuthPaymentResponse.DetailVoucher;
        ProviderCode = preAuthPaymentResponse.ProviderCode;
        ProviderName = preAuthPaymentResponse.ProviderName;
        AdditionalInfo = preAuthPaymentResponse.AdditionalInfo;
        Stan = preAuthPaymentResponse.Stan;
        OnlineProgressive = preAuthPaymentResponse.OnlineProgressive;
        IdAcquirer = preAuthPaymentResponse.IdAcquirer;
        TerminalId = preAuthPaymentResponse.TerminalId;
        Success = this.Error == null && preAuthPaymentResponse.Completed && preAuthPaymentResponse.Success;
        Receipt = preAuthPaymentResponse.Receipt;
        Amount = preAuthPaymentResponse.Value;
        IdPreAuth = preAuthPaymentResponse.IdPreAuth;

        return this;
    }

    /// <summary>
    /// Joins the error descriptions with ", ", so two errors give "A, B". An empty list clears
    /// Error to null, yet Success is still false.
    /// </summary>
    public Transaction Failed(List<Error> errors)
    {
        Error = errors.Count > 0 ? string.Join(", ", errors.Select(e => e.Description)) : null;
        Success = false;

        return this;
    }
    
    /// <summary>
    /// Rejects null or empty values and leaves ZTUid unchanged in that case.
    /// </summary>
    public ErrorOr<Transaction> SetZUid(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return ErrorOr.Error.Validation("General.Validation", "value is not valid");
        }
        
        this.ZTUid = value;
        return this;
    }

    public override string GenerateId()
    {
        return Ulid.NewUlid().ToString();
    }
}
