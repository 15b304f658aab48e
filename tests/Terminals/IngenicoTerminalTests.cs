/*
 * The Ingenico 17 driver's paths that the HTTP API tests (tests/Pay), which run its payment,
 * refund and cancel against the stand-in terminal, do not reach: a refused connection, one that the
 * terminal closes after reading the request, and a payment after a pre-authorisation on the same
 * driver.
 */
using System.Net;
using System.Net.Sockets;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Requests;
using Valnotia.Net.Pay.Tests.Host;
using Valnotia.Stubs.PosTerminal;

namespace Valnotia.Net.Pay.Tests.Terminals;

public sealed class IngenicoTerminalTests
{
    [Theory(Timeout = 20000)]
    [InlineData(false)]
    [InlineData(true)]
    public async Task A_terminal_refusing_or_closing_the_connection_gives_an_error(bool accepts)
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        if (accepts)
        {
            listener.Start();
            _ = Task.Run(async () =>
            {
                using var client = await listener.AcceptTcpClientAsync();
                await new StandInTerminal.Link(client.GetStream()).Read();
            });
        }
        using var driver = new Ingenico17PosTcpDriver(ArgenteaTerminalTests.Config([accepts ? ((IPEndPoint)listener.LocalEndpoint).Port : TestHost.FreePort(), 0, 0, 0, 0]));

        Assert.True((await driver.Payment(new Ingenico17PaymentRequest { TerminalId = "87654321", CashierId = "01", Value = 100 }, false)).IsError);
    }

    [Fact(Timeout = 20000)]
    public async Task A_payment_after_a_pre_authorisation_goes_to_the_payment_port()
    {
        using var terminal = new IngenicoTerminal().Start(0);
        using var driver = new Ingenico17PosTcpDriver(ArgenteaTerminalTests.Config([terminal.Ports[0], TestHost.FreePort(), 0, 0, 0]));

        Assert.True((await driver.PreAuthPayment(new Domain.Entities.TransactionRequest { Value = 100 }, false)).IsError);
        Assert.True((await driver.Payment(new Ingenico17PaymentRequest { TerminalId = "87654321", CashierId = "01", Value = 100 }, false)).Value.Success);
    }
}
