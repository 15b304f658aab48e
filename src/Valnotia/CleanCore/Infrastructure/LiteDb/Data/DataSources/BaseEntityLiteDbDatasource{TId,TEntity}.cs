/*
 * Stores one entity type in a LiteDB database, exposing single and batch add, update and delete
 * (hard or soft), lookup by id, paged listing, change feeds and rule-restricted queries. Each
 * write goes through GetCollection, then invalidates cached listings, then publishes the entities'
 * pending domain events through the mediator. FindMany results sit in the memory cache, each
 * linked to a per-type CancellationTokenSource; cancelling that source evicts every linked entry
 * at once. The constructor must run first: it registers id serialization on the global BSON
 * mapper, seeds the token source and ensures default indexes.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Text;
using Concordia;
using ErrorOr;
using LiteDB;
using LiteDB.Queryable;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Valnotia.CleanCore.Application.Events;
using Valnotia.CleanCore.Application.Services.QueryValidator;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Valnotia.CleanCore.Domain.Entities;
using Valnotia.CleanCore.Domain.Providers;
using Valnotia.CleanCore.Errors;
using Valnotia.CleanCore.Infrastructure.Extensions;
using Valnotia.CleanCore.Infrastructure.LiteDb.Factories;
using Valnotia.CleanCore.Infrastructure.LiteDb.Providers;

namespace Valnotia.CleanCore.Infrastructure.LiteDb.Data.DataSources;

/// <summary>
/// Every public write returns ErrorOr; any exception thrown inside is logged and turned into an
/// infrastructure error by HandleLiteDbException rather than propagated.
/// </summary>
public class BaseEntityLiteDbDatasource<TId, TEntity> :
	BaseEntityLiteDbDatasource
	, ILocalEntityDataSource<TId, TEntity>
	where TId : IEquatable<TId>
	where TEntity : class, IEntity<TId, TEntity>
{
	/// <summary>
	/// Resolved once per instance from the name provider; the constructor throws if it is blank, so
	/// later calls can rely on a non-empty name.
	/// </summary>
	protected readonly string DatabaseName;
	private readonly IMemoryCache _cache;
	/// <summary>
	/// The base class's dictionary, shared by every data source whatever its TId and TEntity, keyed
	/// by entity type; the current source for a key is the version that new FindMany entries attach
	/// to.
	/// </summary>
	private static readonly ConcurrentDictionary<Type, CancellationTokenSource> _cacheInvalidationTokens = CacheInvalidationTokens;
	protected readonly Concordia.IMediator _mediator;
	protected readonly ILiteDbFactory _liteDbFactory;
	protected readonly IValidationRulesRegistry _registry;
	/// <summary>
	/// Sliding lifetime for unfiltered listings; filtered or searched listings use the shorter
	/// value below, and subclasses may override both.
	/// </summary>
	protected virtual TimeSpan DefaultCacheDuration => TimeSpan.FromMinutes(1);
	protected virtual TimeSpan FilteredCacheDuration => TimeSpan.FromSeconds(30);
	/// <summary>
	/// Subclasses list extra entity types whose listing tokens are also reset after every write
	/// here.
	/// </summary>
	protected virtual IEnumerable<Type> RelatedEntityTypesToInvalidate => [];

	/// <summary>
	/// Goes through the factory on every call rather than holding a collection reference.
	/// </summary>
	protected ILiteCollection<TEntity> GetCollection()
		=> _liteDbFactory.GetDatabase(DatabaseName).GetCollection<TEntity>();

	public BaseEntityLiteDbDatasource(
		ILogger<BaseEntityLiteDbDatasource> logger,
		IMemoryCache cache,
		IValidationRulesRegistry registry,
		ILiteDbFactory liteDbFactory,
		ILiteDbDatabaseNameProvider dbNameProvider,
		IMediator mediator
	) : base(logger)
	{
		_cache = cache;
		_registry = registry;
		_liteDbFactory = liteDbFactory;
		_mediator = mediator;

		// TryAdd leaves an existing source untouched, so a second instance does not reset tokens
		// that live cache entries already use.
		BaseEntityLiteDbDatasource<TId, TEntity>._cacheInvalidationTokens
			.TryAdd(typeof(TEntity), new CancellationTokenSource());

        DatabaseName = dbNameProvider.GetDatabaseNameFor<TEntity>();
        if (string.IsNullOrWhiteSpace(DatabaseName))
        {
            throw new InvalidOperationException($"Database name resolved to null/empty for entity type {typeof(TEntity).Name}. Check LiteDbOptions configuration.");
        }

		// Register type mapping for TId to/from BsonValue
		// This allows LiteDB to properly serialize/deserialize custom ID types
		var bsonMapper = BsonMapper.Global;
		try
		{
			// Ids are stored as their ToString text and read back through ParseIdFromString, so
			// FindById and Delete build string BsonValues to match this format.
			bsonMapper.RegisterType<TId>(
				serialize: value => new BsonValue(value.ToString()),
				deserialize: bson => ParseIdFromString(bson.AsString)
			);

			// Register mapping for TEntity and mark ID as string BSON value of TId
			bsonMapper.Entity<TEntity>()
				.Id<TId>(x => x.Id, autoId: false);

			// Optional: ignore transient collections to avoid polluting stored docs
			bsonMapper.Entity<TEntity>()
				.Ignore(i => i.DomainEvents);
		}
		catch (Exception ex)
		{
			// Mapping may already be registered for this implementation, safe to ignore
			Logger.LogWarning(ex.Message, ex);
		}

		// Ensure default indexes (best-effort, idempotent)
		try
		{
			// These indexes back the DeletedAt filter used by listings and secure queries and the
			// LastModifiedAt comparison in FetchUpdatedSince.
			var col = GetCollection();
			col.EnsureIndex(x => x.DeletedAt);
			col.EnsureIndex(x => x.LastModifiedAt);
			col.EnsureIndex(x => x.RowVersion);
		}
		catch (Exception ex)
		{
			Logger.LogWarning(ex, "Failed to create default indexes for {TEntityName}.", typeof(TEntity).Name);
		}
	}

	/// <summary>
	/// Tries conversions in a fixed order: string passes through, then a public static
	/// FromString(string), then Parse(string, IFormatProvider) with the invariant culture, then
	/// Convert.ChangeType. For example, TId int takes the Parse branch and "42" becomes 42. If
	/// every path fails, the conversion error is wrapped in an InvalidCastException.
	/// </summary>
	private static TId ParseIdFromString(string idString)
	{
		var type = typeof(TId);
		if (type == typeof(string)) return (TId)(object)idString;
		
		// Try for a static FromString implementation
		var staticParse = type.GetMethod("FromString", new[] { typeof(string) });
		if (staticParse != null) return (TId)staticParse.Invoke(null, new object[] { idString })!;

		// Standard Parse(string, IFormatProvider)
		var parse = type.GetMethod("Parse", new[] { typeof(string), typeof(IFormatProvider) });
		if (parse != null) return (TId)parse.Invoke(null, new object[] { idString, System.Globalization.CultureInfo.InvariantCulture })!;

		try
		{
			return (TId)Convert.ChangeType(idString, type, System.Globalization.CultureInfo.InvariantCulture);
		}
		catch (Exception ex)
		{
			throw new InvalidCastException(
				$"Cannot deserialize BsonValue '{idString}' to type '{typeof(TId).Name}'. " +
				$"Ensure the TId type has a static 'FromString(string)' or 'Parse(string, IFormatProvider)' method, or is a direct string type.",
				ex);
		}
	}

	/// <summary>
	/// Gets the current CancellationTokenSource for the entity type, creating a new one if it doesn't exist or has been cancelled.
	/// </summary>
	/// <returns>A CancellationTokenSource for the current version of the entity type.</returns>
	private CancellationTokenSource GetCancellationTokenSource()
	{
		// GetOrAdd recreates a source if the entry is absent, for instance between TryRemove and
		// TryAdd in InvalidateCacheForType.
		return BaseEntityLiteDbDatasource<TId, TEntity>._cacheInvalidationTokens.GetOrAdd(typeof(TEntity), _ => new CancellationTokenSource());
	}

	/// <summary>
	/// Invalidates all FindMany caches for the given entity type by cancelling the CancellationTokenSource.
	/// </summary>
	/// <param name="entityType">The entity type to invalidate.</param>
	/// <param name="logger">Logger instance for logging invalidation events.</param>
	private static void InvalidateCacheForType(Type entityType, ILogger logger)
	{
		logger.LogInformation("Invalidating FindMany caches for entity type {EntityType}", entityType.Name);
		
		// Cancelling fires every CancellationChangeToken built from this source, so all FindMany
		// entries registered under it expire together.
		if (BaseEntityLiteDbDatasource<TId, TEntity>._cacheInvalidationTokens.TryRemove(entityType, out var cts))
		{
			cts?.Cancel();
			cts?.Dispose();
			logger.LogDebug("CancellationTokenSource for entity type {EntityType} cancelled and disposed.", entityType.Name);
		}

		// Create a new CancellationTokenSource for future cache entries
		BaseEntityLiteDbDatasource<TId, TEntity>._cacheInvalidationTokens.TryAdd(entityType, new CancellationTokenSource());
		logger.LogDebug("New CancellationTokenSource created for entity type {EntityType}.", entityType.Name);
	}

	/// <summary>
	/// Invalidates all FindMany caches for this entity type and its related types.
	/// </summary>
	private void InvalidateAllFindManyCaches()
	{
		// Called after a successful write so no listing served later reflects the old data.
		InvalidateCacheForType(typeof(TEntity), Logger);
		
		// Invalidate caches for related entity types
		foreach (var relatedType in RelatedEntityTypesToInvalidate)
		{
			InvalidateCacheForType(relatedType, Logger);
		}
	}

	/// <summary>
	/// Generates comprehensive cache key for FindMany with all parameters.
	/// </summary>
	private string GenerateFindManyCacheKey(
	PaginationFilter paginationFilter = default,
		string sortBy = default,
		bool? ascending = default,
		string searchBy = default,
		IEnumerable<Filter> filter = default)
	{
		// Parts are appended in a fixed order and text values lowercased, so equal queries share a
		// key. Example: entity Order, searchBy "Foo", page size 10, page 2, sortBy "Name",
		// ascending null gives
		// LiteDb_Order_FindMany_SearchBy_foo_PageSize_10_PageNumber_2_SortBy_name_Ascending_True.
		var keyBuilder = new StringBuilder($"LiteDb_{typeof(TEntity).Name}_FindMany");
		
		// Add SearchBy parameters
		if (!string.IsNullOrWhiteSpace(searchBy))
		{
			keyBuilder.Append($"_SearchBy_{searchBy.ToLowerInvariant()}");
		}

		// Add filter parameters (ordered for consistency)
		if (filter != default && filter.Any())
		{
			// Sorting filters makes the key independent of the order the caller listed them in.
			var orderedFilters = filter.OrderBy(f => f.FieldKey)
									  .ThenBy(f => f.FieldValue?.ToString() ?? string.Empty)
									  .ThenBy(f => f.FilterAction)
									  .ThenBy(f => f.FilterLogic);
			
			foreach (var f in orderedFilters)
			{
				keyBuilder.Append($"_Filter_{f.FieldKey}_{f.FieldValue?.ToString()?.ToLowerInvariant()}_{f.FilterAction}_{f.FilterLogic}");
			}
		}

		// Add pagination parameters
		if (paginationFilter != null)
		{
			keyBuilder.Append($"_PageSize_{paginationFilter.PageSize}");
			keyBuilder.Append($"_PageNumber_{paginationFilter.PageNumber}");
		}

		// Add sorting parameters
		if (!string.IsNullOrWhiteSpace(sortBy))
		{
			keyBuilder.Append($"_SortBy_{sortBy.ToLowerInvariant()}");
			// A null direction is written as True, matching the ascending default FindMany
			// applies.
			keyBuilder.Append($"_Ascending_{ascending ?? true}");
		}

		return keyBuilder.ToString();
	}

	public virtual async Task<ErrorOr<TEntity>> Add(TEntity entity)
	{
		try
		{
			// With ErrorOr, the Then step runs only if Validate succeeded; a validation error
			// skips the stamp, insert, invalidation and event publishing and is returned as is.
			return await entity
				.Validate()
				.Then(e =>
				{
					entity.Created("system");
					if (entity.Id == null)
					{
						// Ids are generated only when missing, so a caller-chosen id is kept and
						// an insert with a duplicate id throws into the catch.
						entity.Id = entity.GenerateId();
					}
					var col = GetCollection();
					col.Insert(entity);
					InvalidateAllFindManyCaches();
					return entity;
				})
				.ThenAsync(EmitDomainEvents);
		}
		catch (Exception ex)
		{
			return HandleLiteDbException<TEntity>(ex);
		}
	}

	public virtual async Task<ErrorOr<string>> Delete(TId id, bool softDelete = false)
	{
		try
		{
			// Looking the entity up first means a missing id returns the not-found error and
			// nothing is written or published.
			return await FindById(id, [])
				.ThenAsync(async entity =>
				{
					// The deletion stamp is applied in both modes; only a soft delete persists it,
					// which is what makes FindMany and AsSecureQueryable skip the record.
					entity!.Deleted("system");
					var bsonId = new BsonValue(id.ToString());
					var col = GetCollection();
					if (softDelete)
					{
						col.Update(entity);
					}
					else
					{
						col.Delete(bsonId);
					}
					InvalidateAllFindManyCaches();

					return entity;
				})
				.ThenAsync(EmitDomainEvents)
				.Then(b => b.Id.ToString());
		}
		catch (Exception ex)
		{
			return HandleLiteDbException<string>(ex);
		}
	}

	public virtual async Task<ErrorOr<IEnumerable<TEntity>>> AddMany(
		IEnumerable<TEntity> entities)
	{
		try
		{
			// Set identifiers for entities that don't have them
			foreach (var e in entities)
			{
				if (e.Id == null)
				{
					e.Id = e.GenerateId();
				}
				// Ids and audit stamps are set on every entity before the bulk insert, so stored
				// documents carry them.
				e.Created("system");
			}

			// Use LiteDB bulk insert for better performance
			var col = GetCollection();
			// The insert runs in batches of 5000 documents, and events are published only after
			// all of them are written.
			col.InsertBulk(entities, batchSize: 5000);
			
			// Invalidate all FindMany caches for this entity type and related types
			InvalidateAllFindManyCaches();
			
			entities = await EmitDomainEvents(entities);
			return entities.AsEnumerable().ToErrorOr();
		}
		catch (Exception ex)
		{
			return HandleLiteDbException<IEnumerable<TEntity>>(ex);
		}
	}

	public virtual async Task<ErrorOr<TEntity>> FindById(TId id, params string[] includes)
	{
		// Only reference-type or nullable ids can be null here; such a call returns an error
		// without touching the database.
		if (id == null)
		{
			return CleanCoreErrors.FindByNullIdError(typeof(TEntity).Name, id);
		}

		try
		{
			// Explicitly convert TId to BsonValue using the serializer
			var bsonId = new BsonValue(id.ToString());
			var result = GetCollection().FindById(bsonId);
			return result == null
				? CleanCoreErrors.EntityNotFoundError(typeof(TEntity).Name, id.ToString())
				: result;
		}
		catch (Exception ex)
		{
			return HandleLiteDbException<TEntity>(ex);
		}
	}

	public virtual async Task<ErrorOr<BatchResult>> DeleteMany(
		IEnumerable<TId> ids,
		bool softDelete = false)
	{
		try
		{
			// LiteDB doesn't have a bulk delete by ID operation, so we need to iterate
			var colForBulk = GetCollection();
			// Ids with no stored document are never iterated, so they appear in neither
			// AffectedRows nor SkippedRows.
			var entities = colForBulk.Find(x => ids.Contains(x.Id), 0, int.MaxValue).ToList();
			var result = new BatchResult
			{
				Success = true,
				AffectedRows = new List<string>(),
				SkippedRows = new List<string>()
			};

			foreach (var entity in entities)
			{
				try
				{
					// Each entity has its own try block, so one failing delete or event publish
					// skips that entity and the loop continues.
					entity!.Deleted("system");
					if (softDelete)
						colForBulk.Update(entity);
					else
						colForBulk.Delete(new BsonValue(entity.Id!.ToString()!));
					await EmitDomainEvents(entity);
					result.AffectedRows.Add(entity.Id!.ToString()!);
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, ex.Message);
					result.SkippedRows.Add(entity.Id!.ToString()!);
					result.Success = false;
					continue;
				}
			}

			// Success ends up true only when no entity was skipped, including when no ids matched
			// at all.
			result.Success = result.SkippedRows.Count == 0;

			// Invalidate all FindMany caches for this entity type and related types
			InvalidateAllFindManyCaches();

			return result;
		}
		catch (Exception ex)
		{
			return HandleLiteDbException<BatchResult>(ex);
		}
	}

	private ErrorOr<T> HandleLiteDbException<T>(Exception ex)
	{
		Logger.LogError(ex, ex.Message);
		// The exception message and Data travel in the error so callers see the cause without the
		// exception.
		return CleanCoreErrors.InfrastructureUnexpectedError(ex.Message, ex.Data);
	}

	/// <summary>
	/// The events are copied before clearing so the loop still has them; clearing first means a
	/// later write of the same entity does not publish them again.
	/// </summary>
	private async Task<TEntity> EmitDomainEvents(TEntity entity)
	{
		// Emit domain events for this entity
		var events = entity.DomainEvents.ToList();
		entity.ClearDomainEvents();

		foreach (var e in events)
		{
			try
			{
				// Each event is wrapped in DomainEventNotification closed over its runtime type,
				// so handlers registered for that concrete event type receive it.
				var eventType = typeof(DomainEventNotification<>).MakeGenericType(e!.GetType());
				var notification = (INotification)Activator.CreateInstance(eventType, e)!;
				await _mediator.Publish(notification);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Publishing domain event {EventType} failed.", e!.GetType().Name);
				// Continue with other events if one fails
			}
		}

		// Returning the same entity lets ThenAsync chain this after a write.
		return entity;
	}

	private async Task<IEnumerable<TEntity>> EmitDomainEvents(IEnumerable<TEntity> entities)
	{
		// Emit domain events for all entities
		var events = entities.SelectMany(x => x.DomainEvents).ToList();

		// Clear domain events from context to avoid re-emission
		foreach (var entity in entities)
		{
			entity.ClearDomainEvents();
		}

		foreach (var e in events)
		{
			try
			{
				var eventType = typeof(DomainEventNotification<>).MakeGenericType(e!.GetType());
				var notification = (INotification)Activator.CreateInstance(eventType, e)!;
				await _mediator.Publish(notification);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Publishing domain event {EventType} failed.", e!.GetType().Name);
				// Continue with other events if one fails
			}
		}

		return entities;
	}

	public virtual async Task<PagedResponse<TEntity>> FindMany(
		PaginationFilter paginationFilter = default,
		string sortBy = default,
		bool? ascending = default,
		string searchBy = default,
		IEnumerable<Filter> filter = default,
		params string[] includes)
	{
		// The token is read before the query runs, so a new entry attaches to the version current
		// when the lookup began; it is taken at once, as a write disposes the source it replaces.
		var key = GenerateFindManyCacheKey(paginationFilter, sortBy, ascending, searchBy, filter);
		var cancellationToken = GetCancellationTokenSource().Token;

		if (_cache.TryGetValue(key, out PagedResponse<TEntity>? cachedResponse))
		{
			return cachedResponse!;
		}

		try
		{
			// Base query: filter out deleted entities
			var baseQuery = GetCollection().AsQueryable()
				.Where(x => x.DeletedAt == null);

			IQueryable<TEntity> filteredQuery = baseQuery
				.Filter(filter)
				.SearchBy(searchBy);
			// Counting before paging makes TotalRecords cover every match rather than just this
			// page.
			var totalRecords = filteredQuery.Count();

			var data = filteredQuery
				.SortBy(sortBy, ascending ?? true)
				.Paginate(paginationFilter)
				.ToList();

			// Without a pagination filter the response reports page 1 and size 10. TotalPages
			// rounds up: 25 records at size 10 gives Ceiling(2.5) = 3.
			var response = new PagedResponse<TEntity>
			{
				Data = data,
				PageNumber = paginationFilter?.PageNumber ?? 1,
				PageSize = paginationFilter?.PageSize ?? 10,
				TotalRecords = totalRecords,
				TotalPages = (int)Math.Ceiling((double)totalRecords / (paginationFilter?.PageSize ?? 10))
			};

			// Cache duration based on filter presence
			var cacheDuration = ((filter != null && filter.Any()) || !string.IsNullOrWhiteSpace(searchBy))
				? FilteredCacheDuration 
				: DefaultCacheDuration;

			_cache.Set(key, response, new MemoryCacheEntryOptions
			{
				SlidingExpiration = cacheDuration
			}.AddExpirationToken(new CancellationChangeToken(cancellationToken)));

			return response;
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, ex.Message);
			// A query failure returns an empty response rather than an error, and that response is
			// not cached.
			return new PagedResponse<TEntity>();
		}
	}

	public virtual IQueryable<TEntity> Query()
	{
		// Unlike FindMany and AsSecureQueryable, this applies no DeletedAt filter, so soft-deleted
		// records are included.
		return GetCollection().AsQueryable();
	}

	public virtual async Task<ErrorOr<TEntity>> Update(TEntity entity)
	{
		try
		{
			// Get existing entity
			var item = await FindById(entity.Id);
			// Any FindById error, not only not-found, sends the entity to Add, which makes Update
			// an upsert.
			if (item.IsError)
			{
				return await Add(entity);
			}

			// The stored copy's Update is called with the incoming entity, and its result is what
			// is stamped, written, and returned with its events published.
			return await item
				.Then(e => e.Update(entity))
				.ThenAsync(async item =>
				{
					item.Modified("system");

					// Update in LiteDB
					var col = GetCollection();
					col.Update(item);

					InvalidateAllFindManyCaches();

					return item;
				})
				.ThenAsync(EmitDomainEvents);
		}
		catch (Exception ex)
		{
			return HandleLiteDbException<TEntity>(ex);
		}
	}

	public virtual async Task<ErrorOr<IEnumerable<TEntity>>> UpdateMany(
		IEnumerable<TEntity> entities)
	{
		try
		{
			var updatedEntities = new List<TEntity>();

			var col = GetCollection();
			foreach (var entity in entities)
			{
				// Entities whose id is not found or whose Update is refused are skipped silently, and a
				// failing write is only logged, so the returned list holds just the entities that were
				// written.
				await FindById(entity.Id)
					.Then(e => e.Update(entity))
					.ThenDoAsync(async e =>
					{
						e.Modified("system");

						try
						{
							// Update in LiteDB - use entity's Id as the key
							col.Update(e);

							updatedEntities.Add(e);
							await EmitDomainEvents(e);
						}
						catch (Exception ex)
						{
							Logger.LogError(ex, ex.Message);
						}
					});
			}

			var hasUpdatedEntities = updatedEntities.Any();
			// Caches are reset only when at least one entity was written, unlike DeleteMany, which
			// always resets them.
			if (hasUpdatedEntities)
			{
				// Invalidate all FindMany caches for this entity type and related types
				InvalidateAllFindManyCaches();
			}
			return updatedEntities;
		}
		catch (Exception ex)
		{
			return HandleLiteDbException<IEnumerable<TEntity>>(ex);
		}
	}

	/// <summary>
	/// Soft-deleted records are excluded, and the result is built synchronously and returned as a
	/// completed task.
	/// </summary>
	public Task<EntityUpdatedSinceDate<TId, TEntity>> FetchUpdatedSince(DateTimeOffset? date = default)
	{
		// Filter entities updated since the provided date
		var updatedEntities = GetCollection().AsQueryable()
			.Where(e => e.DeletedAt == null && e.LastModifiedAt > date)
			.ToList();

		return Task.FromResult(new EntityUpdatedSinceDate<TId, TEntity>
		{
			Date = date,
			Updated = updatedEntities
		});
	}

	public ISecureQueryable<TId, TEntity> AsSecureQueryable()
	{
		// When the registry has no provider for the type, the returned queryable carries those
		// errors instead of a query.
		var providerResult = _registry.GetProviderForType(typeof(TEntity));
		if (providerResult.IsError)
		{
			return new SecureQueryable<TId, TEntity>(providerResult.Errors);
		}

		// The rules are handed to SecureQueryable together with a base query that already excludes
		// soft-deleted records.
		var rules = providerResult.Value.GetRules();
		var secureQuery = GetCollection().AsQueryable()
			.Where(_ => _.DeletedAt == null);
		return new SecureQueryable<TId, TEntity>(secureQuery, rules);
	}
}
