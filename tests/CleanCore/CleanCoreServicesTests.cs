/*
 * Exercises CleanCore services directly rather than over HTTP: the secure queryable, error
 * translation, HTTP error codes, cache clearing for related entity types, tabular seed and fetch,
 * the LiteDB factory's folder layout and legacy moves, and the queryable Filter extension. Most
 * tests take a fresh provider from CleanCoreHost.Build, and some add their own registrations
 * through its callback. The two factory tests change XDG_CONFIG_HOME for the whole process and
 * restore it in finally. That shared process state is why the collection disables parallel runs.
 * Color with ColorSource gives an in-memory tabular source, and Part with its two sources provides
 * a writer that lists Item as related.
 */
using System.Linq.Expressions;
using System.Net;
using Concordia;
using ErrorOr;
using LiteDB;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Application.Commands;
using Valnotia.CleanCore.Application.Handlers;
using Valnotia.CleanCore.Application.Services.QueryValidator;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Valnotia.CleanCore.Domain.Providers;
using Valnotia.CleanCore.Errors;
using Valnotia.CleanCore.Infrastructure.Data;
using Valnotia.CleanCore.Infrastructure.Extensions;
using Valnotia.CleanCore.Infrastructure.LiteDb.Data.DataSources;
using Valnotia.CleanCore.Infrastructure.LiteDb.Factories;
using Valnotia.CleanCore.Infrastructure.LiteDb.Providers;
using Xunit;
using static Valnotia.Net.Pay.Tests.CleanCore.CleanCoreHost;

namespace Valnotia.Net.Pay.Tests.CleanCore;

/// <summary>
/// Key and Description, used when seeding, come from BaseTabular.
/// </summary>
public class Color : BaseTabular { }

/// <summary>A caller's lookup table kept in memory.</summary>
public class ColorSource : ITabularDataSource<Color>
{
    private readonly List<Color> _rows = new();
    /// <summary>
    /// ToList hands callers a copy, so changing the returned sequence does not change the stored
    /// rows.
    /// </summary>
    public Task<IEnumerable<Color>> FetchAll() => Task.FromResult<IEnumerable<Color>>(_rows.ToList());
    public Task<ErrorOr<Success>> Seed(IEnumerable<Color> seeds)
    {
        // Seeds are appended with no key check, so seeding twice stores duplicates.
        _rows.AddRange(seeds);
        return Task.FromResult<ErrorOr<Success>>(Result.Success);
    }
}

/// <summary>A parent whose writes touch Item rows too, so its data sources list Item as related.</summary>
public class Part : UuidEntity<Part>
{
    public override ErrorOr<Part> Validate() => this;
    public override ErrorOr<Part> InnerUpdate(Part entity) => this;
}

