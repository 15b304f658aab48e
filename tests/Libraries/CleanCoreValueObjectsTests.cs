/*
 * Checks equality, hashing and ordering of the domain value objects through small private
 * subclasses of the id base types, and how GetStringRepresentation renders collection properties.
 * GuidId, NameId and NumberDateTimeId compare by their parts and by runtime type, while UlidId
 * compares by its text.
 */
using Valnotia.CleanCore.Domain.Extensions;
using Valnotia.CleanCore.Domain.ValueObjects;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class CleanCoreValueObjectsTests
{
    private class TestGuidId(Guid? id = null) : GuidId(id);
    private class TestNameId(string name, Guid? id = null) : NameId(name, id);
    private class TestNumberId(int number, DateTime dt, Guid id) : NumberDateTimeId(number, dt, id);
    private class OrderId : UlidId<OrderId>;
    private class Basket
    {
        public int[] Numbers { get; set; } = [1, 2];
        public List<string>? Tags { get; set; }
    }

    [Fact]
    public void Value_objects_compare_by_components_and_runtime_type()
    {
        var shop = new DomainEntityReferenceType("Shop", "Shop");
        var same = new DomainEntityReferenceType("Shop", "Negozio");
        // Only the first argument takes part in equality: the second one differs here, yet the two
        // values are equal and have equal hashes.
        Assert.True(shop == same && shop.GetHashCode() == same.GetHashCode());
        Assert.True(shop != new DomainEntityReferenceType("Till", "Shop"));
        // Comparing with null gives false whichever side null is on.
        Assert.False(shop == null || null == shop);

        var guid = Guid.NewGuid();
        Assert.Equal(new TestGuidId(guid), new TestGuidId(guid));
        // Without an argument each id gets a new Guid, so two such ids differ.
        Assert.NotEqual(new TestGuidId(), new TestGuidId());
        // The same Guid in two different runtime types does not make the ids equal.
        Assert.NotEqual<GuidId>(new TestGuidId(guid), new TestNameId("a", guid));
        Assert.Equal(new TestNameId("a", guid), new TestNameId("a", guid));
        Assert.NotEqual(new TestNameId("a", guid), new TestNameId("b", guid));
        var day = new DateTime(2024, 5, 1);
        Assert.Equal(new TestNumberId(7, day, guid), new TestNumberId(7, day, guid));
        Assert.NotEqual(new TestNumberId(7, day, guid), new TestNumberId(8, day, guid));
    }

    [Fact]
    public void Ulid_ids_are_generated_or_read_back_and_compared_by_text()
    {
        var id = OrderId.Create();
        Assert.True(Ulid.TryParse(id.Id, out _));
        Assert.NotEqual(id, OrderId.Create());

        var read = OrderId.FromString(id.Id);
        Assert.True(read == id && read.Equals(id) && read.CompareTo(id) == 0);
        // FromString accepts any non-blank text, not only a valid ULID.
        Assert.True(read != OrderId.FromString("other"));
        Assert.Equal(1, read.CompareTo(null));
        // CompareTo with an object of another type throws instead of ordering it.
        Assert.Throws<ArgumentException>(() => read.CompareTo((object)"text"));
        Assert.Throws<ArgumentException>(() => OrderId.FromString(" "));
    }

    [Theory]
    [InlineData(nameof(Basket.Numbers), "1, 2")]
    [InlineData(nameof(Basket.Tags), "")]
    public void Collection_properties_read_as_their_items_joined(string property, string expected)
        => Assert.Equal(expected, typeof(Basket).GetProperty(property)!.GetStringRepresentation(new Basket()));

    [Fact]
    public void Ulid_ids_made_one_after_another_sort_in_time_order()
    {
        // The 2 ms pause puts each id in a later millisecond, the resolution of a ULID timestamp,
        // so sorting the reversed list has to restore creation order.
        var ids = Enumerable.Range(0, 8).Select(_ => { Thread.Sleep(2); return OrderId.Create(); }).ToList();
        Assert.Equal(ids, Enumerable.Reverse(ids).Order());
    }
}
