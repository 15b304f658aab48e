/*
 * Holds the LiteDB configuration: a default file name, a sync queue file name and a dictionary of
 * explicit type-to-file bindings filled by the chainable Bound overloads. A lookup checks the
 * dictionary for the exact type and otherwise falls back to the default name. The factory later
 * places relative names under its own base folder.
 */
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Infrastructure.LiteDb.Data.DataSources;

namespace Valnotia.CleanCore.Infrastructure.LiteDb.Options;

/// <summary>
/// Configuration model for LiteDB database services.
/// </summary>
/// <remarks>
/// This class allows configuring multiple database files and explicitly mapping entity types to them.
/// If an entity type is not explicitly mapped, it will be stored in the <see cref="DefaultDatabaseName"/>.
/// </remarks>
public class LiteDbOptions
{
    /// <summary>
    /// Keys are exact Type objects, so binding a base class or interface does not cover derived
    /// types; those still fall back to the default file.
    /// </summary>
    private readonly Dictionary<Type, string> _bindings = new Dictionary<Type, string>();

    /// <summary>
    /// Gets or sets the filename (or relative path) used for entities not explicitly bound to a specific database.
    /// </summary>
    /// <remarks>
    /// This filename will be resolved relative to the standard per-user application data folder in the current environment.
    /// (e.g., C:\Users\foo\AppData\Roaming\Valnotia\{ApplicationName}\LiteData on [Win], ~/.config/Valnotia/{ApplicationName}/LiteData on Linux, ).
    /// </remarks>
    public string DefaultDatabaseName { get; set; } = LiteDbConstants.WorkDatabaseName;

    /// <summary>
    /// Gets or sets the filename (or relative path) for the internal synchronization queue database.
    /// </summary>
    /// <remarks>
    /// This filename will be resolved relative to the standard per-user application data folder in the current environment (e.g., C:\Users\foo\AppData\Roaming).
    /// </remarks>
    public string SyncDatabaseName { get; set; } = "sync_queue.db";

    /// <summary>
    /// Returns a read-only view over the live dictionary rather than a copy, so bindings added
    /// later show up through it. The factory's startup summary reads it.
    /// </summary>
    internal IReadOnlyDictionary<Type, string> Bindings => this._bindings;

    /// <summary>
    /// Explicitly maps a specific entity type to a database file.
    /// </summary>
    /// <typeparam name="TEntity">The entity type (document model) to bind.</typeparam>
    /// <param name="databaseName">The filename (or relative path) of the database that will store this entity.</param>
    /// <returns>The options instance for chaining.</returns>
    /// <remarks>
    /// This is a concern mainly related to hosted modules:
    /// This binding rule is GLOBAL to the entire LiteDbFactory IoC registration.
    /// As such, if:
    /// * you configure 2 different modular applications to use the same app name, and
    /// * they both bind the same entity type (with different values)
    /// then what happens is fully undefined behavior (for the time being).
    /// </remarks>
    public LiteDbOptions Bound<TEntity>(string databaseName)
        where TEntity : class, IEntity
    {
        // Empty and whitespace-only names are rejected as well as null, all with
        // ArgumentNullException.
        if (String.IsNullOrWhiteSpace(databaseName)) throw new ArgumentNullException(nameof(databaseName));

        // The indexer overwrites without error, so binding a type twice keeps the last name. For
        // example, Bound<A>("a.db") followed by Bound<A>("b.db") leaves A in "b.db".
        _bindings[typeof(TEntity)] = databaseName;
        return this;
    }

    /// <summary>
    /// Maps multiple specific entity types to a single database file.
    /// </summary>
    /// <param name="databaseName">The filename (or relative path) of the database to contain the bound entities.</param>
    /// <param name="entityTypes">The entity types to bind to the specified database.</param>
    /// <remarks>
    /// This is a concern mainly related to hosted modules:
    /// This binding rule is GLOBAL to the entire LiteDbFactory IoC registration.
    /// As such, if:
    /// * you configure 2 different modular applications to use the same app name, and
    /// * they both bind the same entity type (with different values)
    /// then what happens is fully undefined behavior (for the time being).
    /// </remarks>
    public LiteDbOptions Bound(string databaseName, params Type[] entityTypes)
    {
        if (String.IsNullOrWhiteSpace(databaseName)) throw new ArgumentNullException(nameof(databaseName));
        // An empty params list counts as missing and throws, just like a null array.
        if (entityTypes == null || entityTypes.Length == 0) throw new ArgumentNullException(nameof(entityTypes));

        foreach (var type in entityTypes)
        {
            // This overload has no IEntity constraint, so any Type can be bound. A null entry
            // makes the dictionary indexer throw ArgumentNullException part-way through, after the
            // earlier types in the array are already bound.
            this._bindings[type] = databaseName;
        }

        return this;
    }

    // Internal helper to resolve the database name for a specific type
    internal string GetDatabaseNameFor(Type entityType)
    {
        if (this._bindings.TryGetValue(entityType, out var dbName))
        {
            return dbName;
        }
        // DefaultDatabaseName is read at lookup time, so changing it after bindings were made
        // still affects every unbound type.
        return this.DefaultDatabaseName;
    }
}
