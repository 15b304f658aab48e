/*
 * Serves both fetch and seed requests for one lookup type from one class by implementing both
 * request interfaces. Fetch ignores the request and returns the whole table. Seed hands
 * request.Seeds to the data source and returns its ErrorOr result as is.
 */
using ErrorOr;
using Concordia;
using Valnotia.CleanCore.Domain.Common;

namespace Valnotia.CleanCore.Application.Handlers;

public class FullTabularCommandHandler<TTabular> : BaseTabularCommandHandler<TTabular>,
        IRequestHandler<Commands.FetchTabularCommand<TTabular>, IEnumerable<TTabular>>,
        IRequestHandler<Commands.SeedTabularCommand<TTabular>, ErrorOr<Success>>
        where TTabular : class, ITabular
{
    public FullTabularCommandHandler(Domain.DataSources.Interfaces.ITabularDataSource<TTabular> context) : base(context)
    {
    }

    public async Task<IEnumerable<TTabular>> Handle(Commands.FetchTabularCommand<TTabular> request, CancellationToken cancellationToken)
    {
        return await Context.FetchAll();
    }

    public async Task<ErrorOr<Success>> Handle(Commands.SeedTabularCommand<TTabular> request, CancellationToken cancellationToken)
    {
        return await Context.Seed(request.Seeds);
    }
}
