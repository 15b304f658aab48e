/*
 * Mediator handler that unregisters one service, named by the command's ID, through the injected
 * service manager.
 */
using Concordia;
using ErrorOr;
using Valnotia.Net.ServiceManagement.Application.Commands;

namespace Valnotia.Net.ServiceManagement.Application.Handlers;

public class TryRemoveServiceAsyncCommandHandler : IRequestHandler<TryRemoveServiceAsyncCommand, ErrorOr<Success>>
{
    private readonly IServiceManager _serviceManager;

    public TryRemoveServiceAsyncCommandHandler(IServiceManager serviceManager) => _serviceManager = serviceManager;

    /// <summary>
    /// The cancellation token is dropped, since TryRemoveServiceAsync takes none; the manager's
    /// result is returned unchanged.
    /// </summary>
    public async Task<ErrorOr<Success>> Handle(TryRemoveServiceAsyncCommand request, CancellationToken cancellationToken) => await _serviceManager.TryRemoveServiceAsync(request.ServiceId);
}
