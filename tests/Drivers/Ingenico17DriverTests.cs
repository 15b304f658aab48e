/*
 * The Ingenico 17 driver against a scripted terminal: its frames and check byte, and the payment,
 * refund and cancel replies it decodes. Reply bodies end with a filler character.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Requests;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Drivers;

public class Ingenico17DriverTests
{
    private const string Pan = "4999********1234   ";

    private static FakeTerminal Terminal(string requestStart, string reply) => new(async t =>
    {
        Assert.StartsWith(requestStart, await t.ReadFrame());
        await t.Write(reply + " ");
    });

    [Fact(Timeout = 15000)]
    public async Task Payment_is_framed_and_its_reply_decoded()
    {
        using var terminal = Terminal("876543210P00000001",
            "876543210P00" + Pan + "CHP" + "123456" + "0451509" + "2" + "ACQ00000001" + "000777" + "000042" + "000" + "00001250" + "0");
        using var driver = new Ingenico17PosTcpDriver(terminal.Config);

        var result = await driver.Payment(new Ingenico17PaymentRequest { TerminalId = "87654321", CashierId = "01", Value = 1250, PaymentType = PosPaymentType.Credit }, false);
        await terminal.Done;

        var r = result.Value;
        Assert.True(r.Success);
        Assert.Equal((Pan, "123456", PosPaymentType.Credit, "ACQ00000001", "000777", 42, 1250), (r.Pan, r.HostAuthCode, r.PaymentType, r.IdAcquirer, r.Stan, r.OnlineProgressive, r.Value));
        Assert.Equal(new DateTime(DateTime.Now.Year, 1, 1, 9, 15, 0).AddDays(45), r.Date);
        Assert.Contains("IMPORTO:    EUR 12", r.Receipt);
    }

    [Fact(Timeout = 15000)]
    public async Task Refund_reply_decoded()
    {
        using var terminal = Terminal("876543210",
            "876543210R00" + Pan + "CHP" + "654321" + "ACQ00000002" + "0451509");
        using var driver = new Ingenico17PosTcpDriver(terminal.Config);

        var result = await driver.Refund(new Ingenico17RefundRequest { TerminalId = "87654321", CashierId = "01", Value = 500, PaymentType = PosPaymentType.Credit });
        await terminal.Done;

        var r = result.Value;
        Assert.True(r.Success);
        Assert.Equal((Pan, "654321", "ACQ00000002"), (r.Pan, r.HostAuthCode, r.IdAcquirer));
    }

    [Fact(Timeout = 15000)]
    public async Task Refused_cancel_carries_the_terminal_error()
    {
        using var terminal = Terminal("876543210S00000001000123",
            "876543210S05" + "OPERAZIONE RIFIUTATA".PadRight(24) + new string(' ', 11) + "2" + "ACQ00000001" + "000123" + "000042" + "055");
        using var driver = new Ingenico17PosTcpDriver(terminal.Config);

        var result = await driver.Cancel(new Ingenico17CancelRequest { TerminalId = "87654321", CashierId = "01", Stan = "123" });
        await terminal.Done;

        var r = result.Value;
        Assert.False(r.Success);
        Assert.Equal(("OPERAZIONE RIFIUTATA    ", "000123", "055"), (r.Error, r.Stan, r.ActionCode));
    }
}
