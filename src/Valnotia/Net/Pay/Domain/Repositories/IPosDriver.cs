/*
 * Terminal driver contract. Every terminal operation is asynchronous and returns either its
 * response or errors. Report and reprint calls take an optional terminal id, and messages can be
 * pushed into and observed through a string stream, which may be null.
 */
using ErrorOr;
using Valnotia.Net.Framework.Driver;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Domain.Repositories;

public interface IPosDriver : IDriver
{
    public void AddToStream(string message);
    public IObservable<string>? MessageStream { get; }
    public Task<ErrorOr<ICancelResponse>> Cancel(ICancelRequest request);
    /// <summary>
    /// Payment and PreAuthPayment take the extended flag as a separate argument, next to the
    /// request.
    /// </summary>
    public Task<ErrorOr<IPaymentResponse>> Payment(IPaymentRequest request, bool extended);
    public Task<ErrorOr<IRefundResponse>> Refund(IRefundRequest request);
    public Task<ErrorOr<IPreAuthPaymentResponse>> PreAuthPayment(IPreAuthPaymentRequest request, bool extended);
    public Task<ErrorOr<IEnumerable<IClosureResponse>>> ZReport(string? terminalId = null);
    public Task<ErrorOr<IEnumerable<ITotalsResponse>>> TotalsReport(string? terminalId = null);
    public Task<ErrorOr<IReceiptResponse>> ReprintReceipt(string? terminalId = null);
}
