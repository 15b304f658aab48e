/*
 * Carries the driver over a TCP socket. Open connects a fresh socket, Close and Dispose tear it
 * down, and WriteAsync and ReadAsync move bytes. All of them hold one single-slot semaphore, so
 * socket operations never overlap. Each timed step races the socket task against Task.Delay, and
 * once the lock is held, failures come back as ErrorOr errors.
 */
namespace Valnotia.Net.Framework.Infrastructure.Driver;

using System.Net.Sockets;
using ErrorOr;

using Valnotia.Net.Framework.Domain.Entities.Driver;

using System.Text;

public abstract class TcpDriver<TConfig> : DriverBase<TConfig> where TConfig : IDriverConfig
{
    protected CancellationToken? _cancellationToken;
    private CancellationTokenRegistration _cancellationRegistration;
    /// <summary>
    /// The setter hooks Close onto the token, so cancelling it closes the socket; the hook on a
    /// token set before is removed, so reconnects do not pile up hooks. On an
    /// already-cancelled token, Register runs the callback at once; inside Open, that Close waits
    /// for the lock Open holds and runs after Open releases it.
    /// </summary>
    public override CancellationToken? CancellationToken
    {
        get => _cancellationToken;
        protected set
        {
            _cancellationToken = value;
            // Aggiunge listener di cancellazione se settato, si chiude il socket
            if (_cancellationToken != null)
            {
                _cancellationRegistration.Dispose();
                _cancellationRegistration = _cancellationToken.Value.Register(() =>
                {
                    Close();
                });
            }
        }
    }

    protected Socket? client;
    /// <summary>
    /// Capacity one: Open, Close, Dispose, WriteAsync and ReadAsync each hold it for all their work
    /// on client.
    /// </summary>
    private readonly SemaphoreSlim _socketLock = new(1, 1);

    // EPD config properties
    protected readonly int _connectTimeout;
    /// <summary>
    /// These are copied from the config once. WriteAsync and ReadAsync fall back to them when no
    /// per-call timeout is given, and Open uses the connect timeout.
    /// </summary>
    protected readonly int _readTimeout;
    protected readonly int _writeTimeout;

    protected override int BufferSize { get; set; } = 4096;

    public TcpDriver(TConfig config) : base(config)
    {
        _connectTimeout = config.ConnectTimeout;
        _readTimeout = config.ReadTimeout;
        _writeTimeout = config.WriteTimeout;
    }

    protected override async Task<ErrorOr<Success>> WriteAsync(byte[] buffer, int offset = 0, int? count = null, int? timeout = null)
    {
        LogInfo("WriteAsync buffer: " + Encoding.ASCII.GetString(buffer));

        if (client?.Connected != true)
        {
            return Error.Failure("General.Failure", description: "Client not connected");
        }

        // Inizia la scrittura
        await _socketLock.WaitAsync(_cancellationToken ?? System.Threading.CancellationToken.None);
        try
        {
            // With no count, the segment runs to the end of the buffer, so a 10-byte buffer with
            // offset 4 sends 6 bytes. An offset or count outside the buffer makes ArraySegment
            // throw, and the general catch turns that into an error.
            var sendTask = client!.SendAsync(new ArraySegment<byte>(buffer, offset, count ?? buffer.Length - offset), SocketFlags.None);
            var delayTask = Task.Delay(timeout ?? _writeTimeout, _cancellationToken ?? System.Threading.CancellationToken.None);

            // A cancelled token completes delayTask as cancelled, and WhenAny returns it without
            // throwing, so cancellation yields the same error as a timeout.
            if (await Task.WhenAny(sendTask, delayTask) == delayTask)
            {
                LogInfo("WriteAsync timeout or cancellation");
                return Error.Failure("General.Failure", description: "WriteAsync timeout or cancellation");
            }

            var size = await sendTask;
            LogInfo($"WriteAsync result: {size}");

            return size > 0 ? Result.Success : Error.Failure("General.Failure", description: "No bytes written");
        }
        catch (OperationCanceledException)
        {
            LogInfo("WriteAsync cancellation");
            return Error.Failure("General.Failure", description: "WriteAsync cancellation");
        }
        catch (IOException e)
        {
            LogInfo(e.Message);
            return Error.Failure("General.Failure", description: e.Message);
        }
        catch (ObjectDisposedException e)
        {
            LogInfo(e.Message);
            return Error.Failure("General.Failure", description: e.Message);
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            return Error.Failure("General.Failure", description: e.Message);
        }
        finally
        {
            _socketLock.Release();
        }
    }