/// <summary>
/// The stored shape for PartModelSource; its mapping lambdas copy only Id between Part and
/// PartModel.
/// </summary>
public class PartModel : IModel
{
    public string Id { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public string CreatedBy { get; set; } = "";
    public DateTimeOffset LastModifiedAt { get; set; }
    public string LastModifiedBy { get; set; } = "";
    public DateTimeOffset? DeletedAt { get; set; }
    public string DeletedBy { get; set; } = "";
    public int RowVersion { get; set; }
}

public class PartSource(ILogger<BaseEntityLiteDbDatasource> logger, IMemoryCache cache, IValidationRulesRegistry registry,
    ILiteDbFactory factory, ILiteDbDatabaseNameProvider names, IMediator mediator)
    : BaseEntityLiteDbDatasource<string, Part>(logger, cache, registry, factory, names, mediator)
{
    /// <summary>
    /// Listing Item makes each Part write clear Item's cached listings, which the theory below
    /// checks.
    /// </summary>
    protected override IEnumerable<Type> RelatedEntityTypesToInvalidate => [typeof(Item)];
}

public class PartModelSource(ILogger<BaseEntityLiteDbDatasource> logger, IMemoryCache cache, IValidationRulesRegistry registry,
    ILiteDbFactory factory, ILiteDbDatabaseNameProvider names, IMediator mediator)
    : BaseEntityModelLiteDbDatasource<string, Part, PartModel>(p => new PartModel { Id = p.Id }, m => new Part { Id = m.Id },
        logger, cache, registry, factory, names, mediator)
{
    protected override IEnumerable<Type> RelatedEntityTypesToInvalidate => [typeof(Item)];
}

/// <summary>Its tests run alone: two of them point the process's config folder elsewhere, and one
/// counts on no other test writing an Item.</summary>
[CollectionDefinition(nameof(CleanCoreServicesTests), DisableParallelization = true)]
[Collection(nameof(CleanCoreServicesTests))]
public class CleanCoreServicesTests
{
    [Fact]
    public async Task Secure_queryable_runs_allowed_queries_and_refuses_others()
    {
        // A fresh provider gives an empty Item store, so only the two rows added here exist.
        using var sp = Build();
        var source = sp.GetRequiredService<IBaseEntityDatasource<string, Item>>();
        await source.Add(NewItem("alpha", 1));
        await source.Add(NewItem("bravo", 2));

        // A predicate on Name is allowed by ItemRules, and the query returns the one matching row.
        Assert.Equal("alpha", Assert.Single((await source.AsSecureQueryable().Where(x => x.Name == "alpha").ToListAsync()).Value).Name);

        // A predicate on Qty is not among the allowed properties, so the result is an error
        // instead of rows.
        var refused = await source.AsSecureQueryable().Where(x => x.Qty > 0).ToListAsync();
        Assert.Equal("CleanCore.Application.QuerySecurity.QueryAccessToPropertyNotAllowedError", refused.FirstError.Code);

        // ThenBy with no OrderBy before it is refused with its own error.
        var unordered = await source.AsSecureQueryable().ThenBy(x => x.Name).ToListAsync();
        Assert.Equal(CleanCoreErrors.ThenByOrderByPrecedenceError.Code, unordered.FirstError.Code);

        // A caller-built tree is held to the same rules: Count(p, x => x.Qty > 0) is refused.
        var root = Expression.Parameter(typeof(IQueryable<Item>), "p");
        Expression<Func<Item, bool>> byQty = x => x.Qty > 0;
        // This builds Queryable.Count<Item>(p, quote(x => x.Qty > 0)) by hand; the quote makes the
        // lambda an expression argument, as LINQ itself would. ExecuteAsync refuses the tree with
        // the same code as the Where above.
        var executed = await source.AsSecureQueryable().ExecuteAsync(Expression.Call(typeof(Queryable), nameof(Queryable.Count), [typeof(Item)], root, Expression.Quote(byQty)));
        Assert.Equal(refused.FirstError.Code, executed.FirstError.Code);

        // An instance made in the error state returns its errors from every call.
        var failed = await new SecureQueryable<string, Item>([CleanCoreErrors.SkipNegativeError]).Where(x => x.Name == "alpha").ToListAsync();
        Assert.Equal(CleanCoreErrors.SkipNegativeError.Code, failed.FirstError.Code);
    }

    [Fact]
    public void Clean_core_errors_are_translated_from_the_embedded_resource()
    {
        using var sp = Build();
        // Build registers the translator through AddGlobalErrorTranslation.
        var translator = sp.GetRequiredService<IErrorTranslator>();
        var e = CleanCoreErrors.EntityNotFoundError("Item", "7");

        // The "?" description is replaced by the resource text, filled from the error's metadata
        // ('Item' and '7'), so the code and metadata alone decide the message.
        Assert.Equal("Entity of type 'Item' with ID '7' was not found.", translator.Translate(Error.Custom((int)e.Type, e.Code, "?", e.Metadata)));
        // TranslateError returns the error with its description swapped for the translated text.
        Assert.Equal("Skip value cannot be negative.", translator.TranslateError(Error.Validation(CleanCoreErrors.SkipNegativeError.Code, "?")).Description);
        // A code with no translation keeps the description the error was made with.
        Assert.Equal("own text", translator.Translate(Error.Failure("Other.Code", "own text")));
    }

