/*
 * Finer worker-loop states carried by WorkerLoopStatus; Idle is default(WorkerLoopState).
 */
namespace Valnotia.Net.ServiceManagement.Application.Enums;

public enum WorkerLoopState
{
    Idle,
    Starting,
    Running,
    Working,
    WaitingOnError,
    Stopping,
    Stopped,
    Faulted
}
