/*
 * Contract for a managed service: a hosted lifecycle with async disposal, an ID, a start policy, a
 * status query and a change event; the proxy variant adds a native class name.
 */
using ErrorOr;
using Microsoft.Extensions.Hosting;
using Valnotia.Net.ServiceManagement.Application.Enums;

namespace Valnotia.Net.ServiceManagement.Application;

public interface IManagedService : IHostedService, IAsyncDisposable
{
    string ServiceId { get; }

    StartPolicy StartPolicy { get; }

    Task<ErrorOr<WorkerLoopStatus>> GetStatus();

    event EventHandler<WorkerLoopStatus>? StatusChanged;
}

public interface IPlatformServiceProxy : IManagedService
{
    string NativeServiceClassName { get; }
}
