/*
 * Contracts of the data sources: the entity store the command handlers call, its local variant,
 * lookup tables, and the rule-checked query that AsSecureQueryable returns.
 */
using System.Linq.Expressions;
using ErrorOr;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.Entities;

namespace Valnotia.CleanCore.Domain.DataSources.Interfaces
{
    /// <summary>
    /// Entity store shared by the command handlers, covering single and batch writes, lookups and
    /// two query entry points. Writes and lookups come wrapped in ErrorOr, while FindMany and
    /// FetchUpdatedSince return plain values.
    /// </summary>
    public interface IBaseEntityDatasource<TId, TEntity>
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
    {
        Task<ErrorOr<TEntity>> Add(TEntity entity);
        /// <summary>
        /// AddMany and UpdateMany answer with one result for the whole batch, while DeleteMany
        /// returns a BatchResult instead.
        /// </summary>
        Task<ErrorOr<IEnumerable<TEntity>>> AddMany(IEnumerable<TEntity> entities);
        Task<ErrorOr<TEntity>> Update(TEntity entity);
        Task<ErrorOr<IEnumerable<TEntity>>> UpdateMany(IEnumerable<TEntity> entities);
        Task<ErrorOr<string>> Delete(TId id, bool softDelete = false);
        Task<ErrorOr<BatchResult>> DeleteMany(IEnumerable<TId> ids, bool softDelete = false);
        /// <summary>
        /// includes is a params array, so FindById(id) passes an empty one.
        /// </summary>
        Task<ErrorOr<TEntity>> FindById(TId id, params string[] includes);
        /// <summary>
        /// Every argument is optional, so FindMany() is a valid call with nothing given.
        /// </summary>
        Task<PagedResponse<TEntity>> FindMany(PaginationFilter? paginationFilter = null, string? sortBy = null, bool? ascending = null, string? searchBy = null, IEnumerable<Filter>? filter = null, params string[] includes);
        Task<EntityUpdatedSinceDate<TId, TEntity>> FetchUpdatedSince(DateTimeOffset? date = null);
        /// <summary>
        /// Query hands out a plain IQueryable, while AsSecureQueryable returns the ISecureQueryable
        /// wrapper.
        /// </summary>
        IQueryable<TEntity> Query();
        ISecureQueryable<TId, TEntity> AsSecureQueryable();
    }

    /// <summary>
    /// Data source kept on this machine.
    /// </summary>
    public interface ILocalEntityDataSource<TId, TEntity> : IBaseEntityDatasource<TId, TEntity>
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
    {
    }

    /// <summary>
    /// Lookup-table store: FetchAll returns the rows directly and Seed reports success or errors.
    /// </summary>
    public interface ITabularDataSource<TTabular>
        where TTabular : class, ITabular
    {
        Task<IEnumerable<TTabular>> FetchAll();
        Task<ErrorOr<Success>> Seed(IEnumerable<TTabular> seeds);
    }

    /// <summary>
    /// Query builder in which each shaping method returns the interface, so calls chain. The async
    /// terminal methods return ErrorOr, so their outcome, a result or errors, comes back as a
    /// value.
    /// </summary>
    public interface ISecureQueryable<TId, TEntity>
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
    {
        ISecureQueryable<TId, TEntity> Where(Expression<Func<TEntity, bool>> predicate);
        ISecureQueryable<TId, TEntity> OrderBy<TKey>(Expression<Func<TEntity, TKey>> keySelector);
        ISecureQueryable<TId, TEntity> OrderByDescending<TKey>(Expression<Func<TEntity, TKey>> keySelector);
        ISecureQueryable<TId, TEntity> ThenBy<TKey>(Expression<Func<TEntity, TKey>> keySelector);
        ISecureQueryable<TId, TEntity> ThenByDescending<TKey>(Expression<Func<TEntity, TKey>> keySelector);
        /// <summary>
        /// Skip and Take take row counts, as in LINQ paging. Page n of size s is Skip((n - 1) *
        /// s).Take(s), so page 3 of size 10 skips 20 rows.
        /// </summary>
        ISecureQueryable<TId, TEntity> Skip(int count);
        ISecureQueryable<TId, TEntity> Take(int count);
        Task<ErrorOr<List<TEntity>>> ToListAsync(CancellationToken cancellationToken = default);
        Task<ErrorOr<TEntity>> FirstOrDefaultAsync(CancellationToken cancellationToken = default);
        Task<ErrorOr<bool>> AnyAsync(CancellationToken cancellationToken = default);
        Task<ErrorOr<bool>> AnyAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);
        Task<ErrorOr<int>> CountAsync(CancellationToken cancellationToken = default);
        Task<ErrorOr<int>> CountAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);
        /// <summary>
        /// Sum and Average accept only decimal selectors, each with a nullable overload.
        /// </summary>
        Task<ErrorOr<decimal>> SumAsync(Expression<Func<TEntity, decimal>> selector, CancellationToken cancellationToken = default);
        Task<ErrorOr<decimal?>> SumAsync(Expression<Func<TEntity, decimal?>> selector, CancellationToken cancellationToken = default);
        Task<ErrorOr<decimal>> AverageAsync(Expression<Func<TEntity, decimal>> selector, CancellationToken cancellationToken = default);
        Task<ErrorOr<decimal?>> AverageAsync(Expression<Func<TEntity, decimal?>> selector, CancellationToken cancellationToken = default);
        Task<ErrorOr<TResult>> MinAsync<TResult>(Expression<Func<TEntity, TResult>> selector, CancellationToken cancellationToken = default);
        Task<ErrorOr<TResult>> MaxAsync<TResult>(Expression<Func<TEntity, TResult>> selector, CancellationToken cancellationToken = default);
        /// <summary>
        /// ExecuteAsync takes an untyped Expression and answers with object, so the caller must
        /// cast the value.
        /// </summary>
        Task<ErrorOr<object>> ExecuteAsync(Expression localExpression, CancellationToken cancellationToken = default);
    }
}
