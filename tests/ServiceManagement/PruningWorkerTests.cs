/*
 * Checks that the service named Transaction-Pruning-Worker deletes a transaction whose stored
 * modification time is eight days old and keeps one just written. Two transactions are added
 * through the datasource, and the first is back-dated by writing its record straight into the
 * LiteDB collection. The worker is then started through the mediator and polled for. It is stopped
 * in the finally block so that it does not go on running against the TestHost shared by other
 * tests.
 */
using Concordia;
using Microsoft.Extensions.DependencyInjection;
using Valnotia.CleanCore.Infrastructure.LiteDb.Factories;
using Valnotia.CleanCore.Infrastructure.LiteDb.Providers;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Infrastructure.Data.LiteDb.Repositories;
using Valnotia.Net.Pay.Tests.Host;
using Valnotia.Net.ServiceManagement.Application.Commands;

namespace Valnotia.Net.Pay.Tests.ServiceManagement;

public class PruningWorkerTests
{
    [Fact]
    public async Task The_pruning_worker_under_the_manager_removes_old_transactions_and_keeps_new_ones()
    {
        var services = TestHost.Builder.ServiceProvider;
        var datasource = services.GetRequiredService<ITransactionDatasource>();
        var old = (await datasource.Add(new Transaction(new TransactionRequest { PosId = "pruning", Value = 1 }))).Value;
        var recent = (await datasource.Add(new Transaction(new TransactionRequest { PosId = "pruning", Value = 2 }))).Value;

        // Ages the stored record directly, as the datasource stamps every write with the current time.
        var database = services.GetRequiredService<ILiteDbFactory>()
            .GetDatabase(services.GetRequiredService<ILiteDbDatabaseNameProvider>().GetDatabaseNameFor(typeof(Transaction)));
        old.Modified("system", DateTimeOffset.UtcNow.AddDays(-8));
        database.GetCollection<Transaction>().Update(old);

        var mediator = services.GetRequiredService<IMediator>();
        Assert.False((await mediator.Send(new StartServiceAsyncCommand("Transaction-Pruning-Worker"))).IsError);
        try
        {
            // Polls up to 100 times with 50 ms pauses, about five seconds in all, until FindById
            // on the old record returns an error because the record is gone.
            for (var i = 0; i < 100 && !(await datasource.FindById(old.Id)).IsError; i++)
                await Task.Delay(50);
            Assert.True((await datasource.FindById(old.Id)).IsError);
            Assert.False((await datasource.FindById(recent.Id)).IsError);
        }
        finally
        {
            await mediator.Send(new StopServiceAsyncCommand("Transaction-Pruning-Worker"));
        }
    }
}
