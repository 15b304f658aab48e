/*
 * Routes each entity command to the matching Process method of BaseCommandHandler, so one instance
 * can serve as the Concordia request handler for all nine command types of an entity. Each Handle
 * method only awaits the base method and returns its result; logging, error handling and data
 * access stay in the base class. The cancellation token is forwarded to the create, modify,
 * delete, delete-many, upsert and upsert-many paths. The find, find-many and fetch-since paths do
 * not take it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ErrorOr;
using System.Linq.Expressions;
using Valnotia.CleanCore.Application.Commands;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Concordia;
using Valnotia.CleanCore.Domain.Entities;

/// <summary>
/// Most handlers return ErrorOr values, while FindMany and FetchUpdatedSince return their response
/// types directly, so failures on those two paths are not carried as error lists.
/// </summary>
public class FullEntityCommandHandler<TId, TEntity> : BaseCommandHandler<TId, TEntity>,
    IRequestHandler<CreateEntityCommand<TId, TEntity>, ErrorOr<TEntity>>,
    IRequestHandler<ModifyEntityCommand<TId, TEntity>, ErrorOr<TEntity>>,
    IRequestHandler<DeleteEntityCommand<TId, TEntity>, ErrorOr<string>>,
    IRequestHandler<FindManyEntityCommand<TId, TEntity>, PagedResponse<TEntity>>,
    IRequestHandler<FindEntityCommand<TId, TEntity>, ErrorOr<TEntity>>,
    IRequestHandler<DeleteManyEntityCommand<TId, TEntity>, ErrorOr<BatchResult>>,
    IRequestHandler<UpsertEntityCommand<TId, TEntity>, ErrorOr<TEntity>>,
    IRequestHandler<UpsertManyEntityCommand<TId, TEntity>, ErrorOr<IEnumerable<TEntity>>>,
    IRequestHandler<FetchUpdatedSinceDateCommand<TId, TEntity>, EntityUpdatedSinceDate<TId, TEntity>>
    where TId : IEquatable<TId>
    where TEntity : class, IEntity<TId, TEntity>
{
    /// <summary>
    /// Passes the data source and logger to the base class and adds no state of its own.
    /// </summary>
    public FullEntityCommandHandler(IBaseEntityDatasource<TId, TEntity> context, ILogger logger) : base(context, logger)
    {
    }

    /// <summary>
    /// Upsert-many is served by the base class's UpdateMany path.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<TEntity>>> Handle(UpsertManyEntityCommand<TId,TEntity> request, CancellationToken cancellationToken)
    {
        return await ProcessUpsertManyEntitiesAsync(request, cancellationToken);
    }
    public async Task<EntityUpdatedSinceDate<TId, TEntity>> Handle(FetchUpdatedSinceDateCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        return await ProcessFetchUpdatedSinceCommandAsync(request);
    }

    public async Task<ErrorOr<TEntity>> Handle(FindEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        return await ProcessFindCommandAsync(request);
    }

    public async Task<PagedResponse<TEntity>> Handle(FindManyEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {

        return await ProcessFindManyCommandAsync(request);
    }


    public async Task<ErrorOr<string>> Handle(DeleteEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        return await ProcessDeleteCommandAsync(request, cancellationToken);
    }

    public async Task<ErrorOr<TEntity>> Handle(ModifyEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        return await ProcessModifyCommandAsync(request, cancellationToken);
    }

    public async Task<ErrorOr<TEntity>> Handle(CreateEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        return await ProcessCreateEntityAsync(request, cancellationToken);
    }

    public async Task<ErrorOr<TEntity>> Handle(UpsertEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        return await ProcessUpsertEntityAsync(request, cancellationToken);
    }

    public async Task<ErrorOr<BatchResult>> Handle(DeleteManyEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        return await ProcessDeleteEntitiesAsync(request, cancellationToken);
    }
    
}
