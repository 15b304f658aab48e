/*
 * How a driver reaches its device.
 */
namespace Valnotia.Net.Framework.Domain.Entities.Driver;

public enum ConnectionType
{
    Tcp
}
