/*
 * Contract for the registry and controller that every handler calls: adding and removing services,
 * starting or stopping one or all, and reading statuses, each as an awaitable ErrorOr result.
 * Events report additions, removals and per-service status changes.
 */
using ErrorOr;
using System;
using Valnotia.Net.ServiceManagement.Application.Enums;

namespace Valnotia.Net.ServiceManagement.Application;

public interface IServiceManager : IAsyncDisposable
{
    Task<ErrorOr<IReadOnlyDictionary<string, WorkerLoopStatus>>> GetAllStatusesAsync();
    Task<ErrorOr<WorkerLoopStatus>> GetStatusAsync(string serviceId);
    Task<ErrorOr<Success>> StartAllAsync(CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> StartServiceAsync(string serviceId, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> StopAllAsync();
    Task<ErrorOr<Success>> StopServiceAsync(string serviceId, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> TryAddServiceAsync(IManagedService service);
    Task<ErrorOr<Success>> TryRemoveServiceAsync(string serviceId);

    /// <summary>
    /// Each status event carries the service ID and a ServiceTypeHint alongside the status, packed
    /// into one named tuple.
    /// </summary>
    event EventHandler<(string ServiceId, WorkerLoopStatus Status, ServiceTypeHint ServiceTypeHint)>? IndividualServiceStatusChanged;
    event EventHandler<IManagedService>? ServiceAdded;
    event EventHandler<string>? ServiceRemoved;
}
