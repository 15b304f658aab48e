/*
 * Mediator handler that starts one service, named by the command's ID, through the injected
 * service manager.
 */
using Concordia;
using ErrorOr;
using Valnotia.Net.ServiceManagement.Application.Commands;

namespace Valnotia.Net.ServiceManagement.Application.Handlers;

public class StartServiceAsyncCommandHandler : IRequestHandler<StartServiceAsyncCommand, ErrorOr<Success>>
{
    private readonly IServiceManager _serviceManager;

    public StartServiceAsyncCommandHandler(IServiceManager serviceManager) => _serviceManager = serviceManager;

    /// <summary>
    /// Both the service ID and the cancellation token are forwarded, and the manager's result is
    /// returned unchanged.
    /// </summary>
    public async Task<ErrorOr<Success>> Handle(StartServiceAsyncCommand request, CancellationToken cancellationToken) => await _serviceManager.StartServiceAsync(request.ServiceId, cancellationToken);
}
