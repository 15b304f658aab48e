/*
 * Mediator handler that starts every managed service through the injected service manager.
 */
using Concordia;
using ErrorOr;
using Valnotia.Net.ServiceManagement.Application.Commands;

namespace Valnotia.Net.ServiceManagement.Application.Handlers;

public class StartAllAsyncCommandHandler : IRequestHandler<StartAllAsyncCommand, ErrorOr<Success>>
{
    private readonly IServiceManager _serviceManager;

    public StartAllAsyncCommandHandler(IServiceManager serviceManager) => _serviceManager = serviceManager;

    /// <summary>
    /// The mediator's cancellation token is forwarded, and the manager's ErrorOr result is returned
    /// unchanged.
    /// </summary>
    public async Task<ErrorOr<Success>> Handle(StartAllAsyncCommand request, CancellationToken cancellationToken) => await _serviceManager.StartAllAsync(cancellationToken);
}
