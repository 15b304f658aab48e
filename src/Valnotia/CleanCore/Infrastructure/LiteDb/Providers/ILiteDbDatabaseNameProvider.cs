/*
 * Maps an entity type, given as a Type object or a generic argument, to the name of the database
 * holding it.
 */
namespace Valnotia.CleanCore.Infrastructure.LiteDb.Providers;

public interface ILiteDbDatabaseNameProvider
{
    string GetDatabaseNameFor(Type entityType);

    string GetDatabaseNameFor<TEntity>() where TEntity : class;
}
