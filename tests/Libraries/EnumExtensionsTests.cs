/*
 * Checks how enum members read their Display attribute, and the name-to-label maps built from a
 * whole enum.
 */
using System.ComponentModel.DataAnnotations;
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Framework.Extensions;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class EnumExtensionsTests
{
    private enum Sample
    {
        [Display(Name = "Primo", GroupName = "Gruppo")]
        First,
        Second
    }

    [Fact]
    public void Display_metadata_falls_back_to_the_member_name()
    {
        Assert.Equal("Ettogrammo", Unit.Ettogram.DisplayName());
        Assert.Equal("Second", Sample.Second.DisplayName());
        // A value with no matching member falls back to its number as text.
        Assert.Equal("42", ((Sample)42).DisplayName());
        Assert.Equal("Gruppo", Sample.First.ToDisplayGroupName());
        Assert.Equal("Second", Sample.Second.ToDisplayGroupName());

        // Called on any member, it maps every member name to its display name, or to the name
        // itself when there is none.
        var pairs = Sample.First.GetKeyValuesFromEnum();
        Assert.Equal(new Dictionary<string, string> { ["First"] = "Primo", ["Second"] = "Second" }, pairs);
        Assert.Equal(["First", "Second"], Sample.First.GetKeyValuesAsListFromEnum().Select(kv => kv.Key));
    }
}
