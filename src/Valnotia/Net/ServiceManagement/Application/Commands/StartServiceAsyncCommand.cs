/*
 * Mediator request carrying the ID of one service to start, answered with Success or errors.
 */
using Concordia;
using ErrorOr;

namespace Valnotia.Net.ServiceManagement.Application.Commands;

public class StartServiceAsyncCommand : IRequest<ErrorOr<Success>>
{
    public StartServiceAsyncCommand(string serviceId) => ServiceId = serviceId;

    public string ServiceId { get; }
}
