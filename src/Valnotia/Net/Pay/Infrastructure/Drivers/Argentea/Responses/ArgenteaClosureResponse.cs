/*
 * Carries one closure report message with its receipt, and the driver keeps reading while HasNext
 * is true.
 */
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;

internal class ArgenteaClosureResponse : IClosureResponse
{
    public bool HasNext { get; set; } = true;
    public bool Success { get; set; }
    public string? Error { get; set; }
    public string? TerminalId { get; set; }
    public string? Receipt { get; set; }
    /// <summary>
    /// Recomputed from Receipt on every read and never stored.
    /// </summary>
    public List<string>? ReceiptRows => Receipt.GetReceiptRows();
    public int Total { get; set; }
}
