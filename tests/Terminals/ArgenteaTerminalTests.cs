/*
 * The Argentea driver's jobs that the HTTP API tests (tests/Pay) do not run, from its public
 * methods over TCP against the stand-in terminal started on free loopback ports: loyalty card,
 * alternative channel and meal ticket payments and refunds, and a refused connection; and, against
 * a terminal scripted here, the closure and totals exchanges that read message after message when
 * a second message is announced and never sent, and a payment whose connection the terminal closes
 * after acknowledging the request.
 */
using System.Net;
using System.Net.Sockets;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using Valnotia.Net.Pay.Tests.Host;
using Valnotia.Stubs.PosTerminal;

namespace Valnotia.Net.Pay.Tests.Terminals;

public sealed class ArgenteaTerminalTests : IDisposable
{
    /// <summary>
    /// Five ports, in the order that Config maps them.
    /// </summary>
    private readonly StandInTerminal _terminal = new ArgenteaTerminal().Start(0, 0, 0, 0, 0);
    private readonly ArgenteaPosTcpDriver _driver;

    /// <summary>
    /// The driver is built on the terminal's ports and is disposed before the terminal in Dispose.
    /// </summary>
    public ArgenteaTerminalTests() => _driver = new ArgenteaPosTcpDriver(Config(_terminal.Ports));

    public void Dispose()
    {
        _driver.Dispose();
        _terminal.Dispose();
    }

    /// <summary>
    /// Maps the ports in order: p[0] serves as both Port and PaymentPort, then pre-auth, alt, BPE
    /// and quataren. Short timeouts and a single retry keep the failing cases inside the test
    /// timeouts. It is internal so that IngenicoTerminalTests can reuse it, passing 0 for ports it
    /// does not use.
    /// </summary>
    internal static PosTcpDriverConfig Config(List<int> p) => new()
    {
        Host = "127.0.0.1", Port = p[0], PaymentPort = p[0], PreAuthPort = p[1], AltPort = p[2], BpePort = p[3], QuatarenPort = p[4],
        ConnectTimeout = 2000, ReadTimeout = 5000, WriteTimeout = 2000, MaxRetries = 1
    };

    /// <summary>
    /// Uses terminal 12345678 by default and a DiscountableValue of 1000, and passes false as the
    /// driver's second argument.
    /// </summary>
    private Task<ErrorOr.ErrorOr<Domain.Responses.IPaymentResponse>> Pay(PosPaymentType type, int value, string? tid = "12345678") =>
        _driver.Payment(new ArgenteaPaymentRequest { TerminalId = tid, Value = value, PaymentType = type, DiscountableValue = 1000 }, false);

    [Fact(Timeout = 20000)]
    public async Task Loyalty_card_payment_decodes_the_reply_and_fetches_the_extra_lines()
    {
        var r = (await Pay(PosPaymentType.ConadCard, 2000)).Value;

        Assert.True(r.Success);
        Assert.Equal(2000, r.Value);
        Assert.Contains($"AUT. N.: {r.HostAuthCode}", r.Receipt);
        // Three extra lines, one of them empty; the third is marked DoubleHeight.
        Assert.Equal(["GRAZIE PER LA SPESA", "", "PUNTI CARTA: 19"], r.ExtraLines!.Select(l => l.Line));
        Assert.Equal(Domain.Responses.ExtraLineType.DoubleHeight, r.ExtraLines![2].Type);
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
    }

    [Fact(Timeout = 30000)]
    public async Task Refunds_by_alternative_channel_and_meal_ticket()
    {
        await _driver.Payment(new ArgenteaPaymentRequest { Value = 700, PaymentType = PosPaymentType.Alternative, ChannelType = AltPaymentChannelType.Satispay }, false);
        // The request carries no Value, yet the reply gives 700, the amount of the alternative
        // payment just made on this driver.
        var alternative = (await _driver.Refund(new ArgenteaRefundRequest { PaymentType = PosPaymentType.Alternative })).Value;
        Assert.True(alternative.Success);
        Assert.Equal(700, alternative.Value);

        var ticket = (await _driver.Refund(new ArgenteaRefundRequest { Value = 300, PaymentType = PosPaymentType.Ticket })).Value;
        Assert.True(ticket.Success);
        // 300 cents is printed as EUR 3,00 on the line after the heading.
        Assert.Contains("BUONI PASTO STORNO\nIMPORTO EUR 3,00", ticket.Receipt);
    }

    [Theory(Timeout = 20000)]
    [InlineData("0C")]
    [InlineData("1T")]
    [InlineData("0P")]
    public async Task A_reply_that_never_comes_gives_an_error(string command)
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Only the first port points at the scripted listener; the others are 0.
        var config = Config([((IPEndPoint)listener.LocalEndpoint).Port, 0, 0, 0, 0]);
        // A half-second read timeout makes the driver give up quickly on the message that never
        // arrives.
        config.ReadTimeout = 500;
        using var driver = new ArgenteaPosTcpDriver(config);
        _ = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var link = new StandInTerminal.Link(client.GetStream());
            await link.Read();
            await link.Ack();
            // For 0P the task returns right after the acknowledgement, and disposing the client
            // closes the connection.
            if (command == "0P") return;
            // {1250:D16} writes the amount as 16 zero-padded digits, 0000000000001250.
            await link.Frame($"12345678{command}OK{1250:D16}10000");
            // Keeps reading until the driver closes, so the connection stays open and the driver
            // ends on its read timeout rather than on a closed socket.
            while (await link.Read() != null) { }
        });

        // Picks the driver call that matches the scripted command.
        var failed = command switch
        {
            "0C" => (await driver.SendClosureRequestAsync("12345678")).IsError,
            "1T" => (await driver.SendTotalsRequestAsync("12345678")).IsError,
            _ => (await driver.Payment(new ArgenteaPaymentRequest { TerminalId = "12345678", Value = 100, PaymentType = PosPaymentType.Debit }, false)).IsError
        };

        Assert.True(failed);
    }

    [Fact(Timeout = 20000)]
    public async Task A_terminal_refusing_the_connection_gives_an_error()
    {
        // FreePort yields a port that nothing listens on, so connecting is refused. Both calls
        // must return an error rather than throw.
        using var driver = new ArgenteaPosTcpDriver(Config([TestHost.FreePort(), 0, 0, 0, 0]));

        Assert.True((await driver.Payment(new ArgenteaPaymentRequest { Value = 100, PaymentType = PosPaymentType.Debit }, false)).IsError);
        Assert.True((await driver.ZReport()).IsError);
    }
}
