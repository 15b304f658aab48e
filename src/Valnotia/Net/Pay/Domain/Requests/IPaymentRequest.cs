/*
 * Payment fields handed to a terminal driver. It is implemented by TransactionRequest.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Requests;

public interface IPaymentRequest
{
	string? TerminalId { get; }
       
	string? CashierId { get; }
       
	PosPaymentType PaymentType { get; }
       
	int Value { get;  }
	/// <summary>
	/// The only settable member, so consumers may change the discountable value on a request.
	/// </summary>
	int? DiscountableValue { get; set; }
	string? AdditionalData { get;  }

	AltPaymentChannelType? ChannelType { get; }
	
	string? FidelityCode { get; }
	string? ContractCode { get; }

	public bool? Extended { get; }
	
	public bool? UseTip { get; }
}
