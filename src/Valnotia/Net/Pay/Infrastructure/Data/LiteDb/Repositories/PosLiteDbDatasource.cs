/*
 * Stores point-of-sale records in LiteDB on top of the shared base datasource, with extra
 * behaviour for adding, updating and looking up records. Add gives a record a new Ulid string id
 * when it has none. Add and Update then pass a successful result to CheckAndSetDefaults, which
 * clears the default flag on every other record. FindById falls back to matching the network
 * address when the id lookup fails.
 */
using ErrorOr;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.Providers;
using Valnotia.CleanCore.Infrastructure.LiteDb.Data.DataSources;
using Valnotia.CleanCore.Infrastructure.LiteDb.Factories;
using Valnotia.CleanCore.Infrastructure.LiteDb.Providers;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Domain.Repositories;

namespace Valnotia.Net.Pay.Infrastructure.Data.LiteDb.Repositories;

public class PosLiteDbDatasource(
    ILogger<BaseEntityLiteDbDatasource> logger,
    IMemoryCache cache,
    IValidationRulesRegistry registry,
    ILiteDbFactory liteDbFactory,
    ILiteDbDatabaseNameProvider liteDbDatabaseNameProvider,
    Concordia.IMediator mediator)
    : BaseEntityLiteDbDatasource<string, Pos>(logger, cache, registry, liteDbFactory, liteDbDatabaseNameProvider, mediator),
        IPosDatasource
{
    /// <summary>
    /// Runs after a successful save. When pos is flagged default, every other record still flagged
    /// default is switched off and saved through Update. Those nested Update calls come back here
    /// with IsDefault false, so they do no further work. Query errors are only logged, and pos is
    /// returned either way.
    /// </summary>
    private async Task<ErrorOr<Pos>> CheckAndSetDefaults(Pos pos)
    {
        if (pos.IsDefault)
        {
            await AsSecureQueryable()
                .Where(x => x.IsDefault)
                .ToListAsync()
                .ThenDoAsync(
                    async formerDefaults =>
                    {
                        foreach (var formerDefault in formerDefaults)
                            if (formerDefault.Id != pos.Id)
                            {
                                formerDefault.IsDefault = false;
                                await Update(formerDefault);
                            }
                    })
                .Else(errors =>
                    {
                        Logger.LogDebug(errors.FirstOrDefault().Description ?? "Error while querying Pos");
                        return errors;
                    })
                .ConfigureAwait(false);
        }
        
        return pos;
    }

    public override Task<ErrorOr<Pos>> Add(Pos entity)
    {
        // The id is generated only when it is null, so an id the caller supplies is kept.
        entity.Id ??= Ulid.NewUlid().ToString();

        return base.Add(entity)
            .ThenAsync(CheckAndSetDefaults);
    }

    public override Task<PagedResponse<Pos>> FindMany(
        PaginationFilter? paginationFilter = null,
        string? sortBy = null,
        bool? ascending = null,
        string? searchBy = null,
        IEnumerable<Filter>? filter = null,
        params string[] includes)
    { 
        return base.FindMany(paginationFilter, sortBy, ascending, searchBy, filter, includes);
    }

    public override Task<ErrorOr<Pos>> Update(Pos entity)
    {
        return base.Update(entity)
            .ThenAsync(CheckAndSetDefaults);
    }

    public override async Task<ErrorOr<Pos>> FindById(string id, params string[] includes)
    {
        var pos = await base.FindById(id, includes);
        if (pos.IsError)
        {
            // If the id lookup fails, the same string is tried as an Ip. With no match, the
            // original lookup errors are returned.
            var posByIp = Query().Where(x => x.Ip == id).FirstOrDefault();
            return posByIp == null ? pos.Errors : posByIp;
        }

        return pos;
    }
}
