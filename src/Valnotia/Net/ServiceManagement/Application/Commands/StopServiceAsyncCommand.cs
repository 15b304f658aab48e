/*
 * Mediator request carrying the ID of one service to stop, answered with Success or errors.
 */
using Concordia;
using ErrorOr;

namespace Valnotia.Net.ServiceManagement.Application.Commands;

public class StopServiceAsyncCommand : IRequest<ErrorOr<Success>>
{
    public StopServiceAsyncCommand(string serviceId) => ServiceId = serviceId;

    public string ServiceId { get; }
}
