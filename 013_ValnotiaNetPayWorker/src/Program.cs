/*
 * Starts the Pay worker: reads host and port from the embedded appsettings.json (command-line
 * arguments such as --Port 23101 override it), builds the web host with its OpenAPI document and
 * controllers, runs it through ZHost, and on Ctrl+C or SIGTERM stops and disposes it.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Configuration;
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
        ((ConfigurationManager)builder.Configuration).AddCommandLine(args);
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
        await stopped.Task;
        await host.Stop();
        host.Dispose();
        Console.WriteLine("Valnotia Net Pay stopped");
        return 0;
    }
}
