/*
 * Stand-in for a payment terminal device: the TCP side shared by the Argentea and Ingenico 17
 * stand-ins. It listens on 127.0.0.1 only, on the given ports (0 takes a free one), serves each
 * connection until the driver closes it, and reads and writes the terminal's frames: STX, text,
 * ETX and a check byte (0x7F XOR every byte from STX to ETX), and the three-byte ACK / NACK.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Valnotia.Stubs.PosTerminal;

public abstract class StandInTerminal : IDisposable
{
    public const byte STX = 0x02, ETX = 0x03, ACK = 0x06, NACK = 0x15;

    private readonly List<TcpListener> _listeners = [];
    protected readonly object Sync = new();

    /// <summary>The ports listened on, in the order given to Start.</summary>
    public List<int> Ports => _listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToList();

    public StandInTerminal Start(params int[] ports)
    {
        foreach (var port in ports)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _listeners.Add(listener);
            _ = AcceptLoop(listener);
        }
        return this;
    }

    private async Task AcceptLoop(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(async () =>
            {
                using (client)
                {
                    try { await Serve(new Link(client.GetStream())); }
                    catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
                }
            });
        }
    }

    /// <summary>Answers one connection's messages until the peer closes it.</summary>
    protected abstract Task Serve(Link link);

    public void Dispose()
    {
        _listeners.ForEach(l => l.Stop());
        GC.SuppressFinalize(this);
    }

    public static byte Check(IEnumerable<byte> bytes) => bytes.Aggregate((byte)0x7F, (c, b) => (byte)(c ^ b));

    /// <summary>One message read from the driver: a frame's text, or null text for an ACK / NACK.</summary>
    public record Message(byte Kind, string? Text);

    public sealed class Link(Stream stream)
    {
        private async Task<int> ReadByte()
        {
            var one = new byte[1];
            return await stream.ReadAsync(one) == 0 ? -1 : one[0];
        }

        /// <summary>
        /// Reads the next message, or null once the peer has closed. A frame's check byte is
        /// verified (a wrong one is answered with NACK and skipped); the driver's HANDSHAKE frame
        /// carries none.
        /// </summary>
        public async Task<Message?> Read()
        {
            while (true)
            {
                var first = await ReadByte();
                if (first < 0) return null;
                var bytes = new List<byte> { (byte)first };
                while (bytes[^1] != ETX)
                {
                    var next = await ReadByte();
                    if (next < 0) return null;
                    bytes.Add((byte)next);
                }
                if (first is ACK or NACK) await ReadByte();
                if (first != STX) return new Message((byte)first, null);
                var text = Encoding.UTF8.GetString(bytes.ToArray(), 1, bytes.Count - 2);
                if (text == "HANDSHAKE") return new Message(STX, text);
                if (await ReadByte() == Check(bytes)) return new Message(STX, text);
                await Nack();
            }
        }

        public Task Write(byte[] bytes) => stream.WriteAsync(bytes).AsTask();
        public Task Write(string text) => Write(Encoding.UTF8.GetBytes(text));
        public Task Ack() => Write([ACK, ETX, Check([ACK, ETX])]);
        public Task Nack() => Write([NACK, ETX, Check([NACK, ETX])]);

        public Task Frame(string text)
        {
            var bytes = new List<byte> { STX };
            bytes.AddRange(Encoding.UTF8.GetBytes(text));
            bytes.Add(ETX);
            bytes.Add(Check(bytes));
            return Write(bytes.ToArray());
        }
    }
}