    [Theory]
    [InlineData(HttpStatusCode.TooManyRequests, "TooManyRequests")]
    [InlineData(HttpStatusCode.PreconditionFailed, "PreconditionFailed")]
    public void Http_request_errors_are_coded_by_their_status(HttpStatusCode status, string code)
        => Assert.Equal("CleanCore.Application.Http.HttpGenericStatusCodeError." + code,
            CleanCoreErrors.HttpRequestError(new HttpRequestException("remote", null, status)).Code);

    [Theory]
    [InlineData(typeof(PartSource))]
    [InlineData(typeof(PartModelSource))]
    public async Task A_write_clears_the_cached_listings_of_the_related_entity_types(Type partSource)
    {
        using var sp = Build();
        var items = sp.GetRequiredService<IBaseEntityDatasource<string, Item>>();
        // ActivatorUtilities builds the theory's source type with dependencies from the container,
        // so neither source needs its own registration.
        var parts = (IBaseEntityDatasource<string, Part>)ActivatorUtilities.CreateInstance(sp, partSource);
        // This listing is read before the row exists. The final assertion passes only if the Part
        // write made the next listing read the store again.
        Assert.Empty((await items.FindMany()).Data);

        // The part's write brings an item row with it.
        var database = sp.GetRequiredService<ILiteDbDatabaseNameProvider>().GetDatabaseNameFor<Item>();
        // The row goes straight into Item's LiteDB collection, bypassing the Item datasource so
        // that only the Part write can signal the change.
        sp.GetRequiredService<ILiteDbFactory>().GetDatabase(database).GetCollection<Item>().Insert(new Item { Id = "bolt", Name = "bolt" });
        // Adding a Part is the write whose related-type list covers Item.
        await parts.Add(new Part());

        Assert.Equal("bolt", Assert.Single((await items.FindMany()).Data).Name);
    }

    [Fact]
    public async Task Tabular_seed_and_fetch_go_through_the_callers_data_source()
    {
        // The callback adds the caller's tabular source and the two tabular handlers, which Build
        // does not register itself.
        using var sp = Build(s =>
        {
            s.AddSingleton<ITabularDataSource<Color>, ColorSource>();
            s.AddTransient<IRequestHandler<SeedTabularCommand<Color>, ErrorOr<Success>>, FullTabularCommandHandler<Color>>();
            s.AddTransient<IRequestHandler<FetchTabularCommand<Color>, IEnumerable<Color>>, FetchTabularCommandHandler<Color>>();
        });
        var sender = sp.GetRequiredService<ISender>();

        // Seeding through the mediator reaches ColorSource.Seed, which always reports success.
        Assert.False((await sender.Send(new SeedTabularCommand<Color>([new Color { Key = "REDD", Description = "Red" }]))).IsError);
        // Fetch returns the one seeded row, read back through FetchAll.
        Assert.Equal("Red", Assert.Single(await sender.Send(new FetchTabularCommand<Color>())).Description);
    }

    [Fact]
    public void Lite_db_factory_gives_each_application_its_own_database_in_the_config_folder()
    {
        // A machine whose config folder does not exist yet.
        var config = Path.Combine(Path.GetTempPath(), "config" + Guid.NewGuid().ToString("N"));
        var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // A path that does not exist yet tests that the factory creates the folders it needs.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        // Unique application names keep repeated runs from finding each other's files.
        var apps = new[] { "CleanCoreTestA" + Guid.NewGuid().ToString("N"), "CleanCoreTestB" + Guid.NewGuid().ToString("N") };
        // Each application gets its own provider and factory, as two separate programs would.
        var factories = apps.Select(app =>
        {
            var services = new ServiceCollection().AddLogging();
            services.AddLiteDbContext(app);
            return services.BuildServiceProvider().GetRequiredService<ILiteDbFactory>();
        }).ToArray();
        try
        {
            var first = factories[0].GetDatabase("work.lite");
            // Asking twice for the same name returns the same open database instance.
            Assert.Same(first, factories[0].GetDatabase("work.lite"));
            first.GetCollection("rows").Insert(new BsonDocument { ["n"] = 1 });
            // The second application's file is a separate database, so the row inserted by the
            // first is not there.
            Assert.Equal(0, factories[1].GetDatabase("work.lite").GetCollection("rows").Count());
            Assert.Equal(1, first.GetCollection("rows").Count());
            // The file sits at config/Valnotia/<application>/LiteData/<name>.
            Assert.True(File.Exists(Path.Combine(config, "Valnotia", apps[0], "LiteData", "work.lite")));
        }
        finally
        {
            // The factories are disposed before the folder is deleted, so their database files are
            // closed first.
            foreach (var f in factories) f.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
            Directory.Delete(config, true);
        }
    }

