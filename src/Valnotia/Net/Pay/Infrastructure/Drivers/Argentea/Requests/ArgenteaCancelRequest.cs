/*
 * Builds the cancel command string from the terminal id alone.
 */
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;

public class ArgenteaCancelRequest : ICancelRequest, IProtocolRequest
{
	public string? TerminalId { get; set; }
	public string? CashierId { get; set; }
	public string? Stan { get; set; }
	public CancelType CancelType { get; set; }
	public int Value { get; set; }

	public string ToProtocol()
	{
		// Pads TerminalId with leading zeros to 8 and appends 0S, so 1234 gives 000012340S. A
		// longer id is not cut, and a null id throws.
		return TerminalId!.PadLeft((int)PosMessageSizes.TerminalId,'0') + "0S";
	}
}
