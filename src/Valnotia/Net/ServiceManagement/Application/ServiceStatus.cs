/*
 * Mutable snapshot of a hosted service's coarse state, with an optional message and exception,
 * stamped in UTC when it is built. The static factories give each non-error state a default
 * message; only Error requires a message, and it alone accepts an exception.
 */
using Valnotia.Net.ServiceManagement.Application.Enums;

namespace Valnotia.Net.ServiceManagement.Application;

/// <summary>
/// Represents the detailed status of a hosted service.
/// </summary>
public class ServiceStatus
{
    public ServiceStatus(ServiceState state, string? message = null, Exception? lastException = null)
    {
        State = state;
        Message = message;
        LastException = lastException;
        // The timestamp is set only here, so changing State or Message later keeps the
        // construction time unless Timestamp is also set.
        Timestamp = DateTimeOffset.UtcNow;
    }

    public ServiceState State { get; set; }

    public string? Message { get; set; }
    public Exception? LastException { get; set; }
    public DateTimeOffset Timestamp { get; set; }

    public static ServiceStatus Stopped(string message = "Service stopped.") => new(ServiceState.Stopped, message);

    public static ServiceStatus Starting(string message = "Service starting...") => new(ServiceState.Starting, message);

    public static ServiceStatus Running(string message = "Service running.") => new(ServiceState.Running, message);

    public static ServiceStatus Stopping(string message = "Service stopping...") => new(ServiceState.Stopping, message);

    public static ServiceStatus Error(string message, Exception? exception = default) => new(ServiceState.Error, message, exception);
}
