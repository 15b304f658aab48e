/*
 * Exercises the point-of-sale and transaction endpoints of the shared test program over HTTP.
 * Helper methods create a POS and start a transaction, and other tests reuse them. Bodies and
 * replies go through the server's DefaultJsonSerializerOptions, so both sides agree on property
 * names and formats. The tests cover POS create, list, lookup, update and delete with a single
 * default, the simulator's transaction types and reports, and a second copy of the program that
 * stores its records through this one's API.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Valnotia.CleanCore.Server.Lite.Extensions;
using Valnotia.Net.Pay.Application.Dtos;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Domain.Repositories;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Data.LiteDb.Repositories;
using Valnotia.Net.Pay.Tests.Host;
using Valnotia.Net.Pay.Worker;

namespace Valnotia.Net.Pay.Tests.Pay;

/// <summary>
/// The api/pos and api/transaction endpoints of the running program, as a client calls them.
/// </summary>
public class PayApiTests
{
    /// <summary>
    /// These are the options the server registers, so names and values serialize as the server
    /// reads them.
    /// </summary>
    internal static readonly JsonSerializerOptions Json = ServiceCollectionExtensions.DefaultJsonSerializerOptions;
    private static HttpClient Client => TestHost.Client;

    /// <summary>
    /// Expects 201 Created and returns the stored record with its assigned id.
    /// </summary>
    internal static async Task<PosDto> CreatePos(PosType type, string ip, int port = 40001, bool isDefault = false)
    {
        var response = await Client.PostAsJsonAsync("api/pos", new { name = $"{type} {ip}", ip, port, type, is_default = isDefault }, Json);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<PosDto>(Json))!;
    }

    internal static async Task<TransactionDto> Start(string posId, PosTransactionType type, int value = 1250, object? extra = null)
    {
        // Round-trips the fixed fields through JSON into a dictionary, so extra properties
        // serialized with the same options can be added or can override them by name.
        var body = JsonSerializer.SerializeToElement(new { pos_id = posId, type, value }, Json).Deserialize<Dictionary<string, object?>>()!;
        if (extra is not null)
            foreach (var property in JsonSerializer.SerializeToElement(extra, Json).EnumerateObject())
                body[property.Name] = property.Value;
        var response = await Client.PostAsJsonAsync("api/transaction/start", body, Json);
        // A transaction that fails still answers 200; success or failure is reported in the
        // returned DTO.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<TransactionDto>(Json))!;
    }

    [Fact]
    public async Task Pos_records_are_created_listed_found_updated_and_deleted_with_one_default()
    {
        var first = await CreatePos(PosType.Simulator, "127.0.10.1", isDefault: true);
        // Both ask to be the default; the later one keeps the flag and the first one loses it.
        var second = await CreatePos(PosType.Simulator, "127.0.10.2", isDefault: true);

        var all = (await Client.GetFromJsonAsync<List<PosDto>>("api/pos", Json))!;
        Assert.Single(all, p => p.IsDefault);
        Assert.True(all.Single(p => p.Id == second.Id).IsDefault);

        Assert.Equal(first.Id, (await Client.GetFromJsonAsync<PosDto>($"api/pos/{first.Id}", Json))!.Id);
        // A POS can be looked up by its id or by its IP address.
        Assert.Equal(second.Id, (await Client.GetFromJsonAsync<PosDto>("api/pos/127.0.10.2", Json))!.Id);

        var found = (await Client.GetFromJsonAsync<PosDto>($"api/pos/{first.Id}", Json))!;
        found.Name = "Renamed";
        var updated = await Client.PutAsJsonAsync($"api/pos/{first.Id}", found, Json);
        Assert.Equal("Renamed", (await updated.Content.ReadFromJsonAsync<PosDto>(Json))!.Name);

        var deleted = await Client.DeleteAsync($"api/pos/{first.Id}");
        // Delete answers with a body carrying deleted true, after which the id is gone.
        Assert.Contains("\"deleted\":true", await deleted.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"api/pos/{first.Id}")).StatusCode);

        // An empty IP is refused with 400.
        var invalid = await Client.PostAsJsonAsync("api/pos", new { name = "No address", ip = "", port = 40001, type = PosType.Simulator }, Json);
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
    }

    [Fact]
    public void Each_data_source_is_one_instance_under_all_its_registered_types()
    {
        var services = TestHost.Builder.ServiceProvider;
        // Each data source is registered under its own interface and under the generic base
        // interface, and both resolve to one instance.
        Assert.Same(services.GetRequiredService<IPosDatasource>(), services.GetRequiredService<IBaseEntityDatasource<string, Pos>>());
        Assert.Same(services.GetRequiredService<ITransactionDatasource>(), services.GetRequiredService<IBaseEntityDatasource<string, Transaction>>());
    }

    [Fact]
    public async Task Simulator_transactions_are_started_stored_listed_and_deleted()
    {
        // The address differs from those used by the other tests in this class.
        var pos = await CreatePos(PosType.Simulator, "127.0.11.1");
        foreach (var type in new[] { PosTransactionType.Payment, PosTransactionType.Refund, PosTransactionType.Cancel, PosTransactionType.PreAuthPayment })
        {
            var transaction = await Start(pos.Id!, type);
            Assert.True(transaction.Success, $"{type}: {transaction.Error}");
            Assert.Equal(1250, transaction.Amount);
            Assert.Equal(type, transaction.Request.Type);
        }

        // An unknown POS id is not an HTTP error: the transaction is stored with Success false and
        // an error naming the id.
        var unknown = await Start("no-such-pos", PosTransactionType.Payment);
        Assert.False(unknown.Success);
        Assert.Contains("no-such-pos", unknown.Error);

        // A zero amount is refused with 400 at the request itself.
        var zero = await Client.PostAsJsonAsync("api/transaction/start", new { pos_id = pos.Id, type = PosTransactionType.Payment, value = 0 }, Json);
        Assert.Equal(HttpStatusCode.BadRequest, zero.StatusCode);

        var all = (await Client.GetFromJsonAsync<List<TransactionDto>>("api/transaction", Json))!;
        // The list comes newest first by CreatedAt.
        Assert.Equal(all.OrderByDescending(t => t.CreatedAt).Select(t => t.Id), all.Select(t => t.Id));
        Assert.Equal(unknown.Id, (await Client.GetFromJsonAsync<TransactionDto>($"api/transaction/{unknown.Id}", Json))!.Id);
        Assert.Equal(HttpStatusCode.OK, (await Client.DeleteAsync($"api/transaction/{unknown.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"api/transaction/{unknown.Id}")).StatusCode);

        // The simulator reports nothing for its Z report and totals, while reprint returns its
        // fixed receipt text; an unknown POS gives 404.
        Assert.Equal("[]", await Client.GetStringAsync($"api/transaction/zreport/{pos.Id}"));
        Assert.Equal("[]", await Client.GetStringAsync($"api/transaction/totals/{pos.Id}"));
        Assert.Contains("SIMULATOR REPRINTED RECEIPT", await Client.GetStringAsync($"api/transaction/reprint/{pos.Id}"));
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("api/transaction/zreport/no-such-pos")).StatusCode);
    }

    [Fact(Timeout = 60000)]
    public async Task Api_repositories_store_and_start_through_another_running_instance()
    {
        var port = TestHost.FreePort();
        // A database file in its own temporary folder, so the second program shares no storage
        // file with the test host.
        var database = Path.Combine(Path.GetTempPath(), $"valnotia-pay-{Guid.NewGuid():N}", "pay.lite");
        // A second program, started as a user starts it, that keeps its records in this test's instance.
        using var second = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { typeof(Program).Assembly.Location, "--Port", $"{port}", "--litedb_database_name", database, "--UseApi", "true", "--ZPayBridgeServiceBaseUrl", Client.BaseAddress!.ToString() },
            RedirectStandardOutput = true
        })!;
        // Standard output is redirected and drained asynchronously, so the child cannot block on a
        // full pipe.
        second.BeginOutputReadLine();
        try
        {
            using var remote = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            // Polls until the second program answers on its port.
            TestHost.WaitUntilServing(remote);

            var created = await remote.PostAsJsonAsync("api/pos", new { name = "Remote", ip = "127.0.12.1", port = 40001, type = PosType.Simulator }, Json);
            var pos = (await created.Content.ReadFromJsonAsync<PosDto>(Json))!;
            // The record made through the second program can be read from the test host, so it was
            // stored there.
            Assert.Equal("127.0.12.1", (await Client.GetFromJsonAsync<PosDto>($"api/pos/{pos.Id}", Json))!.Ip);
            pos.Name = "Remote renamed";
            Assert.Equal("Remote renamed", (await (await remote.PutAsJsonAsync($"api/pos/{pos.Id}", pos, Json)).Content.ReadFromJsonAsync<PosDto>(Json))!.Name);
            Assert.Contains((await remote.GetFromJsonAsync<List<PosDto>>("api/pos", Json))!, p => p.Id == pos.Id);

            var started = await remote.PostAsJsonAsync("api/transaction/start", new { pos_id = pos.Id, type = PosTransactionType.Payment, value = 700 }, Json);
            var transaction = (await started.Content.ReadFromJsonAsync<TransactionDto>(Json))!;
            Assert.True(transaction.Success, transaction.Error);
            // The amount reads back the same from both programs.
            Assert.Equal(700, (await Client.GetFromJsonAsync<TransactionDto>($"api/transaction/{transaction.Id}", Json))!.Amount);
            Assert.Equal(700, (await remote.GetFromJsonAsync<TransactionDto>($"api/transaction/{transaction.Id}", Json))!.Amount);
            Assert.Contains("SIMULATOR REPRINTED RECEIPT", await remote.GetStringAsync($"api/transaction/reprint/{pos.Id}"));
            Assert.Equal("[]", await remote.GetStringAsync($"api/transaction/zreport/{pos.Id}"));
            Assert.Equal(HttpStatusCode.OK, (await remote.DeleteAsync($"api/transaction/{transaction.Id}")).StatusCode);

            Assert.Equal(HttpStatusCode.OK, (await remote.DeleteAsync($"api/pos/{pos.Id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"api/pos/{pos.Id}")).StatusCode);
        }
        finally
        {
            // The second program is killed even when an assertion fails, so it does not outlive
            // the test.
            second.Kill();
        }
    }
}
