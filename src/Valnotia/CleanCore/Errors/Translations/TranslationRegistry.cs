/*
 * Builds a read-only map from each error code to the single source that defines it, rejecting any
 * code claimed by two sources, and answers lookups from that map.
 */
using System.Collections.Frozen;
using ErrorOr;

namespace Valnotia.CleanCore.Errors.Translations;

/// <summary>
/// The Registry that holds all registered Translation Sources.
/// It builds a "Phone Book" at startup to allow O(1) lookups of error codes.
/// </summary>
public class TranslationRegistry
{
    private readonly FrozenDictionary<string, IErrorTranslationSource> _ownershipMap;

    /// <summary>
    /// Sources are read in registration order. If two of them define "User.NotFound", the second
    /// triggers the exception, which names both, so the registry cannot be created.
    /// </summary>
    public TranslationRegistry(IEnumerable<IErrorTranslationSource> sources)
    {
        var map = new Dictionary<string, IErrorTranslationSource>();

        foreach (var source in sources)
        {
            foreach (var code in source.GetDefinedErrorCodes())
            {
                if (map.TryGetValue(code, out var existingSource))
                {
                    // FAIL FAST: Duplicate detected during startup
                    throw new InvalidOperationException(
                        $"DUPLICATE ERROR CODE DETECTED: The code '{code}' is defined in both '{existingSource.SourceName}' and '{source.SourceName}'. " +
                        $"Error codes must be unique across the entire system.");
                }
                map[code] = source;
            }
        }

        // Immutable for thread-safety and performance
        _ownershipMap = map.ToFrozenDictionary();
    }

    public IErrorTranslationSource? GetSourceFor(string errorCode)
    {
        // Matching is case-sensitive, and unknown codes return null.
        return _ownershipMap.TryGetValue(errorCode, out var source) ? source : null;
    }
}
