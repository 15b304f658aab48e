/*
 * Answers which database file an entity type belongs to by reading the options once at
 * construction and forwarding each lookup to them, logging every answer at Debug level. The
 * generic overload funnels into the Type overload, so both share one path.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Valnotia.CleanCore.Infrastructure.LiteDb.Options;

namespace Valnotia.CleanCore.Infrastructure.LiteDb.Providers;

/// <summary>
/// Provides a concrete implementation of <see cref="ILiteDbDatabaseNameProvider"/> that resolves the database
/// filename for a given entity type based on the rules defined in <see cref="LiteDbOptions"/>.
/// </summary>
/// <remarks>
/// <para>
/// This provider acts as the bridge between the static configuration (defined at startup in <c>services.AddLiteDbContext</c>)
/// and the runtime factory (<see cref="ILiteDbFactory"/>).
/// </para>
/// <para>
/// It delegates the actual resolution logic to <see cref="LiteDbOptions.GetDatabaseNameFor(Type)"/>, ensuring
/// that the bindings configured by the user are respected consistently across the application.
/// </para>
/// </remarks>
public class LiteDbDatabaseNameProvider : ILiteDbDatabaseNameProvider
{
    private readonly LiteDbOptions _options;
    private readonly ILogger<LiteDbDatabaseNameProvider> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="LiteDbDatabaseNameProvider"/> class.
    /// </summary>
    /// <param name="options">The application options containing database bindings.</param>
    /// <param name="logger">The logger instance for diagnostics.</param>
    public LiteDbDatabaseNameProvider(IOptions<LiteDbOptions> options, ILogger<LiteDbDatabaseNameProvider> logger)
    {
        // Value is read once and kept. It is the options object filled at registration, so lookups
        // see its bindings without going back to IOptions.
        _options = options.Value;
        _logger = logger;
    }

    /// <inheritdoc />
    public string GetDatabaseNameFor(Type entityType)
    {
        // Delegate to the central resolution logic in Options.
        // This ensures that the Default Database Name is used if the type is not explicitly bound.
        var databaseName = _options.GetDatabaseNameFor(entityType);

        // Only the short type name is logged, so two types with the same name in different
        // namespaces look alike in this line.
        _logger.LogDebug("Database name requested for type {EntityType}: Resolved to {DatabaseName}",
            entityType.Name, databaseName);

        return databaseName;
    }

    /// <inheritdoc />
    public string GetDatabaseNameFor<TEntity>() where TEntity : class
    {
        // typeof(TEntity) hands the exact closed type to the same lookup, so no base-type matching
        // happens here either.
        return this.GetDatabaseNameFor(typeof(TEntity));
    }
}
