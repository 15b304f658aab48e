/*
 * Handles a modify-entity command by passing it and the token to the inherited
 * ProcessModifyCommandAsync, returning the updated entity or its errors unchanged. The async
 * Handle is virtual for subclasses.
 */
using ErrorOr;
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Domain.Common;

using Concordia;

namespace Valnotia.CleanCore.Application.Handlers
{
    public class ModifyEntityCommandHandler<TId, TEntity> : BaseCommandHandler<TId, TEntity>,
        IRequestHandler<Commands.ModifyEntityCommand<TId, TEntity>, ErrorOr<TEntity>>
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
    {
        public ModifyEntityCommandHandler(Domain.DataSources.Interfaces.IBaseEntityDatasource<TId, TEntity> context, ILogger logger) : base(context, logger)
        {
        }

        public virtual async Task<ErrorOr<TEntity>> Handle(Commands.ModifyEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
        {
            return await ProcessModifyCommandAsync(request, cancellationToken);
        }

        /// <summary>
        /// Blocking overload: it waits on the virtual async Handle with CancellationToken.None, so
        /// it cannot be cancelled and follows any override.
        /// </summary>
        public ErrorOr<TEntity> Handle(Commands.ModifyEntityCommand<TId, TEntity> message)
        {
            return Handle(message, System.Threading.CancellationToken.None).Result;
        }
    }
}
