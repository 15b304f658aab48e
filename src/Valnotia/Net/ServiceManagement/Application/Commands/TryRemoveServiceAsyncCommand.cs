/*
 * Mediator request carrying the ID of one service to unregister, answered with Success or errors.
 */
using ErrorOr;
using Concordia;

namespace Valnotia.Net.ServiceManagement.Application.Commands;

public class TryRemoveServiceAsyncCommand : IRequest<ErrorOr<Success>>
{
    public TryRemoveServiceAsyncCommand(string serviceId) => ServiceId = serviceId;

    public string ServiceId { get; }
}
