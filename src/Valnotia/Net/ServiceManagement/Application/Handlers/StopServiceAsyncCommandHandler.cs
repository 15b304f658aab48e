/*
 * Mediator handler that stops one service, named by the command's ID, through the injected service
 * manager.
 */
using Concordia;
using ErrorOr;
using Valnotia.Net.ServiceManagement.Application.Commands;

namespace Valnotia.Net.ServiceManagement.Application.Handlers;

public class StopServiceAsyncCommandHandler : IRequestHandler<StopServiceAsyncCommand, ErrorOr<Success>>
{
    private readonly IServiceManager _serviceManager;

    public StopServiceAsyncCommandHandler(IServiceManager serviceManager) => _serviceManager = serviceManager;

    /// <summary>
    /// The service ID and the cancellation token are both forwarded, and the result is returned
    /// unchanged.
    /// </summary>
    public async Task<ErrorOr<Success>> Handle(StopServiceAsyncCommand request, CancellationToken cancellationToken) => await _serviceManager.StopServiceAsync(request.ServiceId, cancellationToken);
}
