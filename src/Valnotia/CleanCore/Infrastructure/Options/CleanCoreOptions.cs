/*
 * Mutable settings object implementing ICleanCoreOptions. Until a caller assigns them, every
 * reference setting and both nullable settings stay null, and DefaultApiVersion stays 1.
 */
using Microsoft.Extensions.DependencyInjection;
using Valnotia.CleanCore.Infrastructure.Enums;
using System.Reflection;
using System.Net.Http;

namespace Valnotia.CleanCore.Infrastructure.Options
{
    public class CleanCoreOptions :  ICleanCoreOptions
    {
        public DbProvider? DbProvider { get; set; } = null;
        public string ConnectionString { get; set; } = null;
        public string ConnectionStringName { get; set; } = null;
        public string ApiPrefix { get; set; } = null;

        public Action<HttpClient> ConfigureHttpClient { get; set; } = null;
        public string MigrationAssembly { get; set; }

        /// <summary>
        /// Builds a new SQLite-backed instance on each access, so edits to one returned object
        /// never reach the next. Every other setting keeps its field default.
        /// </summary>
        public static CleanCoreOptions Default
        {
            get
            {
                return new CleanCoreOptions
                {
                    DbProvider = Valnotia.CleanCore.Infrastructure.Enums.DbProvider.SQLITE,
                    ConnectionString = "Data Source=.\\Data\\SQlLiteDatabase.db"
                };
            }
        }

        public string DatabaseName { get ; set; } = null;
        /// <summary>
        /// Null leaves the lifetime unchosen, so readers must treat null as "not set" rather than
        /// as a lifetime value.
        /// </summary>
        public ServiceLifetime? DbContextLifetime { get; set; } = null;

        public int DefaultApiVersion { get; set; } = 1;
        public Assembly[] DomainAssemblies { get; set; } = null;
        public Assembly[] HandlerAssemblies { get; set; } = null;
        public Assembly[] DataSourceAssemblies { get; set; } = null;
    }
}
