/*
 * Answers a fetch request with every row the tabular data source returns. The request object is
 * never read, so every fetch yields the full table with no error wrapper.
 */
using Concordia;
using Valnotia.CleanCore.Domain.Common;

namespace Valnotia.CleanCore.Application.Handlers;

public class FetchTabularCommandHandler<TTabular> : BaseTabularCommandHandler<TTabular>,
        IRequestHandler<Commands.FetchTabularCommand<TTabular>, IEnumerable<TTabular>>
        where TTabular : class, ITabular
{
    public FetchTabularCommandHandler(Domain.DataSources.Interfaces.ITabularDataSource<TTabular> context) : base(context)
    {
    }

    public async Task<IEnumerable<TTabular>> Handle(Commands.FetchTabularCommand<TTabular> request, CancellationToken cancellationToken)
    {
        return await Context.FetchAll();
    }
}
