/*
 * Defines the small Item entity with its validation and update rules, its LiteDB datasource and
 * command handler, the secure-query rules for it, and a recorder of creation events. Build joins
 * these into a fresh container over a LiteDB file in a new temporary folder on every call, so each
 * test starts from an empty store. AddItemServices is shared with TestHost, which adds Item to the
 * program's own web host. The optional callback runs last, so a test can add its own registrations
 * on top of the defaults.
 */
using Concordia;
using ErrorOr;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Application.Events;
using Valnotia.CleanCore.Domain.Attributes;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Valnotia.CleanCore.Domain.Entities;
using Valnotia.CleanCore.Domain.Events;
using Valnotia.CleanCore.Domain.Providers;
using Valnotia.CleanCore.Infrastructure.LiteDb.Data.DataSources;
using Valnotia.CleanCore.Infrastructure.LiteDb.Factories;
using Valnotia.CleanCore.Infrastructure.LiteDb.Providers;
using Valnotia.CleanCore.Application.Services.QueryValidator;

namespace Valnotia.Net.Pay.Tests.CleanCore;

/// <summary>Tiny entity the CleanCore tests store.</summary>
public class Item : UuidEntity<Item>
{
    /// <summary>
    /// SearchBy marks Name as the text that free-text search matches, so a search for "rav" finds
    /// "bravo" while Qty is never searched.
    /// </summary>
    [SearchBy] public string Name { get; set; } = "";
    public int Qty { get; set; }

    /// <summary>
    /// This rule is why an empty-name create fails, both as a command and as a 400 over HTTP.
    /// </summary>
    public override ErrorOr<Item> Validate()
        => string.IsNullOrEmpty(Name) ? Error.Validation("Item.Name", "Name is required") : this;

    /// <summary>
    /// Only Name and Qty are copied onto the stored instance; Id and RowVersion are not touched
    /// here.
    /// </summary>
    public override ErrorOr<Item> InnerUpdate(Item entity)
    {
        Name = entity.Name;
        Qty = entity.Qty;
        return this;
    }
}

public class ItemDatasource(ILogger<BaseEntityLiteDbDatasource> logger, IMemoryCache cache, IValidationRulesRegistry registry,
    ILiteDbFactory factory, ILiteDbDatabaseNameProvider names, IMediator mediator)
    : BaseEntityLiteDbDatasource<string, Item>(logger, cache, registry, factory, names, mediator);

/// <summary>
/// The handler type is closed over string and Item; AddItemServices finds its IRequestHandler
/// interfaces by reflection.
/// </summary>
public class ItemHandler(IBaseEntityDatasource<string, Item> context, ILogger<ItemHandler> logger)
    : FullEntityCommandHandler<string, Item>(context, logger);

/// <summary>Secure queries on Item may read Name only.</summary>
public class ItemRules : IValidationRulesProvider
{
    public Type TargetType => typeof(Item);
    /// <summary>
    /// Only the Item type and only its Name property are allowed. A secure query reading Qty is
    /// therefore refused, as the services tests check.
    /// </summary>
    public ValidationRules GetRules() => new()
    {
        AllowedTypes = { typeof(Item) },
        AllowedProperties = { [typeof(Item)] = new() { nameof(Item.Name) } }
    };
}

public class CreatedEvents : INotificationHandler<DomainEventNotification<EntityCreationEvent>>
{
    /// <summary>
    /// Each creation notification the mediator delivers appends its entity here, so tests can count
    /// the events after a run of creates.
    /// </summary>
    public List<IEntity> Seen { get; } = new();
    public Task Handle(DomainEventNotification<EntityCreationEvent> n, CancellationToken ct)
    {
        Seen.Add(n.DomainEvent.Entity);
        return Task.CompletedTask;
    }
}

/// <summary>Joins the CleanCore services as the program does, over a LiteDB file in a temporary folder.</summary>
public static class CleanCoreHost
{
    public static ServiceProvider Build(Action<IServiceCollection>? more = null)
    {
        // A new temporary subdirectory on each call means no two containers share a database file.
        var dir = Directory.CreateTempSubdirectory("cleancore").FullName;
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddMemoryCache();
        // DefaultDatabaseName points the store at the temporary file instead of the
        // per-application folder the factory uses otherwise.
        services.AddLiteDbContext("CleanCoreTests", o => o.DefaultDatabaseName = Path.Combine(dir, "work.lite"));
        // The assembly holding ItemRules is scanned for rules providers.
        services.AddSecureQueryValidator(typeof(ItemRules).Assembly);
        services.AddGlobalErrorTranslation();
        services.AddMediator();
        AddItemServices(services);
        services.AddSingleton<CreatedEvents>();
        // Resolving the singleton in the factory makes the handler the mediator calls the same
        // object tests read. Registering the type a second time would create a separate instance
        // whose Seen list nobody checks.
        services.AddSingleton<INotificationHandler<DomainEventNotification<EntityCreationEvent>>>(sp => sp.GetRequiredService<CreatedEvents>());
        // This runs after the defaults, so with the standard container a later registration of the
        // same service is the one resolved.
        more?.Invoke(services);
        return services.BuildServiceProvider();
    }

    /// <summary>The Item datasource and its command handlers, as an application registers its own entities.</summary>
    public static IServiceCollection AddItemServices(IServiceCollection services)
    {
        services.AddSingleton<IBaseEntityDatasource<string, Item>, ItemDatasource>();
        // ItemHandler is registered once for each closed IRequestHandler<,> it implements, so
        // every entity command is routed to it without listing the command types.
        foreach (var i in typeof(ItemHandler).GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRequestHandler<,>)))
            services.AddTransient(i, typeof(ItemHandler));
        return services;
    }

    /// <summary>
    /// Id is left unset; callers assign it when they need known values.
    /// </summary>
    public static Item NewItem(string name, int qty = 1) => new() { Name = name, Qty = qty };
}
