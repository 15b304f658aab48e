using Concordia;
using Microsoft.Extensions.DependencyInjection;
using ProjectR;
using ProjectR.Services;
using Valnotia.CleanCore.Application.Dtos;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Server.Lite.Attributes;
using Valnotia.CleanCore.Server.Lite.Controllers;
using Xunit;

namespace Valnotia.Net.Pay.Tests.CleanCore;

public class ItemDto : EntityDto<string, ItemDto>
{
    public string Name { get; set; } = "";
    public int Qty { get; set; }
}

public class ItemMapper : Mapper<Item, ItemDto>
{
    public override ItemDto ProjectGenerated(Item source) => new() { Id = source.Id, Name = source.Name, Qty = source.Qty, RowVersion = source.RowVersion };
    public override Item BuildGenerated(ItemDto dto) => new() { Id = dto.Id, Name = dto.Name, Qty = dto.Qty, RowVersion = dto.RowVersion };
}

[Route("api/cleancore-items")]
public class ItemsController(ISender sender, IMapperResolver mapperResolver)
    : BaseEntityController<string, Item, ItemDto>(sender, mapperResolver);

public class BaseEntityControllerTests
{
    [Fact]
    public async Task A_derived_controller_creates_finds_and_lists_through_the_mediator()
    {
        using var sp = CleanCoreHost.Build(s => s.AddMapperResolver());
        var controller = ActivatorUtilities.CreateInstance<ItemsController>(sp);

        var created = await controller.Create(new ItemDto { Name = "alpha", Qty = 2 });
        Assert.Equal(200, created.StatusCode);
        var id = ((ItemDto)created.Payload!).Id;

        var found = await controller.Find(id);
        Assert.Equal("alpha", ((ItemDto)found.Payload!).Name);
        Assert.Equal(404, (await controller.Find("missing")).StatusCode);
        Assert.Equal(400, (await controller.Create(new ItemDto())).StatusCode);

        var page = (PagedResponse<ItemDto>)(await controller.Fetch(null!, 1, 10, "name", true, null)).Payload!;
        Assert.Equal(id, Assert.Single(page.Data).Id);
    }
}
