/*
 * Wraps an entity datasource and raises added, updated and deleted events after the datasource
 * reports success. Writes go through ErrorOr's Then, so an error result passes back unchanged and
 * no event fires. Reads pass straight through without events.
 */
using System.Threading.Tasks;
using Valnotia.Net.Framework.Domain.Repositories;
using ErrorOr;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;

namespace Valnotia.Net.Framework.Data.Repositories;

public abstract class BaseRepository<TId, TEntity, TDatasource>(TDatasource datasource) :

    IRepository<TId, TEntity>

    where TId : IEquatable<TId>
    where TEntity : class, IEntity<TId, TEntity>
    where TDatasource : IBaseEntityDatasource<TId, TEntity> {


    /// <summary>
    /// Protected so subclasses can call datasource operations that the base does not expose.
    /// </summary>
    protected TDatasource _datasource = datasource;

    public event IRepository<TId, TEntity>.EntityAddedHandler? OnEntityAdded;
    public event IRepository<TId, TEntity>.EntityUpdatedHandler? OnEntityUpdated;
    public event IRepository<TId, TEntity>.EntityDeletedHandler? OnEntityDeleted;

    public virtual async Task<ErrorOr<TEntity>> Add(TEntity entity) {

        return await _datasource.Add(entity)
            .Then(x => {
                OnEntityAdded?.Invoke(x);
                return x;
            });

    }

    /// <summary>
    /// The delete event carries only the id, and the datasource's success string is returned
    /// unchanged.
    /// </summary>
    public virtual async Task<ErrorOr<string>> Delete(TId id) {

        return await _datasource.Delete(id)
            .Then(success => {
                OnEntityDeleted?.Invoke(id);
                return success;
            });

    }

    /// <summary>
    /// Materializes the whole query into a list, so callers get a snapshot rather than a deferred
    /// query.
    /// </summary>
    public virtual async Task<IEnumerable<TEntity>> FindAll() {
        return _datasource.Query().ToList();
    }

    public virtual Task<ErrorOr<TEntity>> FindById(TId id) {
        return _datasource.FindById(id);
    }

    public virtual Task<ErrorOr<TEntity>> Update(TEntity entity) {


        return _datasource.Update(entity)
            .Then(x => {
                OnEntityUpdated?.Invoke(x);
                return x;
            });

    }
}

/// <summary>
/// Shorthand for repositories whose datasource type is the plain datasource interface.
/// </summary>
public abstract class BaseRepository<TId, TEntity>(IBaseEntityDatasource<TId, TEntity> datasource) :
BaseRepository<TId, TEntity, IBaseEntityDatasource<TId, TEntity>>(datasource) where TId : IEquatable<TId> where TEntity : class, IEntity<TId, TEntity>;
