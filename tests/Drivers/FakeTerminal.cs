/*
 * Test helper: a one-connection TCP peer on 127.0.0.1 that plays the terminal's side of an
 * exchange from a script. It reads the frames a driver writes, checking each one's check byte, and
 * writes the replies a test builds.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Drivers;

internal sealed class FakeTerminal : IDisposable
{
    public static readonly byte[] Ack = [0x06, 0x03, 0x7a];
    public static readonly byte[] Nack = [0x15, 0x03, 0x69];

    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    public Task Done { get; }
    public PosTcpDriverConfig Config { get; }

    public FakeTerminal(Func<FakeTerminal, Task> script)
    {
        _listener.Start();
        var port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        Config = new PosTcpDriverConfig { Host = "127.0.0.1", Port = port, PaymentPort = port, ConnectTimeout = 2000, ReadTimeout = 3000, WriteTimeout = 2000, MaxRetries = 1 };
        Done = Task.Run(async () =>
        {
            using var client = await _listener.AcceptTcpClientAsync();
            _stream = client.GetStream();
            await script(this);
        });
    }

    private NetworkStream _stream = null!;

    /// <summary>XOR of 0x7F and every byte from STX to ETX.</summary>
    public static byte Check(IEnumerable<byte> frame) => frame.Aggregate((byte)0x7F, (c, b) => (byte)(c ^ b));

    public static byte[] Frame(string body)
    {
        var frame = new List<byte> { 0x02 };
        frame.AddRange(Encoding.ASCII.GetBytes(body));
        frame.Add(0x03);
        frame.Add(Check(frame));
        return frame.ToArray();
    }

    public async Task<byte[]> Read(int count)
    {
        var buffer = new byte[count];
        await _stream.ReadExactlyAsync(buffer);
        return buffer;
    }

    /// <summary>Reads STX..ETX and the check byte, and returns the text between STX and ETX.</summary>
    public async Task<string> ReadFrame()
    {
        var frame = new List<byte>();
        do { frame.Add((await Read(1))[0]); } while (frame[^1] != 0x03);
        Assert.Equal(0x02, frame[0]);
        Assert.Equal(Check(frame), (await Read(1))[0]);
        return Encoding.ASCII.GetString(frame.ToArray(), 1, frame.Count - 2);
    }

    public Task Write(byte[] bytes) => _stream.WriteAsync(bytes).AsTask();
    public Task Write(string body) => Write(Frame(body));

    public void Dispose() => _listener.Stop();
}
