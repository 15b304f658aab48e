/*
 * Holds the tabular data source shared by the lookup-table handlers, which read and seed through
 * the protected Context set once at construction.
 */
using Valnotia.CleanCore.Domain.Common;

namespace Valnotia.CleanCore.Application.Handlers;

public abstract class BaseTabularCommandHandler<TTabular>
        where TTabular : class, ITabular
{
    protected readonly Domain.DataSources.Interfaces.ITabularDataSource<TTabular> Context;

    public BaseTabularCommandHandler(Domain.DataSources.Interfaces.ITabularDataSource<TTabular> context)
    {
        Context = context;
    }
}
