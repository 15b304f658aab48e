/*
 * Lists the database engines the options can select for storage.
 */
namespace Valnotia.CleanCore.Infrastructure.Enums;

public enum DbProvider
{
    SQLSERVER,
    POSTGRES,
    MONGODB,
    SQLITE
}
