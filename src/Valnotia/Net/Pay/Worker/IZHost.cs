/*
 * Host lifecycle contract: each transition returns the new status or an error.
 */
using ErrorOr;
using WatsonWebserver.Core;

namespace Valnotia.Net.Pay.Worker;

public interface IZHost
{
    ZHostServiceStatus Status { get; }
    ErrorOr<ZHostServiceStatus> Run(WebserverSettings? webserverSettings = null);
    Task<ErrorOr<ZHostServiceStatus>> Stop();
    ErrorOr<ZHostServiceStatus> Dispose();
}
