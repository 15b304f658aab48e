/*
 * Mediator request naming one service by its ID, answered with that service's worker-loop status
 * or errors.
 */
using Concordia;
using ErrorOr;

namespace Valnotia.Net.ServiceManagement.Application.Commands;

public class GetStatusAsyncCommand : IRequest<ErrorOr<WorkerLoopStatus>>
{
    //Gets the status of a managed service.

    public GetStatusAsyncCommand(string serviceId) => ServiceId = serviceId;

    public string ServiceId { get; }
}
