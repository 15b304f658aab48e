/*
 * Registers the eight service-manager command handlers with the mediator, in the plain DI form the
 * Concordia generator writes: one transient IRequestHandler entry per command.
 */
using Microsoft.Extensions.DependencyInjection;
using Concordia;
using ErrorOr;
using Valnotia.Net.ServiceManagement.Application.Commands;
using Valnotia.Net.ServiceManagement.Application.Handlers;

namespace Valnotia.Net.ServiceManagement.Application;

public static class ConcordiaGeneratedRegistrations {
    /// <summary>
    /// Adds each handler as transient, so every resolution gets a new handler instance and no
    /// handler state is shared between requests.
    /// </summary>
    public static IServiceCollection AddServiceManagementHandlers(this IServiceCollection services) {
        // DI matches only the exact closed type, so a lookup for this command's handler must use
        // this same ErrorOr response type, or it finds nothing.
        services.AddTransient<IRequestHandler<GetAllStatusesAsyncCommand, ErrorOr<IReadOnlyDictionary<string, WorkerLoopStatus>>>, GetAllStatusesAsyncCommandHandler>();
        services.AddTransient<IRequestHandler<GetStatusAsyncCommand, ErrorOr<WorkerLoopStatus>>, GetStatusAsyncCommandHandler>();
        // The six start, stop, add and remove commands all answer ErrorOr<Success>, so only the
        // command type tells their registrations apart.
        services.AddTransient<IRequestHandler<StartAllAsyncCommand, ErrorOr<Success>>, StartAllAsyncCommandHandler>();
        services.AddTransient<IRequestHandler<StartServiceAsyncCommand, ErrorOr<Success>>, StartServiceAsyncCommandHandler>();
        services.AddTransient<IRequestHandler<StopAllAsyncCommand, ErrorOr<Success>>, StopAllAsyncCommandHandler>();
        services.AddTransient<IRequestHandler<StopServiceAsyncCommand, ErrorOr<Success>>, StopServiceAsyncCommandHandler>();
        services.AddTransient<IRequestHandler<TryAddServiceAsyncCommand, ErrorOr<Success>>, TryAddServiceAsyncCommandHandler>();
        services.AddTransient<IRequestHandler<TryRemoveServiceAsyncCommand, ErrorOr<Success>>, TryRemoveServiceAsyncCommandHandler>();
        // Returns the same collection it was given, so further registrations can be chained.
        return services;
    }
}
