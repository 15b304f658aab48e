/*
 * Reads of the TCP driver base that every terminal driver rests on, against a loopback listener.
 */
using System.Net;
using System.Net.Sockets;
using ErrorOr;
using Valnotia.Net.Framework.Infrastructure.Driver;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Drivers;

public class TcpDriverTests
{
    private class Reader(PosTcpDriverConfig config) : TcpDriver<PosTcpDriverConfig>(config)
    {
        /// <summary>
        /// Exposes the base class's protected ReadAsync with a timeout so the test can call it.
        /// </summary>
        public Task<ErrorOr<int>> Read(byte[] buffer, int timeout) => ReadAsync(buffer, timeout: timeout);
    }

    [Fact]
    public async Task A_read_that_timed_out_leaves_the_next_reply_to_the_next_read()
    {
        // Port 0 lets the system pick a free loopback port, which is read back for the driver's
        // config.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using var driver = new Reader(new PosTcpDriverConfig { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port });
        Assert.True((await driver.Open()).Value);
        using var terminal = await listener.AcceptSocketAsync();
        var buffer = new byte[16];

        // Nothing has been sent, so the 100 ms read ends in an error.
        Assert.True((await driver.Read(buffer, 100)).IsError);
        await terminal.SendAsync("ACK"u8.ToArray());
        // The later read returns all three bytes, so the read that timed out left the reply
        // unconsumed.
        Assert.Equal(3, (await driver.Read(buffer, 2000)).Value);
        Assert.Equal("ACK"u8.ToArray(), buffer[..3]);
    }
}
