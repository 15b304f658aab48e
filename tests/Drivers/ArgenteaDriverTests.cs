/*
 * The Argentea driver against a scripted terminal: its frames and check byte, ACK and NACK, and
 * the card payment, refund, cancel and closure replies it decodes.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Drivers;

public class ArgenteaDriverTests
{
    private static string Receipt(string text) => $"{text.Length:D4}{text}";

    [Fact(Timeout = 15000)]
    public async Task Card_payment_exchanges_amount_and_decodes_the_reply()
    {
        var receipt = "DATA 05/03/2024 ORA 14:30}AUT. N.: 004512";
        using var terminal = new FakeTerminal(async t =>
        {
            Assert.Equal("123456780P000002000", await t.ReadFrame());
            await t.Write(FakeTerminal.Ack);
            await t.Write("123456780I");
            Assert.Equal(FakeTerminal.Ack, await t.Read(3));
            Assert.StartsWith("123456780I000012500", await t.ReadFrame());
            await t.Write(FakeTerminal.Ack);
            await t.Write("123456780IOK" + "4999********1234".PadRight(19) + "20" + "000123" + "ACQ00001" + Receipt(receipt));
        });
        using var driver = new ArgenteaPosTcpDriver(terminal.Config);

        var result = await driver.Payment(new ArgenteaPaymentRequest { TerminalId = "12345678", Value = 1250, PaymentType = PosPaymentType.Debit }, false);
        await terminal.Done;

        Assert.False(result.IsError);
        var r = result.Value;
        Assert.True(r.Success);
        Assert.Equal(("4999********1234   ", PosPaymentType.Debit, "000123", "ACQ00001"), (r.Pan, r.PaymentType, r.Stan, r.IdAcquirer));
        Assert.Equal("004512", r.HostAuthCode);
        Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), r.Date);
        Assert.Contains("\n", r.Receipt);
        Assert.NotNull(r.ZtUid);
    }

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

    // Refund and cancel replies: terminal id, command, result at 10-11, receipt length at 31-34.
    private static FakeTerminal RefundTerminal(string result) => new(async t =>
    {
        Assert.Equal("999999990S", await t.ReadFrame());
        await t.Write(FakeTerminal.Ack);
        await t.Write("123456780S" + result + new string(' ', 19) + Receipt("STORNO}AUT. 777001"));
        Assert.Equal(FakeTerminal.Ack, await t.Read(3));
    });

    [Fact(Timeout = 15000)]
    public async Task Card_refund_decodes_result_and_receipt()
    {
        using var terminal = RefundTerminal("OK");
        using var driver = new ArgenteaPosTcpDriver(terminal.Config);

        var result = await driver.Refund(new ArgenteaRefundRequest { TerminalId = "12345678", Value = 500, PaymentType = PosPaymentType.Debit });
        await terminal.Done;

        Assert.True(result.Value.Success);
        Assert.Equal("777001", result.Value.HostAuthCode);
        Assert.Equal("STORNO\nAUT. 777001", result.Value.Receipt);
    }

    [Fact(Timeout = 15000)]
    public async Task Cancel_reports_the_terminal_result()
    {
        using var terminal = RefundTerminal("00");
        using var driver = new ArgenteaPosTcpDriver(terminal.Config);

        var result = await driver.Cancel(new ArgenteaCancelRequest { TerminalId = "12345678", Value = 500, Stan = "000123" });
        await terminal.Done;

        Assert.True(result.Value.Success);
        Assert.Equal("STORNO\nAUT. 777001", result.Value.Receipt);
    }

    [Fact(Timeout = 15000)]
    public async Task Z_report_opens_and_repeats_while_the_terminal_has_more()
    {
        using var terminal = new FakeTerminal(async t =>
        {
            Assert.Equal("999999990C", await t.ReadFrame());
            await t.Write("123456780COK" + "12500".PadLeft(16, '0') + "1" + Receipt("CHIUSURA}TOTALE 125,00"));
            Assert.Equal("999999990C", await t.ReadFrame());
            await t.Write("123456780COK" + "300".PadLeft(16, '0') + "0" + "0000");
        });
        using var driver = new ArgenteaPosTcpDriver(terminal.Config);

        var result = await driver.ZReport();
        await terminal.Done;

        var closures = result.Value.ToList();
        Assert.Equal([12500, 300], closures.Select(c => c.Total));
        Assert.All(closures, c => Assert.True(c.Success));
        Assert.Equal("CHIUSURA\nTOTALE 125,00", closures[0].Receipt);
    }
}
