/*
 * Wraps a hosted background service with a status value that raises StatusChanged whenever the
 * value changes. StartAsync sets Starting before the base runs ExecuteAsync, where subclasses set
 * their own states. StopAsync sets Stopped before the base cancels execution. GetStatus returns
 * the current value wrapped in ErrorOr.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using ErrorOr;

using Microsoft.Extensions.Hosting;

using Valnotia.Net.ServiceManagement.Application;
using Valnotia.Net.ServiceManagement.Application.Enums;

namespace Valnotia.Net.ServiceManagement.Infrastructure.Services
{
    public abstract class ManagedService : BackgroundService, IManagedService
    {

        private WorkerLoopStatus _status;
        public abstract string ServiceId {  get; }

        public event EventHandler<WorkerLoopStatus>? StatusChanged;

        protected WorkerLoopStatus Status
        {
            get => _status;
            set
            {
                // Listeners are notified only of real changes; assigning a value that is not
                // unequal by != raises nothing.
                if (_status != value)
                {
                    _status = value;
                    StatusChanged?.Invoke(this, _status);
                }
            }
        }

        public StartPolicy StartPolicy { get; protected set; }

        /// <summary>
        /// ServiceId is read here, before the subclass constructor runs, so overrides must not
        /// depend on instance fields; HttpService returns a literal.
        /// </summary>
        protected ManagedService()
        {
            _status = WorkerLoopStatus.Create(WorkerLoopState.Idle, "Service created", ServiceId);
        }

        public virtual async ValueTask DisposeAsync()
        {
            base.Dispose();

        }

        /// <summary>
        /// The current status is converted implicitly into a success result; this method produces
        /// no error path.
        /// </summary>
        public virtual async Task<ErrorOr<WorkerLoopStatus>> GetStatus()
            => Status;

        public override Task StartAsync(CancellationToken cancellationToken)
        {
            Status = WorkerLoopStatus.Create(WorkerLoopState.Starting, "Service starting", ServiceId);
            return base.StartAsync(cancellationToken);
        }

        /// <summary>
        /// The status changes before the base stops, so handlers see Stopped even while stopping
        /// still waits for ExecuteAsync to end.
        /// </summary>
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            Status = WorkerLoopStatus.Create(WorkerLoopState.Stopped, "Service stopped", ServiceId);
            return base.StopAsync(cancellationToken);
        }
    }
}
