/*
 * Repository for point-of-sale records that delegates to IPosDatasource. It overrides FindAll to
 * copy the base results into a new list and return a read-only view of it.
 */
using Valnotia.Net.Framework.Data.Repositories;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Domain.Repositories;

namespace Valnotia.Net.Pay.Infrastructure.Data.LiteDb.Repositories;

public class PosRepository: BaseRepository<string, Pos, IPosDatasource>, IPosRepository
{
    public PosRepository(IPosDatasource datasource) : base(datasource)
    {
    }

    public override async Task<IEnumerable<Pos>> FindAll()
    {
        var items = new List<Pos>();
        
        var raw = await base.FindAll();
        items.AddRange(raw);

        return items.AsReadOnly();
    }
}
