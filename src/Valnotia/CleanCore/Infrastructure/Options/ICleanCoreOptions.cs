/*
 * Contract for the settings a host supplies to set up persistence, API routing and outgoing HTTP
 * clients. Nullable entries stay unset until the host chooses a value.
 */
using System.Net.Http;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Valnotia.CleanCore.Infrastructure.Enums;

namespace Valnotia.CleanCore.Infrastructure.Options
{
    public interface ICleanCoreOptions
    {
        /// <summary>
        /// Nullable so that an unset provider differs from every enum value; CleanCoreOptions
        /// leaves it null unless Default is used.
        /// </summary>
        DbProvider? DbProvider { get; set; }
        string ConnectionString { get; set; }
        string ConnectionStringName { get; set; }
        string MigrationAssembly { get; set; }       

        /// <summary>
        /// Es: /api. Usato per configurare il prefisso dell'url base per le chiamate con cui verrà configurato il typewrapper
        /// </summary>
        string ApiPrefix { get; set; }

        Action<HttpClient> ConfigureHttpClient { get; set; }

        public int DefaultApiVersion { get; set; }

        /// <summary>
        /// Required for postgres, can be ignored for sqlserver and sqlite
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Facoltativo Default è ScopedLifetime Ma è sconsigliato definirlo come Singleton
        /// </summary>
        ServiceLifetime? DbContextLifetime { get; set; }

        /// <summary>
        /// These arrays are null by default in CleanCoreOptions, so code reading them must handle
        /// null.
        /// </summary>
        Assembly[] DomainAssemblies { get; set; }
        Assembly[] HandlerAssemblies { get; set; }
        Assembly[] DataSourceAssemblies { get; set; }       
    }
}
