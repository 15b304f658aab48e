/*
 * Immutable status record for one worker loop, carrying its state, message, exception text, time,
 * retry count and owning service ID. Create turns an exception into its ToString text and stamps
 * the current UTC time, and ToString renders a compact one-line log form.
 */
using Valnotia.Net.ServiceManagement.Application.Enums;

namespace Valnotia.Net.ServiceManagement.Application;

public class WorkerLoopStatus
{
    public WorkerLoopStatus(WorkerLoopState state, string message, string? exceptionDetails = null, DateTimeOffset timestamp = default, int currentRetryCount = 0, string serviceId = "")
    {
        ServiceId = serviceId;
        State = state;
        // A null message becomes an empty string, so Message is never null.
        Message = message ?? string.Empty;
        ExceptionDetails = exceptionDetails;
        // The default timestamp value means "now", so callers may leave it out.
        Timestamp = timestamp == default ? DateTimeOffset.UtcNow : timestamp;
        CurrentRetryCount = currentRetryCount;
    }

    public string ServiceId { get; }
    public WorkerLoopState State { get; }
    public string Message { get; }
    public string? ExceptionDetails { get; }
    public DateTimeOffset Timestamp { get; }
    public int CurrentRetryCount { get; }

    public static WorkerLoopStatus Create(WorkerLoopState state, string msg, string serviceId, Exception? ex = null, int retries = 0) => new(state, msg, ex?.ToString(), DateTimeOffset.UtcNow, retries, serviceId);

    /// <summary>
    /// Exception text is cut to its first 50 characters and always followed by "...". A retry count
    /// of 2 appends " Retries: 2", while a count of 0 appends nothing.
    /// </summary>
    public override string ToString() => $"[{Timestamp:HH:mm:ss}] {State}: {Message}"
                   + (string.IsNullOrEmpty(ExceptionDetails) ? "" : " (Exc: " + ExceptionDetails.Substring(0, Math.Min(ExceptionDetails.Length, 50)) + "...)")
                   + (CurrentRetryCount > 0 ? $" Retries: {CurrentRetryCount}" : "");
}
