/*
 * Connection settings a driver reads: where to connect, how long to wait for each step and how
 * many times to retry. Port can be changed, so a driver can point the same config at another port.
 */
namespace Valnotia.Net.Framework.Domain.Entities.Driver;

public interface IDriverConfig
{
    string Host { get; }
    int Port { get; set; }
    int ConnectTimeout { get; }
    int ReadTimeout { get; }
    int WriteTimeout { get; }
    int MaxRetries { get; }
}
