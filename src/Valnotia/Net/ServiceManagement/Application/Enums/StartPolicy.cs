/*
 * Start modes a managed service declares; Auto is default(StartPolicy).
 */
namespace Valnotia.Net.ServiceManagement.Application.Enums;

public enum StartPolicy
{
    Auto,
    Manual,
    Programmatically
}
