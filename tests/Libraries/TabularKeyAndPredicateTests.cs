/*
 * Checks the keys TabularKeyGenerator makes from a description, and predicates combined with
 * PredicateBuilder.
 */
using Valnotia.CleanCore.Domain.Extensions;
using Valnotia.CleanCore.Domain.Generators;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class TabularKeyAndPredicateTests
{
    [Fact]
    public void Tabular_key_takes_consonants_then_vowels_and_a_checksum_letter()
    {
        Assert.Equal("CSTS", TabularKeyGenerator.GenerateKey("Customer"));
        Assert.Equal("BTOA", TabularKeyGenerator.GenerateKey("Boat"));
    }

    /// <summary>
    /// Null, three-letter and badly mixed descriptions throw InvalidOperationException instead of
    /// returning a key.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("Abc")]
    [InlineData("Area")]
    [InlineData("Rhythm")]
    public void Tabular_key_rejects_short_or_unbalanced_descriptions(string? description)
        => Assert.Throws<InvalidOperationException>(() => TabularKeyGenerator.GenerateKey(description!));

    [Fact]
    public void Predicates_combine_over_one_parameter()
    {
        var numbers = Enumerable.Range(0, 10).AsQueryable();
        // The lambdas use different parameter names, yet the combined expression runs on an
        // IQueryable over one parameter; True starts an And chain and False starts an Or chain.
        Assert.Equal([2, 3, 4], numbers.Where(PredicateBuilder.True<int>().And(x => x > 1).And(y => y < 5)));
        Assert.Equal([1, 7], numbers.Where(PredicateBuilder.False<int>().Or(x => x == 1).Or(y => y == 7)));
    }
}
