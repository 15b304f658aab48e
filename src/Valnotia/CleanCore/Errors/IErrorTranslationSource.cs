using System.Collections.Generic;
using ErrorOr;

namespace Valnotia.CleanCore.Errors;

/// <summary>
/// Represents a source of predefined errors identified by error codes associated with a specific package/object model.
/// </summary>
public interface IErrorTranslationSource
{
    /// <summary>
    /// Gets the name of the source package/object responsible for the translation of the errors.
    /// </summary>
    string SourceName { get; }

    /// <summary>
    /// Gets a collection of all predefined error codes produced by the source.
    /// </summary>
    /// <returns>An enumerable containing all defined error codes.</returns>
    IEnumerable<string> GetDefinedErrorCodes();

    /// <summary>
    /// Retrieves the translation text for the specified error.
    /// </summary>
    /// <param name="error">The error for which to retrieve the translation.</param>
    /// <returns>The translation text for the specified error.</returns>
    string GetTranslation(Error error);
}
