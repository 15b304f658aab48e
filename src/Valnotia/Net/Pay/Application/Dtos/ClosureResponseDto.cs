/*
 * Carries the outcome of a closure: success flag, error text, terminal, receipt and total. The
 * static From copies these from any IClosureResponse.
 */
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Application.Dtos;

public class ClosureResponseDto : IClosureResponse
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public string? TerminalId { get; set; }
    public string? Receipt { get; set; }
    /// <summary>
    /// Computed from Receipt on every read and never stored, so From does not copy it and it always
    /// matches the current Receipt.
    /// </summary>
    public List<string> ReceiptRows => Receipt.GetReceiptRows();
    public int Total { get; set; }

    /// <summary>
    /// Map a <see cref="IClosureResponse"/> to a <see cref="ClosureResponseDto"/>
    /// </summary>
    /// <param name="response">The response to map</param>
    /// <returns></returns>
    public static ClosureResponseDto From(IClosureResponse response) =>
        new()
        {
            Success = response.Success,
            TerminalId = response.TerminalId,
            Receipt = response.Receipt,
            Total = response.Total,
            Error = response.Error
        };
}
