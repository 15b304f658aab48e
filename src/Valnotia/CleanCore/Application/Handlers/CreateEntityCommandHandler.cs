/*
 * Handles a create-entity command by passing it and the token to the inherited
 * ProcessCreateEntityAsync, returning that entity or its errors unchanged. The async Handle is
 * virtual, so a subclass can wrap it.
 */
using ErrorOr;
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Domain.Common;

using Concordia;

namespace Valnotia.CleanCore.Application.Handlers
{
    public class CreateEntityCommandHandler<TId, TEntity> : BaseCommandHandler<TId, TEntity>,
        IRequestHandler<Commands.CreateEntityCommand<TId, TEntity>, ErrorOr<TEntity>>
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
    {
        public CreateEntityCommandHandler(Domain.DataSources.Interfaces.IBaseEntityDatasource<TId, TEntity> context, ILogger logger) : base(context, logger)
        {
        }

        public virtual async Task<ErrorOr<TEntity>> Handle(Commands.CreateEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
        {
            return await ProcessCreateEntityAsync(request, cancellationToken);
        }

        /// <summary>
        /// Blocking overload: it waits on the virtual async Handle with CancellationToken.None, so
        /// it cannot be cancelled and follows any override.
        /// </summary>
        public ErrorOr<TEntity> Handle(Commands.CreateEntityCommand<TId, TEntity> message)
        {
            return Handle(message, System.Threading.CancellationToken.None).Result;
        }
    }
}
