/*
 * Finds the source that owns an error's code and returns its localized text, falling back to the
 * error's own description. TranslateError wraps that text into a copy of the error.
 */
using ErrorOr;

namespace Valnotia.CleanCore.Errors.Translations;

/// <summary>
/// The Orchestrator.
/// Uses Direct Routing to fetch translations from the specific source that owns the error code.
/// </summary>
public class ErrorTranslator : IErrorTranslator
{
    private readonly TranslationRegistry _registry;

    public ErrorTranslator(TranslationRegistry registry)
    {
        _registry = registry;
    }

    public string Translate(Error error)
    {
        // 1. Direct Lookup: Who owns this code?
        var source = _registry.GetSourceFor(error.Code);

        // 2. Translate if found
        if (source != null)
        {
            var translated = source.GetTranslation(error);
            if (translated != null)
            {
                return translated;
            }
        }

        // 3. Fallback
        return error.Description;
    }

    /// <summary>
    /// Type, code and metadata are carried over unchanged, so only the description differs from the
    /// input.
    /// </summary>
    public Error TranslateError(Error error)
    {
        return Error.Custom(
            (int)error.Type,
            error.Code,
            Translate(error),
            error.Metadata);
    }
}
