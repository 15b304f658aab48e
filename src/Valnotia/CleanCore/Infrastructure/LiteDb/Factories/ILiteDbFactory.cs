/*
 * Declares a disposable factory that returns an open LiteDatabase for a given database name.
 */
using LiteDB;

namespace Valnotia.CleanCore.Infrastructure.LiteDb.Factories;

public interface ILiteDbFactory : IDisposable
{
    LiteDatabase GetDatabase(string databaseName);
}
