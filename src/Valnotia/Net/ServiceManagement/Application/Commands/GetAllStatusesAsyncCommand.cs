/*
 * Data-free mediator request whose answer is a read-only dictionary of worker-loop statuses keyed
 * by string.
 */
using Concordia;
using ErrorOr;

namespace Valnotia.Net.ServiceManagement.Application.Commands;

public class GetAllStatusesAsyncCommand : IRequest<ErrorOr<IReadOnlyDictionary<string, WorkerLoopStatus>>>
{
    //Gets the statuses of all managed services.
}
