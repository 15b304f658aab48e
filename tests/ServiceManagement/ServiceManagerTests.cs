/*
 * Drives the service manager only through mediator commands, against a container built fresh for
 * each test that holds the handlers, the manager and a registered TestService. TestService sets
 * its Status once per ExecuteAsync run and counts its runs, reporting Faulted while FaultsLeft is
 * positive. RecordingNotifier keeps every status change with a UTC timestamp, so restart delays
 * can be measured. The tests cover adding, duplicate adding, starting, stopping, querying and
 * removing, a restart after one fault, and the Http-Service starting and stopping a web host on a
 * free port.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Concordia;
using ErrorOr;
using Microsoft.Extensions.DependencyInjection;
using WatsonWebserver.Core;
using Valnotia.CleanCore.Server.Lite.Host;
using Valnotia.Net.Pay.Tests.Host;
using Valnotia.Net.ServiceManagement.Application;
using Valnotia.Net.ServiceManagement.Application.Commands;
using Valnotia.Net.ServiceManagement.Application.Enums;
using Valnotia.Net.ServiceManagement.Infrastructure.Services;

namespace Valnotia.Net.Pay.Tests.ServiceManagement;

/// <summary>A managed service whose loop reports Faulted while faults are left, then Running.</summary>
public class TestService : ManagedService
{
    /// <summary>
    /// Gives the id Test-Service, the Auto policy and no faults; the tests look the registered
    /// instance up by this id.
    /// </summary>
    public TestService() : this("Test-Service") { }

    public TestService(string id, StartPolicy policy = StartPolicy.Auto, int faults = 0)
    {
        Id = id;
        StartPolicy = policy;
        FaultsLeft = faults;
    }

    private string Id { get; } = "Test-Service";
    public override string ServiceId => Id;
    public int FaultsLeft;
    public int Starts;

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Interlocked keeps the count atomic, because the manager runs this while the test thread
        // reads Starts.
        Interlocked.Increment(ref Starts);
        // Post-decrement: with faults 1, the first run sees 1 > 0, reports Faulted and leaves 0,
        // and the second run sees 0 and reports Running. That gives the Starts of 2 that the
        // backoff test expects.
        Status = WorkerLoopStatus.Create(FaultsLeft-- > 0 ? WorkerLoopState.Faulted : WorkerLoopState.Running, "loop", ServiceId);
        return Task.CompletedTask;
    }
}

public class RecordingNotifier : IServiceNotifier
{
    /// <summary>
    /// A concurrent queue, because the manager adds entries from its own tasks while the test
    /// enumerates them.
    /// </summary>
    public readonly ConcurrentQueue<(string Id, WorkerLoopState State, DateTime At)> Told = new();

    /// <summary>
    /// Records only the id and the state, stamped with the time of the call; the type hint is
    /// ignored.
    /// </summary>
    public Task NotifyStatusChangeAsync(string serviceId, WorkerLoopStatus newStatus, ServiceTypeHint serviceTypeHint = ServiceTypeHint.Generic)
    {
        Told.Enqueue((serviceId, newStatus.State, DateTime.UtcNow));
        return Task.CompletedTask;
    }
}

public class ServiceManagerTests
{
    /// <summary>The registrations a program makes: mediator, the eight handlers, the manager and its services.</summary>
    private static ServiceProvider Provider(RecordingNotifier notifier, Action<IServiceManagerBuilder>? more = null, Action<ServiceManagerOptions>? options = null)
    {
        // Each call builds a separate container, so each test owns its manager and services and
        // disposes them through await using.
        var services = new ServiceCollection().AddLogging().AddMediator().AddServiceManagementHandlers();
        services.AddSingleton<IServiceNotifier>(notifier);
        // The options callback reaches the manager here; the backoff test uses it to set
        // InitialRestartDelaySeconds.
        var builder = services.AddServiceManager(options).AddManagedService<TestService>();
        more?.Invoke(builder);
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Asks for the status up to 200 times with 25 ms pauses, about five seconds, and skips the
    /// pause once the state matches. It returns the last state seen, so on a timeout the caller's
    /// assertion shows the state that was reached.
    /// </summary>
    private static async Task<WorkerLoopState> WaitFor(IMediator mediator, string id, WorkerLoopState state)
    {
        var current = WorkerLoopState.Idle;
        for (var i = 0; i < 200 && current != state; i++)
        {
            current = (await mediator.Send(new GetStatusAsyncCommand(id))).Value.State;
            if (current != state) await Task.Delay(25);
        }
        return current;
    }

    [Fact]
    public async Task Commands_add_start_stop_query_and_remove_managed_services()
    {
        await using var sp = Provider(new RecordingNotifier());
        var mediator = sp.GetRequiredService<IMediator>();
        var manual = new TestService("Manual-Service", StartPolicy.Manual);

        // Adding a second service with the same id gives Conflict, even though its policy differs.
        Assert.False((await mediator.Send(new TryAddServiceAsyncCommand(manual))).IsError);
        var duplicate = await mediator.Send(new TryAddServiceAsyncCommand(new TestService("Manual-Service")));
        Assert.Equal(ErrorType.Conflict, duplicate.FirstError.Type);

        // Start all starts the Auto service only.
        Assert.False((await mediator.Send(new StartAllAsyncCommand())).IsError);
        Assert.Equal(WorkerLoopState.Running, await WaitFor(mediator, "Test-Service", WorkerLoopState.Running));
        Assert.Equal(1, sp.GetRequiredService<TestService>().Starts);
        var all = (await mediator.Send(new GetAllStatusesAsyncCommand())).Value;
        // The count of two covers the registered Test-Service and Manual-Service, which StartAll
        // left Idle.
        Assert.Equal(2, all.Count);
        Assert.Equal(WorkerLoopState.Idle, all["Manual-Service"].State);

        Assert.False((await mediator.Send(new StartServiceAsyncCommand("Manual-Service"))).IsError);
        Assert.Equal(WorkerLoopState.Running, await WaitFor(mediator, "Manual-Service", WorkerLoopState.Running));
        Assert.False((await mediator.Send(new StopServiceAsyncCommand("Manual-Service"))).IsError);
        // Read without waiting: the stop has already taken effect when the command returns.
        Assert.Equal(WorkerLoopState.Stopped, (await mediator.Send(new GetStatusAsyncCommand("Manual-Service"))).Value.State);

        Assert.False((await mediator.Send(new StopAllAsyncCommand())).IsError);
        Assert.All((await mediator.Send(new GetAllStatusesAsyncCommand())).Value.Values, s => Assert.Equal(WorkerLoopState.Stopped, s.State));

        Assert.False((await mediator.Send(new TryRemoveServiceAsyncCommand("Manual-Service"))).IsError);
        Assert.Single((await mediator.Send(new GetAllStatusesAsyncCommand())).Value);

        // Once a service is removed, every command naming it gives NotFound.
        Assert.Equal(ErrorType.NotFound, (await mediator.Send(new GetStatusAsyncCommand("Manual-Service"))).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await mediator.Send(new StartServiceAsyncCommand("Manual-Service"))).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await mediator.Send(new StopServiceAsyncCommand("Manual-Service"))).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await mediator.Send(new TryRemoveServiceAsyncCommand("Manual-Service"))).FirstError.Type);
    }

    [Fact]
    public async Task A_faulted_service_is_restarted_after_the_backoff_and_the_notifier_is_told()
    {
        var notifier = new RecordingNotifier();
        // A one-second initial backoff; the check below allows 0.9 s between the Faulted and
        // Running notifications.
        await using var sp = Provider(notifier, options: o => o.InitialRestartDelaySeconds = 1);
        var mediator = sp.GetRequiredService<IMediator>();
        var flaky = new TestService("Flaky-Service", faults: 1);
        await mediator.Send(new TryAddServiceAsyncCommand(flaky));

        await mediator.Send(new StartServiceAsyncCommand("Flaky-Service"));

        Assert.Equal(WorkerLoopState.Running, await WaitFor(mediator, "Flaky-Service", WorkerLoopState.Running));
        // One faulted run plus one restart.
        Assert.Equal(2, flaky.Starts);
        var told = notifier.Told.Where(t => t.Id == "Flaky-Service").ToList();
        var faulted = told.First(t => t.State == WorkerLoopState.Faulted);
        var running = told.Last(t => t.State == WorkerLoopState.Running);
        Assert.True(running.At - faulted.At >= TimeSpan.FromSeconds(0.9));
    }

    [Fact]
    public async Task HttpService_starts_and_stops_the_web_host()
    {
        _ = TestHost.Client;
        var port = TestHost.FreePort();
        var web = new WebHostBuilder(new WebserverSettings("127.0.0.1", port));
        // AddHttpService registers Http-Service, and the WebHostBuilder bound to the free port is
        // added as a singleton.
        await using var sp = Provider(new RecordingNotifier(), b => b.AddHttpService().Services.AddSingleton(web));
        var mediator = sp.GetRequiredService<IMediator>();
        var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };

        await mediator.Send(new StartServiceAsyncCommand("Http-Service"));
        TestHost.WaitUntilServing(client);
        Assert.Equal(WorkerLoopState.Running, (await mediator.Send(new GetStatusAsyncCommand("Http-Service"))).Value.State);

        Assert.False((await mediator.Send(new StopServiceAsyncCommand("Http-Service"))).IsError);
        Assert.Equal(WorkerLoopState.Stopped, (await mediator.Send(new GetStatusAsyncCommand("Http-Service"))).Value.State);
        // After the stop nothing listens on the port, so the request throws instead of returning a
        // status.
        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync("swagger"));
    }
}
