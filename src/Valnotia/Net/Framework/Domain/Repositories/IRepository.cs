/*
 * A store of entities keyed by TId that raises an event after each successful add, update and
 * delete.
 */
using ErrorOr;
using Valnotia.CleanCore.Domain.Common;

namespace Valnotia.Net.Framework.Domain.Repositories;

public interface IRepository<TId, TEntity>
    where TId : IEquatable<TId>
    where TEntity : class, IEntity<TId, TEntity>
{
    delegate void EntityAddedHandler(TEntity entity);
    delegate void EntityUpdatedHandler(TEntity entity);
    delegate void EntityDeletedHandler(TId id);

    event EntityAddedHandler? OnEntityAdded;
    event EntityUpdatedHandler? OnEntityUpdated;
    event EntityDeletedHandler? OnEntityDeleted;

    Task<ErrorOr<TEntity>> Add(TEntity entity);
    Task<ErrorOr<TEntity>> Update(TEntity entity);
    Task<ErrorOr<string>> Delete(TId id);
    Task<IEnumerable<TEntity>> FindAll();
    Task<ErrorOr<TEntity>> FindById(TId id);
}
