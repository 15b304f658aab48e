/*
 * Fields a terminal needs to cancel an operation, read-only for drivers.
 */
using ErrorOr;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Requests;

public interface ICancelRequest
{
	string? TerminalId { get; }
	string? CashierId { get; }
	string? Stan { get;  }
	CancelType CancelType { get; }
	int Value { get;  }
	string ToProtocol();
}
