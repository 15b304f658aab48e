/*
 * Catalogue of typed ErrorOr errors, grouped by operation, each with a stable dotted code and a
 * readable description. Each group uses a distinct ErrorType (Validation, Conflict, NotFound or
 * Failure), so callers can branch on the type or the code rather than on the text.
 */
using ErrorOr;

namespace Valnotia.Net.ServiceManagement.Application.Errors;

public static class ServiceErrors
{
    public static class Adding
    {
        /// <summary>
        /// This is a property, so every read builds a new Error; the one error covers both a null
        /// service and a missing ID.
        /// </summary>
        public static Error InvalidInput => Error.Validation(code: "Service.Add.InvalidInput", description: "Service instance cannot be null and ServiceId cannot be null or empty.");

        /// <summary>
        /// Conflict type, so callers can tell a clash with an existing ID apart from bad input.
        /// </summary>
        public static Error DuplicateId(string serviceId) => Error.Conflict(code: "Service.Add.DuplicateId", description: $"A service with ID '{serviceId}' is already registered.");
    }

    public static class Removing
    {
        public static Error NotFound(string serviceId) => Error.NotFound(code: "Service.Remove.NotFound", description: $"Service with ID '{serviceId}' was not found for removal.");
    }

    public static class Starting
    {
        public static Error NotFound(string serviceId) => Error.NotFound(code: "Service.Start.NotFound", description: $"Service with ID '{serviceId}' not found for starting.");

        /// <summary>
        /// The reason is inserted verbatim: StartFailed("x", "timeout") gives "Attempt to start
        /// service 'x' failed: timeout".
        /// </summary>
        public static Error StartFailed(string serviceId, string reason) => Error.Failure(code: "Service.Start.Failed", description: $"Attempt to start service '{serviceId}' failed: {reason}");
    }

    public static class Stopping
    {
        public static Error NotFound(string serviceId) => Error.NotFound(code: "Service.Stop.NotFound", description: $"Service with ID '{serviceId}' not found for stopping.");

        public static Error StopFailed(string serviceId, string reason) => Error.Failure(code: "Service.Stop.Failed", description: $"Attempt to stop service '{serviceId}' failed: {reason}");
    }

    public static class Configuration
    {
        public static Error InvalidPollingInterval => Error.Validation(code: "Service.Config.InvalidPollingInterval", description: "PollingInterval must be configured to a value greater than TimeSpan.Zero for polling services.");
    }
}
