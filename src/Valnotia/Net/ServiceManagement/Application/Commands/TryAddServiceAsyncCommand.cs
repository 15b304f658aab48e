/*
 * Mediator request carrying a whole service instance to register, not just an ID, answered with
 * Success or errors.
 */
using Concordia;
using ErrorOr;

namespace Valnotia.Net.ServiceManagement.Application.Commands;

public class TryAddServiceAsyncCommand : IRequest<ErrorOr<Success>>
{
    public TryAddServiceAsyncCommand(IManagedService managedService) => ManagedService = managedService;

    public IManagedService ManagedService { get; }
}
