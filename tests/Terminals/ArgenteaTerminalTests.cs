/*
 * Every Argentea driver job from its public method, over TCP against the stand-in terminal
 * started on free loopback ports (payment, pre-auth, alternative channel, meal ticket, loyalty).
 */
using System.Net;
using System.Net.Sockets;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using Valnotia.Stubs.PosTerminal;

namespace Valnotia.Net.Pay.Tests.Terminals;

public sealed class ArgenteaTerminalTests : IDisposable
{
    private readonly ArgenteaTerminal _terminal = (ArgenteaTerminal)new ArgenteaTerminal().Start(0, 0, 0, 0, 0);
    private readonly ArgenteaPosTcpDriver _driver;

    public ArgenteaTerminalTests() => _driver = new ArgenteaPosTcpDriver(Config(_terminal.Ports));

    public void Dispose()
    {
        _driver.Dispose();
        _terminal.Dispose();
    }

    internal static PosTcpDriverConfig Config(List<int> p) => new()
    {
        Host = "127.0.0.1", Port = p[0], PaymentPort = p[0], PreAuthPort = p[1], AltPort = p[2], BpePort = p[3], QuatarenPort = p[4],
        ConnectTimeout = 2000, ReadTimeout = 5000, WriteTimeout = 2000, MaxRetries = 1
    };

    /// <summary>A loopback port nothing listens on.</summary>
    internal static int ClosedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private Task<ErrorOr.ErrorOr<Domain.Responses.IPaymentResponse>> Pay(PosPaymentType type, int value, string? tid = "12345678") =>
        _driver.Payment(new ArgenteaPaymentRequest { TerminalId = tid, Value = value, PaymentType = type, DiscountableValue = 1000 }, false);

    [Fact(Timeout = 20000)]
    public async Task Card_payment_exchanges_the_amount_and_decodes_receipt_and_auth_code()
    {
        var r = (await Pay(PosPaymentType.Debit, 1250)).Value;

        Assert.True(r.Success);
        Assert.Equal(("12345678", "5413********0011   ", "ACQ00001"), (r.TerminalId, r.Pan, r.IdAcquirer));
        Assert.Contains("IMPORTO EUR 12,50", r.Receipt);
        Assert.Contains($"AUT. N.: {r.HostAuthCode}\n", r.Receipt);
        Assert.Equal(DateTime.Now.Date, r.Date!.Value.Date);
        Assert.NotNull(r.ZtUid);
        Assert.Equal(1250, _terminal.Totals["12345678"]);
    }

    [Fact(Timeout = 20000)]
    public async Task Loyalty_card_payment_decodes_the_discount_and_fetches_the_extra_lines()
    {
        var r = (await Pay(PosPaymentType.ConadCard, 2000)).Value;

        Assert.True(r.Success);
        Assert.Equal((2000, 1950), (r.Value, r.DiscountedValue));
        Assert.Contains("IMPORTO EUR 19,50", r.Receipt);
        Assert.False(string.IsNullOrEmpty(r.HostAuthCode));
        Assert.Equal(["GRAZIE PER LA SPESA", "PUNTI CARTA: 19"], r.ExtraLines!.Select(l => l.Line));
        Assert.Equal(Domain.Responses.ExtraLineType.DoubleHeight, r.ExtraLines![1].Type);
    }

    [Fact(Timeout = 20000)]
    public async Task Alternative_channel_and_meal_ticket_payments_go_through_the_handshake()
    {
        var alternative = (await _driver.Payment(new ArgenteaPaymentRequest { Value = 1500, PaymentType = PosPaymentType.Alternative, ChannelType = AltPaymentChannelType.Satispay, FidelityCode = "F1" }, false)).Value;
        Assert.True(alternative.Success);
        Assert.Equal((1500, "009", "CANALE 9"), (alternative.Value, alternative.ProviderCode, alternative.ProviderName));
        Assert.Contains("IMPORTO EUR 15,00", alternative.Receipt);
        Assert.Contains($"AUT. N.: {alternative.HostAuthCode}", alternative.Receipt);

        var ticket = (await Pay(PosPaymentType.Ticket, 800)).Value;
        Assert.True(ticket.Success);
        Assert.Equal(("BPE", "BUONO PASTO"), (ticket.ProviderCode, ticket.ProviderName));
        Assert.Contains("IMPORTO EUR 8,00", ticket.Receipt);
        Assert.Equal(2300, _terminal.Totals["99999999"]);
    }

