/*
 * The Ingenico 17 driver's payment, refund and cancel from its public methods, over TCP against
 * the stand-in terminal started on a free loopback port.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Requests;
using Valnotia.Stubs.PosTerminal;

namespace Valnotia.Net.Pay.Tests.Terminals;

public sealed class IngenicoTerminalTests : IDisposable
{
    private readonly IngenicoTerminal _terminal = (IngenicoTerminal)new IngenicoTerminal().Start(0);
    private readonly Ingenico17PosTcpDriver _driver;

    public IngenicoTerminalTests() => _driver = new Ingenico17PosTcpDriver(ArgenteaTerminalTests.Config([_terminal.Ports[0], 0, 0, 0, 0]));

    public void Dispose()
    {
        _driver.Dispose();
        _terminal.Dispose();
    }

    private async Task<Domain.Responses.IPaymentResponse> Pay(int value) =>
        (await _driver.Payment(new Ingenico17PaymentRequest { TerminalId = "87654321", CashierId = "01", Value = value, PaymentType = PosPaymentType.Credit }, false)).Value;

    [Fact(Timeout = 20000)]
    public async Task Payment_decodes_amount_auth_code_and_builds_the_receipt()
    {
        var r = await Pay(1250);

        Assert.True(r.Success);
        Assert.Equal(("87654321", 1250, PosPaymentType.Credit, "000001"), (r.TerminalId, r.Value, r.PaymentType, r.Stan));
        Assert.Equal(6, r.HostAuthCode.Length);
        Assert.Equal(DateTime.Now.Date, r.Date!.Value.Date);
        Assert.Contains("IMPORTO:    EUR 12", r.Receipt);
        Assert.Equal(1250, _terminal.Totals["87654321"]);
    }

    [Fact(Timeout = 20000)]
    public async Task Refund_decodes_auth_code_and_acquirer()
    {
        var r = (await _driver.Refund(new Ingenico17RefundRequest { TerminalId = "87654321", CashierId = "01", Value = 500, PaymentType = PosPaymentType.Credit })).Value;

        Assert.True(r.Success);
        Assert.Equal(("4999********1234   ", "ACQ00000001"), (r.Pan, r.IdAcquirer));
        Assert.Equal(6, r.HostAuthCode.Length);
        Assert.Equal(-500, _terminal.Totals["87654321"]);
    }

    [Fact(Timeout = 20000)]
    public async Task Cancel_reverses_a_payment_by_stan_and_carries_the_error_for_an_unknown_one()
    {
        var payment = await Pay(700);

        var cancel = (await _driver.Cancel(new Ingenico17CancelRequest { TerminalId = "87654321", CashierId = "01", Stan = payment.Stan })).Value;
        Assert.True(cancel.Success);
        Assert.Equal((payment.Stan, PosPaymentType.Credit), (cancel.Stan, cancel.PaymentType));
        Assert.Equal(0, _terminal.Totals["87654321"]);

        var refused = (await _driver.Cancel(new Ingenico17CancelRequest { TerminalId = "87654321", CashierId = "01", Stan = payment.Stan })).Value;
        Assert.False(refused.Success);
        Assert.Equal(("TRANSAZIONE NON TROVATA ", "055"), (refused.Error, refused.ActionCode));
    }

    [Fact(Timeout = 20000)]
    public async Task A_terminal_refusing_the_connection_gives_an_error()
    {
        using var driver = new Ingenico17PosTcpDriver(ArgenteaTerminalTests.Config([ArgenteaTerminalTests.ClosedPort(), 0, 0, 0, 0]));

        Assert.True((await driver.Payment(new Ingenico17PaymentRequest { TerminalId = "87654321", CashierId = "01", Value = 100 }, false)).IsError);
    }
}
