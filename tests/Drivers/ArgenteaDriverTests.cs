/*
 * The Argentea driver against a scripted terminal: a NACK to its request fails the payment. The
 * jobs themselves run against the stand-in terminal in tests/Terminals.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Drivers;

public class ArgenteaDriverTests
{
    [Fact(Timeout = 15000)]
    public async Task Nack_to_the_request_fails_the_payment()
    {
        using var terminal = new FakeTerminal(async t =>
        {
            await t.ReadFrame();
            await t.Write(FakeTerminal.Nack);
        });
        using var driver = new ArgenteaPosTcpDriver(terminal.Config);

        var result = await driver.Payment(new ArgenteaPaymentRequest { TerminalId = "12345678", Value = 1250, PaymentType = PosPaymentType.Credit }, false);
        await terminal.Done;

        Assert.True(result.IsError);
    }
}
