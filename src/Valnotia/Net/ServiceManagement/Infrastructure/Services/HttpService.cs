/*
 * Runs the embedded web server as a managed background service. When the host begins execution it
 * marks the service as running and starts the server. On stop it shuts the server down before the
 * base logic marks the service as stopped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Valnotia.CleanCore.Server.Lite.Host;
using Valnotia.Net.ServiceManagement.Application;
using Valnotia.Net.ServiceManagement.Application.Enums;


namespace Valnotia.Net.ServiceManagement.Infrastructure.Services
{
    public class HttpService(WebHostBuilder webHostBuilder, ILogger<ManagedService> logger) : ManagedService
    {
        private readonly WebHostBuilder _webHostBuilder = webHostBuilder ?? throw new ArgumentNullException(nameof(webHostBuilder), "WebHostBuilder cannot be null.");

        protected readonly ILogger<ManagedService> _logger = logger;

        public override string ServiceId => "Http-Service";

        /// <summary>
        /// The base start logic calls this after setting the status to Starting. If the server is
        /// already listening, it returns at once and the status stays at Starting.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            if (_webHostBuilder != null && _webHostBuilder.Server.IsListening)
                return Task.CompletedTask;
            Status = WorkerLoopStatus.Create(WorkerLoopState.Running, "Http Service Running", ServiceId);
            return _webHostBuilder.StartAsync(stoppingToken);
        }

        /// <summary>
        /// The server is stopped first. The base then sets the status to Stopped and cancels the
        /// token that was passed to ExecuteAsync.
        /// </summary>
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            _webHostBuilder.Stop();
            return base.StopAsync(cancellationToken);
        }
    }
}
