/*
 * Registers point-of-sale and transaction data sources as singletons, picks API-backed or local
 * repositories by a flag, then adds the generated request handlers; the overload without a type
 * argument supplies the LiteDB point-of-sale data source.
 */
using Microsoft.Extensions.DependencyInjection;
using Valnotia.Net.Pay.Domain.Repositories;
using Valnotia.Net.Pay.Infrastructure.Data.Http.Repositories;
using Valnotia.Net.Pay.Infrastructure.Data.LiteDb.Repositories;

namespace Valnotia.Net.Pay.Infrastructure.DependencyInjection
{
    public static class PayDiExtension
    {
        public static void AddPayServices<TPosDatasource>(this IServiceCollection services, bool useApi = false) where TPosDatasource : class, IPosDatasource
        {
            
            // The interface registrations forward to the concrete type's, so the base interface,
            // the specific interface and the concrete type resolve to one instance.
            services.AddSingleton<Valnotia.CleanCore.Domain.DataSources.Interfaces.IBaseEntityDatasource<string, Valnotia.Net.Pay.Domain.Entities.Pos>>(sp => sp.GetRequiredService<TPosDatasource>());
            services.AddSingleton<IPosDatasource>(sp => sp.GetRequiredService<TPosDatasource>());
            services.AddSingleton<TPosDatasource>();
            services.AddSingleton<Valnotia.CleanCore.Domain.DataSources.Interfaces.IBaseEntityDatasource<string, Valnotia.Net.Pay.Domain.Entities.Transaction>>(sp => sp.GetRequiredService<TransactionLiteDbDatasource>());
            services.AddSingleton<ITransactionDatasource>(sp => sp.GetRequiredService<TransactionLiteDbDatasource>());
            services.AddSingleton<TransactionLiteDbDatasource>();
            
            // Only the repositories follow useApi; the transaction data source stays LiteDB-backed
            // either way, and transient repositories get new instances per resolution.
            if (useApi)
            {
                services.AddTransient<IPosRepository, PosApiRepository>();
                services.AddTransient<ITransactionRepository, TransactionApiRepository>();
            }
            else
            {
                services.AddTransient<IPosRepository, PosRepository>();
                services.AddTransient<ITransactionRepository, TransactionRepository>();
            }
            
            Valnotia.Net.Pay.Application.ConcordiaGeneratedRegistrations.AddPosesHandlers(services);
        }

        public static void AddPayServices(this IServiceCollection services, bool useApi = false)
        {
            // Defaults the point-of-sale data source to PosLiteDbDatasource.
            services.AddPayServices<PosLiteDbDatasource>(useApi);
        }
    }
}
