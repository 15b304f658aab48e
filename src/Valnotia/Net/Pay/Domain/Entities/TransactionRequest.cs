/*
 * Transaction request that serves as the payment, refund, cancel and pre-auth request at once. The
 * full constructor fills in defaults for the terminal id and the pre-auth type. Validate checks
 * that PosId is set and that Value is positive for every type except AssetsRequest.
 */
using ErrorOr;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Entities;

public class TransactionRequest : IPaymentRequest, IRefundRequest, ICancelRequest, IPreAuthPaymentRequest
{
    public TransactionRequest()
    {
    }
    
    /// <summary>
    /// Stan, ContractCode and CancelType are not parameters here. They keep their defaults unless
    /// set afterwards.
    /// </summary>
    public TransactionRequest(PosTransactionType type, string posId, PosPaymentType paymentType, int value, string? terminalId = null, string?cashierId = null, string? additionalData = null, AltPaymentChannelType? channelType = null, string? fidelityCode = null, bool? extended = null, string? additionalDataGt = null, string? idPreAuth = null, PosPreAuthPaymentType? preAuthPaymentType = null, int? discountableValue = null, bool? useTip = null)
    {
        Type = type;
        PosId = posId;
        // A missing terminal id becomes "99999999", so requests built here always carry one.
        TerminalId = terminalId ?? "99999999";
        CashierId = cashierId;
        PaymentType = paymentType;
        Value = value;
        AdditionalData = additionalData;
        ChannelType = channelType;
        FidelityCode = fidelityCode;
        Extended = extended;
        AdditionalDataGT = additionalDataGt;
        IdPreAuth = idPreAuth;
        // Defaults to UnAuthorized when not given.
        PreAuthPaymentType = preAuthPaymentType ?? PosPreAuthPaymentType.UnAuthorized;
        DiscountableValue = discountableValue;
        UseTip = useTip;
    }
    
    public PosTransactionType Type { get; set; }
    public string PosId { get; set; }
    public string? TerminalId { get; set; }
    public string? CashierId { get; set; }
    public PosPaymentType PaymentType { get; set; }
    public int Value { get; set; }
    public string? AdditionalData { get; set; }
    public AltPaymentChannelType? ChannelType { get; set; }
    public string? FidelityCode { get; set; }
    public string? Stan { get; set; }
    public string? ContractCode { get; set; }
    public CancelType CancelType { get; set; }
    public bool? Extended { get; set; }
    public string? AdditionalDataGT { get; set; }
    public PosPreAuthPaymentType PreAuthPaymentType { get; set; }
    public string? IdPreAuth { get; set; }
    public int? DiscountableValue { get; set; }
    public bool? UseTip { get; set; }

    public string ToProtocol()
    {
        return "";
    }

    /// <summary>
    /// The parameterless constructor leaves PosId null, so such a request fails unless PosId is set
    /// later. A Payment with Value 0 fails, while an AssetsRequest with Value 0 passes.
    /// </summary>
    public ErrorOr<TransactionRequest> Validate()
    {
        return this.ToErrorOr()
            .FailIf(e => e.PosId == null,
                Error.Validation("PosId is required", "A validation error has occurred."))
            .FailIf(e => e.Type != PosTransactionType.AssetsRequest && e.Value <= 0,
                Error.Validation("Value must be greater than 0", "A validation error has occurred."));
    }
}
