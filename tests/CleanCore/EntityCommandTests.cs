/*
 * Sends each entity command through the mediator's ISender against a fresh CleanCoreHost provider,
 * covering create, find, paged and sorted and searched and filtered listings, row-version checks
 * on modify, soft and hard and batch deletes, batch upserts, and updated-since reads. Every test
 * builds its own provider, so the counts asserted here see only rows the test itself created.
 * Create is the shared helper for storing an item and taking the stored value.
 */
using Concordia;
using ErrorOr;
using Microsoft.Extensions.DependencyInjection;
using Valnotia.CleanCore.Application.Commands;
using Valnotia.CleanCore.Domain.Common;
using Xunit;
using static Valnotia.Net.Pay.Tests.CleanCore.CleanCoreHost;

namespace Valnotia.Net.Pay.Tests.CleanCore;

public class EntityCommandTests
{
    /// <summary>
    /// Value is taken without checking for an error, so a refused create fails the test when the
    /// value is read.
    /// </summary>
    private static async Task<Item> Create(ISender s, string name, int qty = 1, string? id = null)
    {
        var item = NewItem(name, qty);
        // Tests that need known ids pass them in; otherwise null is passed through.
        item.Id = id!;
        return (await s.Send(new CreateEntityCommand<string, Item>(item))).Value;
    }

    [Fact]
    public async Task Create_then_find_and_find_many_paged_sorted_searched_filtered()
    {
        using var sp = Build();
        var s = sp.GetRequiredService<ISender>();
        var a = await Create(s, "alpha", 1, "1");
        await Create(s, "bravo", 2, "2");
        await Create(s, "charlie", 3, "3");

        // Three successful creates raise three creation events in the CreatedEvents recorder.
        Assert.Equal(3, sp.GetRequiredService<CreatedEvents>().Seen.Count);
        Assert.Equal("alpha", (await s.Send(new FindEntityCommand<string, Item>(a.Id))).Value.Name);
        // An empty name is refused by Item.Validate.
        Assert.True((await s.Send(new CreateEntityCommand<string, Item>(NewItem("")))).IsError);

        // Sorted first, then paged: page 1 of 2 by name descending is charlie, bravo.
        var page = await s.Send(new FindManyEntityCommand<string, Item>(new PaginationFilter(1, 2), "name", false, null));
        // Sorted by name descending gives charlie, bravo, alpha, and page 1 of size 2 holds the
        // first two.
        Assert.Equal(["charlie", "bravo"], page.Data.Select(i => i.Name));
        // Three records at page size 2 give ceil(3 / 2) = 2 pages.
        Assert.Equal((3, 2), (page.TotalRecords, page.TotalPages));

        // With no pagination, sort or filter, only the search term applies, and it matches "rav"
        // inside "bravo".
        var searched = await s.Send(new FindManyEntityCommand<string, Item>(null, null, null, "rav"));
        Assert.Equal("bravo", Assert.Single(searched.Data).Name);

        var filter = new Filter { FieldKey = nameof(Item.Qty), FieldValue = 2, FilterAction = FilterAction.GreaterThanOrEqual, FilterLogic = FilterLogic.And };
        // Qty >= 2 keeps bravo (2) and charlie (3); sorting by qty with true lists them in
        // ascending order.
        var filtered = await s.Send(new FindManyEntityCommand<string, Item>(null, "qty", true, null, [filter]));
        Assert.Equal(["bravo", "charlie"], filtered.Data.Select(i => i.Name));
    }

    [Fact]
    public async Task Modify_refuses_a_stale_row_version_and_applies_a_current_one()
    {
        using var sp = Build();
        var s = sp.GetRequiredService<ISender>();
        var item = NewItem("alpha");
        // The item is created with RowVersion 2, and that stored version is what the two modifies
        // are checked against.
        item.RowVersion = 2;
        await s.Send(new CreateEntityCommand<string, Item>(item));

        var stale = new Item { Id = item.Id, Name = "beta", RowVersion = 1 };
        var refused = await s.Send(new ModifyEntityCommand<string, Item>(stale));
        // A RowVersion below the stored one is answered with a Conflict error and nothing is
        // written.
        Assert.Equal(ErrorType.Conflict, refused.FirstError.Type);

        var current = new Item { Id = item.Id, Name = "beta", RowVersion = 2 };
        // A matching RowVersion is accepted, and the find below shows the change was stored.
        Assert.Equal("beta", (await s.Send(new ModifyEntityCommand<string, Item>(current))).Value.Name);
        Assert.Equal("beta", (await s.Send(new FindEntityCommand<string, Item>(item.Id))).Value.Name);
    }

    [Fact]
    public async Task Soft_and_hard_delete_and_delete_many()
    {
        using var sp = Build();
        var s = sp.GetRequiredService<ISender>();
        var soft = await Create(s, "soft");
        var hard = await Create(s, "hard");
        var m1 = await Create(s, "many1");
        var m2 = await Create(s, "many2");

        // The second argument true asks for a soft delete, and the result is the deleted id.
        Assert.Equal(soft.Id, (await s.Send(new DeleteEntityCommand<string, Item>(soft.Id, true))).Value);
        // A soft-deleted row can still be found by id, now with DeletedAt set.
        Assert.NotNull((await s.Send(new FindEntityCommand<string, Item>(soft.Id))).Value.DeletedAt);
        await s.Send(new DeleteEntityCommand<string, Item>(hard.Id));
        // A hard delete removes the row, so a find by id returns NotFound.
        Assert.Equal(ErrorType.NotFound, (await s.Send(new FindEntityCommand<string, Item>(hard.Id))).FirstError.Type);

        var batch = (await s.Send(new DeleteManyEntityCommand<string, Item>([m1.Id, m2.Id]))).Value;
        Assert.True(batch.Success);
        Assert.Equal(2, batch.AffectedRows!.Count);
        // The listing is empty even though the soft-deleted row can still be found by id, so
        // listings leave soft-deleted rows out.
        Assert.Empty((await s.Send(new FindManyEntityCommand<string, Item>(null, null, null, null))).Data);
    }

    [Fact]
    public async Task Upsert_many_writes_accepted_updates_and_skips_refused_ones()
    {
        using var sp = Build();
        var s = sp.GetRequiredService<ISender>();
        var a = await Create(s, "a");
        var b = await Create(s, "b");

        var result = await s.Send(new UpsertManyEntityCommand<string, Item>(
            [new Item { Id = a.Id, Name = "a2" }, new Item { Id = b.Id, Name = "b2", RowVersion = 5 }]));

        // Only the accepted update is returned; b's is skipped without failing the whole batch.
        Assert.Equal("a2", Assert.Single(result.Value).Name);
        Assert.Equal("a2", (await s.Send(new FindEntityCommand<string, Item>(a.Id))).Value.Name);
        // The refused update leaves b's stored name unchanged.
        Assert.Equal("b", (await s.Send(new FindEntityCommand<string, Item>(b.Id))).Value.Name);
    }

    [Fact]
    public async Task Fetch_updated_since_returns_only_later_changes()
    {
        using var sp = Build();
        var s = sp.GetRequiredService<ISender>();
        // A cutoff one minute earlier keeps the new row after it even if the clock's resolution is
        // coarse.
        var before = DateTimeOffset.Now.AddMinutes(-1);
        await Create(s, "a");

        Assert.Single((await s.Send(new FetchUpdatedSinceDateCommand<string, Item>(before))).Updated);
        // A cutoff in the future matches nothing.
        Assert.Empty((await s.Send(new FetchUpdatedSinceDateCommand<string, Item>(DateTimeOffset.Now.AddMinutes(1)))).Updated);
    }
}
