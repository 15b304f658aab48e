/*
 * Runs a background loop that prunes stored transactions every five minutes until the host asks it
 * to stop. It reports itself as running, opens one dependency scope for the whole loop, and
 * resolves the transaction datasource once from that scope. It then alternates a Prune call with a
 * cancellable delay.
 */
using Microsoft.Extensions.DependencyInjection;
using Valnotia.Net.Pay.Infrastructure.Data.LiteDb.Repositories;
using Valnotia.Net.ServiceManagement.Application;
using Valnotia.Net.ServiceManagement.Application.Enums;
using Valnotia.Net.ServiceManagement.Infrastructure.Services;

namespace Valnotia.Net.Pay.Infrastructure.Api.Workers;

public class PruningWorker : ManagedService {
    private readonly IServiceProvider _serviceProvider;

    public PruningWorker(IServiceProvider serviceProvider) {
        _serviceProvider = serviceProvider;
    }

    public override string ServiceId => "Transaction-Pruning-Worker";

    protected override async Task ExecuteAsync(CancellationToken stoppingToken) {
        Status = WorkerLoopStatus.Create(WorkerLoopState.Running,
            "Service is Running", ServiceId);

        // The scope lives as long as ExecuteAsync, so one datasource instance serves every
        // iteration and is disposed only when the loop exits.
        using var scope = _serviceProvider.CreateScope();
        var transactionsDataSource = scope.ServiceProvider.GetRequiredService<ITransactionDatasource>();

        while (!stoppingToken.IsCancellationRequested) {
            await transactionsDataSource.Prune();
            // Prune runs before the first wait, so a prune happens as soon as the service starts.
            await Task.Delay(TimeSpan.FromMinutes(5), stoppingToken);
        }
    }
}
