/*
 * Holds the default LiteDB database file name and its setting key.
 */
namespace Valnotia.Net.Framework.Data.Datasources;

public class LiteDbDatabaseContants {

	public const string DefaultDatabaseNameValue = "database.lite";
	public const string DefaultDatabaseNameKey = "litedb_database_name"; 
}
