using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Valnotia.CleanCore.Infrastructure.LiteDb.Data.DataSources;

/// <summary>
/// Provides a base class for LiteDB data sources, ensuring they are always allocated for individual "entity tables" in the NoSQL database.
/// </summary>
/// <param name="logger">The logger instance</param>
public abstract class BaseEntityLiteDbDatasource(ILogger<BaseEntityLiteDbDatasource> logger)
{
    /// <summary>
    /// Gets the logger instance for the data source.
    /// This is available to all derived classes.
    /// </summary>
    protected readonly ILogger<BaseEntityLiteDbDatasource> Logger = logger;

    /// <summary>
    /// The FindMany token source of each entity type, one for every data source in the process, so
    /// a write that resets a related type's source evicts that type's listings wherever cached.
    /// </summary>
    private protected static readonly ConcurrentDictionary<Type, CancellationTokenSource> CacheInvalidationTokens = new();
}
