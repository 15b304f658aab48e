/*
 * Turns database names into open LiteDatabase connections, with one shared connection per resolved
 * file path. The constructor fixes a per-user base folder from the application name and logs a
 * boxed summary of the options. GetDatabase resolves each name: absolute paths are kept as given,
 * and relative ones go under the base folder, moving a file from an older folder when none exists
 * there yet. The resolved path keys a concurrent cache, so every caller gets the same instance for
 * a file, and disposing it anywhere closes it for all.
 */
using LiteDB;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;
using System.IO;
using Valnotia.CleanCore.Infrastructure.LiteDb.Options;

namespace Valnotia.CleanCore.Infrastructure.LiteDb.Factories;

/// <summary>
/// Provides a factory and removable service for creating and managing LiteDB <see cref="LiteDatabase"/> instances.
/// It ensures that each database file has a single, shared instance within the application's lifetime.
/// 
/// This class acts as the central implementation point for the <see cref="ILiteDbFactory"/> contract,
/// enforcing a standardized storage convention that uses a per-user, version-independent application folder as its root.
/// </summary>
public class LiteDbFactory : ILiteDbFactory, IDisposable
{
    // The root path where all databases for this application instance are stored.
    private readonly string _newStandardBaseDirectory;
    private readonly ILogger<LiteDbFactory> _logger;

    // A thread-safe cache to store one LiteDatabase instance per physical database file path.
    private readonly ConcurrentDictionary<string, LiteDatabase> _databases = new ConcurrentDictionary<string, LiteDatabase>();
    // Held by GetDatabase, so concurrent first requests move a legacy file and open a path once.
    private readonly Lock _resolving = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="LiteDbFactory"/> class.
    /// </summary>
    /// <param name="applicationName">The name of the application for which LiteDB should construct the storage path (Required for proper isolation).</param>
    /// <param name="logger">The logger instance for diagnostics.</param>
    /// <param name="options">The application options containing configuration. Injected by DI.</param>
    public LiteDbFactory(
        string applicationName,
        ILogger<LiteDbFactory> logger,
        IOptions<LiteDbOptions> options)
    {
        this._logger = logger;

        // ApplicationData is the per-user roaming folder on Windows and the user's config folder
        // on Linux, so each OS user gets separate databases. It is created when missing, since a
        // missing folder would otherwise give "" and a path under the working directory.
        var appDataRoaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
        // For applicationName "Notes" this yields <ApplicationData>/Valnotia/Notes/LiteData. That
        // folder is not created here, only when a database or migrated file is first placed in it.
        this._newStandardBaseDirectory = Path.Combine(appDataRoaming, "Valnotia", applicationName, "LiteData");

        this.LogConfigurationSummary(applicationName, _newStandardBaseDirectory, options.Value);
    }

    /// <summary>
    /// Builds an 80-column box whose lines are framed by "* " and " *", leaving 76 characters of
    /// content, and writes it as a single Information entry.
    /// </summary>
    private void LogConfigurationSummary(string applicationName, string basePath, LiteDbOptions options)
    {
        const int totalWidth = 80;
        var sb = new System.Text.StringBuilder();

        // --- Header ---
        sb.AppendLine();
        sb.AppendLine();
        sb.AppendLine(new string('*', totalWidth));
        var headerText = "LiteDB Configuration Summary";
        // Centres the title in the 76-character content area. The title is 28 characters, so 48
        // spaces remain and 24 go on each side.
        var padding = (76 - headerText.Length) / 2;
        var leftPadding = new string(' ', padding);
        // The right side takes whatever is left after the left padding, so an odd remainder still
        // adds up to exactly 76.
        var rightPadding = new string(' ', 76 - headerText.Length - padding);
        sb.AppendLine($"* {leftPadding}{headerText}{rightPadding} *");
        sb.AppendLine(new string('*', totalWidth));

        // --- Core Info Section ---
        AppendWrappedLine(sb, "Application Name:", applicationName, 23, totalWidth);
        // Core labels are padded to 23 columns, leaving 53 for the value. A longer base path
        // continues on indented lines.
        AppendWrappedLine(sb, "Storage Base Path:", basePath, 23, totalWidth);
        sb.AppendLine("* " + new string('-', 76) + " *");

        // --- Database Settings Section ---
        AppendWrappedLine(sb, "Default Database:", options.DefaultDatabaseName, 23, totalWidth);
        AppendWrappedLine(sb, "Sync Database:", options.SyncDatabaseName, 23, totalWidth);
        sb.AppendLine("* " + new string('-', 76) + " *");

        // --- Bindings Section ---
        sb.AppendLine($"* Bound Databases:{new string(' ', 76 - "Bound Databases:".Length)} *");
        if (options.Bindings.Count == 0)
        {
            sb.AppendLine($"* - No specific bindings configured.{new string(' ', 76 - "- No specific bindings configured.".Length)} *");
        }
        else
        {
            // Sorting by file name and then by type name groups all types of one file together and
            // makes the output independent of dictionary order.
            foreach (var binding in options.Bindings.OrderBy(b => b.Value).ThenBy(b => b.Key.Name))
            {
                // Type names are indented and padded to 34 columns, wider than the core labels, so
                // the arrows line up under the heading.
                var typeNamePart = $"  - {binding.Key.Name}";
                var dbFilePart = "-> " + binding.Value;

                // Use the same special call for consistency
                AppendWrappedLine(sb, typeNamePart, dbFilePart, 34, totalWidth);
            }
        }

        // --- Footer ---
        sb.AppendLine(new string('*', totalWidth));
        sb.AppendLine();

        this._logger.LogInformation(sb.ToString());
    }

