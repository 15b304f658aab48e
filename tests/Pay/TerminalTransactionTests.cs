/*
 * Transactions started through the running program's HTTP API on an Argentea and an Ingenico 17
 * POS whose address and ports point at stand-in terminals started on free loopback ports.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Valnotia.Net.Pay.Application.Dtos;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Tests.Host;
using Valnotia.Stubs.PosTerminal;

namespace Valnotia.Net.Pay.Tests.Pay;

public sealed class TerminalTransactionTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the class for every test, so each test gets its own
    /// terminals. The five ports come back in the order that CreatePos maps onto port,
    /// pre_auth_port, alt_port, bpe_port and quataren_port.
    /// </summary>
    private readonly StandInTerminal _argentea = new ArgenteaTerminal().Start(0, 0, 0, 0, 0);
    /// <summary>
    /// Started with a single port, so CreatePos sends only port, and ElementAtOrDefault turns the
    /// other four into 0.
    /// </summary>
    private readonly StandInTerminal _ingenico = new IngenicoTerminal().Start(0);
    private static HttpClient Client => TestHost.Client;

    /// <summary>
    /// Runs after every test and stops both terminals so their ports are released.
    /// </summary>
    public void Dispose()
    {
        _argentea.Dispose();
        _ingenico.Dispose();
    }

    private static async Task<string> CreatePos(PosType type, List<int> p)
    {
        var response = await Client.PostAsJsonAsync("api/pos", new
        {
            name = $"{type} stand-in", ip = "127.0.0.1", type, port = p[0],
            pre_auth_port = p.ElementAtOrDefault(1), alt_port = p.ElementAtOrDefault(2), bpe_port = p.ElementAtOrDefault(3), quataren_port = p.ElementAtOrDefault(4)
        }, PayApiTests.Json);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<PosDto>(PayApiTests.Json))!.Id!;
    }

    /// <summary>
    /// Starts a debit transaction for terminal 12345678 and checks success, the echoed amount and
    /// one receipt row containing receiptRow. It then re-reads the transaction from
    /// api/transaction/{id}, so callers check what was stored.
    /// </summary>
    private static async Task<TransactionDto> Succeeds(string posId, PosTransactionType type, int value, string receiptRow)
    {
        var t = await PayApiTests.Start(posId, type, value, new { payment_type = PosPaymentType.Debit, terminal_id = "12345678" });
        Assert.True(t.Success, $"{type}: {t.Error}");
        Assert.Equal(value, t.Amount);
        Assert.Contains(t.ReceiptRows!, row => row.Contains(receiptRow));
        return (await Client.GetFromJsonAsync<TransactionDto>($"api/transaction/{t.Id}", PayApiTests.Json))!;
    }

    [Fact(Timeout = 60000)]
    public async Task Argentea_payment_refund_pre_auth_reports_and_cancel()
    {
        var pos = await CreatePos(PosType.Argentea, _argentea.Ports);

        // Amounts are in cents: 2000 appears on the receipt as EUR 20,00.
        var payment = await Succeeds(pos, PosTransactionType.Payment, 2000, "IMPORTO EUR 20,00");
        Assert.Contains($"AUT. N.: {payment.HostAuthCode}", payment.ReceiptRows!);
        Assert.True(payment.Success);
        await Succeeds(pos, PosTransactionType.Refund, 2000, "STORNO");
        await Succeeds(pos, PosTransactionType.Payment, 1250, "IMPORTO EUR 12,50");
        await Succeeds(pos, PosTransactionType.PreAuthPayment, 5000, "PREAUTORIZZAZIONE");

        // The totals are an array with one entry per terminal id. Here 12345678 gives 2000 − 2000
        // + 1250 = 1250, and the 5000 pre-authorisation is not counted.
        using var totals = JsonDocument.Parse(await Client.GetStringAsync($"api/transaction/totals/{pos}"));
        Assert.Equal(1250, totals.RootElement[0].GetProperty("totals").GetInt32());
        using var closure = JsonDocument.Parse(await Client.GetStringAsync($"api/transaction/zreport/{pos}"));
        Assert.Equal(1250, closure.RootElement[0].GetProperty("total").GetInt32());
        Assert.Contains("CHIUSURA CONTABILE", await Client.GetStringAsync($"api/transaction/reprint/{pos}"));

        // After this cancel, the expected -1250 only holds if the closure above brought the total
        // back to zero: 0 − 1250.
        await Succeeds(pos, PosTransactionType.Cancel, 1250, "IMPORTO EUR 12,50");
        // The cancel leaves 12345678 below zero; the totals list it before 99999999.
        Assert.True((await PayApiTests.Start(pos, PosTransactionType.Payment, 800, new { payment_type = PosPaymentType.Debit, terminal_id = "99999999" })).Success);
        using var negative = JsonDocument.Parse(await Client.GetStringAsync($"api/transaction/totals/{pos}"));
        Assert.Equal([-1250, 800], negative.RootElement.EnumerateArray().Select(t => t.GetProperty("totals").GetInt32()));
        // The terminalId query narrows the totals to one terminal, whose text prints -1250 cents
        // as -12,50.
        Assert.Contains("TOTALE EUR -12,50", await Client.GetStringAsync($"api/transaction/totals/{pos}?terminalId=12345678"));

        // The API reports the terminal's refusal of terminal id T1 as a transaction with Success
        // false and an error text, not as an HTTP failure.
        var refused = await PayApiTests.Start(pos, PosTransactionType.Payment, 100, new { payment_type = PosPaymentType.Debit, terminal_id = "T1" });
        Assert.False(refused.Success);
        Assert.Equal("Error while payment request", refused.Error);
    }

    [Fact(Timeout = 60000)]
    public async Task Ingenico_payment_refund_and_cancel()
    {
        var pos = await CreatePos(PosType.Ingenico, _ingenico.Ports);

        // 4321 cents; the receipt row is matched only as far as the euros.
        var payment = await Succeeds(pos, PosTransactionType.Payment, 4321, "IMPORTO:    EUR 43");
        Assert.Equal(6, payment.HostAuthCode!.Length);
        // Started directly rather than through Succeeds, so no receipt row or stored record is
        // checked.
        var refund = await PayApiTests.Start(pos, PosTransactionType.Refund, 500, new { payment_type = PosPaymentType.Debit, terminal_id = "12345678" });
        Assert.True(refund.Success, refund.Error);
        Assert.Equal(500, refund.Amount);
        // The API's requests carry no STAN: the terminal cancels its last payment, then has none left.
        var cancel = await PayApiTests.Start(pos, PosTransactionType.Cancel, 4321, new { terminal_id = "12345678" });
        Assert.True(cancel.Success, cancel.Error);
        Assert.Equal("000", cancel.ActionCode);
        // The same cancel again finds no payment left on the terminal. The error is compared after
        // Trim, so padding around the text does not matter.
        var again = await PayApiTests.Start(pos, PosTransactionType.Cancel, 4321, new { terminal_id = "12345678" });
        Assert.False(again.Success);
        Assert.Equal("TRANSAZIONE NON TROVATA", again.Error?.Trim());
    }
}
