/*
 * Data-free mediator request that is answered with ErrorOr Success.
 */
using Concordia;
using ErrorOr;

namespace Valnotia.Net.ServiceManagement.Application.Commands;

public class StartAllAsyncCommand : IRequest<ErrorOr<Success>>
{
    //Starts all managed services.
}
