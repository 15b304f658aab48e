/*
 * Store of point-of-sale terminal records keyed by string id.
 */
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Valnotia.Net.Pay.Domain.Entities;

namespace Valnotia.Net.Pay.Domain.Repositories;

public interface IPosDatasource : IBaseEntityDatasource<string, Pos>
{
}
