/*
 * Identifies the terminal and cashier for a receipt reprint, and passes nothing else.
 */
namespace Valnotia.Net.Pay.Domain.Requests
{
    public interface IReprintReceiptRequest
    {
        string TerminalId { get; }

        string CashierId { get; }
    }
}
