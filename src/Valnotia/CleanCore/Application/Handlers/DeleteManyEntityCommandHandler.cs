/*
 * Handles a multi-delete command through the inherited ProcessDeleteEntitiesAsync, passing the
 * token on, and returns its BatchResult or errors unchanged. The async Handle is virtual for
 * subclasses.
 */
using ErrorOr;
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.Entities;

using Concordia;

namespace Valnotia.CleanCore.Application.Handlers
{
    public class DeleteManyEntityCommandHandler<TId, TEntity> : BaseCommandHandler<TId, TEntity>,
        IRequestHandler<Commands.DeleteManyEntityCommand<TId, TEntity>, ErrorOr<BatchResult>>
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
    {
        public DeleteManyEntityCommandHandler(Domain.DataSources.Interfaces.IBaseEntityDatasource<TId, TEntity> context, ILogger logger) : base(context, logger)
        {
        }

        public virtual async Task<ErrorOr<BatchResult>> Handle(Commands.DeleteManyEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
        {
            return await ProcessDeleteEntitiesAsync(request, cancellationToken);
        }

        /// <summary>
        /// Blocking overload: it waits on the async Handle with CancellationToken.None, so callers
        /// cannot cancel it and an override applies here too.
        /// </summary>
        public ErrorOr<BatchResult> Handle(Commands.DeleteManyEntityCommand<TId, TEntity> message)
        {
            return Handle(message, System.Threading.CancellationToken.None).Result;
        }
    }
}
