/*
 * Handles a find-many command through the inherited ProcessFindManyCommandAsync and returns its
 * PagedResponse directly, with no ErrorOr wrapper. The token is not passed to that call.
 */
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Domain.Common;

using Concordia;

namespace Valnotia.CleanCore.Application.Handlers
{
    public class FindManyEntityCommandHandler<TId, TEntity> : BaseCommandHandler<TId, TEntity>,
        IRequestHandler<Commands.FindManyEntityCommand<TId, TEntity>, PagedResponse<TEntity>>
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
    {
        public FindManyEntityCommandHandler(Domain.DataSources.Interfaces.IBaseEntityDatasource<TId, TEntity> context, ILogger logger) : base(context, logger)
        {
        }

        public virtual async Task<PagedResponse<TEntity>> Handle(Commands.FindManyEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
        {
            return await ProcessFindManyCommandAsync(request);
        }

        /// <summary>
        /// Blocking overload: it waits on the virtual async Handle with CancellationToken.None and
        /// returns the same PagedResponse.
        /// </summary>
        public PagedResponse<TEntity> Handle(Commands.FindManyEntityCommand<TId, TEntity> message)
        {
            return Handle(message, System.Threading.CancellationToken.None).Result;
        }
    }
}
