/*
 * Awaitable sink for a service's status changes, keyed by service ID; the type hint defaults to
 * Generic.
 */
using Valnotia.Net.ServiceManagement.Application.Enums;

namespace Valnotia.Net.ServiceManagement.Application;

public interface IServiceNotifier
{
    Task NotifyStatusChangeAsync(string serviceId, WorkerLoopStatus newStatus, ServiceTypeHint serviceTypeHint = ServiceTypeHint.Generic);
}
