/*
 * Mediator handler that looks up one service's status by passing the command's ID to the injected
 * service manager.
 */
using Concordia;
using ErrorOr;
using Valnotia.Net.ServiceManagement.Application.Commands;

namespace Valnotia.Net.ServiceManagement.Application.Handlers;

public class GetStatusAsyncCommandHandler : IRequestHandler<GetStatusAsyncCommand, ErrorOr<WorkerLoopStatus>>
{
    private readonly IServiceManager _serviceManager;

    public GetStatusAsyncCommandHandler(IServiceManager serviceManager) => _serviceManager = serviceManager;

    /// <summary>
    /// The manager's value or errors come back unchanged, and the token is not passed on.
    /// </summary>
    public async Task<ErrorOr<WorkerLoopStatus>> Handle(GetStatusAsyncCommand request, CancellationToken cancellationToken) => await _serviceManager.GetStatusAsync(request.ServiceId);
}
