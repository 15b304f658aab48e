/*
 * Checks how SkipIfOr treats values and errors, and the localized label of an error type.
 */
using System.Globalization;
using ErrorOr;
using Valnotia.Net.Framework.Extensions;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class ErrorOrExtensionsTests
{
    [Fact]
    public void SkipIfOr_passes_errors_skips_or_continues()
    {
        Func<int, ErrorOr<int>> or = v => Error.Validation("Value", "negative");

        Assert.Equal(5, ((ErrorOr<int>)5).SkipIfOr(v => v > 0, or).Value);
        Assert.Equal("Value", ((ErrorOr<int>)(-1)).SkipIfOr(v => v > 0, or).FirstError.Code);
        // An error passes through unchanged, and the fallback would throw, so it is never called.
        Assert.Equal("Gone", ((ErrorOr<int>)Error.NotFound("Gone")).SkipIfOr(v => v > 0, v => throw new InvalidOperationException()).FirstError.Code);
    }

    [Fact]
    public void Error_type_is_labelled_in_the_culture_language()
    {
        // The Italian label comes from the language part of it-CH.
        Assert.Equal("Non trovato", Error.NotFound().LocalizedErrorType(new CultureInfo("it-CH")));
    }
}
