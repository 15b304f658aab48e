/*
 * Fakes a card payment terminal driver. Every request finishes at once as an already-completed
 * task that carries a successful ErrorOr result. The response objects are plain property bags that
 * hold only what the simulator fills in, mostly copied from the request. Open and Close only raise
 * the Connected and Disconnected events. The message stream is one subject that AddToStream pushes
 * into and Dispose completes. No call order is enforced, so requests succeed whether or not Open
 * was called.
 */
using ErrorOr;
using System.Reactive.Linq;
using Valnotia.Net.Framework.Driver;
using Valnotia.Net.Framework.Domain.Entities.Driver;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Repositories;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Simulator
{
    /// <summary>
    /// Simulator POS driver, basically just echos the requests for functionality
    /// (without the need for actual interaction in development/testing)
    /// </summary>
    public class SimulatorDriver : IPosDriver
    {
        /// <summary>
        /// Shared by MessageStream, AddToStream and Dispose. A plain Subject keeps no history, so a
        /// listener that subscribes after a message was added never sees that message.
        /// </summary>
        private readonly Subject<string> _controller = new();

        /// <summary>
        /// AsObservable hides the subject, so subscribers can only listen and cannot push messages
        /// or end the stream themselves; only AddToStream and Dispose can.
        /// </summary>
        public IObservable<string> MessageStream => _controller.AsObservable();

        public IDriverConfig Config { get; }

        public SimulatorDriver(IDriverConfig config)
        {
            Config = config;
        }

        /// <summary>
        /// Holds the token passed to the most recent Open call, or null when none was given; Open
        /// is the only place that sets it.
        /// </summary>
        public CancellationToken? CancellationToken { get; private set; }

        public event OnConnectedHandler? Connected;

        public event OnDisconnectedHandler? Disconnected;

        public Task<ErrorOr<bool>> Open(CancellationToken? cancellationToken = default)
        {
            CancellationToken = cancellationToken;
            // Handlers run synchronously on the caller's thread before the result is returned;
            // with no subscribers the null-conditional call does nothing.
            Connected?.Invoke();

            // Task.FromResult gives an already-completed task, and the bool converts implicitly
            // into a success ErrorOr, so awaiting callers never get an error from here.
            return Task.FromResult<ErrorOr<bool>>(true);
        }

        public Task<ErrorOr<bool>> Close()
        {
            // Close leaves the stream and the stored token alone, so messages can still be added
            // afterwards and a later Open raises Connected again.
            Disconnected?.Invoke();
            return Task.FromResult<ErrorOr<bool>>(true);
        }

        public void AddToStream(string message)
        {
            // Delivers the message synchronously to every current subscriber; after Dispose the
            // subject is disposed and this call throws ObjectDisposedException.
            _controller.OnNext(message);
        }

        public Task<ErrorOr<ICancelResponse>> Cancel(ICancelRequest request)
        {
            // Falls back to terminal "01" only when the request has no terminal id: a request for
            // "07" answers "07" and a null one answers "01". Every other field keeps its default,
            // such as an empty Stan and the default PaymentType.
            var response = new SimulatorCancelResponse
            {
                Success = true,
                Completed = true,
                TerminalId = request.TerminalId ?? "01"
            };

            return Task.FromResult<ErrorOr<ICancelResponse>>(response);
        }

        public Task<ErrorOr<IPaymentResponse>> Payment(IPaymentRequest request, bool extended)
        {
            // The amount is copied unchanged, so a request Value of 1250 yields Value 1250. The
            // receipt is fixed text whatever the amount, and ReceiptRows stays empty, so callers
            // that read rows instead of Receipt get nothing.
            var response = new SimulatorPaymentResponse
            {
                Success = true,
                Completed = true,
                TerminalId = request.TerminalId ?? "01",
                Value = request.Value,
                Receipt = "SIMULATOR RECEIPT\n\nAPPROVED"
            };

            return Task.FromResult<ErrorOr<IPaymentResponse>>(response);
        }

        public Task<ErrorOr<IPreAuthPaymentResponse>> PreAuthPayment(IPreAuthPaymentRequest request, bool extended)
        {
            // Unlike Payment, no Receipt is set, so it stays null; IdPreAuth stays empty, so
            // nothing in this response identifies the pre-authorisation for later steps.
            var response = new SimulatorPreAuthResponse
            {
                Success = true,
                Completed = true,
                TerminalId = request.TerminalId ?? "01",
                Value = request.Value
            };

            return Task.FromResult<ErrorOr<IPreAuthPaymentResponse>>(response);
        }

        public Task<ErrorOr<IRefundResponse>> Refund(IRefundRequest request)
        {
            // The refunded Value is echoed exactly as requested, so 500 stays 500 with no sign
            // change, and no Receipt is produced.
            var response = new SimulatorRefundResponse
            {
                Success = true,
                Completed = true,
                TerminalId = request.TerminalId ?? "01",
                Value = request.Value
            };

            return Task.FromResult<ErrorOr<IRefundResponse>>(response);
        }

        public Task<ErrorOr<IReceiptResponse>> ReprintReceipt(string? terminalId = null)
        {
            // TerminalId is not taken from the argument, so it stays an empty string whichever
            // terminal was asked for.
            var response = new SimulatorReceiptResponse
            {
                Success = true,
                Completed = true,
                Receipt = "SIMULATOR REPRINTED RECEIPT"
            };

            return Task.FromResult<ErrorOr<IReceiptResponse>>(response);
        }

        public Task<ErrorOr<IEnumerable<ITotalsResponse>>> TotalsReport(string? terminalId = null)
        {
            // An empty list is still a success value, so callers see no error and iterate over
            // zero totals.
            return Task.FromResult<ErrorOr<IEnumerable<ITotalsResponse>>>(new List<ITotalsResponse>());
        }

        public Task<ErrorOr<IEnumerable<IClosureResponse>>> ZReport(string? terminalId = null)
        {
            // Works like TotalsReport: a success holding zero closure entries.
            return Task.FromResult<ErrorOr<IEnumerable<IClosureResponse>>>(new List<IClosureResponse>());
        }

        public void Dispose()
        {
            // Completing first tells subscribers the stream has ended; calling OnCompleted after
            // Dispose would throw instead.
            _controller.OnCompleted();
            _controller.Dispose();
        }
    }

    /// <summary>
    /// Plain data holder: non-nullable strings start as empty so they are never null, nullable ones
    /// start as null, and nothing is validated.
    /// </summary>
    public class SimulatorCancelResponse : ICancelResponse
    {
        public bool Success { get; set; }
        public bool Completed { get; set; }
        public string TerminalId { get; set; } = string.Empty;
        public string CommandCode { get; set; } = string.Empty;
        public string IdAcquirer { get; set; } = string.Empty;
        public string Stan { get; set; } = string.Empty;
        /// <summary>
        /// Unlike ActionCode in the other responses, this one starts as an empty string rather than
        /// null.
        /// </summary>
        public string? ActionCode { get; set; } = string.Empty;
        public string? Pan { get; set; }
        public DateTime? Date { get; set; }
        public string? Error { get; set; }
        public PosPaymentType PaymentType { get; set; }
        public int OnlineProgressive { get; set; }
        public string? Receipt { get; set; }
    }

    /// <summary>
    /// The driver fills only Success, Completed, TerminalId, Value and Receipt; every other
    /// property keeps its default, such as null codes and a default PaymentType.
    /// </summary>
    public class SimulatorPaymentResponse : IPaymentResponse
    {
        public string? ZtUid { get; set; }
        public bool Completed { get; set; }
        public bool Success { get; set; }
        public string TerminalId { get; set; } = string.Empty;
        public string CommandCode { get; set; } = string.Empty;
        public string IdAcquirer { get; set; } = string.Empty;
        public PosPaymentType PaymentType { get; set; }
        public string Stan { get; set; } = string.Empty;
        public int OnlineProgressive { get; set; }
        public string? Pan { get; set; }
        public string? HostAuthCode { get; set; }
        public DateTime? Date { get; set; }
        public string? Error { get; set; }
        public string? ActionCode { get; set; }
        public int? Value { get; set; }
        public bool? IsCurrencyChange { get; set; }
        public int? ConversionRate { get; set; }
        public string? CurrencyCode { get; set; }
        public string? OutcomeDescription { get; set; }
        public string? DetailVoucher { get; set; }
        public string? ProviderCode { get; set; }
        public string? ProviderName { get; set; }
        public string? AdditionalInfo { get; set; }
        public string? Receipt { get; set; }
        public bool? Extended { get; set; }
        public int? DiscountedValue { get; set; }
        public int? Tip { get; set; }
        /// <summary>
        /// Getter-only, so callers can add rows to this one list but cannot replace it; ExtraLines,
        /// by contrast, can be reassigned.
        /// </summary>
        public List<string> ReceiptRows { get; } = new();
        public List<ExtraLine> ExtraLines { get; set; } = new();
        public string? ErrorCode { get; set; }
        public string? ErrorDescription { get; set; }
        public string? TransactionId { get; set; }
        public string? AuthorizationCode { get; set; }
        public string? CardType { get; set; }
        public string? ExpireDate { get; set; }
        public string? MerchantId { get; set; }
    }

    /// <summary>
    /// The driver fills only Success, Completed, TerminalId and Value, so Receipt, IdPreAuth and
    /// the card fields stay at their defaults.
    /// </summary>
    public class SimulatorPreAuthResponse : IPreAuthPaymentResponse
    {
        public bool Success { get; set; }
        public int OnlineProgressive { get; set; }
        public string? Pan { get; set; }
        public string? HostAuthCode { get; set; }
        public DateTime? Date { get; set; }
        public string? Error { get; set; }
        public string? ActionCode { get; set; }
        public int? Value { get; set; }
        public bool? IsCurrencyChange { get; set; }
        public int? ConversionRate { get; set; }
        public string? CurrencyCode { get; set; }
        public string? OutcomeDescription { get; set; }
        public string? VoucherCode { get; set; }
        public string? DetailVoucher { get; set; }
        public string? DescriptionVoucher { get; set; }
        public string? ProviderCode { get; set; }
        public string? ProviderName { get; set; }
        public string? AdditionalInfo { get; set; }
        public string? Receipt { get; set; }
        public PosPreAuthPaymentType PreAuthPaymentType { get; set; }
        public bool Completed { get; set; }
        public string TerminalId { get; set; } = string.Empty;
        public string CommandCode { get; set; } = string.Empty;
        public string CodeTypeTransaction { get; set; } = string.Empty;
        public string IdPreAuth { get; set; } = string.Empty;
        public string TypeCard { get; set; } = string.Empty;
        public string DescriptionCard { get; set; } = string.Empty;
        public string CircuitCard { get; set; } = string.Empty;
        public string IdAcquirer { get; set; } = string.Empty;
        public string Stan { get; set; } = string.Empty;
        public string? ErrorCode { get; set; }
        public string? ErrorDescription { get; set; }
        public string? TransactionId { get; set; }
        public string? AuthorizationCode { get; set; }
        public string? CardType { get; set; }
        public string? ExpireDate { get; set; }
        public string? MerchantId { get; set; }
    }

    /// <summary>
    /// The driver fills only Success, Completed, TerminalId and Value; Receipt, Pan and the codes
    /// stay null.
    /// </summary>
    public class SimulatorRefundResponse : IRefundResponse
    {
        public bool Completed { get; set; }
        public bool Success { get; set; }
        public string TerminalId { get; set; } = string.Empty;
        public string CommandCode { get; set; } = string.Empty;
        public string IdAcquirer { get; set; } = string.Empty;
        public string Stan { get; set; } = string.Empty;
        public string? Pan { get; set; }
        public string? HostAuthCode { get; set; }
        public DateTime? Date { get; set; }
        public PosPaymentType PaymentType { get; set; }
        public int OnlineProgressive { get; set; }
        public string? Error { get; set; }
        public string? ActionCode { get; set; }
        public int? Value { get; set; }
        public bool? IsCurrencyChange { get; set; }
        public string? OutcomeDescription { get; set; }
        public int? ConversionRate { get; set; }
        public string? Receipt { get; set; }
        public string? CurrencyCode { get; set; }
        public string? DetailVoucher { get; set; }
        public string? ProviderCode { get; set; }
        public string? ProviderName { get; set; }
        public string? AdditionalInfo { get; set; }
        public string? ErrorCode { get; set; }
        public string? ErrorDescription { get; set; }
        public string? TransactionId { get; set; }
        public string? AuthorizationCode { get; set; }
        public string? CardType { get; set; }
        public string? ExpireDate { get; set; }
        public string? MerchantId { get; set; }
    }

    /// <summary>
    /// Receipt defaults to empty rather than null, so reading it needs no null check even when
    /// nothing was set.
    /// </summary>
    public class SimulatorReceiptResponse : IReceiptResponse
    {
        public bool Success { get; set; }
        public bool Completed { get; set; }
        public string Receipt { get; set; } = string.Empty;
        public string TerminalId { get; set; } = string.Empty;
        public string? ErrorCode { get; set; }
        public string? ErrorDescription { get; set; }

        /// <summary>
        /// Getter-only and never filled by the driver, so it is always an empty list in simulator
        /// results.
        /// </summary>
        public List<string> ReceiptRows { get; } = new();
    }
}
