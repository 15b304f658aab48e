/*
 * Stores payment transactions in LiteDB through the shared base datasource and adds Prune, which
 * bulk-deletes old records.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Domain.Providers;
using Valnotia.CleanCore.Infrastructure.LiteDb.Data.DataSources;
using Valnotia.CleanCore.Infrastructure.LiteDb.Factories;
using Valnotia.CleanCore.Infrastructure.LiteDb.Providers;
using Valnotia.Net.Framework.Extensions;
using Valnotia.Net.Pay.Domain.Entities;

namespace Valnotia.Net.Pay.Infrastructure.Data.LiteDb.Repositories;

public class TransactionLiteDbDatasource(
    ILogger<BaseEntityLiteDbDatasource> logger,
    IMemoryCache cache,
    IValidationRulesRegistry registry,
    ILiteDbFactory liteDbFactory,
    ILiteDbDatabaseNameProvider liteDbDatabaseNameProvider,
    Concordia.IMediator mediator)
    : BaseEntityLiteDbDatasource<string, Transaction>(logger, cache, registry, liteDbFactory, liteDbDatabaseNameProvider, mediator),
        ITransactionDatasource
{
    public async Task Prune()
    {
        try
        {
            // The cut-off is the current UTC time minus seven days, passed through EndOfDay. Every
            // transaction whose LastModifiedAt is at or before it is removed in one DeleteMany
            // call.
            var lastWeek = DateTime.UtcNow.AddDays(-7).EndOfDay();
            GetCollection().DeleteMany(item => item.LastModifiedAt <= lastWeek);
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so callers never see an exception from Prune.
            Logger.LogError(ex, "Error while pruning transactions");
        }
    }
}
