/*
 * Coarse lifecycle states used by ServiceStatus and its factory methods.
 */
namespace Valnotia.Net.ServiceManagement.Application.Enums;

public enum ServiceState
{
    Stopped,
    Starting,
    Running,
    Stopping,
    Error,
}