    /// <summary>
    /// Resolves the database path and connects to it, handling our new mandatory standard path convention.
    /// </summary>
    /// <param name="databaseName">The name or path of the database.</param>
    /// <returns>A <see cref="LiteDatabase"/> instance with a file path resolved according to the factory's rules.</returns>
    public LiteDatabase GetDatabase(string databaseName)
    {
        using var resolving = _resolving.EnterScope();
        // The resolution logic now implements our standardization strategy with migration.
        var uniqueDatabasePath = ResolveDatabasePath(databaseName);

        // GetOrAdd ensures the instance is created only once per unique path.
        return _databases.GetOrAdd(uniqueDatabasePath, path =>
        {
            // Path resolution, with its file checks and any migration attempt, runs before this
            // lookup on every call, so the cache key is the resolved path rather than the name
            // passed in. This delegate runs only for a path not cached yet.
            this._logger.LogInformation("Creating new LiteDatabase instance for path: {DatabasePath}", path);

            // Ensure the directory exists before LiteDB tries to write to it.
            var directory = Path.GetDirectoryName(path);
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                this._logger.LogDebug("Creating database directory: {DirectoryPath}", directory);
                // CreateDirectory builds every missing level, so on first use the whole
                // Valnotia/<app>/LiteData chain appears at once.
                Directory.CreateDirectory(directory);
            }

            // The resolved path is passed as the connection string, and LiteDB creates the file if
            // it does not exist yet.
            return new LiteDatabase(path);
        });
    }

    /// <summary>
    /// This private method now enforces our new convention for resolving a final, absolute database path.
    /// </summary>
    private string ResolveDatabasePath(string databaseName)
    {
        // RULE 1: Always respect user conventions for absolute paths.
        // If the user provides a full path, we assume they know what they are doing and use it without modification.
        if (Path.IsPathRooted(databaseName))
        {
            // Rooted names skip both the base folder and the legacy search.
            this._logger.LogDebug("Database path is absolute, using as-is: {DatabasePath}", databaseName);
            return databaseName;
        }

        // RULE 2 (NEW STANDARD): For relative paths, the base path is now non-configurable.
        // It is always our standardized location to ensure a clean, predictable structure.
        var newStandardDirectory = _newStandardBaseDirectory;
        // A relative name may carry subfolders: "clients/work.lite" maps to
        // <base>/clients/work.lite.
        var newStandardPath = Path.Combine(newStandardDirectory, databaseName);

        // On a fresh install, the database will not exist at the new location.
        if (File.Exists(newStandardPath))
        {
            // A file already at the standard path always wins, so once it exists, older copies
            // elsewhere are never consulted or moved.
            return newStandardPath;
        }
        this._logger.LogInformation("Database not found in new standard location '{NewPath}'. Checking legacy paths for migration.", newStandardPath);

        // --- MIGRATION SCENARIO ---
        // The file was not found in the new location, so we now search for it in all
        // known legacy locations to support seamless upgrades from previous client versions.
        var legacyPath = FindLegacyDatabaseFile(databaseName);

        // If we found an old file, attempt to migrate it.
        if (legacyPath is not null)
        {
            try
            {
                this._logger.LogWarning("Found legacy database at '{LegacyPath}'. Attempting to migrate to '{NewPath}'.", legacyPath, newStandardPath);

                // Ensure the new standard directory exists before we move the file into it.
                var directory = Path.GetDirectoryName(newStandardPath);
                // The target sits under the base folder, so GetDirectoryName yields a value here,
                // and the null-forgiving operator below relies on that.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory!);
                }

                // Perform the file move.
                File.Move(legacyPath, newStandardPath);

                // File.Move removes the old file, so later calls find the database at the new path
                // and return before reaching this branch.
                this._logger.LogWarning("Migration successful. Database moved to '{NewPath}'.", newStandardPath);
                return newStandardPath;
            }
            catch (Exception ex)
            {
                // This is a critical fallback scenario.
                // If the migration fails (e.g., due to file permissions), we gracefully fall back
                // to using the old path for this session to ensure the application remains usable.
                this._logger.LogCritical(ex,
                    "CRITICAL: Failed to migrate database from '{LegacyPath}' to '{NewPath}'. Using legacy path for this session.",
                    legacyPath, newStandardPath);
                // GetDatabase then caches the legacy path for this factory's lifetime. A newly
                // built factory tries the move again.
                return legacyPath;
            }
        }

        // If no legacy file was found anywhere, it's a fresh install or a new database name.
        // We simply return the new standard path, allowing LiteDB to create and lock the new file.
        this._logger.LogInformation("No legacy database found. New database will be created at: {NewPath}", newStandardPath);
        // Nothing is created here; the file appears only when GetDatabase opens the returned path.
        return newStandardPath;
    }

    /// <summary>
    /// Searches older locations in a fixed order and returns the first existing file. It checks the
    /// name relative to the current working directory (only if the name contains a separator), then
    /// lite_data under the common application data folder, under Documents, and under
    /// Documents/../Library. Each check logs and swallows its own errors, and null means nothing
    /// was found.
    /// </summary>
    private string? FindLegacyDatabaseFile(string databaseName)
    {
        // 1. THE TOP PRIORITY CHECK: Partial/Relative Path (e.g. "clients/work.lite")
        // This finds cases where user supplies an actual relative path.
        if (databaseName.Contains(Path.DirectorySeparatorChar) || databaseName.Contains(Path.AltDirectorySeparatorChar))
        {
            try
            {
                // A relative directory here resolves against the process's current working
                // directory, not the base folder; for "clients/work.lite" it checks ./clients.
                var directory = Path.GetDirectoryName(databaseName);
                if (!String.IsNullOrEmpty(directory) && Directory.Exists(directory))
                {
                    // Recombining directory and file name rebuilds the same relative path with the
                    // platform separator; "clients" and "work.lite" give clients/work.lite.
                    var legacyPartialPath = Path.Combine(directory, Path.GetFileName(databaseName));
                    if (File.Exists(legacyPartialPath))
                    {
                        this._logger.LogDebug("Found legacy database at partial path: {LegacyPath}", legacyPartialPath);
                        return legacyPartialPath;
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.LogWarning(ex, "Error checking legacy partial path for {DatabaseName}", databaseName);
            }
        }

        // 2. NOW check the standard "convention" paths that the old factory might have used.
        var legacyBasePaths = new List<string>();

        // Local helper that appends <folder>/<subfolder> to the candidate list. Folders that
        // resolve to an empty string on this platform are skipped, and errors are only logged.
        void Add(Environment.SpecialFolder folder, string subfolder)
        {
            try
            {
                var path = Environment.GetFolderPath(folder);
                if (!String.IsNullOrEmpty(path))
                {
                    legacyBasePaths.Add(Path.Combine(path, subfolder));
                }
            }
            catch (Exception ex)
            {
                this._logger.LogWarning(ex, "Could not resolve special folder {Folder} for legacy path check.", folder);
            }
        }

        // The order of these calls sets the search priority: the machine-wide folder is checked
        // before the per-user Documents folder.
        Add(Environment.SpecialFolder.CommonApplicationData, "lite_data");
        Add(Environment.SpecialFolder.MyDocuments, "lite_data");

        // costruisci path macOS equivalent
        try
        {
            var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (!String.IsNullOrEmpty(documents))
            {
                // The ".." stays in the string and is resolved only when the file system checks
                // the path.
                legacyBasePaths.Add(Path.Combine(documents, "..", "Library", "lite_data"));
            }
        }
        catch (Exception ex)
        {
            this._logger.LogWarning(ex, "Could not resolve macOS legacy path.");
        }

        // Check legacy locations for the database file
        foreach (var basePath in legacyBasePaths.Distinct())
        {
            try
            {
                // The full name, subfolders included, is appended to each base, so
                // "clients/work.lite" is looked for at <base>/clients/work.lite.
                var legacyPath = Path.Combine(basePath, databaseName);
                if (File.Exists(legacyPath))
                {
                    this._logger.LogDebug("Found legacy database at: {LegacyPath}", legacyPath);
                    return legacyPath;
                }
            }
            catch (Exception ex)
            {
                this._logger.LogWarning(ex, "Error checking legacy path {Path}", basePath);
            }
        }

        this._logger.LogDebug("No legacy database found for {DatabaseName} in any known location.", databaseName);
        return null;
    }

    /// <summary>
    /// Writes one labelled row of the box and wraps a long value onto continuation lines indented
    /// by labelWidth, keeping the right border in column 80.
    /// </summary>
    private void AppendWrappedLine(System.Text.StringBuilder sb, string label, string value, int labelWidth, int totalWidth)
    {
        const string startMarker = "* ";
        const string endMarker = " *";
        var contentWidth = totalWidth - startMarker.Length - endMarker.Length;
        // PadRight never truncates, so a label longer than labelWidth keeps its full length and
        // shrinks the space left for the value.
        var paddedLabel = label.PadRight(labelWidth);
        var availableSpaceForValue = contentWidth - paddedLabel.Length;

        // Clamp to 0 to prevent errors with very long labels
        if (availableSpaceForValue < 0) availableSpaceForValue = 0;

        string line1Value, remainingValue;

        if (value.Length <= availableSpaceForValue)
        {
            line1Value = value.PadRight(availableSpaceForValue);
            remainingValue = string.Empty;
        }
        else
        {
            // Values are cut at an exact character count, not at word or separator boundaries. A
            // 60-character path with labelWidth 23 puts 53 characters here and 7 on the next line.
            line1Value = value.Substring(0, availableSpaceForValue);
            remainingValue = value.Substring(availableSpaceForValue);
        }

        // Append the first line
        sb.AppendLine($"{startMarker}{paddedLabel}{line1Value}{endMarker}");

        while (!string.IsNullOrEmpty(remainingValue))
        {
            var continuationIndent = new string(' ', labelWidth);
            var continuationStart = startMarker + continuationIndent;
            // Continuation lines give the value 76 minus labelWidth columns, which matches the
            // first line only when the label fit within labelWidth.
            var availableSpaceOnContinuation = contentWidth - continuationIndent.Length;

            // Clamp to 0
            if (availableSpaceOnContinuation < 0) availableSpaceOnContinuation = 0;

            string lineValue;
            if (remainingValue.Length <= availableSpaceOnContinuation)
            {
                lineValue = remainingValue.PadRight(availableSpaceOnContinuation);
                remainingValue = string.Empty;
            }
            else
            {
                lineValue = remainingValue.Substring(0, availableSpaceOnContinuation);
                remainingValue = remainingValue.Substring(availableSpaceOnContinuation);
            }

            sb.AppendLine($"{continuationStart}{lineValue}{endMarker}");
        }
    }

    /// <summary>
    /// Disposes all open database instances managed by the factory.
    /// </summary>
    /// <remarks>
    /// When configuring LiteDB as a collection provider for your domain objects,
    /// you may also need to configure it as removable singleton, storing an instance instead of delegating to the service provider.
    /// 
    /// This guarantees that the instance can be actually deallocated from memory, because when Collection providers are removed,
    /// they get "only" disposed, but their inner TDocument type cache dictionaries are still alive, and some objects are preventing the full deallocation,
    /// thus causing a file lock issue.
    /// 
    /// Only when disposing your LiteDb-configured service, you will get a full LiteDatabase dispose as well, thus letting collections be properly unlocked.
    /// </remarks>
    public void Dispose()
    {
        this._logger.LogInformation("[LiteDbFactory] Disposing all open database instances...");

        // Each dispose is wrapped separately, so a failure is logged and the remaining connections
        // are still closed.
        foreach (var kvp in _databases)
        {
            try
            {
                this._logger.LogDebug("Disposing database: {DbPath}", kvp.Key);
                kvp.Value.Dispose();
            }
            catch (Exception ex)
            {
                this._logger.LogWarning(ex, "Error disposing database: {DbPath}", kvp.Key);
            }
        }

        // Clearing the cache means a later GetDatabase on this factory opens a new instance
        // instead of returning a disposed one.
        _databases.Clear();
        this._logger.LogInformation("[LiteDbFactory] Dispose complete.");

        GC.SuppressFinalize(this);
    }
}
