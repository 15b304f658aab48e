/*
 * Starts the Pay worker: reads host and port from the embedded appsettings.json (environment
 * variables and command-line arguments such as --Port 23101 override it), registers the program's
 * services and the service manager with its pruning worker, builds the web host with its OpenAPI
 * document and controllers, runs it through ZHost, starts the managed services, and on Ctrl+C or
 * SIGTERM stops them and stops and disposes the host.
 */
using System.Runtime.InteropServices;
using Concordia;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProjectR;
using Valnotia.CleanCore.Application.Services.QueryValidator;
using Valnotia.Net.Framework.Data.Datasources;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Infrastructure.Api.Workers;
using Valnotia.Net.Pay.Infrastructure.DependencyInjection;
using Valnotia.Net.ServiceManagement.Application;
using Valnotia.Net.ServiceManagement.Application.Commands;
using WatsonWebserver.Core;
using Valnotia.CleanCore.Server.Lite.Extensions;
using Valnotia.CleanCore.Server.Lite.Host;

namespace Valnotia.Net.Pay.Worker;

public static class Program
{
    /// <summary>
    /// The web host with the program's configuration, services, OpenAPI document and controllers.
    /// </summary>
    public static WebHostBuilder CreateBuilder(string[] args)
    {
        var builder = new WebHostBuilder(new WebserverSettings());
        var configuration = builder.Configuration;
        ((ConfigurationManager)configuration).AddEnvironmentVariables().AddCommandLine(args);

        var services = builder.Services;
        services.AddLogging(logging => logging.AddSimpleConsole(console => console.SingleLine = true));
        services.AddMemoryCache();
        services.AddLiteDbContext("ValnotiaNetPay", options => options.DefaultDatabaseName =
            configuration[LiteDbDatabaseContants.DefaultDatabaseNameKey] ?? LiteDbDatabaseContants.DefaultDatabaseNameValue);
        services.AddSecureQueryValidator(typeof(Pos).Assembly);
        services.AddGlobalErrorTranslation();
        services.AddMediator();
        services.AddMapperResolver();
        services.AddApplicationInfoProvider();
        // UseApi sends POS and transaction calls to the instance at ZPayBridgeServiceBaseUrl.
        services.AddPayServices(configuration.GetValue<bool>("UseApi"));
        services.AddServiceManagementHandlers();
        services.AddServiceManager().AddManagedService<PruningWorker>();

        builder.UseOpenApi(info =>
        {
            info.Title = "Valnotia Net Pay";
            info.Version = "v1";
        });
        builder.MapControllers();
        return builder;
    }

    public static async Task<int> Main(string[] args)
    {
        var builder = CreateBuilder(args);
        var settings = new WebserverSettings(builder.Configuration["Host"] ?? "127.0.0.1", builder.Configuration.GetValue("Port", 23100));
        var host = new ZHost(builder);
        var stopped = new TaskCompletionSource();
        using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal);
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal);
        void OnSignal(PosixSignalContext context)
        {
            context.Cancel = true;
            stopped.TrySetResult();
        }

        var run = host.Run(settings);
        if (run.IsError)
        {
            Console.Error.WriteLine(run.FirstError.Description);
            return 1;
        }
        Console.WriteLine($"Valnotia Net Pay listening on {settings.Prefix}");
        // The managed services (the transaction pruning worker) run under the service manager.
        var mediator = host.Services.GetRequiredService<IMediator>();
        await mediator.Send(new StartAllAsyncCommand());
        await stopped.Task;
        await mediator.Send(new StopAllAsyncCommand());
        await host.Stop();
        host.Dispose();
        Console.WriteLine("Valnotia Net Pay stopped");
        return 0;
    }
}
