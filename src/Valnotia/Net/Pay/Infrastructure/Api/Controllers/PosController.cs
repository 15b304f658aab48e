/*
 * Exposes till records under api/pos. All endpoints come from the generic repository controller,
 * keyed by string ids, which maps Pos entities to and from PosDto.
 */
using Valnotia.CleanCore.Errors;
using Valnotia.CleanCore.Server.Lite.Attributes;
using Valnotia.CleanCore.Server.Lite.Models;
using Valnotia.Net.Framework.Services.Http.Controllers;
using Valnotia.Net.Pay.Application.Dtos;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Domain.Repositories;
using IMapperResolver = ProjectR.Services.IMapperResolver;

namespace Valnotia.Net.Pay.Infrastructure.Api.Controllers;

[Route("api/pos")]
public class PosController : BaseRepositoryController<
    string,
    Pos,
    PosDto,
    IPosRepository> {
    public PosController(
        IPosRepository repository, 
        IMapperResolver mapperResolver, 
        IErrorTranslator errorTranslator) : base(repository, mapperResolver, errorTranslator) { }

    /// <summary>
    /// Only delegates to the base, so updates behave exactly like the inherited endpoint.
    /// </summary>
    public override Task<ActionResult<PosDto>> Update(string id, [FromBody] PosDto dto) {
        return base.Update(id, dto);
    }
}
