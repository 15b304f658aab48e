/*
 * Stores domain entities in a LiteDB collection through a persistence model, converting them with
 * the two mapper delegates a subclass passes in: the entity-to-model one on every write, and the
 * model-to-entity one, which may fail, on every read. Writes follow one order: validate or look
 * up, mark the entity as created, updated or deleted, write the model, clear the cached listings,
 * then publish the entity's collected domain events through the mediator. Listing results sit in
 * IMemoryCache under a key built from the query arguments, and each entry is tied to a
 * cancellation token that every write cancels and replaces. Database exceptions are logged, then
 * become infrastructure errors where the method returns ErrorOr, or empty results where it does
 * not.
 */
using Concordia;
using ErrorOr;

using Valnotia.CleanCore.Errors;
using Valnotia.CleanCore.Application.Events;
using Valnotia.CleanCore.Application.Services.QueryValidator;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Valnotia.CleanCore.Domain.Entities;
using Valnotia.CleanCore.Domain.Providers;
using Valnotia.CleanCore.Infrastructure.Data;
using Valnotia.CleanCore.Infrastructure.Extensions;
using Valnotia.CleanCore.Infrastructure.LiteDb.Factories;
using Valnotia.CleanCore.Infrastructure.LiteDb.Providers;

using LiteDB;
using LiteDB.Queryable;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Text;
using System.Runtime.InteropServices;

using static System.CleanCoreErrors;

namespace Valnotia.CleanCore.Infrastructure.LiteDb.Data.DataSources;

