using ErrorOr;

namespace Valnotia.CleanCore.Errors
{
    /// <summary>
    /// Provides translation of user-friendly messages.
    /// </summary>
    public interface IErrorTranslator
    {
        /// <summary>
        /// Translates the message of the specified error.
        /// </summary>
        /// <param name="error">The error object to be translated.</param>
        /// <returns>A string of translated message.</returns>
        string Translate(Error error);

        /// <summary>
        /// Translates the specified error.
        /// </summary>
        /// <param name="error">The error to translate.</param>
        /// <returns>The translated error.</returns>
        Error TranslateError(Error error);
    }
}
