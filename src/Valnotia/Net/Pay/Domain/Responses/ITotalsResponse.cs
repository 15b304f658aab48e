/*
 * Totals outcome: a success flag, one int total, and the receipt as text and as rows.
 */
namespace Valnotia.Net.Pay.Domain.Responses
{
    public interface ITotalsResponse
    {
        string TerminalId { get; }

        bool Success { get; }

        int Totals { get; }

        string Receipt { get; }

        List<string> ReceiptRows { get; }
    }

}
