/*
 * Checks chunking and slicing, a checksum over framed bytes, the cartesian combinations of groups,
 * and helpers that build the next local id and a NameValueCollection.
 */
using Valnotia.Net.Framework.Extensions;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class CollectionExtensionsTests
{
    [Fact]
    public void ToChunk_splits_into_full_chunks_and_a_shorter_last_one()
    {
        Assert.Equal([3, 3, 1], Enumerable.Range(1, 7).ToChunk(3).Select(c => c.Count()));
        Assert.Equal([3, 3], Enumerable.Range(1, 6).ToChunk(3).Select(c => c.Count()));
        // SubArray takes a start index and a length: index 1 with length 2 gives 2 and 3.
        Assert.Equal([2, 3], new[] { 1, 2, 3, 4 }.SubArray(1, 2));
    }

    [Fact]
    public void Checksum_skips_stx_and_unescapes_0x10()
    {
        // The leading 0x02 is skipped and the pair 0x10 0x83 counts as 0x03, so the result is 0x01
        // XOR 0x03.
        Assert.Equal(0x01 ^ 0x03, new byte[] { 0x02, 0x01, 0x10, 0x83 }.CalculateChecksumSkipSTX());
    }

    [Fact]
    public void Combinations_take_one_item_from_each_group()
    {
        var groups = new[] { ("size", "S"), ("size", "M"), ("colour", "red"), ("colour", "blue"), ("colour", "green") }
            .GroupBy(p => p.Item1, p => p.Item2);

        var combinations = groups.GetCombinations();

        // Two sizes times three colours gives 6. The first group varies slowest, so the list
        // starts at S with red and ends at M with green.
        Assert.Equal(6, groups.GetCombinationsCount());
        Assert.Equal(6, combinations.Count);
        Assert.Equal(["S", "red"], combinations[0]);
        Assert.Equal(["M", "green"], combinations[5]);
    }

    [Fact]
    public void Ids_and_name_values_from_collections()
    {
        // The highest id plus one, 7 + 1 = 8; a null collection starts at 1.
        Assert.Equal(8, new[] { 3, 7 }.NextLocalId(i => i));
        Assert.Equal(1, ((int[]?)null).NextLocalId(i => i));
        var nv = new Dictionary<string, string?> { ["a"] = "1", ["b"] = null }.ToNameValueCollection();
        // Keys whose value is null are left out of the NameValueCollection.
        Assert.Equal(new[] { "a" }, nv.AllKeys);
    }
}
