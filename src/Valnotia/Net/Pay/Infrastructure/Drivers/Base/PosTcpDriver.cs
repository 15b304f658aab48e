/*
 * Abstract base for TCP terminal drivers, built on TcpDriver with a PosTcpDriverConfig. It
 * declares the payment, pre-authorisation, cancel, refund, report and reprint operations that each
 * concrete driver implements, all returning ErrorOr results. It also holds one Subject:
 * AddToStream pushes text into it and MessageStream lets callers subscribe. Dispose completes the
 * Subject, then disposes it.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ErrorOr;
using Valnotia.Net.Framework.Infrastructure.Driver;
using Valnotia.Net.Pay.Domain.Repositories;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Base;

/// <summary>
/// Classe base astratta per gli adapter POS su TCP.
/// Espone le operazioni di pagamento e il flusso dei messaggi.
/// </summary>
public abstract class PosTcpDriver : TcpDriver<PosTcpDriverConfig>, IPosDriver
{
    /// <summary>
    /// Inizializza una nuova istanza della classe <see cref="PosTcpDriver"/>.
    /// </summary>
    /// <param name="config">La configurazione del POS.</param>
    protected PosTcpDriver(PosTcpDriverConfig config) : base(config)
    {
    }

    public abstract Task<ErrorOr<IPaymentResponse>> Payment(IPaymentRequest request, bool extended);

    public abstract Task<ErrorOr<IPreAuthPaymentResponse>> PreAuthPayment(IPreAuthPaymentRequest request, bool extended);
    public abstract Task<ErrorOr<ICancelResponse>> Cancel(ICancelRequest request);
    public abstract Task<ErrorOr<IRefundResponse>> Refund(IRefundRequest request);
    public abstract Task<ErrorOr<IEnumerable<IClosureResponse>>> ZReport(string? terminalId = null);
    public abstract Task<ErrorOr<IEnumerable<ITotalsResponse>>> TotalsReport(string? terminalId = null);
    public abstract Task<ErrorOr<IReceiptResponse>> ReprintReceipt(string? terminalId = null);

    public readonly System.Reactive.Subjects.Subject<string> _controller = new();
    public IObservable<string> MessageStream
    {
        // AsObservable hides the Subject, so subscribers cannot push values or complete the stream
        // themselves.
        get { return _controller.AsObservable(); }
    }
    public void AddToStream(string message)
    {
        // A Subject keeps no history, so each subscriber sees only the messages added after it
        // subscribed.
        _controller.OnNext(message);
    }

    public override void Dispose()
    {
        // Completing before disposing lets subscribers receive the end-of-stream signal; disposing
        // first would drop it.
        _controller.OnCompleted();
        _controller.Dispose();
    }
}
