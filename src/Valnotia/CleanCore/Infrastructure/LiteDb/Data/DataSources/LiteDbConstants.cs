/*
 * Fixed file names for the working, historical and temporary LiteDB databases, so each kind of
 * data lives in its own file.
 */
namespace Valnotia.CleanCore.Infrastructure.LiteDb.Data.DataSources;

/// <summary>
/// Some LiteDb constants.
/// </summary>
public class LiteDbConstants
{
    public const string WorkDatabaseName = "work.lite";
    public const string HistoricalDatabaseName = "historical.lite";
    public const string TempDatabaseName = "temp.lite";
}
