/*
 * Passes the request's Seeds to the tabular data source and returns that call's ErrorOr<Success>
 * unchanged. No other part of the request is read.
 */
using ErrorOr;
using Concordia;
using Valnotia.CleanCore.Domain.Common;

namespace Valnotia.CleanCore.Application.Handlers;

public class SeedTabularCommandHandler<TTabular> : BaseTabularCommandHandler<TTabular>,
        IRequestHandler<Commands.SeedTabularCommand<TTabular>, ErrorOr<Success>>
        where TTabular : class, ITabular
{
    public SeedTabularCommandHandler(Domain.DataSources.Interfaces.ITabularDataSource<TTabular> context) : base(context)
    {
    }

    public async Task<ErrorOr<Success>> Handle(Commands.SeedTabularCommand<TTabular> request, CancellationToken cancellationToken)
    {
        return await Context.Seed(request.Seeds);
    }
}
