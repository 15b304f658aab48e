/*
 * Mediator handler that registers the service instance carried by the command with the injected
 * service manager.
 */
using Concordia;
using ErrorOr;
using Valnotia.Net.ServiceManagement.Application.Commands;

namespace Valnotia.Net.ServiceManagement.Application.Handlers;

public class TryAddServiceAsyncCommandHandler : IRequestHandler<TryAddServiceAsyncCommand, ErrorOr<Success>>
{
    private readonly IServiceManager _serviceManager;

    public TryAddServiceAsyncCommandHandler(IServiceManager serviceManager) => _serviceManager = serviceManager;

    /// <summary>
    /// The token is dropped, because TryAddServiceAsync takes none; the manager's errors pass
    /// through unchanged.
    /// </summary>
    public async Task<ErrorOr<Success>> Handle(TryAddServiceAsyncCommand request, CancellationToken cancellationToken) => await _serviceManager.TryAddServiceAsync(request.ManagedService);
}
