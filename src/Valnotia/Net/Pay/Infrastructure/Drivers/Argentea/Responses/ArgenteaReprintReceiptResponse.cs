/*
 * Carries a reprint result: terminal, success flag and receipt text, with ReceiptRows rebuilt from
 * Receipt on every read.
 */
using System.Collections.Generic;
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;

public class ArgenteaReprintReceiptResponse : IReceiptResponse
{
	public string? TerminalId { get; set; }
	public bool Success { get; set; }
	public string? Receipt { get; set; }
	public List<string> ReceiptRows => Receipt.GetReceiptRows();
}
