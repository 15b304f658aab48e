/*
 * Carries a receipt for a terminal with a success flag. ReceiptRows is derived from Receipt each
 * time it is read.
 */
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Application.Dtos;

public class ReceiptResponseDto : IReceiptResponse
{
    public string TerminalId { get; set; } = default!;
    public bool Success { get; set; }
    public string Receipt { get; set; } = default!;
    public List<string> ReceiptRows => Receipt.GetReceiptRows();
}
