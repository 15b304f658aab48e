/*
 * Store of transactions keyed by string, adding Prune, which takes no arguments and runs
 * asynchronously.
 */
using System.Threading.Tasks;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Valnotia.Net.Pay.Domain.Entities;

namespace Valnotia.Net.Pay.Infrastructure.Data.LiteDb.Repositories
{
    public interface ITransactionDatasource : IBaseEntityDatasource<string, Transaction>
    {
        public Task Prune();
        
    }
}
