/*
 * Carries a terminal's totals, success flag and receipt. From copies all four from any
 * ITotalsResponse, and ReceiptRows is derived from Receipt on each read.
 */
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Application.Dtos;

public class TotalsResponseDto : ITotalsResponse
{
    public string TerminalId { get; set; } = null!;
    public bool Success { get; set; }
    public int Totals { get; set; }
    public string Receipt { get; set; } = default!;
    public List<string> ReceiptRows => Receipt.GetReceiptRows();

    /// <summary>
    /// ReceiptRows is not assigned because it is computed, so the copy needs only the four stored
    /// fields.
    /// </summary>
    public static TotalsResponseDto From(ITotalsResponse response) =>
        new()
        {
            TerminalId = response.TerminalId,
            Totals = response.Totals,
            Receipt = response.Receipt,
            Success = response.Success
        };
}
