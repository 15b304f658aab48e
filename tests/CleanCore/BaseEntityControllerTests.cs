/*
 * Defines an Item DTO, a mapper between Item and that DTO, and an ItemsController that takes all
 * its endpoints from BaseEntityController at a fixed route. The tests then drive that controller
 * over real HTTP through TestHost.Client. That host is built once per run, so rows written by one
 * test stay visible to the others. For that reason the tests either pick unique names or check
 * with Contains rather than exact counts.
 */
using System.Net;
using System.Net.Http.Json;
using Concordia;
using ProjectR;
using ProjectR.Services;
using Valnotia.CleanCore.Application.Dtos;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Server.Lite.Attributes;
using Valnotia.CleanCore.Server.Lite.Controllers;
using Valnotia.Net.Pay.Tests.Host;
using Xunit;
using static Valnotia.Net.Pay.Tests.Pay.PayApiTests;

namespace Valnotia.Net.Pay.Tests.CleanCore;

/// <summary>
/// Id and RowVersion are not declared here yet are set by the mapper, so they come from EntityDto.
/// </summary>
public class ItemDto : EntityDto<string, ItemDto>
{
    public string Name { get; set; } = "";
    public int Qty { get; set; }
}

public class ItemMapper : Mapper<Item, ItemDto>
{
    /// <summary>
    /// RowVersion is copied out so a client can send it back on PUT, and the modify call below
    /// depends on that.
    /// </summary>
    public override ItemDto ProjectGenerated(Item source) => new() { Id = source.Id, Name = source.Name, Qty = source.Qty, RowVersion = source.RowVersion };
    public override Item BuildGenerated(ItemDto dto) => new() { Id = dto.Id, Name = dto.Name, Qty = dto.Qty, RowVersion = dto.RowVersion };
}

/// <summary>
/// The controller has no body: the create, find, list, filter, upsert, modify, delete and
/// updated-since endpoints the tests call all come from the base class.
/// </summary>
[Route("api/cleancore-items")]
public class ItemsController(ISender sender, IMapperResolver mapperResolver)
    : BaseEntityController<string, Item, ItemDto>(sender, mapperResolver);

public class BaseEntityControllerTests
{
    [Fact]
    public async Task A_derived_controller_serves_its_endpoints_over_http_through_the_mediator()
    {
        var client = TestHost.Client;
        // A successful create answers 200 OK with the stored DTO rather than 201, and that DTO
        // carries the generated Id and RowVersion used below.
        var created = await client.PostAsJsonAsync("api/cleancore-items", new ItemDto { Name = "alpha", Qty = 2 }, Json);
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var item = (await created.Content.ReadFromJsonAsync<ItemDto>(Json))!;

        Assert.Equal("alpha", (await client.GetFromJsonAsync<ItemDto>($"api/cleancore-items/{item.Id}", Json))!.Name);
        // An id that is not stored maps to 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/cleancore-items/missing")).StatusCode);
        // An empty DTO has Name "", which Item.Validate refuses, and that refusal surfaces as 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/cleancore-items", new ItemDto(), Json)).StatusCode);

        // A PATCH on the collection route with no id acts as an upsert, and the returned name
        // shows the row was written.
        var upserted = await client.PatchAsJsonAsync("api/cleancore-items", new ItemDto { Name = "upserted" }, Json);
        Assert.Equal("upserted", (await upserted.Content.ReadFromJsonAsync<ItemDto>(Json))!.Name);

        // The route names the record; the body need not carry its id.
        var modified = await client.PutAsJsonAsync($"api/cleancore-items/{item.Id}", new ItemDto { Name = item.Name, Qty = 5, RowVersion = item.RowVersion }, Json);
        // Quantity 5 in the reply shows the update was applied with the RowVersion returned by the
        // create.
        Assert.Equal(5, (await modified.Content.ReadFromJsonAsync<ItemDto>(Json))!.Qty);

        // Query keys are snake_case, and search_by matches Name (the [SearchBy] property). Single
        // holds only while no other test writes a name containing "alpha" through the shared host.
        var page = (await client.GetFromJsonAsync<PagedResponse<ItemDto>>("api/cleancore-items?page_number=1&page_size=10&search_by=alpha", Json))!;
        Assert.Equal(item.Id, Assert.Single(page.Data).Id);

        // The ids for a batch delete travel as a JSON array in the DELETE body, so the request is
        // built by hand.
        var deleteMany = new HttpRequestMessage(HttpMethod.Delete, "api/cleancore-items/many") { Content = JsonContent.Create(new[] { item.Id }) };
        // A batch delete answers 202 Accepted, and the following 404 shows the row is gone.
        Assert.Equal(HttpStatusCode.Accepted, (await client.SendAsync(deleteMany)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/cleancore-items/{item.Id}")).StatusCode);
    }

    [Fact]
    public async Task Filter_with_a_json_body_returns_the_matching_records()
    {
        // The Guid suffix keeps these names unique in the shared database, so an Equals filter on
        // one of them matches exactly one row.
        var names = new[] { "f1", "f2", "f3" }.Select(n => n + Guid.NewGuid().ToString("N")).ToArray();
        foreach (var name in names)
            await TestHost.Client.PostAsJsonAsync("api/cleancore-items", new ItemDto { Name = name }, Json);
        var body = new[] { new Filter { FieldKey = nameof(Item.Name), FieldValue = names[1], FilterAction = FilterAction.Equals } };
        // The filter endpoint is a GET that reads an array of Filter objects from the request
        // body.
        var filter = new HttpRequestMessage(HttpMethod.Get, "api/cleancore-items/filter") { Content = JsonContent.Create(body, options: Json) };

        var page = await (await TestHost.Client.SendAsync(filter)).Content.ReadFromJsonAsync<PagedResponse<ItemDto>>(Json);
        Assert.Equal(names[1], Assert.Single(page!.Data).Name);
    }

    [Fact]
    public async Task Updated_since_a_date_in_the_route_returns_the_records_changed_since()
    {
        var created = await TestHost.Client.PostAsJsonAsync("api/cleancore-items", new ItemDto { Name = "since" }, Json);
        var item = (await created.Content.ReadFromJsonAsync<ItemDto>(Json))!;

        // The cutoff lies before any row this run can create, so the new item must be among those
        // returned.
        var response = await TestHost.Client.GetAsync("api/cleancore-items/updated-since/2020-01-01T00:00:00Z");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var since = await response.Content.ReadFromJsonAsync<EntityUpdatedSinceDateDto<string, ItemDto>>(Json);
        // Contains rather than Single, because rows from other tests are also newer than the
        // cutoff.
        Assert.Contains(since!.Updated, i => i.Id == item.Id);
    }

    [Fact]
    public async Task A_cross_origin_get_is_answered_for_any_origin()
    {
        // The Origin header makes this a cross-origin request, and the reply must echo the
        // wildcard origin.
        var get = new HttpRequestMessage(HttpMethod.Get, "api/cleancore-items") { Headers = { { "Origin", "http://shop.test" } } };
        var response = await TestHost.Client.SendAsync(get);
        Assert.Equal(["*"], response.Headers.GetValues("Access-Control-Allow-Origin"));
    }
}
