/*
 * Keeps a concurrent registry of managed services keyed by ServiceId, and starts, stops, queries
 * and removes them by ID or all at once. Each operation reports its outcome as an ErrorOr value
 * rather than throwing. Adding a service subscribes to its StatusChanged event, which is re-raised
 * as IndividualServiceStatusChanged. OnServiceStatusChanged reports to the notifier and, on a
 * Faulted status, counts restart attempts in _restartAttempts and arms one one-shot timer per
 * service in _activeRestartTimers, with delays that grow by a backoff factor. A failed timed
 * restart schedules the next attempt until the limit is reached; start, stop, removal and disposal
 * cancel that state first.
 */
namespace Valnotia.Net.ServiceManagement.Application;

using System.Collections.Concurrent;
using Valnotia.Net.ServiceManagement.Application.Errors;
using Valnotia.Net.ServiceManagement.Application.Enums;
using global::ErrorOr;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Owns every registered service: removal and DisposeAsync both stop and dispose the services they
/// release.
/// </summary>
public class ServiceManager : IServiceManager, IAsyncDisposable
{
    private readonly IServiceNotifier _serviceNotifier;
    private readonly ILogger<ServiceManager> _logger;
    /// <summary>
    /// Registry keyed by ServiceId; an ID appears at most once.
    /// </summary>
    private readonly ConcurrentDictionary<string, IManagedService> _services = new ConcurrentDictionary<string, IManagedService>();
    private bool _disposed;
    /// <summary>
    /// Raised once for each service that TryAddServiceAsync accepts, after it is registered and
    /// subscribed.
    /// </summary>
    public event EventHandler<IManagedService>? ServiceAdded;
    /// <summary>
    /// Raised with the ID at the end of TryRemoveServiceAsync, even if the final dictionary removal
    /// finds nothing.
    /// </summary>
    public event EventHandler<string>? ServiceRemoved;
    public event EventHandler<(string ServiceId, WorkerLoopStatus Status, ServiceTypeHint ServiceTypeHint)>? IndividualServiceStatusChanged;
    /// <summary>
    /// Number of the latest restart attempt scheduled for a service; a missing key means no restart
    /// cycle is in progress.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _restartAttempts = new ConcurrentDictionary<string, int>();
    /// <summary>
    /// At most one pending one-shot restart timer per service, because ScheduleRestartAttempt
    /// cancels the previous one before storing a new one.
    /// </summary>
    private readonly ConcurrentDictionary<string, ITimer> _activeRestartTimers = new ConcurrentDictionary<string, ITimer>();
    private readonly ServiceManagerOptions _options;
    private readonly bool _enableAutoRestart;
    private readonly int _maxRestartAttempts;
    private readonly TimeSpan _initialRestartDelay;
    private readonly double _restartBackoffFactor;
    /// <summary>
    /// Null means restart delays have no upper cap.
    /// </summary>
    private readonly TimeSpan? _maxRestartDelay;
    /// <summary>
    /// Supplies the restart timers, so a test can pass its own provider to control time; falls back
    /// to the system clock.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    public ServiceManager(
        IEnumerable<IManagedService> managedServices,
        IServiceNotifier serviceNotifier,
        ILogger<ServiceManager> logger,
        IOptions<ServiceManagerOptions> options,
        TimeProvider? timeProvider = null)
    {
        ArgumentNullException.ThrowIfNull(managedServices);
        ArgumentNullException.ThrowIfNull(serviceNotifier);
        ArgumentNullException.ThrowIfNull(logger);
        ArgumentNullException.ThrowIfNull(options);

        _serviceNotifier = serviceNotifier;
        _logger = logger;

        // A null options value falls back to a default ServiceManagerOptions instance, so the
        // reads below never see null.
        _options = options.Value ?? new ServiceManagerOptions();
        _timeProvider = timeProvider ?? TimeProvider.System;
        _enableAutoRestart = _options.EnableAutoRestart;
        // A negative limit is clamped to 0, and with 0 the check attemptsMade <
        // _maxRestartAttempts always fails, so no restart is ever scheduled.
        _maxRestartAttempts = Math.Max(0, _options.MaxRestartAttempts);
        // The first delay is at least one second, and a factor below 1.0 is raised to 1.0, so
        // delays never shrink between attempts.
        _initialRestartDelay = TimeSpan.FromSeconds(Math.Max(1, _options.InitialRestartDelaySeconds));
        _restartBackoffFactor = Math.Max(1.0, _options.RestartBackoffFactor);
        // The cap is never below the configured initial seconds; for example, initial 10 with a
        // cap of 5 gives a cap of 10.
        _maxRestartDelay = _options.MaxRestartDelaySeconds.HasValue ? TimeSpan.FromSeconds(Math.Max(_options.InitialRestartDelaySeconds, _options.MaxRestartDelaySeconds.Value)) : null;

        _logger.LogInformation("Initializing ServiceManager (AutoRestart: {AutoRestartEnabled}, MaxAttempts: {MaxAttempts}, InitialDelay: {InitialDelay}, BackoffFactor: {BackoffFactor}, MaxDelay: {MaxDelay})...", _enableAutoRestart, _maxRestartAttempts, _initialRestartDelay, _restartBackoffFactor, _maxRestartDelay?.ToString() ?? "None");

        foreach (var service in managedServices)
        {
            // TryAddServiceAsync returns an already completed task on every path, so .Result
            // returns at once. A duplicate ID is only logged and skipped, and construction
            // continues with the remaining services.
            var addResult = TryAddServiceAsync(service).Result;
            if (addResult.IsError)
            {
                _logger.LogWarning("Failed to register initial service with ID '{ServiceId}' (Type: {ServiceType}). Error: {ErrorDescription}",
                                    service?.ServiceId ?? "N/A",
                                    service?.GetType().FullName ?? "N/A",
                                    addResult.FirstError.Description);
            }
        }
        _logger.LogInformation("ServiceManager initialized with {ServiceCount} initial services.", _services.Count);
    }

    /// <summary>
    /// Does nothing when no timer is stored. Removing the entry before disposing means a timer
    /// callback that is already running cannot find its own entry.
    /// </summary>
    private void CancelAndRemoveActiveRestartTimer(string serviceId)
    {
        if (_activeRestartTimers.TryRemove(serviceId, out var timerToDispose))
        {
            try { timerToDispose.Dispose(); }
            catch (Exception ex) { _logger.LogWarning(ex, "[{ServiceId}] Exception disposing existing auto-restart timer.", serviceId); }
            _logger.LogDebug("[{ServiceId}] Existing auto-restart timer cancelled and disposed.", serviceId);
        }
    }

    /// <summary>
    /// The ContainsKey check gives the specific DuplicateId error. TryAdd can still fail if another
    /// thread adds the same ID between the two calls, and that case returns InvalidInput.
    /// </summary>
    public Task<ErrorOr<Success>> TryAddServiceAsync(IManagedService service)
    {
        if (_services.ContainsKey(service.ServiceId))
        {
            _logger.LogWarning("Attempted to add a duplicate service with ID {ServiceId}.", service.ServiceId);
            return Task.FromResult<ErrorOr<Success>>(ServiceErrors.Adding.DuplicateId(service.ServiceId));
        }
        if (!_services.TryAdd(service.ServiceId, service))
        {
            return Task.FromResult<ErrorOr<Success>>(ServiceErrors.Adding.InvalidInput);
        }

        // The subscription is made only after the add succeeds, so a rejected duplicate is never
        // wired to this manager.
        service.StatusChanged += OnServiceStatusChanged;

        this.ServiceAdded?.Invoke(this, service);
        _logger.LogInformation("Service {ServiceId} added successfully.", service.ServiceId);

        return Task.FromResult<ErrorOr<Success>>(ErrorOr.Result.Success);
    }

    /// <summary>
    /// Only re-raises the change, tagged as Generic; it does not call the notifier or touch restart
    /// state.
    /// </summary>
    private void OnManagedServiceStatusChanged(object? sender, WorkerLoopStatus newStatus)
    {
        // Events raised with a sender that is not an IManagedService are ignored without logging.
        if (sender is not IManagedService instance) return;

        this.IndividualServiceStatusChanged?.Invoke(
            this,
            (instance.ServiceId, newStatus, ServiceTypeHint.Generic)
        );
    }

    public async Task<ErrorOr<Success>> TryRemoveServiceAsync(string serviceId)
    {
        _logger.LogInformation("Attempting to dynamically remove service {ServiceId}...", serviceId);

        if (string.IsNullOrEmpty(serviceId))
        {
            _logger.LogWarning("Attempted to remove service with null or empty ID.");
            return Error.Validation(
                "ServiceId.Remove.InvalidInput",
                "ServiceId cannot be null or empty for removal."
            );
        }

        if (!_services.TryGetValue(serviceId, out IManagedService? serviceToRemove) || serviceToRemove == null)
        {
            _logger.LogWarning("Service with ID '{ServiceId}' not found for removal.", serviceId);
            return ServiceErrors.Removing.NotFound(serviceId);
        }

        _logger.LogInformation("Service {ServiceId} found. Initiating stop and removal process.", serviceId);

        // Restart state is cleared before stopping, so a pending timer cannot start the service
        // again while it is being removed.
        if (_restartAttempts.TryRemove(serviceId, out int removedAttempts))
        {
            _logger.LogDebug("Removed restart attempt counter for service {ServiceId} (was {Attempts}).", serviceId, removedAttempts);
        }
        CancelAndRemoveActiveRestartTimer(serviceId);

        _logger.LogInformation("Attempting to stop service {ServiceId} before removal...", serviceId);
        try
        {
            // This token has no timeout and is never cancelled, so removal waits for StopAsync to
            // finish.
            var stopCts = new CancellationTokenSource();
            await serviceToRemove.StopAsync(stopCts.Token);
            _logger.LogInformation("Stop command processed for service {ServiceId} during removal.", serviceId);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Stopping service {ServiceId} timed out or was cancelled during removal.", serviceId);
        }
        catch (Exception stopEx)
        {
            _logger.LogError(stopEx, "Error stopping service {ServiceId} during removal.", serviceId);
        }

        // The handler is removed only after the stop, so status changes raised while stopping are
        // still forwarded.
        serviceToRemove.StatusChanged -= OnServiceStatusChanged;
        _logger.LogDebug("Unsubscribed from StatusChanged for service {ServiceId}.", serviceId);

        _logger.LogInformation("Disposing service {ServiceId} after stop...", serviceId);
        try
        {
            await serviceToRemove.DisposeAsync();
            _logger.LogInformation("Service {ServiceId} disposed.", serviceId);
        }
        catch (Exception disposeEx)
        {
            _logger.LogError(disposeEx, "Error disposing service {ServiceId}.", serviceId);
        }

        // The service stays in the registry while it is stopped and disposed, so lookups made
        // meanwhile can still find it.
        if (_services.TryRemove(serviceId, out _))
        {
            _logger.LogInformation("Service {ServiceId} fully removed from active management dictionary.", serviceId);
        }
        else
        {
            _logger.LogWarning("Service {ServiceId} was already removed from dictionary (or different instance found) before final step. This is unexpected if TryGetValue succeeded earlier.", serviceId);
        }

        this.ServiceRemoved?.Invoke(this, serviceId);

        return ErrorOr.Result.Success;
    }

    /// <summary>
    /// An exception from GetStatus becomes a Faulted status value rather than an error; only an
    /// unknown ID yields a NotFound error.
    /// </summary>
    public async Task<ErrorOr<WorkerLoopStatus>> GetStatusAsync(string serviceId)
    {
        if (_services.TryGetValue(serviceId, out IManagedService? service))
        {
            try
            {
                return await service.GetStatus();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get status for service {ServiceId}.", serviceId);
                return WorkerLoopStatus.Create(WorkerLoopState.Faulted, $"Failed to retrieve status: {ex.Message}", serviceId, ex);
            }
        }
        else
        {
            _logger.LogWarning("Service with ID '{ServiceId}' not found when getting status.", serviceId);
            return Error.NotFound("Service.Status.NotFound", $"Service with ID '{serviceId}' not found when getting status.");
        }
    }

    public async Task<ErrorOr<IReadOnlyDictionary<string, WorkerLoopStatus>>> GetAllStatusesAsync()
    {
        // Catches each service's failure separately, so one failing service adds a Faulted entry
        // instead of failing Task.WhenAll.
        async Task<KeyValuePair<string, WorkerLoopStatus>> GetServiceStatusAsync(KeyValuePair<string, IManagedService> kvp)
        {
            var serviceId = kvp.Key;
            var service = kvp.Value;
            try
            {
                var statusResult = await service.GetStatus();
                return new KeyValuePair<string, WorkerLoopStatus>(serviceId, statusResult.Value);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get status for service {ServiceId} during GetAllStatusesAsync.", serviceId);
                var faultedStatus = WorkerLoopStatus.Create(WorkerLoopState.Faulted, $"Failed to retrieve status: {ex.Message}", serviceId, ex);
                return new KeyValuePair<string, WorkerLoopStatus>(serviceId, faultedStatus);
            }
        }

        // ToArray takes a snapshot, so services added or removed during the query do not change
        // the result. The snapshot keys are unique, so ToDictionary cannot meet a duplicate.
        var statusTasks = _services.ToArray().Select(GetServiceStatusAsync);
        var results = await Task.WhenAll(statusTasks);
        return results.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    public async Task<ErrorOr<Success>> StartServiceAsync(string serviceId, CancellationToken cancellationToken = default)
    {
        if (_services.TryGetValue(serviceId, out IManagedService? service))
        {
            _logger.LogInformation("Attempting to start service's worker loop {ServiceId}...", serviceId);
            try
            {
                // Any restart counter and pending timer are cleared on every call, including one
                // made from a restart timer callback. This happens before the start is queued, so
                // the restart that a service faulting at once schedules is not cancelled here.
                if (_restartAttempts.TryRemove(serviceId, out int attemptsMade))
                {
                    _logger.LogDebug("Restart attempts counter reset for service {ServiceId} after start command.", serviceId);
                }
                CancelAndRemoveActiveRestartTimer(serviceId);

                // StartAsync runs on a LongRunning task whose result is not awaited, so Success
                // means only that the start was queued. Exceptions thrown later by StartAsync do
                // not reach the catch below.
                _ = Task.Factory.StartNew(
                    async () => await service.StartAsync(cancellationToken),
                    cancellationToken,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default
                ).Unwrap();

                _logger.LogInformation("StartAsync command successfully processed for service {ServiceId}.", serviceId);

                return ErrorOr.Result.Success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception during StartAsync for service {ServiceId}.", serviceId);

                var faultedStatus = WorkerLoopStatus.Create(
                     WorkerLoopState.Faulted,
                     $"Failed to ensure loop active due to exception: {ex.Message}",
                     serviceId, ex);
                // The notifier hears the Faulted status before the caller gets the StartFailed
                // error.
                await _serviceNotifier.NotifyStatusChangeAsync(serviceId, faultedStatus);
                return ServiceErrors.Starting.StartFailed(serviceId, ex.Message);
            }
        }
        else
        {
            _logger.LogWarning("Cannot start service: Service with ID '{ServiceId}' not found.", serviceId);
            return ServiceErrors.Starting.NotFound(serviceId);
        }
    }

    public async Task<ErrorOr<Success>> StopServiceAsync(string serviceId, CancellationToken cancellationToken = default)
    {
        if (_services.TryGetValue(serviceId, out IManagedService? service))
        {
            _logger.LogInformation("Attempting to stop service's worker loop {ServiceId}...", serviceId);
            try
            {
                // The stop is awaited, unlike the start, so an exception from StopAsync reaches
                // the catch below.
                await service.StopAsync(cancellationToken);
                _logger.LogInformation("StopAsync command successfully processed for service {ServiceId}.", serviceId);

                // A deliberate stop ends any restart cycle, so the service is not restarted after
                // it.
                if (_restartAttempts.TryRemove(serviceId, out int attemptsMade))
                {
                    _logger.LogDebug("Restart attempts counter reset for service {ServiceId} after stop command.", serviceId);
                }
                CancelAndRemoveActiveRestartTimer(serviceId);

                return ErrorOr.Result.Success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception during StopAsync for service {ServiceId}.", serviceId);

                var faultedStatus = WorkerLoopStatus.Create(
                    WorkerLoopState.Faulted,
                    $"Failed to request loop stop due to exception: {ex.Message}",
                    serviceId, ex);
                await _serviceNotifier.NotifyStatusChangeAsync(serviceId, faultedStatus);
                return ServiceErrors.Stopping.StopFailed(serviceId, ex.Message);
            }
        }
        else
        {
            _logger.LogWarning("Cannot stop service: Service with ID '{ServiceId}' not found.", serviceId);
            return ServiceErrors.Stopping.NotFound(serviceId);
        }
    }

    public async Task<ErrorOr<Success>> StartAllAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Attempting to start all managed services with Auto start policy...");

        // Only services whose StartPolicy is Auto are included; Manual or other policies are
        // skipped. ToList starts all calls at once, so they run in parallel.
        var startTasks = _services
            .Where(kvp => kvp.Value.StartPolicy == StartPolicy.Auto)
            .Select(kvp => StartServiceAsync(kvp.Key, cancellationToken))
            .ToList();

        if (startTasks.Count == 0)
        {
            _logger.LogInformation("No services with Auto start policy found to start.");
            return ErrorOr.Result.Success;
        }

        var results = await Task.WhenAll(startTasks);

        // Errors from all failed services are merged into one list; for example, two failures with
        // one error each give a result holding two errors.
        var errors = results.Where(r => r.IsError).SelectMany(r => r.Errors).ToList();

        if (errors.Count != 0)
        {
            _logger.LogWarning("StartAllAsync completed with {ErrorCount} errors.", errors.Count);
            return errors;
        }

        _logger.LogInformation("All services with Auto start policy were started successfully.");
        return ErrorOr.Result.Success;
    }

    public async Task<ErrorOr<Success>> StopAllAsync()
    {
        _logger.LogInformation("Attempting to stop all managed services...");

        // Stops every registered service whatever its StartPolicy, with no cancellation token.
        var stopTasks = _services.Keys.Select(serviceId => StopServiceAsync(serviceId)).ToList();

        if (stopTasks.Count == 0)
        {
            _logger.LogInformation("No services to stop.");
            return ErrorOr.Result.Success;
        }

        var results = await Task.WhenAll(stopTasks);
        var errors = results.Where(r => r.IsError).SelectMany(r => r.Errors).ToList();
        if (errors.Count != 0)
        {
            _logger.LogWarning("StopAllAsync completed with {ErrorCount} errors.", errors.Count);
            return errors;
        }
        _logger.LogInformation("All services were stopped successfully.");
        return ErrorOr.Result.Success;
    }

    /// <summary>
    /// An async void handler, so the try block below has to catch every exception; nothing escapes
    /// to the event source.
    /// </summary>
    private async void OnServiceStatusChanged(object? sender, WorkerLoopStatus newStatus)
    {
        if (sender is not IManagedService instance)
        {
            _logger.LogWarning("Received StatusChanged event from unexpected sender type: {SenderType}", sender?.GetType().FullName ?? "null");
            return;
        }

        string serviceId = instance.ServiceId;
        // The status' own ServiceId is used only when the instance reports an empty ID.
        if (string.IsNullOrEmpty(serviceId) && !string.IsNullOrEmpty(newStatus.ServiceId)) serviceId = newStatus.ServiceId;

        _logger.LogInformation("Status change detected for service {ServiceId}: New Apparent State: {NewAppState}, Message: {Message}",
            serviceId, newStatus.State, newStatus.Message);

        try
        {
            ServiceTypeHint hint = ServiceTypeHint.Generic;
            // Platform service proxies are tagged so that consumers can tell they send their own
            // notifications.
            if (instance is IPlatformServiceProxy) hint = ServiceTypeHint.NativeManagingOwnNotification;

            // The notifier is told before any restart decision, so a Faulted report is sent even
            // when no restart follows.
            await _serviceNotifier.NotifyStatusChangeAsync(serviceId, newStatus, hint);

            if (_enableAutoRestart && newStatus.State == WorkerLoopState.Faulted)
            {
                int attemptsMade = _restartAttempts.GetValueOrDefault(serviceId, 0);
                int nextAttemptNumber = attemptsMade + 1;

                // The limit caps how many attempts are scheduled. With a limit of 3, faults with
                // counters 0, 1 and 2 schedule attempts 1 to 3; the next fault with the counter at
                // 3 gives up and clears it, so a later fault starts a new cycle at attempt 1.
                if (attemptsMade < _maxRestartAttempts)
                {
                    _restartAttempts[serviceId] = nextAttemptNumber;
                    _logger.LogWarning(">>> SM.OnStatusChanged: Service {ServiceId} is Faulted. Will schedule restart attempt {Attempt}/{Max}. Counter set to {CounterVal}", serviceId, nextAttemptNumber, _maxRestartAttempts, nextAttemptNumber);

                    // The delay grows as initial times factor to the power of attempts made. With
                    // initial 5s, factor 2 and cap 60s, counters 0 to 4 give 5, 10, 20, 40 and
                    // min(80, 60) = 60 seconds.
                    double delaySeconds = _initialRestartDelay.TotalSeconds * Math.Pow(_restartBackoffFactor, attemptsMade);
                    if (_maxRestartDelay.HasValue) delaySeconds = Math.Min(delaySeconds, _maxRestartDelay.Value.TotalSeconds);
                    delaySeconds = Math.Max(1, delaySeconds);
                    var delay = TimeSpan.FromSeconds(delaySeconds);

                    ScheduleRestartAttempt(serviceId, nextAttemptNumber, delay);
                }
                else
                {
                    _logger.LogError("Service {ServiceId} is Faulted and reached max restart attempts ({MaxAttempts}). Automatic restart disabled for this cycle.", serviceId, _maxRestartAttempts);
                    _restartAttempts.TryRemove(serviceId, out _);
                    CancelAndRemoveActiveRestartTimer(serviceId);
                }
            }
            else if (newStatus.State == WorkerLoopState.Running)
            {
                // The timer is cancelled only when a counter existed, so a Running status with no
                // cycle in progress leaves timers alone.
                if (_restartAttempts.TryRemove(serviceId, out int attemptsMade))
                {
                    _logger.LogInformation("Service {ServiceId} loop is Running. Resetting restart attempts counter (was {AttemptsMade}).", serviceId, attemptsMade);
                    CancelAndRemoveActiveRestartTimer(serviceId);
                }
            }
            else if (newStatus.State == WorkerLoopState.Stopped)
            {
                if (_restartAttempts.ContainsKey(serviceId))
                {
                    _logger.LogInformation("Service {ServiceId} loop is Stopped. Clearing any pending restart attempts and timers.", serviceId);
                    _restartAttempts.TryRemove(serviceId, out _);
                }
                // The timer is cancelled whether or not a counter existed, so a stop always
                // disarms a pending restart.
                CancelAndRemoveActiveRestartTimer(serviceId);
            }

            // Listeners are told only after the restart bookkeeping, so they see the counter and
            // timer already updated.
            this.IndividualServiceStatusChanged?.Invoke(this, (serviceId, newStatus, hint));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred within OnServiceStatusChanged handler for service {ServiceId}.", serviceId);
        }
    }

    private void ScheduleRestartAttempt(string serviceId, int attemptNumber, TimeSpan delay)
    {
        _logger.LogInformation(">>> SM.Schedule: Scheduling restart attempt {Attempt}/{MaxAttempts} for {ServiceId} with delay {Delay}...", attemptNumber, _maxRestartAttempts, serviceId, delay);

        // Cancelling first keeps at most one timer per service; the new one replaces any earlier
        // pending attempt.
        CancelAndRemoveActiveRestartTimer(serviceId);

        ITimer? oneShotTimer = null;
        // An infinite period makes the timer fire once after the delay.
        oneShotTimer = _timeProvider.CreateTimer(
            async void (state) =>
            {
                // Removes the entry only if it still holds this same timer, so a newer timer
                // stored under the same ID is left in place.
                if (_activeRestartTimers.TryRemove(new KeyValuePair<string, ITimer>(serviceId, oneShotTimer!)))
                {
                    _logger.LogDebug(">>> SM.Schedule: Removed timer from active collection for {ServiceId}, attempt {Attempt}.", serviceId, attemptNumber);
                }
                // The timer disposes itself once it fires, since it will not fire again.
                oneShotTimer?.Dispose();

                _logger.LogWarning(">>> SM.Schedule: Timer callback EXECUTING for attempt {Attempt} for {ServiceId}", attemptNumber, serviceId);

                try
                {
                    _logger.LogInformation("[{ServiceId}] EXECUTING scheduled restart attempt {Attempt} (calling StartAsync)...", serviceId, attemptNumber);
                    var startResult = await StartServiceAsync(serviceId);

                    if (!startResult.IsError)
                    {
                        _logger.LogInformation("[{ServiceId}] Scheduled restart attempt {Attempt} (via StartAsync) SUCCEEDED.", serviceId, attemptNumber);
                    }
                    else
                    {
                        _logger.LogError("[{ServiceId}] Scheduled restart attempt {Attempt} (via StartAsync) FAILED. Errors: {Errors}", serviceId, attemptNumber, string.Join(", ", startResult.Errors.Select(e => e.Description)));
                        // A start that returns an error leads to the next attempt or gives up,
                        // through the same path used for exceptions.
                        HandleRestartFailureAfterAttempt(serviceId, attemptNumber);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, "[{ServiceId}] CRITICAL EXCEPTION inside restart timer callback for attempt {Attempt}", serviceId, attemptNumber);
                    // The catch is needed because the callback is async void; an exception
                    // escaping it would not be observed here.
                    HandleRestartFailureAfterAttempt(serviceId, attemptNumber);
                }
            },
            null,
            delay,
            System.Threading.Timeout.InfiniteTimeSpan
        );

        _activeRestartTimers[serviceId] = oneShotTimer;
        _logger.LogInformation(">>> SM.Schedule: One-shot timer scheduled and stored for attempt {Attempt} for {ServiceId}.", attemptNumber, serviceId);
    }

    /// <summary>
    /// Continues a restart cycle after a timed attempt fails. It gives up when the failed attempt
    /// number reaches the limit; otherwise it schedules the next attempt with the same backoff
    /// formula as a fault report.
    /// </summary>
    private void HandleRestartFailureAfterAttempt(string serviceId, int failedAttemptNumber)
    {
        _logger.LogWarning(">>> SM.HandleFailure: Handling failure of attempt {FailedAttempt} for {ServiceId}.", failedAttemptNumber, serviceId);
        if (failedAttemptNumber >= _maxRestartAttempts)
        {
            _logger.LogError(">>> SM.HandleFailure: Max attempts ({MaxAttempts}) reached with failed attempt {FailedAttempt}. Giving up automatic restart for {ServiceId}.",
                             _maxRestartAttempts, failedAttemptNumber, serviceId);
            _restartAttempts.TryRemove(serviceId, out _);
            CancelAndRemoveActiveRestartTimer(serviceId);
            return;
        }

        // For example, with limit 3, initial 5s and factor 2, a failed attempt 1 sets the counter
        // to 2 and waits 5 times 2 to the power 1, which is 10 seconds.
        int nextAttemptNumber = failedAttemptNumber + 1;
        _restartAttempts[serviceId] = nextAttemptNumber;
        _logger.LogWarning(">>> SM.HandleFailure: Will schedule attempt {Attempt}/{Max} for {ServiceId}. Counter set to {CounterVal}",
                           nextAttemptNumber, _maxRestartAttempts, serviceId, nextAttemptNumber);

        double delaySeconds = _initialRestartDelay.TotalSeconds * Math.Pow(_restartBackoffFactor, failedAttemptNumber);
        if (_maxRestartDelay.HasValue) delaySeconds = Math.Min(delaySeconds, _maxRestartDelay.Value.TotalSeconds);
        delaySeconds = Math.Max(1, delaySeconds);
        var delay = TimeSpan.FromSeconds(delaySeconds);

        ScheduleRestartAttempt(serviceId, nextAttemptNumber, delay);
    }

    public async ValueTask DisposeAsync()
    {
        // Returns at once on repeated calls, because the flag is set only after the full cleanup
        // below.
        if (_disposed) return;

        _logger.LogInformation("Disposing ServiceManager...");

        // Timers are cancelled before services are stopped, so no restart can fire while services
        // are shutting down. The keys are copied first, because entries are removed inside the
        // loop.
        foreach (var serviceId_timer in _activeRestartTimers.Keys.ToList())
        {
            CancelAndRemoveActiveRestartTimer(serviceId_timer);
        }
        _activeRestartTimers.Clear();

        var serviceIds = _services.Keys.ToList();
        foreach (var serviceId_service in serviceIds)
        {
            if (_services.TryGetValue(serviceId_service, out var serviceToClean))
            {
                _logger.LogInformation("Stopping and disposing service {ServiceId} during ServiceManager disposal.", serviceId_service);
                // The handler is removed before stopping, so stop-time status changes are not
                // forwarded during disposal.
                serviceToClean.StatusChanged -= OnServiceStatusChanged;
                try
                {
                    // Each service gets one second to stop; a timeout or any other exception is
                    // logged and disposal still goes ahead.
                    using (var stopTimeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(1)))
                    {
                        await serviceToClean.StopAsync(stopTimeoutCts.Token);
                    }
                }
                catch (Exception stopEx)
                {
                    _logger.LogWarning(stopEx, "Error stopping service {ServiceId} during manager disposal.", serviceId_service);
                }
                try
                {
                    await serviceToClean.DisposeAsync();
                }
                catch (Exception disposeEx)
                {
                    _logger.LogWarning(disposeEx, "Error disposing service {ServiceId} during manager disposal.", serviceId_service);
                }
            }
        }
        // The registry and counters are cleared only after every service has been stopped and
        // disposed.
        _services.Clear();
        _restartAttempts.Clear();

        _logger.LogInformation("ServiceManager disposed.");
        _disposed = true;
        GC.SuppressFinalize(this);
        await Task.CompletedTask;
    }
}
