/*
 * Carries one totals result and its receipt text, whose rows are rebuilt from Receipt on each
 * read.
 */
using System.Collections.Generic;
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;

public class ArgenteaTotalsResponse : ITotalsResponse
{
	public string? TerminalId { get; set; }
	public bool Success { get; set; }
	/// <summary>
	/// Starts true until set otherwise.
	/// </summary>
	public bool HasNext { get; set; } = true;

	public int Totals { get; set; }
	public string? Receipt { get; set; }
	public List<string> ReceiptRows => Receipt.GetReceiptRows();
}
