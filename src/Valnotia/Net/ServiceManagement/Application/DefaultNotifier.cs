/*
 * A fallback notifier that writes each status change to the log at Information level, with the new
 * state and message. It ignores the type hint and completes at once.
 */
using Microsoft.Extensions.Logging;
using Valnotia.Net.ServiceManagement.Application.Enums;

namespace Valnotia.Net.ServiceManagement.Application;

internal class DefaultNotifier(ILogger<DefaultNotifier> logger) : IServiceNotifier
{
    public Task NotifyStatusChangeAsync(string serviceId, WorkerLoopStatus newStatus, ServiceTypeHint serviceTypeHint = ServiceTypeHint.Generic)
    {
        logger.LogInformation("Service {ServiceId} changed status to {State} - {Message}",
                              serviceId, newStatus.State, newStatus.Message);
        return Task.CompletedTask;
    }
}
