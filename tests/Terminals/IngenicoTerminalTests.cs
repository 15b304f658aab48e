/*
 * The Ingenico 17 driver's error path that the HTTP API tests (tests/Pay), which run its payment,
 * refund and cancel against the stand-in terminal, do not reach: a refused connection.
 */
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Requests;
using Valnotia.Net.Pay.Tests.Host;

namespace Valnotia.Net.Pay.Tests.Terminals;

public sealed class IngenicoTerminalTests
{
    [Fact(Timeout = 20000)]
    public async Task A_terminal_refusing_the_connection_gives_an_error()
    {
        using var driver = new Ingenico17PosTcpDriver(ArgenteaTerminalTests.Config([TestHost.FreePort(), 0, 0, 0, 0]));

        Assert.True((await driver.Payment(new Ingenico17PaymentRequest { TerminalId = "87654321", CashierId = "01", Value = 100 }, false)).IsError);
    }
}
