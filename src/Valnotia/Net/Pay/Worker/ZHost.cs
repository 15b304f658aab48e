/*
 * Drives a web server and the container's hosted services through a created, running, stopped,
 * disposed cycle. The constructor builds the server once. Run starts the server on a background
 * task, then starts each hosted service synchronously and records it in a shared list. Stop halts
 * the server and every recorded service, then empties the list, as a failed server start does too.
 * Dispose releases the server. Each method checks the current status first and returns a Forbidden
 * error instead of acting when the transition is not allowed.
 */
using ErrorOr;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using WatsonWebserver.Core;
using WatsonWebserver.Lite.Extensions.HostBuilderExtension;
using Valnotia.CleanCore.Server.Lite.Host;

namespace Valnotia.Net.Pay.Worker;

public class ZHost : IZHost
{
    private WebHostBuilder _host;
    /// <summary>
    /// Hosted service instances started by Run; Stop and Dispose empty it.
    /// </summary>
    private List<IHostedService> _hostedServices { get; set; } = new();
    /// <summary>
    /// Held while Run records and starts a hosted service and while a failed server start stops
    /// them, so neither misses a service the other handles.
    /// </summary>
    private readonly Lock _recording = new();
    private WebserverBase? _webserver;

    public ZHost(WebHostBuilder host)
    {
        Status = ZHostServiceStatus.CREATED;
        _host = host;
        _webserver = host.Build();
    }

    public WebHostBuilder Host => _host;
    public IServiceProvider Services => _host.ServiceProvider;
    public ZHostServiceStatus Status { get; set; }

    public async Task<ErrorOr<ZHostServiceStatus>> Stop()
    {
        if (Status.CanStop())
        {
            // Status changes before any shutdown work and stays STOPPED even if the steps below
            // throw.
            Status = ZHostServiceStatus.STOPPED;
            try
            {
                _webserver?.Stop();
            }
            catch (Exception _)
            {
            }
            finally
            {
                // Because this runs in finally, the services are stopped even when stopping the
                // server throws; each service has its own catch, so one failure does not skip the
                // rest.
                foreach (var service in _hostedServices)
                {
                    try
                    {
                        await service.StopAsync(CancellationToken.None);
                    }
                    catch (Exception _)
                    {
                    }
                }

                _hostedServices.Clear();
            }
        }
        else
        {
            return Error.Forbidden(ZHostErrors.CANNOT_STOP, "Cannot stop the host");
        }

        return Status;
    }

    public ErrorOr<ZHostServiceStatus> Run(WebserverSettings? webserverSettings = null)
    {
        if (webserverSettings != null)
        {
            _host.Settings = webserverSettings;
        }

        if (_webserver == null)
        {
            _webserver = _host.Build();
        }

        if (Status.CanRun())
        {
            Status = ZHostServiceStatus.RUNNING;
            // Not awaited, so Run returns RUNNING before the server has started; a failed start
            // later stops the host, with the hosted services recorded so far, and the loop below
            // records no more.
            Task.Run(async () =>
            {
                if (_webserver != null)
                {
                    try
                    {
                        await _webserver.StartAsync();
                    }
                    catch (Exception _)
                    {
                        lock (_recording) Stop().GetAwaiter().GetResult();
                    }
                }
            });

            var hostedServices = _host.ServiceProvider.GetServices<IHostedService>();
            foreach (var hostedService in hostedServices)
            {
                // The list is always empty when this loop begins, because Run proceeds only from
                // CREATED or STOPPED and Stop clears it; this check only drops an instance that
                // GetServices yields more than once, or every one once a failed start stopped the
                // host.
                using var recording = _recording.EnterScope();
                if (!_hostedServices.Contains(hostedService) && Status.IsRunning())
                {
                    _hostedServices.Add(hostedService);
                    try
                    {
                        // Blocks until each service's StartAsync finishes, in resolution order; a
                        // service whose start throws stays in the list and is still stopped later.
                        hostedService.StartAsync(CancellationToken.None).GetAwaiter().GetResult();
                    }
                    catch (Exception _)
                    {
                    }
                }
            }

            return Status;
        }
        else
        {
            return Error.Forbidden(ZHostErrors.CANNOT_START, "Cannot run the host");
        }
    }

    public ErrorOr<ZHostServiceStatus> Dispose()
    {
        if (Status.CanDispose())
        {
            if (Status == ZHostServiceStatus.RUNNING)
            {
                Stop().GetAwaiter().GetResult();
            }

            try
            {
                _webserver?.Dispose();
                _webserver = null;
            }
            catch (Exception _)
            {
            }

            // DISPOSED satisfies none of CanRun, CanStop or CanDispose, so every later transition
            // returns an error.
            Status = ZHostServiceStatus.DISPOSED;
            _hostedServices.Clear();
        }
        else
        {
            return Error.Forbidden(ZHostErrors.CANNOT_DISPOSE, "Cannot dispose the host");
        }

        return Status;
    }
}

public enum ZHostServiceStatus
{
    CREATED,
    RUNNING,
    STOPPED,
    DISPOSED
}

/// <summary>
/// Error codes whose values equal their own names; for example, CANNOT_STOP holds the text
/// CANNOT_STOP.
/// </summary>
public class ZHostErrors
{
    public static readonly string CANNOT_DISPOSE = nameof(CANNOT_DISPOSE);
    public static readonly string CANNOT_STOP = nameof(CANNOT_STOP);
    public static readonly string CANNOT_START = nameof(CANNOT_START);
}

public static class ZHostServiceStatusExtension
{
    public static bool IsRunning(this ZHostServiceStatus status)
    {
        return status == ZHostServiceStatus.RUNNING;
    }

    public static bool IsStopped(this ZHostServiceStatus status)
    {
        return status == ZHostServiceStatus.STOPPED;
    }

    public static bool IsDisposed(this ZHostServiceStatus status)
    {
        return status == ZHostServiceStatus.DISPOSED;
    }

    public static bool IsCreated(this ZHostServiceStatus status)
    {
        return status == ZHostServiceStatus.CREATED;
    }

    /// <summary>
    /// Run and Dispose are allowed from CREATED or STOPPED, and Stop only from RUNNING; no
    /// predicate admits DISPOSED.
    /// </summary>
    public static bool CanRun(this ZHostServiceStatus status)
    {
        return IsCreated(status) || IsStopped(status);
    }

    public static bool CanStop(this ZHostServiceStatus status)
    {
        return IsRunning(status);
    }

    public static bool CanDispose(this ZHostServiceStatus status)
    {
        return IsCreated(status) || IsStopped(status);
    }
}
