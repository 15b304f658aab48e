/*
 * Reads error messages from one resource type through a string localizer. It lists the keys that
 * resource defines so the registry can map codes to it, and it looks up a code's text, formatting
 * it when the error carries arguments. A missing key yields null, which lets the caller fall back.
 */
using Microsoft.Extensions.Localization;
using ErrorOr;

namespace Valnotia.CleanCore.Errors.Translations;

/// <summary>
/// Implementation of IErrorTranslationSource using an IStringLocalizer over .NET resources.
/// Format arguments are passed from the error's "Params" metadata.
/// </summary>
public class ResxTranslationSource<TResource> : IErrorTranslationSource
{
    private readonly IStringLocalizer<TResource> _localizer;

    public ResxTranslationSource(IStringLocalizer<TResource> localizer)
    {
        _localizer = localizer;
    }

    public string SourceName => typeof(TResource).Name;

    public IEnumerable<string> GetDefinedErrorCodes()
    {
        try
        {
            // includeParentCultures: false allows us to see only the defined keys
            return _localizer.GetAllStrings(includeParentCultures: false)
                             .Select(s => s.Name)
                             .ToList();
        }
        catch (global::System.Resources.MissingManifestResourceException)
        {
            // Fallback: If the resources are missing, retry including parent cultures
            try 
            {
                // Parent cultures supply the keys when the current culture has no resource of its
                // own. If neither exists, this module claims no codes.
                return _localizer.GetAllStrings(includeParentCultures: true)
                                 .Select(s => s.Name)
                                 .ToList();
            }
            catch (global::System.Resources.MissingManifestResourceException) 
            {
                return Enumerable.Empty<string>();
            }
        }
    }

    public string? GetTranslation(Error error)
    {
        // 1. Check for Params (Args)
        if (error.Metadata is not null && error.Metadata.TryGetValue(CleanCoreErrors.ParamsKey, out var paramsObj))
        {
            // Only an object array counts as arguments, and a Params value of any other type falls
            // through to the plain lookup. For example, the template "Order {0} is late" with
            // Params new object[] { 17 } gives "Order 17 is late".
            if (paramsObj is object[] args)
            {
                // _localizer[key, args] triggers StringFormat
                var localizedString = _localizer[error.Code, args];
                return localizedString.ResourceNotFound ? null : localizedString.Value;
            }
        }

        // 2. Simple Lookup
        var simpleString = _localizer[error.Code];
        // The localizer returns the key itself when nothing is found, so the flag is checked
        // instead of the value.
        return simpleString.ResourceNotFound ? null : simpleString.Value;
    }
}
