/*
 * Repository for transactions keyed by string id. It adds starting a transaction from a request,
 * plus closure, totals and reprint calls addressed by POS id and an optional terminal id.
 */
using ErrorOr;
using Valnotia.Net.Framework.Domain.Repositories;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Domain.Repositories;

public interface ITransactionRepository : IRepository<string, Transaction>
{
    Task<ErrorOr<Transaction>> StartTransaction(TransactionRequest request);
    Task<ErrorOr<IEnumerable<IClosureResponse>>> ZReport( string posId, string? terminalId = null);
    Task<ErrorOr<IEnumerable<ITotalsResponse>>> Totals(string posId, string? terminalId = null);
    Task<ErrorOr<IReceiptResponse>> ReprintReceipt( string posId, string? terminalId = null);
}