    [Fact]
    public void Lite_db_factory_moves_a_legacy_database_once_for_simultaneous_first_requests()
    {
        var config = Path.Combine(Path.GetTempPath(), "config" + Guid.NewGuid().ToString("N"));
        var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        var services = new ServiceCollection().AddLogging();
        services.AddLiteDbContext("CleanCoreTestLegacy");
        var factory = services.BuildServiceProvider().GetRequiredService<ILiteDbFactory>();
        // Databases an older version kept under the working directory, each asked for by four callers at once.
        var legacy = Directory.CreateDirectory("legacy" + Guid.NewGuid().ToString("N")).Name;
        try
        {
            // Fifty rounds give the four simultaneous first requests many chances to race.
            for (var round = 0; round < 50; round++)
            {
                var name = Path.Combine(legacy, $"{round}.lite");
                // The legacy database is written with one row and closed before the factory is
                // asked for it.
                using (var old = new LiteDatabase(name)) old.GetCollection("rows").Insert(new BsonDocument { ["n"] = round });
                // The barrier releases all four callers together, so their first requests for the
                // same name overlap.
                using var start = new Barrier(4);
                // LongRunning gives each task its own thread, so all four can block in the barrier
                // at once without waiting for the thread pool to grow.
                var opened = Enumerable.Range(0, 4).Select(_ => Task.Factory.StartNew(() =>
                {
                    start.SignalAndWait();
                    return factory.GetDatabase(name);
                }, TaskCreationOptions.LongRunning)).ToArray();

                // Every caller receives the same instance, so the database was opened once.
                Assert.All(opened, o => Assert.Same(opened[0].Result, o.Result));
                // The single row survives, so the file was moved rather than replaced by an empty
                // database.
                Assert.Equal(1, opened[0].Result.GetCollection("rows").Count());
            }
        }
        finally
        {
            factory.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
            Directory.Delete(config, true);
            Directory.Delete(legacy, true);
        }
    }

    [Fact]
    public void Queryable_filter_joins_conditions_with_or_and_compares_nullable_properties()
    {
        // Quantities are 1 to 4 in name order: alpha 1, bravo 2, charlie 3, delta 4.
        var items = new[] { "alpha", "bravo", "charlie", "delta" }.Select((n, i) => new Item { Id = $"id{i}", Name = n, Qty = i + 1 }).ToList().AsQueryable();
        // Every filter built here uses Or logic.
        Filter F(string key, object value, FilterAction action) => new() { FieldKey = key, FieldValue = value, FilterAction = action, FilterLogic = FilterLogic.Or };

        // Qty < 2 matches alpha and Name contains "arl" matches charlie; joined with Or, the
        // result is alpha and charlie.
        var filtered = items.Filter([F("Qty", 2, FilterAction.LesserThan), F("Name", "arl", FilterAction.Contains)]);
        Assert.Equal(["alpha", "charlie"], filtered.Select(i => i.Name));

        var day = new DateTimeOffset(2024, 5, 1, 0, 0, 0, TimeSpan.Zero);
        // Deleted stamps bravo's DeletedAt with the given day, while the other rows keep null.
        items.ElementAt(1).Deleted(when: day);
        // Comparing the nullable DeletedAt with Equals matches only bravo, and the null rows are
        // passed over.
        Assert.Equal(["bravo"], items.Filter([F(nameof(Item.DeletedAt), day, FilterAction.Equals)]).Select(i => i.Name));
    }
}
