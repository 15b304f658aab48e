/*
 * The program's web host, built once for the test run the way Program builds it and run through
 * ZHost on a free loopback port. The host's services are process-wide, so every test that talks
 * HTTP uses this one instance.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using WatsonWebserver.Core;
using Valnotia.CleanCore.Server.Lite.Host;
using Valnotia.Net.Pay.Worker;

namespace Valnotia.Net.Pay.Tests.Host;

public static class TestHost
{
    private static readonly Lazy<(WebHostBuilder Builder, HttpClient Client)> _instance = new(Start);

    /// <summary>Registered as the host's one hosted service, so the ZHost tests see it started and stopped.</summary>
    public static CountingHostedService HostedService { get; } = new();
    public static WebHostBuilder Builder => _instance.Value.Builder;
    public static HttpClient Client => _instance.Value.Client;

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static (WebHostBuilder, HttpClient) Start()
    {
        var port = FreePort();
        var database = Path.Combine(Path.GetTempPath(), $"valnotia-pay-{Guid.NewGuid():N}", "pay.lite");
        var builder = Program.CreateBuilder(["--litedb_database_name", database]);
        // The CleanCore tests' Item entity, served by their ItemsController (mapped with the program's).
        CleanCore.CleanCoreHost.AddItemServices(builder.Services);
        builder.Services.AddSingleton<IHostedService>(HostedService);
        var host = new ZHost(builder);
        host.Run(new WebserverSettings("127.0.0.1", port));
        var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        WaitUntilServing(client);
        return (builder, client);
    }

    public static void WaitUntilServing(HttpClient client)
    {
        for (var i = 0; i < 100; i++)
        {
            try
            {
                client.GetAsync("swagger").GetAwaiter().GetResult();
                return;
            }
            catch (HttpRequestException)
            {
                Thread.Sleep(50);
            }
        }
        throw new TimeoutException("The web host did not start");
    }
}
