/*
 * Stores Pos entities through the bridge service's api/pos endpoints. Each entity is converted to
 * a PosDto before sending, and each returned PosDto is built back into a Pos. Every operation gets
 * the Pos/PosDto mapper from the resolver and hands transport and error handling to the inherited
 * Http helpers. Errors from those helpers pass through Then unchanged.
 */
using ErrorOr;

using Microsoft.Extensions.Configuration;

using ProjectR.Services;

using Valnotia.Net.Framework.Domain.Repositories;
using Valnotia.Net.Pay.Application.Dtos;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Domain.Repositories;

namespace Valnotia.Net.Pay.Infrastructure.Data.Http.Repositories;

public class PosApiRepository :
    BaseApiRepository, IPosRepository
{
    private readonly IMapperResolver _mapperResolver;

    public PosApiRepository(
        IConfiguration configuration,
        IMapperResolver mapperResolver)
    {
        _mapperResolver = mapperResolver;

        // Without the ZPayBridgeServiceBaseUrl setting, requests go to the local default address.
        BaseUrl = configuration.GetValue<string>("ZPayBridgeServiceBaseUrl") ?? "http://localhost:23100";
    }

    public event IRepository<string, Pos>.EntityAddedHandler? OnEntityAdded;
    public event IRepository<string, Pos>.EntityUpdatedHandler? OnEntityUpdated;
    public event IRepository<string, Pos>.EntityDeletedHandler? OnEntityDeleted;

    public async Task<ErrorOr<Pos>> Add(Pos entity)
    {
        var mapper = _mapperResolver.GetMapper<Pos, PosDto>();

        return await HttpPost<PosDto>($"api/pos", mapper.Project(entity))
            .Then(x => mapper.Build(x));
    }

    public async Task<ErrorOr<string>> Delete(string id)
    {
        // On success the deleted id is returned; NotFound or Failure errors pass through Then
        // untouched.
        return await HttpDelete($"api/pos/{id}")
            .Then(_ => id);
    }

    public async Task<IEnumerable<Pos>> FindAll()
    {
        var mapper = _mapperResolver.GetMapper<Pos, PosDto>();

        var result = await HttpGet<IEnumerable<PosDto>>($"api/pos");

        // Any error, whether NotFound or Failure, collapses into an empty sequence, so callers
        // cannot tell a failed request from an empty list.
        return result.MatchFirst<IEnumerable<Pos>>(dtos =>
            {
                List<Pos> poses = new List<Pos>();

                poses.AddRange(dtos.Select(mapper.Build));

                return poses;
            },
             _ => Array.Empty<Pos>()
        );
    }

    public async Task<ErrorOr<Pos>> FindById(string id)
    {
        var mapper = _mapperResolver.GetMapper<Pos, PosDto>();

        return await HttpGet<PosDto>($"api/pos/{id}")
            .Then(mapper.Build);
    }

    public async Task<ErrorOr<Pos>> Update(Pos entity)
    {
        var mapper = _mapperResolver.GetMapper<Pos, PosDto>();

        // The id comes from the entity itself, so it must be set before calling; the request body
        // is the projected DTO.
        return await HttpPut<PosDto>($"api/pos/{entity.Id}", mapper.Project(entity))
            .Then(x => mapper.Build(x));
    }

    
}
