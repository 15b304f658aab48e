/*
 * Mediator handler that answers a request for every service's status by passing it straight to the
 * injected service manager.
 */
using Concordia;
using ErrorOr;
using Valnotia.Net.ServiceManagement.Application.Commands;

namespace Valnotia.Net.ServiceManagement.Application.Handlers;

public class GetAllStatusesAsyncCommandHandler : IRequestHandler<GetAllStatusesAsyncCommand, ErrorOr<IReadOnlyDictionary<string, WorkerLoopStatus>>>
{
    private readonly IServiceManager _serviceManager;

    public GetAllStatusesAsyncCommandHandler(IServiceManager serviceManager) => _serviceManager = serviceManager;

    /// <summary>
    /// The cancellation token is dropped, because GetAllStatusesAsync takes none; the manager's
    /// ErrorOr result is returned unchanged.
    /// </summary>
    public async Task<ErrorOr<IReadOnlyDictionary<string, WorkerLoopStatus>>> Handle(GetAllStatusesAsyncCommand request, CancellationToken cancellationToken) => await _serviceManager.GetAllStatusesAsync();
}
