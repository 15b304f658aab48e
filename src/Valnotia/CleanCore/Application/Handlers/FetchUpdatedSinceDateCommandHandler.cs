/*
 * Handles a fetch-updated-since command through the inherited ProcessFetchUpdatedSinceCommandAsync
 * and returns its EntityUpdatedSinceDate directly, without an ErrorOr wrapper. Unlike most entity
 * handlers here, it has no blocking overload and does not pass the token on.
 */
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Domain.Common;

using Concordia;

namespace Valnotia.CleanCore.Application.Handlers;
 
public class FetchUpdatedSinceDateCommandHandler<TId, TEntity> : BaseCommandHandler<TId, TEntity>,
    IRequestHandler<Commands.FetchUpdatedSinceDateCommand<TId, TEntity>, EntityUpdatedSinceDate<TId, TEntity>>
    where TId : IEquatable<TId>
    where TEntity : class, IEntity<TId, TEntity>
{
    public FetchUpdatedSinceDateCommandHandler(Domain.DataSources.Interfaces.IBaseEntityDatasource<TId, TEntity> context, ILogger logger) : base(context, logger)
    {
    }

    public async Task<EntityUpdatedSinceDate<TId, TEntity>> Handle(Commands.FetchUpdatedSinceDateCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        return await ProcessFetchUpdatedSinceCommandAsync(request);
    }
}
