/*
 * Reprint outcome: a success flag and the receipt as text and as rows.
 */
namespace Valnotia.Net.Pay.Domain.Responses
{

    public interface IReceiptResponse
    {
        string TerminalId { get; }
        bool Success { get; }
        string Receipt { get; }
        List<string> ReceiptRows { get; }
    }

}