/// <summary>
/// LiteDB datasource for domain entities with separate persistence model.
/// </summary>
/// <typeparam name="TId">The type of the entity identifier. Must implement IEquatable.</typeparam>
/// <typeparam name="TEntity">The domain entity type. Must implement IEntity&lt;TId, TEntity&gt;. This is what consumers work with.</typeparam>
/// <typeparam name="TModel">The LiteDB persistence model type. Must implement IModel. This is what gets stored in the database.</typeparam>
/// <remarks>
/// <para>
/// This base class separates the <b>domain entity</b> (TEntity) from the <b>persistence model</b> (TModel).
/// The domain entity is what consumers work with, while the model is optimized for LiteDB storage.
/// </para>
/// <para>
/// <b>Mapping Responsibility:</b>
/// </para>
/// <para>
/// This base class does NOT implement the mapping between TEntity and TModel. Subclasses MUST implement
/// both constructor mappers (toModelMapper and toDomainMapper).
/// </para>
/// <para>
/// The subclass must generate or implement mappings between domains and models.
/// It can be done manually, or using a mapping library.
/// </para>
/// <para>
/// <b>Error Handling:</b>
/// </para>
/// <para>
/// The domain entity's mapping from the model (toDomainMapper) is expected to return ErrorOr&lt;TEntity&gt;,
/// allowing it to signal validation or mapping errors without throwing exceptions.
/// Exceptions from database operations are logged and, where the method returns ErrorOr, converted to an infrastructure error.
/// </para>
/// <para>
/// <b>Caching Strategy:</b>
/// </para>
/// <list type="bullet">
/// <item><description>Non-filtered FindMany queries are cached for DefaultCacheDuration (60s by default)</description></item>
/// <item><description>Queries with filters or a search term are cached for FilteredCacheDuration (30s by default)</description></item>
/// <item><description>Cache is automatically invalidated when entities are created, updated, or deleted</description></item>
/// <item><description>Each entity type gets its own cache segment to avoid cross-entity cache pollution</description></item>
/// </list>
/// </remarks>
public abstract class BaseEntityModelLiteDbDatasource<TId, TEntity, TModel>
    : BaseEntityLiteDbDatasource, ILocalEntityDataSource<TId, TEntity>
    where TId : IEquatable<TId>
    where TEntity : class, IEntity<TId, TEntity>
    where TModel : class, IModel
{
    // --- Cache Invalidation Infrastructure ---
    private static readonly ConcurrentDictionary<Type, CancellationTokenSource> _cacheInvalidationTokens = CacheInvalidationTokens;
    /// <summary>
    /// Runs on every write path (Add, Update, both deletes, AddMany) to produce the document that
    /// LiteDB stores; its Id must match the string form of the entity Id, because lookups and hard
    /// deletes build the key with id.ToString().
    /// </summary>
    protected readonly Func<TEntity, TModel> _toModel;
    /// <summary>
    /// Runs on every read; a failed mapping makes FindById return the errors, while FindMany and
    /// FetchUpdatedSince drop the record and DeleteMany lists it as skipped.
    /// </summary>
    protected readonly Func<TModel, ErrorOr<TEntity>> _toDomain; // Returns ErrorOr for better error handling
    /// <summary>
    /// Holds the FindMany pages only; single lookups by id always go to the database.
    /// </summary>
    private readonly IMemoryCache _cache;

    /// <summary>
    /// Returns the source whose token is attached to each new FindMany cache entry for TEntity;
    /// cancelling that source expires every entry created with it.
    /// </summary>
    private CancellationTokenSource GetCancellationTokenSource()
    {
        // Recreates a fresh source if none is stored, so FindMany still gets a token before the
        // constructor's TryAdd or after a removal.
        return _cacheInvalidationTokens.GetOrAdd(
            typeof(TEntity),
            _ => new CancellationTokenSource()
        );
    }

    /// <summary>
    /// Static and keyed by Type; the dictionary is the base class's, shared by every data source,
    /// so resetting a related type's source evicts that type's listings in its own data source.
    /// </summary>
    private static void InvalidateCacheForType(Type entityType, ILogger logger)
    {
        logger.LogInformation("Invalidating FindMany caches for entity type {EntityType}", entityType.Name);

        // Atomically remove the CTS and cancel it.
        if (_cacheInvalidationTokens.TryRemove(entityType, out var cts))
        {
            // Cancelling fires the CancellationChangeToken on every cache entry made with this
            // source, so MemoryCache evicts them all at once instead of tracking keys; the new
            // source added right after serves entries created from then on.
            cts?.Cancel();
            cts?.Dispose();
        }

        // Immediately add a new, non-cancelled CTS for this type.
        _cacheInvalidationTokens.TryAdd(entityType, new CancellationTokenSource());
    }

    /// <summary>
    /// Called after every successful write and before events are published, so event handlers that
    /// list entities read fresh data.
    /// </summary>
    private void InvalidateAllFindManyCaches()
    {
        InvalidateCacheForType(typeof(TEntity), Logger);

        // The base property yields nothing, so only TEntity's own source is replaced unless a
        // subclass lists more types.
        foreach (var relatedType in RelatedEntityTypesToInvalidate)
        {
            InvalidateCacheForType(relatedType, Logger);
        }
    }
    // --- End ---

    /// <summary>
    /// Cache duration for non-filtered queries.
    /// </summary>
    /// <remarks>
    /// Used when a FindMany query has neither filters nor a search term.
    /// </remarks>
    protected virtual TimeSpan DefaultCacheDuration => TimeSpan.FromMinutes(1);

    /// <summary>
    /// Cache duration for filtered queries.
    /// </summary>
    /// <remarks>
    /// Used when a FindMany query has filters or a search term.
    /// </remarks>
    protected virtual TimeSpan FilteredCacheDuration => TimeSpan.FromSeconds(30);

    /// <summary>
    /// Resolved once in the constructor from the provider and passed to the factory on every
    /// GetCollection call; it is never null or whitespace after construction.
    /// </summary>
    protected readonly string DatabaseName;

    protected readonly IValidationRulesRegistry _registry; // kept for possible future validation; not used directly here
    /// <summary>
    /// GetCollection asks this factory for the database on every call; the class never holds a
    /// database or collection reference itself.
    /// </summary>
    protected readonly ILiteDbFactory _liteDbFactory;
    /// <summary>
    /// Used only by the EmitDomainEvents overloads to publish one notification per domain event.
    /// </summary>
    private readonly IMediator _mediator;

    /// <summary>
    /// When overridden, specifies child key types whose FindMany caches should be invalidated
    /// when the parent entity changes. The base class invalidates caches for TEntity itself;
    /// this property lets aggregate roots also clear caches for child entities.
    /// </summary>
    protected virtual IEnumerable<Type> RelatedEntityTypesToInvalidate => Enumerable.Empty<Type>();

    /// <summary>
    /// Gets the typed LiteDB collection lazily from the database context (using the explicit TModel type).
    /// </summary>
    protected ILiteCollection<TModel> GetCollection()
        => _liteDbFactory.GetDatabase(DatabaseName).GetCollection<TModel>();

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseEntityModelLiteDbDatasource{TId, TEntity, TModel}"/> class.
    /// </summary>
    /// <param name="toModelMapper">Factory method to convert domain entities to LiteDB models.</param>
    /// <param name="toDomainMapper">Factory method to convert LiteDB models to domain entities. Returns ErrorOr&lt;TEntity&gt;.</param>
    /// <param name="logger">The logger instance.</param>
    /// <param name="cache">The memory cache instance.</param>
    /// <param name="registry">The validation rules registry.</param>
    /// <param name="liteDbFactory">The LiteDB database factory.</param>
    /// <param name="dbNameProvider">The database name provider.</param>
    /// <param name="mediator">The mediator used to publish domain events.</param>
    /// <exception cref="ArgumentNullException">Thrown when mapper functions are null.</exception>
    protected BaseEntityModelLiteDbDatasource(
        Func<TEntity, TModel> toModelMapper,
        Func<TModel, ErrorOr<TEntity>> toDomainMapper,
        ILogger<BaseEntityLiteDbDatasource> logger,
        IMemoryCache cache,
        IValidationRulesRegistry registry,
        ILiteDbFactory liteDbFactory,
        ILiteDbDatabaseNameProvider dbNameProvider,
        IMediator mediator)
        : base(logger)
    {
        // Only the mappers are checked here; the other dependencies are stored as given.
        _toModel = toModelMapper ?? throw new ArgumentNullException(nameof(toModelMapper));
        _toDomain = toDomainMapper ?? throw new ArgumentNullException(nameof(toDomainMapper));

        _cache = cache;
        _registry = registry;
        _liteDbFactory = liteDbFactory;

        _mediator = mediator;

        // TryAdd leaves an existing source in place, so building a second datasource for the same
        // entity does not expire entries already cached.
        _cacheInvalidationTokens.TryAdd(typeof(TEntity), new CancellationTokenSource());

        // Decide database name once
        DatabaseName = dbNameProvider.GetDatabaseNameFor<TEntity>();
        // Thrown after the mappers are stored but before any BsonMapper or index setup, so a bad
        // configuration stops construction.
        if (string.IsNullOrWhiteSpace(DatabaseName))
        {
            throw new InvalidOperationException($"Database name resolved to null/empty for entity type {typeof(TEntity).Name}. Check LiteDbOptions configuration.");
        }

        // Configure BsonMapper for the concrete model type TModel
        var mapper = BsonMapper.Global;

        // BsonMapper.Global is shared by every LiteDB user in the process; registering the Id with
        // autoId off makes LiteDB keep the Id set by Add instead of generating one.
        try
        {
            mapper.Entity<TModel>()
                  .Id(x => x.Id, autoId: false); // Id is computed before insert
        }
        catch (Exception ex)
        {
            // Logged and ignored, so construction continues and inserts depend on LiteDB's default
            // Id handling.
            Logger.LogWarning(ex, "Failed to map 'Id' property for TModel {TModelName}.", typeof(TModel).Name);
        }

        // EnsureIndex does nothing when the index already exists, so running this from every
        // constructor costs only a lookup after the first time.
        try
        {
            var collection = GetCollection();

            // Serves the DeletedAt == null filter that FindMany and FetchUpdatedSince apply to
            // every query.
            collection.EnsureIndex(x => x.DeletedAt);
            // Serves the LastModifiedAt > date filter in FetchUpdatedSince.
            collection.EnsureIndex(x => x.LastModifiedAt);
            collection.EnsureIndex(x => x.RowVersion);
        }
        catch (Exception ex)
        {
            // Index failure is not fatal; queries still run, only without the index.
            Logger.LogWarning(ex, "Failed to create default indexes for {TEntityName}.", typeof(TEntity).Name);
        }
    }

    /// <summary>
    /// Generates a unique cache key for FindMany queries.
    /// </summary>
    /// <param name="paginationFilter"></param>
    /// <param name="sortBy"></param>
    /// <param name="ascending"></param>
    /// <param name="searchBy"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    /// <remarks>
    /// Similar to InMemory but with LiteDB prefix for clarity.
    /// </remarks>
    private string GenerateFindManyCacheKey(
        PaginationFilter paginationFilter,
        string? sortBy,
        bool? ascending,
        string? searchBy,
        IEnumerable<Filter>? filter)
    {
        // Each entity type has its own prefix, so different datasources sharing one IMemoryCache
        // never collide. Example: Order, searchBy "Foo", page 2 of size 10, sortBy "Name",
        // ascending null gives
        // "LiteDb_Order_FindMany_SearchBy_foo_PageSize_10_PageNumber_2_SortBy_name_Ascending_True".
        var keyBuilder = new StringBuilder("LiteDb_" + typeof(TEntity).Name + "_FindMany");

        // Include searchBy in cache key
        if (!string.IsNullOrWhiteSpace(searchBy))
        {
            // Lower-casing makes "Foo" and "FOO" share one entry.
            keyBuilder.Append($"_SearchBy_{searchBy.ToLowerInvariant()}");
        }

        // Standardize the String Format
        if (filter is not null && filter.Any())
        {
            // Sorting makes the key independent of the order the caller passed the filters in, so
            // the same set of filters always maps to one entry.
            var sortedFilters = filter
                .OrderBy(f => f.FieldKey)
                .ThenBy(f => f.FieldValue?.ToString() ?? string.Empty)
                .ThenBy(f => f.FilterAction)
                .ThenBy(f => f.FilterLogic);

            foreach (var f in sortedFilters)
            {
                // Only the value is lower-cased; FieldKey keeps its case, so "Name" and "name"
                // filters give different keys.
                keyBuilder.Append($"_Filter_{f.FieldKey}_{f.FieldValue?.ToString()?.ToLowerInvariant()}_{f.FilterAction}_{f.FilterLogic}");
            }
        }

        // Append pagination details
        if (paginationFilter is not null)
        {
            // Pagination goes into the key so each page is cached separately; with no filter the
            // default page gets no pagination segment at all.
            keyBuilder.Append($"_PageSize_{paginationFilter.PageSize}");
            keyBuilder.Append($"_PageNumber_{paginationFilter.PageNumber}");
        }

        if (!string.IsNullOrWhiteSpace(sortBy))
        {
            keyBuilder.Append($"_SortBy_{sortBy.ToLowerInvariant()}");
            // A missing ascending is written as True, matching the default FindMany sorts with, so
            // null and true share an entry.
            keyBuilder.Append($"_Ascending_{ascending ?? true}");
        }

        return keyBuilder.ToString();
    }

    // -------------------------------
    //  IBaseEntityDatasource methods
    // -------------------------------

    /// <inheritdoc/>
    public virtual async Task<ErrorOr<TEntity>> Add(TEntity entity)
    {
        // A failed Validate skips the insert, the cache invalidation and the events, and its
        // errors are returned unchanged; only exceptions, such as LiteDB rejecting a duplicate
        // key, reach the catch.
        try
        {
            // Guard: Validate entity first
            return await entity.Validate()
                // Side effects: Database insert
                .Then(b =>
                {
                    entity.Created(); // System modification

                    // Generate ID if not provided
                    if (entity.Id is null)
                        entity.Id = entity.GenerateId();

                    // Mapped after Created() and Id generation so the stored model carries the
                    // creation audit values and the final Id.
                    var model = _toModel(entity);
                    GetCollection().Insert(model);

                    // --- INVALIDATE ON CREATE ---
                    InvalidateAllFindManyCaches();
                    // --- END ---

                    return entity;
                })
                .ThenAsync(EmitDomainEvents);
        }
        catch (Exception ex)
        {
            // Turns any exception from mapping, insert or publishing into one infrastructure
            // error.
            return HandleLiteDbException<TEntity>(ex);
        }
    }

    /// <inheritdoc/>
    public virtual async Task<ErrorOr<string>> Delete(TId id, bool softDelete = false)
    {
        try
        {
            // Loads through FindById, so a null id, a missing record or a failed mapping is
            // returned as an error before anything is deleted.
            return await FindById(id)
                .ThenAsync(async entity =>
                {
                    entity.Deleted(); // System modification

                    // Soft delete rewrites the whole model with the DeletedAt value set by
                    // Deleted(); FindMany and FetchUpdatedSince then exclude it, but FindById
                    // still returns it.
                    if (softDelete)
                    {
                        // For soft delete, we update the entity with DeletedAt set in Deleted()
                        var model = _toModel(entity);

                        GetCollection().Update(model);

                        // --- INVALIDATE ON DELETE (SOFT) ---
                        InvalidateAllFindManyCaches();
                        // --- END ---
                    }
                    else
                    {
                        // Deletes by the same string key FindById used, so the key format must
                        // stay the same in both.
                        var bsonId = new BsonValue(id.ToString());
                        GetCollection().Delete(bsonId);

                        // --- INVALIDATE ON DELETE (HARD) ---
                        InvalidateAllFindManyCaches();
                        // --- END ---
                    }

                    // Post-Processing Side Effects: Event emission (still async due to Mediator)
                    await EmitDomainEvents(entity);

                    // Returns the string form of the id, the same value used as the database key.
                    return id.ToString();
                });
        }
        catch (Exception ex)
        {
            // Errors from FindById come back as ErrorOr values; only exceptions reach this
            // handler.
            return HandleLiteDbException<string>(ex);
        }
    }

    /// <inheritdoc/>
    public virtual async Task<ErrorOr<TEntity>> FindById(TId id, params string[] includes)
    {
        // Guard: Validate ID
        if (id is null)
            return FindByNullIdError(typeof(TEntity).Name, id);

        // Runs synchronously inside the async method; the task is already completed when it
        // returns.
        try
        {
            var bsonId = new BsonValue(id.ToString());
            // Returns null, not an exception, when no document has that key; soft-deleted records
            // are found too.
            var model = GetCollection().FindById(bsonId);

            // Not found check
            if (model is null)
                return EntityNotFoundError(typeof(TEntity).Name, id.ToString());

            // Delegate to helper for mapping
            return _toDomain(model);
        }
        catch (Exception ex)
        {
            return HandleLiteDbException<TEntity>(ex);
        }
    }

    /// <inheritdoc/>
    public virtual async Task<ErrorOr<TEntity>> Update(TEntity entity)
    {
        // Behaves as an upsert: a NotFound lookup turns the call into Add, which validates and
        // inserts, while any other lookup error is returned as is.
        try
        {
            // Check existence
            var itemResult = await FindById(entity.Id);

            // If not found, treat as Add (Upsert behavior)
            if (itemResult.IsError && itemResult.Errors.Any(e => e.Type == ErrorType.NotFound))
            {
                // Returns straight away, so the update-specific steps below never run for a new
                // record.
                return await Add(entity);
            }

            if (itemResult.IsError)
                // Propagate validation or connection errors
                return itemResult.Errors;

            // The stored entity's Update method receives the incoming one and produces the value
            // to save; that result, not the argument, is mapped, stored and returned.
            return await itemResult
                .Then(b => b.Update(entity)) // Executes BaseEntity method, updating LastModifiedAt
                .ThenAsync(async item =>
                {
                    var model = _toModel(item);
                    // Replaces the whole stored document by Id.
                    GetCollection().Update(model);

                    // --- INVALIDATE ON UPDATE ---
                    InvalidateAllFindManyCaches();
                    // --- END ---

                    return item;
                })
                .ThenAsync(EmitDomainEvents);
        }
        catch (Exception ex)
        {
            return HandleLiteDbException<TEntity>(ex);
        }
    }

    /// <inheritdoc/>
    public async Task<EntityUpdatedSinceDate<TId, TEntity>> FetchUpdatedSince(DateTimeOffset? date = null)
    {
        // Unlike other methods, errors here are logged and yield an empty list, never an error
        // result.
        List<TModel> models;
        try
        {
            // Soft-deleted records are always left out, so callers syncing changes never see soft
            // deletions through this method.
            var query = GetCollection().Query()
                .Where(e => e.DeletedAt == null);

            // Strictly greater than: a record modified exactly at the given time is not returned.
            // With no date, every live record is returned.
            if (date.HasValue)
                query = query.Where(e => e.LastModifiedAt > date.Value);

            models = query.ToList();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "FetchUpdatedSince failed.");
            models = new List<TModel>();
        }

        // Records whose mapping fails are dropped without logging.
        var domains = models
            .Select(_toDomain)
            .Where(r => !r.IsError)
            .Select(r => r.Value)
            .ToList();

        // Date repeats the caller's input, not the time of this query.
        return await Task.FromResult(new EntityUpdatedSinceDate<TId, TEntity>
        {
            Date = date, // Assuming the date parameter is the last sync time being checked against
            Updated = domains
        });
    }

    /// <summary>
    /// Creates a secure queryable wrapper for this entity type.
    /// </summary>
    /// <returns>A secure queryable wrapper that validates queries against whitelist/development rules.</returns>
    /// <remarks>
    /// <para>
    /// <b>Security Model:</b> All queries must pass through program-defined security rules.
    /// Queries without configured rules are automatically rejected to prevent LINQ bypass attempts.
    /// </para>
    /// </remarks>
    public virtual ISecureQueryable<TId, TEntity> AsSecureQueryable()
    {
        Logger.LogError(
            "AsSecureQueryable() is not supported by BaseEntityModelLiteDbDatasource. " +
            "The predicate translation (TEntity -> TModel) is not implemented.");

        // Returns a wrapper that carries the error, so callers find out from the wrapper instead
        // of an exception.
        var error = CleanCoreErrors.InfrastructureSecureQueryNotSupported("Model Lite Db", nameof(AsSecureQueryable));
        var errors = new List<Error>(1) { error };
        return new SecureQueryable<TId, TEntity>(errors);
    }

    /// <summary>
    /// Returns a queryable for building filtered queries.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Since this is a Model datasource, the queryable works with the Model type (TModel),
    /// not the domain entity (TEntity). Predicates must be expressed in terms of TModel.
    /// </para>
    /// <para>
    /// For domain-level queries, use <see cref="FindMany"/> instead which handles the conversion.
    /// </para>
    /// </remarks>
    public virtual IQueryable<TEntity> Query()
    {
        // Logs and returns an empty queryable, so any query built on it yields no rows.
        Logger.LogError(
            "Query() is not supported by BaseEntityModelLiteDbDatasource. " +
            "The predicate translation (TEntity -> TModel) is not implemented.");

        // Return empty queryable to prevent usage
        return new List<TEntity>().AsQueryable();
    }

    // ---- Protected mapping/error/event helpers ----

    /// <summary>
    /// Handles LiteDB exceptions by logging and converting to ErrorOr.
    /// </summary>
    /// <typeparam name="T">The return type.</typeparam>
    /// <param name="ex">The exception.</param>
    /// <returns>An ErrorOr result containing an InfrastructureError.</returns>
    private ErrorOr<T> HandleLiteDbException<T>(Exception ex)
    {
        // The exception's Data dictionary is passed into the error along with its message.
        Logger.LogError(ex, ex.Message);
        return InfrastructureUnexpectedError(ex.Message, ex.Data);
    }

    #region Bulk Methods

    /// <inheritdoc/>
    public virtual async Task<ErrorOr<IEnumerable<TEntity>>> AddMany(IEnumerable<TEntity> entities)
    {
        // Unlike Add, entities are not validated here; every model is built before the insert, so
        // an exception from mapping or Id generation writes nothing.
        try
        {
            var models = new List<TModel>();
            foreach (var entity in entities)
            {
                // Generate ID if not provided
                if (entity.Id is null)
                    entity.Id = entity.GenerateId();

                entity.Created(); // System modification

                // Id is generated before Created() here, the reverse of Add's order.
                models.Add(_toModel(entity));
            }

            // LiteDB's bulk insert is extremely efficient but can lock the database 
            // and consume large amounts of memory in a single transaction.
            GetCollection().InsertBulk(models, batchSize: 5000);

            // --- CACHE INVALIDATION ---
            InvalidateAllFindManyCaches();
            // --- END ---

            await EmitDomainEvents(entities);

            // Returns the same sequence that was passed in, now carrying Ids and creation values.
            return entities.ToErrorOr();
        }
        catch (Exception ex)
        {
            return HandleLiteDbException<IEnumerable<TEntity>>(ex);
        }
    }

    /// <inheritdoc/>
    public virtual async Task<ErrorOr<BatchResult>> DeleteMany(IEnumerable<TId> ids, bool softDelete = false)
    {
        // Ids with no stored record appear in neither AffectedRows nor SkippedRows; Success is
        // always set to true.
        try
        {
            var batchResult = new BatchResult
            {
                Success = true,
                AffectedRows = new List<string>(),
                SkippedRows = new List<string>()
            };

            // Find models in bulk
            var models = GetCollection()
                .Find(LiteDB.Query.In("_id", ids.Select(id => new BsonValue(id.ToString()))))
                .ToList();

            // Each record is handled on its own; it is marked deleted, written or removed,
            // counted, then its events are published before the next record starts.
            foreach (var model in models)
            {
                // Models that cannot be mapped to the domain are skipped.
                var entityResult = _toDomain(model);
                if (entityResult.IsError)
                {
                    // Uses the model's Id because no entity exists when the mapping failed.
                    batchResult.SkippedRows.Add(model.Id.ToString());
                    continue;
                }

                var entity = entityResult.Value;

                entity.Deleted(); // System modification

                // Same split as the single Delete: soft delete rewrites the model with DeletedAt
                // set, hard delete removes the document by its string key.
                if (softDelete)
                {
                    // For soft delete, we update the entity with DeletedAt set in Deleted()
                    var updatedModel = _toModel(entity);

                    GetCollection().Update(updatedModel);
                }
                else
                {
                    var bsonId = new BsonValue(entity.Id.ToString());

                    GetCollection().Delete(bsonId);
                }

                batchResult.AffectedRows.Add(entity.Id.ToString());

                // Caches are cleared once after the loop, so handlers of these events may still
                // get cached pages from before the delete.
                await EmitDomainEvents(entity);
            }

            // --- CACHE INVALIDATION ---
            InvalidateAllFindManyCaches();
            // --- END ---


            return batchResult;
        }
        catch (Exception ex)
        {
            // An exception returns an error even though records handled earlier in the loop stay
            // changed.
            return HandleLiteDbException<BatchResult>(ex);
        }
    }

    /// <summary>
    /// Triggers all collected domain events on the entity after a successful database operation.
    /// </summary>
    /// <param name="entity">The entity that was modified.</param>
    private async Task<TEntity> EmitDomainEvents(TEntity entity)
    {
        // Get events from entity
        var events = ((ITrackableEntity)entity).DomainEvents.ToList();

        entity.ClearDomainEvents();

        // Publish events (SideEffect: Event Emission)
        // ⚠️ This part isn't transactional with LiteDB.
        // If publishing fails, the DB is updated, but no event is fired. It's "at least once" delivery only if callers retry.
        foreach (var domainEvent in events)
        {
            try
            {
                // Wraps each event in DomainEventNotification of the event's runtime type, so
                // handlers registered for that concrete event type receive it.
                var notificationType = typeof(DomainEventNotification<>).MakeGenericType(domainEvent.GetType());
                var notification = (INotification)Activator.CreateInstance(notificationType, domainEvent)!;
                // A failure for one event is logged and the next event is still published; the
                // entity's events were already cleared, so they are not kept for another attempt.
                await _mediator.Publish(notification);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Publishing domain event {EventType} failed.", domainEvent.GetType().Name);
                // Continue (don't fail the operation)
            }
        }

        return entity;
    }

    /// <summary>
    /// Bulk emission for multiple entities.
    /// </summary>
    /// <param name="entities">The entities that were modified.</param>
    private async Task<IEnumerable<TEntity>> EmitDomainEvents(IEnumerable<TEntity> entities)
    {
        // All events are copied before any entity is cleared, so clearing cannot change the list
        // being published.
        var allEvents = entities
            .SelectMany(e => ((ITrackableEntity)e).DomainEvents)
            .ToList();


        // Clear all events at once
        foreach (var entity in entities)
            entity.ClearDomainEvents();

        // Events keep entity order: all of the first entity's events, then the second's, and so
        // on.
        foreach (var domainEvent in allEvents)
        {
            try
            {
                var notificationType = typeof(DomainEventNotification<>)
                    .MakeGenericType(domainEvent.GetType());
                var notification = (INotification)Activator.CreateInstance(
                    notificationType, domainEvent)!;

                // Each entity may have multiple events
                // We publish them individually, which is simpler and consistent with other datasources
                await _mediator.Publish(notification);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Publishing domain event {EventType} failed.", domainEvent.GetType().Name);
                // Continue (don't fail the operation)
            }
        }

        return entities;
    }

    /// <summary>
    /// Retrieves a paginated response of model entities from LiteDB, mapped to Domain.
    /// </summary>
    /// <param name="paginationFilter">Optional filter to apply to the query, containing pagination details.</param>
    /// <param name="sortBy">Optional property name to sort the results by.</param>
    /// <param name="ascending">Specifies whether the sorting should be in ascending order.</param>
    /// <param name="searchBy">Keyword to filter results based on a textual search.</param>
    /// <param name="filter">Filtered queries using the <see cref="Filter"/> class</param>
    /// <param name="includes"></param>
    /// <remarks>
    /// <b>Caching:</b> Results are cached for <see cref="DefaultCacheDuration"/>, or for
    /// <see cref="FilteredCacheDuration"/> when filters or a search term are given.
    /// </remarks>
    public virtual async Task<PagedResponse<TEntity>> FindMany(PaginationFilter? paginationFilter = null, string? sortBy = null, bool? ascending = null, string? searchBy = null, IEnumerable<Filter>? filter = null, params string[] includes)
    {
        // The key covers the query arguments but not includes, so calls that differ only in
        // includes share a cache entry.
        var cacheKey = GenerateFindManyCacheKey(paginationFilter, sortBy, ascending, searchBy, filter);
        // Read before the database query; this source's token is attached to the entry stored
        // below. It is taken at once, as a write disposes the source it replaces.
        var cancellationToken = GetCancellationTokenSource().Token;

        // A hit returns the stored response object itself, so all callers share one instance.
        if (_cache.TryGetValue(cacheKey, out PagedResponse<TEntity>? cachedResult))
        {
            return cachedResult!;
        }

        try
        {
            // Soft-deleted records are always excluded before filtering, counting and paging.
            var query = GetCollection().AsQueryable()
                .Where(m => m.DeletedAt == null);

            // Counted before paging, so TotalRecords is the number of matching records, not the
            // size of the page.
            var totalRecords = query.Filter(filter).SearchBy(searchBy).Count();

            var dataModels = query
                .Filter(filter)
                .SearchBy(searchBy)
                .SortBy(sortBy, ascending ?? true)
                .Paginate(paginationFilter)
                .ToList();

            // Log failed mappings (toDomain returns ErrorOr)
            var domainEntityResults = dataModels.Select(_toDomain).ToList();
            // Failed mappings are only counted in the log; those records are left out of Data but
            // still counted in TotalRecords.
            var mappingErrors = domainEntityResults
                .Where(r => r.IsError)
                .SelectMany(r => r.Errors)
                .ToList();

            if (mappingErrors.Any())
            {
                Logger.LogError("Errors encountered during FindMany mapping: {ErrorCount}", mappingErrors.Count);
            }

            var dataDomains = domainEntityResults
                .Where(r => !r.IsError) // Only proceed with successful mappings
                .Select(r => r.Value)
                .ToList();

            // Without a pagination filter the response reports page 1 and size 10. Example: 25
            // records and page size 10 give TotalPages ceil(2.5) = 3; zero records give 0.
            var response = new PagedResponse<TEntity>
            {
                Data = dataDomains,
                PageNumber = paginationFilter?.PageNumber ?? 1,
                PageSize = paginationFilter?.PageSize ?? 10,
                TotalRecords = totalRecords,
                TotalPages = (int)Math.Ceiling(totalRecords / (double)(paginationFilter?.PageSize ?? 10))
            };

            // Filtered or searched results get the shorter lifetime, since there tend to be many
            // such keys.
            var cacheDuration = (filter is not null && filter.Any()) || !string.IsNullOrWhiteSpace(searchBy)
                ? FilteredCacheDuration
                : DefaultCacheDuration;

            // Sliding expiration: an entry read again within the duration stays cached, so a busy
            // key can live far longer than the duration, until a write cancels the token.
            _cache.Set(cacheKey, response,
                new MemoryCacheEntryOptions { SlidingExpiration = cacheDuration }
                    .AddExpirationToken(new CancellationChangeToken(cancellationToken)));

            return response;
        }
        catch (Exception ex)
        {
            // Errors are not cached and come back as an empty PagedResponse, so callers cannot
            // tell them apart from "no results".
            Logger.LogError(ex, ex.Message);
            return new PagedResponse<TEntity>();
        }
    }

    /// <inheritdoc/>
    public virtual async Task<ErrorOr<IEnumerable<TEntity>>> UpdateMany(IEnumerable<TEntity> entities)
    {
        // Runs one Update per entity in turn, so every entity is validated on the insert path,
        // upserted, invalidates caches and emits its own events.
        var processedEntities = new List<TEntity>();

        foreach (var entity in entities)
        {
            // Delegates to the single entity update method which handles validation, existence checks, and event emission
            var result = await Update(entity);

            // A failed entity is logged and skipped; the others still run, and the method itself
            // never returns an error.
            if (result.IsError)
            {
                Logger.LogError("Failed to update entity {Id} during UpdateMany: {Error}", entity.Id, result.FirstError.Description);
                continue;
            }

            processedEntities.Add(result.Value);
        }

        // Holds only the successful results, in input order, so a shorter list than the input
        // means some updates failed.
        return processedEntities;
    }

    #endregion
}
