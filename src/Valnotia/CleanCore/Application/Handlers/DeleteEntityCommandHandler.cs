/*
 * Handles a single-delete command by passing it and the token to the inherited
 * ProcessDeleteCommandAsync. Success carries a string rather than the deleted entity.
 */
using ErrorOr;
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Domain.Common;

using Concordia;

namespace Valnotia.CleanCore.Application.Handlers
{
    public class DeleteEntityCommandHandler<TId, TEntity> : BaseCommandHandler<TId, TEntity>,
        IRequestHandler<Commands.DeleteEntityCommand<TId, TEntity>, ErrorOr<string>>
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
    {
        public DeleteEntityCommandHandler(Domain.DataSources.Interfaces.IBaseEntityDatasource<TId, TEntity> context, ILogger logger) : base(context, logger)
        {
        }

        public virtual async Task<ErrorOr<string>> Handle(Commands.DeleteEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
        {
            return await ProcessDeleteCommandAsync(request, cancellationToken);
        }

        /// <summary>
        /// Blocking overload: it waits on the virtual async Handle with CancellationToken.None, so
        /// an override of that method also changes this path.
        /// </summary>
        public ErrorOr<string> Handle(Commands.DeleteEntityCommand<TId, TEntity> message)
        {
            return Handle(message, System.Threading.CancellationToken.None).Result;
        }
    }
}
