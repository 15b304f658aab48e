/*
 * Persists card-terminal transactions and runs each one on the terminal its request names.
 * StartTransaction saves the new transaction, loads the terminal record, builds a driver for its
 * model and calls the matching operation. It then folds the response or failure back into the
 * transaction, fills a missing amount, stamps a SHA3 identifier and saves it again. The closure,
 * totals and reprint methods use the same lookup and driver step but store nothing. A new driver
 * is built from the stored terminal settings on every call.
 */
using System.Collections.Immutable;
using Valnotia.CleanCore.Domain.Extensions;
using Valnotia.Net.Framework.Data.Repositories;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Domain.Repositories;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;
using Microsoft.Extensions.Logging;
using Valnotia.Net.Framework.Infrastructure.Driver;
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico;
using Valnotia.Net.Pay.Infrastructure.Drivers.Simulator;
using Valnotia.Net.Pay.Domain.Requests;
using ErrorOr;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Crypto;
using Valnotia.Net.Pay.Infrastructure.Data.LiteDb.Repositories;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Data.LiteDb.Repositories;

/// <summary>
/// Only the Argentea driver receives the injected driver logger; the Ingenico and simulator drivers
/// are built without one.
/// </summary>
public class TransactionRepository(
    ITransactionDatasource datasource,
    IPosDatasource posDatasource,
    ILogger<TcpDriver<PosTcpDriverConfig>> driverLogger) : 
    BaseRepository<string, Transaction, ITransactionDatasource>(datasource), ITransactionRepository
{
    private readonly IPosDatasource _posDatasource =posDatasource;
    private readonly ILogger<TcpDriver<PosTcpDriverConfig>> _driverLogger = driverLogger;

    public async Task<ErrorOr<Transaction>> StartTransaction(TransactionRequest request)
    {
        // The transaction is stored before the terminal is contacted. If Add yields no value, its
        // result is returned unchanged and no driver is built.
        var transaction = await Add(new Transaction(request));
        if(transaction.ValueOrNull() == null)
            return transaction;
        
        // An error from the lookup, from driver selection or from the terminal operation passes to
        // Else, and whatever the transaction's Failed handler produces is what the amount fill,
        // identifier step and final Update receive.
        return await (await _posDatasource.FindById(transaction.Value.Request?.PosId))
            .Then(GetPosDriver)
            .ThenAsync(async driver =>
            {
                // A null Extended flag is passed as false.
                switch (transaction.Value.Request?.Type)
                {
                    case PosTransactionType.Payment:
                        return (await driver.Payment(transaction.Value.Request,
                                transaction.Value.Request.Extended ?? false))
                            .Then(transaction.Value.UpdateFromPaymentResponse);
                    case PosTransactionType.Refund:
                        return (await driver.Refund(transaction.Value.Request))
                            .Then(transaction.Value.UpdateFromRefundResponse);
                    case PosTransactionType.Cancel:
                        return (await driver.Cancel(transaction.Value.Request))
                            .Then(transaction.Value.UpdateFromCancelResponse);
                    case PosTransactionType.PreAuthPayment:
                        return (await driver.PreAuthPayment(transaction.Value.Request,
                                transaction.Value.Request.Extended ?? false))
                            .Then(transaction.Value.UpdateFromPreAuthPaymentResponse);
            
                    // A null request or an unlisted type also lands here.
                    default:
                            return Error.Failure("General.Failure", "Transaction type not found");
                }
            })
            .Else(transaction.Value.Failed)
            .Then(updatedTransaction => FillWithRequest(updatedTransaction, request))
            .Then(SetZUid)
            .ThenAsync(Update);
    }

    /// <summary>
    /// The amount set from the terminal response is kept; the request's Value is used only when it
    /// is null. For example, a response with no amount and a request Value of 12.50 ends with
    /// Amount 12.50.
    /// </summary>
    private ErrorOr<Transaction> FillWithRequest(Transaction transaction, TransactionRequest request)
    {
        transaction.Amount ??= request.Value;
        return transaction;
    }

    private ErrorOr<Transaction> SetZUid(Transaction transaction)
    {
        // The result of this chain is discarded, so if the payload cannot be built, the
        // transaction is returned without an identifier and is still saved.
        transaction.CalculateZTUidPayload()
            .Then(payload => transaction.SetZUid(payload.ToSha3()));
        return transaction;
    }

    /// <summary>
    /// Argentea and Ingenico terminals get the same settings: the main port doubles as the payment
    /// port, connects time out after 5 s, reads after 3 min and writes after 10 s, with 3 retries.
    /// The simulator gets default settings.
    /// </summary>
    private ErrorOr<IPosDriver> GetPosDriver(Pos pos) =>
        pos.PosType switch
        {
            PosType.Argentea => new ArgenteaPosTcpDriver(new PosTcpDriverConfig
                {
                    Port = pos.Port,
                    PaymentPort = pos.Port,
                    PreAuthPort = pos.PreAuthPort,
                    BpePort = pos.BpePort,
                    AltPort = pos.AltPort,
                    QuatarenPort = pos.QuatarenPort,
                    Host = pos.Ip,
                    ConnectTimeout = 5000,
                    MaxRetries = 3,
                    ReadTimeout = 180000,
                    WriteTimeout = 10000,
                    Manufacturer = pos.Manufacturer
                }
                , _driverLogger),
            PosType.Ingenico => new Ingenico17PosTcpDriver(new PosTcpDriverConfig
            {
                Port = pos.Port,
                PaymentPort = pos.Port,
                PreAuthPort = pos.PreAuthPort,
                BpePort = pos.BpePort,
                AltPort = pos.AltPort,
                QuatarenPort = pos.QuatarenPort,
                Host = pos.Ip,
                ConnectTimeout = 5000,
                MaxRetries = 3,
                ReadTimeout = 180000,
                WriteTimeout = 10000,
                Manufacturer = pos.Manufacturer
            }),
            PosType.Simulator => new SimulatorDriver(new PosTcpDriverConfig()),
            _ => Error.Failure("General.Failure", "Pos driver not found")
        };

    public override async Task<IEnumerable<Transaction>> FindAll()
    {
        // Returns every stored transaction with the newest CreatedAt first, materialised into a
        // collection.
        return
            [.. _datasource.Query().OrderByDescending(_ => _.CreatedAt)]
            ;
    }

    /// <summary>
    /// A null terminalId is passed to the driver as is. The closure results are returned without
    /// being stored.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<IClosureResponse>>> ZReport(string posId, string? terminalId = null)
    {
        return await (await _posDatasource.FindById(posId))
            .Then(GetPosDriver)
            .ThenAsync(async driver => await driver.ZReport(terminalId));
    }
    
    public async Task<ErrorOr<IEnumerable<ITotalsResponse>>> Totals(string posId, string? terminalId = null)
    {
        return await (await _posDatasource.FindById(posId))
            .Then(GetPosDriver)
            .ThenAsync(async driver => await driver.TotalsReport(terminalId));
    }

    public async Task<ErrorOr<IReceiptResponse>> ReprintReceipt(string posId, string? terminalId = null)
    {
        return await (await _posDatasource.FindById(posId))
            .Then(GetPosDriver)
            .ThenAsync(async driver => await driver.ReprintReceipt(terminalId));
    }
}
