/*
 * Data-free mediator request that is answered with ErrorOr Success.
 */
using Concordia;
using ErrorOr;

namespace Valnotia.Net.ServiceManagement.Application.Commands;

public class StopAllAsyncCommand : IRequest<ErrorOr<Success>>
{
    //Stops all managed services.
}
