/*
 * Handles create, modify, delete, find, upsert, bulk and updated-since requests for Transaction
 * records with string keys. It does so by handing the datasource and logger to the shared base
 * handler.
 */
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Valnotia.Net.Pay.Domain.Entities;

namespace Valnotia.Net.Pay.Application.Handlers;

public class TransactionsCommandHandler : FullEntityCommandHandler<string, Transaction>
{
    public TransactionsCommandHandler(
        IBaseEntityDatasource<string, Transaction> context,
        ILogger<TransactionsCommandHandler> logger)
        : base(context, logger)
    { }
}
