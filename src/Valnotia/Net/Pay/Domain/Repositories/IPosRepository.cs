/*
 * Repository of point-of-sale terminal records keyed by string id.
 */
using Valnotia.Net.Framework.Domain.Repositories;
using Valnotia.Net.Pay.Domain.Entities;

namespace Valnotia.Net.Pay.Domain.Repositories;

public interface IPosRepository : IRepository<string, Pos>
{
}
