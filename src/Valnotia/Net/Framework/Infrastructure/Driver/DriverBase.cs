/*
 * Defines what a device driver must provide: Open and Close return ErrorOr results instead of
 * throwing, raw byte writing and reading is left to subclasses, and logging hooks are optional
 * no-ops. Connect and disconnect events are raised through protected helpers.
 */
namespace Valnotia.Net.Framework.Infrastructure.Driver;

using ErrorOr;

using Valnotia.Net.Framework.Driver;
using Valnotia.Net.Framework.Domain.Entities.Driver;

public abstract class DriverBase<TConfig> : IDriver where TConfig : IDriverConfig
{
    public IDriverConfig Config { get; protected set; }
    public virtual CancellationToken? CancellationToken { get; protected set; }

    protected abstract int BufferSize { get; set; }

    protected DriverBase(TConfig config)
    {
        Config = config;
    }

    public abstract Task<ErrorOr<bool>> Open(CancellationToken? cancellationToken = null);
    public abstract Task<ErrorOr<bool>> Close();

    public event OnDisconnectedHandler? Disconnected;
    public event OnConnectedHandler? Connected;
    /// <summary>
    /// Both raisers run handlers synchronously on the calling thread and do nothing when no handler
    /// is attached.
    /// </summary>
    protected void OnDisconnected() => Disconnected?.Invoke();
    protected void OnConnected() => Connected?.Invoke();

    public abstract void Dispose();

    protected abstract Task<ErrorOr<Success>> WriteAsync(byte[] buffer, int offset = 0, int? count = null, int? timeout = null);
    protected abstract Task<ErrorOr<int>> ReadAsync(byte[] buffer, int offset = 0, int? count = null, int? timeout = null);

    protected virtual void LogInfo(string message) { }

    protected virtual void LogWarning(string message) { }
    protected virtual void LogError(string message) { }
}