    protected override async Task<ErrorOr<int>> ReadAsync(byte[] buffer, int offset = 0, int? count = null, int? timeout = null)
    {
        LogInfo("ReadAsync");

        if (client?.Connected != true)
        {
            return Error.Failure("General.Failure", description: "Client not connected");
        }

        // As in WriteAsync, the wait sits before the try. A cancelled token or a disposed
        // semaphore makes it throw to the caller instead of returning an error, and the finally
        // never releases a slot that was not taken.
        await _socketLock.WaitAsync(_cancellationToken ?? System.Threading.CancellationToken.None);
        try
        {
            // The receive gets its own token, cancelled when the wait runs out, so an abandoned
            // receive does not stay pending and take the next reply into this buffer.
            using var receiveCancellation = new CancellationTokenSource();
            var receiveTask = client!.ReceiveAsync(new ArraySegment<byte>(buffer, offset, count ?? buffer.Length - offset), SocketFlags.None, receiveCancellation.Token).AsTask();
            var delayTask = Task.Delay(timeout ?? _readTimeout, _cancellationToken ?? System.Threading.CancellationToken.None);

            if (await Task.WhenAny(receiveTask, delayTask) == delayTask)
            {
                receiveCancellation.Cancel();
                LogInfo("ReadAsync timeout or cancellation");
                return Error.Failure("General.Failure", description: "ReadAsync timeout or cancellation");
            }

            // A result of 0, which a socket gives when the peer has closed its side, is returned
            // as a count rather than an error, so callers must check it.
            var size = await receiveTask;
            LogInfo($"ReadAsync result: {size}");
            return size;
        }
        catch (OperationCanceledException)
        {
            LogInfo("ReadAsync cancellation");
            return Error.Failure("General.Failure", description: "ReadAsync cancellation");
        }
        catch (IOException e)
        {
            LogInfo(e.Message);
            return Error.Failure("General.Failure", description: e.Message);
        }
        catch (ObjectDisposedException e)
        {
            LogInfo(e.Message);
            return Error.Failure("General.Failure", description: e.Message);
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            return Error.Failure("General.Failure", description: e.Message);
        }
        finally
        {
            _socketLock.Release();
        }
    }

    public override async Task<ErrorOr<bool>> Open(CancellationToken? cancellationToken = null)
    {
        await _socketLock.WaitAsync(cancellationToken ?? System.Threading.CancellationToken.None);
        try
        {
            // An open connection is reused: the method returns true without storing the new token
            // or raising Connected again.
            if (client != null && client.Connected)
            {
                return true;
            }

            // Without a caller token, a token from a fresh source is stored; the source is not
            // kept, so nothing can cancel that token.
            CancellationToken = cancellationToken ?? new CancellationTokenSource().Token;

            client = new Socket(SocketType.Stream, ProtocolType.Tcp);
            var connectTask = client.ConnectAsync(Config.Host, Config.Port);
            var delayTask = Task.Delay(_connectTimeout, CancellationToken!.Value);

            // On timeout or cancellation the half-open socket is disposed and cleared, so the next
            // Open starts from scratch.
            if (await Task.WhenAny(connectTask, delayTask) == delayTask)
            {
                client?.Dispose();
                client = null;
                return Error.Failure("General.Failure", description: "Connection timed out or was cancelled");
            }

            await connectTask;
            if (!client.Connected)
            {
                return Error.Failure("General.Failure", description: "Connection not open");
            }

            // These socket options govern synchronous Send and Receive; the async calls rely on
            // the Task.Delay race instead.
            client.ReceiveTimeout = Config.ReadTimeout;
            client.SendTimeout = Config.WriteTimeout;
            // Connected is raised while the lock is held. A handler must not block waiting on
            // Open, Close, WriteAsync or ReadAsync, because they need the same lock.
            OnConnected();
            return client.Connected;
        }
        catch (OperationCanceledException)
        {
            client?.Dispose();
            client = null;
            return Error.Failure("General.Failure", description: "Connection timed out or was cancelled");
        }
        catch (Exception e)
        {
            client?.Dispose();
            client = null;
            return Error.Failure("General.Failure", description: "Connection not open: " + e.Message);
        }
        finally
        {
            _socketLock.Release();
        }
    }

    public override async Task<ErrorOr<bool>> Close()
    {
        // Close takes no token, so it waits as long as another operation holds the lock. With no
        // socket, the null-conditional calls do nothing and it still returns true.
        await _socketLock.WaitAsync();
        try
        {
            client?.Close();
            client?.Dispose();
            client = null;
            return true;
        }
        catch (Exception e)
        {
            return Error.Failure("General.Failure", description: "Connection not closed: " + e.Message);
        }
        finally
        {
            _socketLock.Release();
        }
    }

    public override void Dispose()
    {
        // Dispose blocks synchronously for the lock and then disposes the semaphore. Any later
        // wait on it, including a Close fired by the token, fails with ObjectDisposedException.
        _socketLock.Wait();
        try
        {
            client?.Close();
            client?.Dispose();
            client = null;
        }
        finally
        {
            _socketLock.Release();
        }

        _socketLock.Dispose();
        GC.SuppressFinalize(this);
    }

}
