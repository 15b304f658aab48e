/*
 * Handles a find-entity command through the inherited ProcessFindCommandAsync and returns the
 * entity or errors unchanged. The token is not passed to that call.
 */
using ErrorOr;
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Domain.Common;

using Concordia;

namespace Valnotia.CleanCore.Application.Handlers
{
    public class FindEntityCommandHandler<TId, TEntity> : BaseCommandHandler<TId, TEntity>,
        IRequestHandler<Commands.FindEntityCommand<TId, TEntity>, ErrorOr<TEntity>>
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
    {
        public FindEntityCommandHandler(Domain.DataSources.Interfaces.IBaseEntityDatasource<TId, TEntity> context, ILogger logger) : base(context, logger)
        {
        }

        public virtual async Task<ErrorOr<TEntity>> Handle(Commands.FindEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
        {
            return await ProcessFindCommandAsync(request);
        }

        /// <summary>
        /// Blocking overload: it waits on the virtual async Handle with CancellationToken.None, so
        /// any override of the async method also applies here.
        /// </summary>
        public ErrorOr<TEntity> Handle(Commands.FindEntityCommand<TId, TEntity> message)
        {
            return Handle(message, System.Threading.CancellationToken.None).Result;
        }
    }
}
