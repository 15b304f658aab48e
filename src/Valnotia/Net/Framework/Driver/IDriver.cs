/*
 * What every device driver exposes: its configuration, the token it was opened with, Open and
 * Close returning ErrorOr results, and the Connected and Disconnected events.
 */
namespace Valnotia.Net.Framework.Driver;

using ErrorOr;

using Valnotia.Net.Framework.Domain.Entities.Driver;

public delegate void OnConnectedHandler();

public delegate void OnDisconnectedHandler();

public interface IDriver : IDisposable
{
    IDriverConfig Config { get; }
    CancellationToken? CancellationToken { get; }

    Task<ErrorOr<bool>> Open(CancellationToken? cancellationToken = null);
    Task<ErrorOr<bool>> Close();

    event OnConnectedHandler? Connected;
    event OnDisconnectedHandler? Disconnected;
}
