/*
 * Results of a cancellation and of a day closure at a terminal. Both report Success together with
 * Error and carry a receipt. In the cancel result only Completed can be changed once the result
 * exists.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Responses
{

    public interface ICancelResponse 
    {
        bool Completed { get; set; }

        string TerminalId { get; }

        string CommandCode { get; }

        bool Success { get; }

        string Pan { get; }

        /// <summary>
        /// Nullable, so a result may carry no date.
        /// </summary>
        DateTime? Date { get; }

        string Error { get; }

        PosPaymentType PaymentType { get; }

        string IdAcquirer { get; }

        string Stan { get; }

        int OnlineProgressive { get; }

        string ActionCode { get; }
        
        string Receipt { get; }
    }

    public interface IClosureResponse
    {

        bool Success { get; }
        string Error { get; }
        string TerminalId { get; }
        string Receipt { get; }
        List<string> ReceiptRows { get; }
        Int32 Total { get; }
    }
}