    [Fact(Timeout = 20000)]
    public async Task Pre_authorization_decodes_amount_auth_code_and_receipt()
    {
        var r = (await _driver.PreAuthPayment(new ArgenteaPreAuthPaymentRequest { TerminalId = "12345678", Value = 5000, PreAuthPaymentType = PosPreAuthPaymentType.Apertura, IdPreAuth = "" }, false)).Value;

        Assert.True(r.Success);
        Assert.Equal((5000, "PREAUTORIZZAZIONE ESEGUITA", "MASTERCARD"), (r.Value, r.OutcomeDescription, r.CircuitCard));
        Assert.Contains($"IMPORTO EUR 50,00\nAUT. N.: {r.HostAuthCode}", r.Receipt);
    }

    [Fact(Timeout = 30000)]
    public async Task Refunds_by_card_alternative_channel_and_meal_ticket()
    {
        await Pay(PosPaymentType.Credit, 1250);
        var card = (await _driver.Refund(new ArgenteaRefundRequest { Value = 1250, PaymentType = PosPaymentType.Credit })).Value;
        Assert.True(card.Success);
        Assert.Contains("STORNO\nIMPORTO EUR 12,50", card.Receipt);
        Assert.False(string.IsNullOrEmpty(card.HostAuthCode));

        await _driver.Payment(new ArgenteaPaymentRequest { Value = 700, PaymentType = PosPaymentType.Alternative, ChannelType = AltPaymentChannelType.Satispay }, false);
        var alternative = (await _driver.Refund(new ArgenteaRefundRequest { PaymentType = PosPaymentType.Alternative })).Value;
        Assert.True(alternative.Success);
        Assert.Equal(700, alternative.Value);

        var ticket = (await _driver.Refund(new ArgenteaRefundRequest { Value = 300, PaymentType = PosPaymentType.Ticket })).Value;
        Assert.True(ticket.Success);
        Assert.Contains("BUONI PASTO STORNO\nIMPORTO EUR 3,00", ticket.Receipt);
        Assert.Equal(0, _terminal.Totals["12345678"]);
        Assert.Equal(-300, _terminal.Totals["99999999"]);
    }

    [Fact(Timeout = 20000)]
    public async Task Cancel_reverses_the_last_payment_and_fails_when_there_is_none()
    {
        await Pay(PosPaymentType.Debit, 990);
        var cancel = (await _driver.Cancel(new ArgenteaCancelRequest { Stan = "000001" })).Value;
        Assert.True(cancel.Success);
        Assert.Contains("STORNO\nIMPORTO EUR 9,90", cancel.Receipt);

        Assert.False((await _driver.Cancel(new ArgenteaCancelRequest { Stan = "000001" })).Value.Success);
    }

    [Fact(Timeout = 30000)]
    public async Task Z_report_closes_every_terminal_in_turn_and_resets_the_totals()
    {
        await Pay(PosPaymentType.Debit, 1250, "11111111");
        await Pay(PosPaymentType.Debit, 300, "22222222");

        var closures = (await _driver.ZReport()).Value.ToList();
        Assert.Equal([("11111111", 1250), ("22222222", 300)], closures.Select(c => (c.TerminalId, c.Total)));
        Assert.All(closures, c => Assert.True(c.Success));
        Assert.Equal(["CHIUSURA CONTABILE", "TERMINALE 11111111", "TOTALE EUR 12,50"], closures[0].ReceiptRows);

        Assert.Equal(0, (await _driver.ZReport("11111111")).Value.Single().Total);
    }

    [Fact(Timeout = 20000)]
    public async Task Totals_report_the_running_totals_without_resetting_them()
    {
        await Pay(PosPaymentType.Debit, 1250);
        await Pay(PosPaymentType.Debit, 250);

        var totals = (await _driver.TotalsReport("12345678")).Value.Single();
        Assert.True(totals.Success);
        Assert.Equal(1500, totals.Totals);
        Assert.Contains("TOTALE EUR 15,00", totals.Receipt);
        Assert.Equal(1500, _terminal.Totals["12345678"]);
    }

    [Fact(Timeout = 20000)]
    public async Task Reprint_gives_back_the_last_receipt()
    {
        var payment = (await Pay(PosPaymentType.Debit, 4200)).Value;

        var reprint = (await _driver.ReprintReceipt()).Value;
        Assert.True(reprint.Success);
        Assert.Equal(payment.Receipt, reprint.Receipt);
    }

    [Fact(Timeout = 20000)]
    public async Task A_terminal_refusing_the_connection_gives_an_error()
    {
        using var driver = new ArgenteaPosTcpDriver(Config([ClosedPort(), 0, 0, 0, 0]));

        Assert.True((await driver.Payment(new ArgenteaPaymentRequest { Value = 100, PaymentType = PosPaymentType.Debit }, false)).IsError);
        Assert.True((await driver.ZReport()).IsError);
    }
}
