/*
 * Mediator handler that stops every managed service through the injected service manager.
 */
using Concordia;
using ErrorOr;
using Valnotia.Net.ServiceManagement.Application.Commands;

namespace Valnotia.Net.ServiceManagement.Application.Handlers;

public class StopAllAsyncCommandHandler : IRequestHandler<StopAllAsyncCommand, ErrorOr<Success>>
{
    private readonly IServiceManager _serviceManager;

    public StopAllAsyncCommandHandler(IServiceManager serviceManager) => _serviceManager = serviceManager;

    /// <summary>
    /// The cancellation token is dropped, since StopAllAsync takes none; errors pass through
    /// unchanged.
    /// </summary>
    public async Task<ErrorOr<Success>> Handle(StopAllAsyncCommand request, CancellationToken cancellationToken) => await _serviceManager.StopAllAsync();
}
