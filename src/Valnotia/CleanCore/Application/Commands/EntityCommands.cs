/*
 * Requests the entity and lookup-table handlers take, each answered with the value its handler in
 * FullEntityCommandHandler or FullTabularCommandHandler returns.
 */
using Concordia;
using ErrorOr;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.Entities;

namespace Valnotia.CleanCore.Application.Commands;

/// <summary>
/// TEntity appears only in the constraints, so it fixes which entity type the request targets. The
/// handler answers with that entity or with errors.
/// </summary>
public record CreateEntityCommand<TId, TEntity>(TEntity Entity) : IRequest<ErrorOr<TEntity>>
    where TId : IEquatable<TId> where TEntity : class, IEntity<TId, TEntity>;

public record ModifyEntityCommand<TId, TEntity>(TEntity Entity) : IRequest<ErrorOr<TEntity>>
    where TId : IEquatable<TId> where TEntity : class, IEntity<TId, TEntity>;

public record UpsertEntityCommand<TId, TEntity>(TEntity Entity) : IRequest<ErrorOr<TEntity>>
    where TId : IEquatable<TId> where TEntity : class, IEntity<TId, TEntity>;

/// <summary>
/// Only the id travels, and SoftDelete is false when omitted. On success the answer is a string,
/// not the entity.
/// </summary>
public record DeleteEntityCommand<TId, TEntity>(TId Id, bool SoftDelete = false) : IRequest<ErrorOr<string>>
    where TId : IEquatable<TId> where TEntity : class, IEntity<TId, TEntity>;

/// <summary>
/// Ids is stored as given, so a lazy sequence is enumerated only when it is read. The whole set
/// yields one BatchResult.
/// </summary>
public record DeleteManyEntityCommand<TId, TEntity>(IEnumerable<TId> Ids, bool SoftDelete = false) : IRequest<ErrorOr<BatchResult>>
    where TId : IEquatable<TId> where TEntity : class, IEntity<TId, TEntity>;

/// <summary>
/// Includes is a params array and may be empty. Record equality compares arrays by reference, so
/// equal include names in different arrays make two requests unequal.
/// </summary>
public record FindEntityCommand<TId, TEntity>(TId Id, params string[] Includes) : IRequest<ErrorOr<TEntity>>
    where TId : IEquatable<TId> where TEntity : class, IEntity<TId, TEntity>;

/// <summary>
/// The first four values are positional and must be passed even when null; only Filter and Includes
/// may be left out. The answer is not wrapped in ErrorOr.
/// </summary>
public record FindManyEntityCommand<TId, TEntity>(
    PaginationFilter? PaginationFilter,
    string? SortBy,
    bool? Ascending,
    string? SearchBy,
    IEnumerable<Filter>? Filter = null,
    params string[] Includes) : IRequest<PagedResponse<TEntity>>
    where TId : IEquatable<TId> where TEntity : class, IEntity<TId, TEntity>;

public record UpsertManyEntityCommand<TId, TEntity>(IEnumerable<TEntity> Entities) : IRequest<ErrorOr<IEnumerable<TEntity>>>
    where TId : IEquatable<TId> where TEntity : class, IEntity<TId, TEntity>;

public record FetchUpdatedSinceDateCommand<TId, TEntity>(DateTimeOffset? UpdatedSinceDate) : IRequest<EntityUpdatedSinceDate<TId, TEntity>>
    where TId : IEquatable<TId> where TEntity : class, IEntity<TId, TEntity>;

public record FetchTabularCommand<TTabular>() : IRequest<IEnumerable<TTabular>>
    where TTabular : class, ITabular;

/// <summary>
/// Seeding answers only with success or errors, and no rows come back.
/// </summary>
public record SeedTabularCommand<TTabular>(IEnumerable<TTabular> Seeds) : IRequest<ErrorOr<Success>>
    where TTabular : class, ITabular;
