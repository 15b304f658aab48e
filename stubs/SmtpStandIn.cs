/*
 * Stand-in SMTP server: a small server that receives and keeps messages, for runs and tests on
 * this machine. It listens on a free loopback port, offers STARTTLS with a self-signed certificate
 * made at start (the program's sender always asks for TLS), takes MAIL FROM, RCPT TO and DATA, and
 * keeps each message's envelope and raw text in Messages. It relays nothing and asks for no AUTH.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Valnotia.Stubs.Smtp;

public sealed record SmtpReceivedMessage(string From, IReadOnlyList<string> To, string Data);

public sealed class SmtpStandIn : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly X509Certificate2 _certificate;

    public ConcurrentQueue<SmtpReceivedMessage> Messages { get; } = new();

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public SmtpStandIn()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        _certificate = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
        _listener.Start();
        _ = AcceptAsync();
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch { return; }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        Stream stream = client.GetStream();
        var (reader, writer) = Open(stream);
        var tls = false;
        var from = "";
        var to = new List<string>();
        try
        {
            await writer.WriteLineAsync("220 localhost SMTP stand-in ready");
            while (await reader.ReadLineAsync() is { } line)
            {
                var verb = line.Split(' ', 2)[0].ToUpperInvariant();
                switch (verb)
                {
                    case "EHLO":
                        await writer.WriteLineAsync(tls ? "250 localhost" : "250-localhost\r\n250 STARTTLS");
                        break;
                    case "HELO":
                        await writer.WriteLineAsync("250 localhost");
                        break;
                    case "STARTTLS":
                        await writer.WriteLineAsync("220 Ready to start TLS");
                        var ssl = new SslStream(stream);
                        await ssl.AuthenticateAsServerAsync(_certificate);
                        stream = ssl;
                        (reader, writer) = Open(stream);
                        tls = true;
                        break;
                    case "MAIL":
                        from = Address(line);
                        to.Clear();
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "RCPT":
                        to.Add(Address(line));
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "DATA":
                        await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while (await reader.ReadLineAsync() is { } dataLine && dataLine != ".")
                            data.Append(dataLine.StartsWith("..") ? dataLine[1..] : dataLine).Append("\r\n");
                        Messages.Enqueue(new SmtpReceivedMessage(from, to.ToList(), data.ToString()));
                        await writer.WriteLineAsync("250 OK queued");
                        break;
                    case "RSET":
                        from = "";
                        to.Clear();
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "NOOP":
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "QUIT":
                        await writer.WriteLineAsync("221 Bye");
                        return;
                    default:
                        await writer.WriteLineAsync("502 Command not implemented");
                        break;
                }
            }
        }
        catch (IOException) { }
        finally { await stream.DisposeAsync(); }
    }

    private static (StreamReader, StreamWriter) Open(Stream stream)
    {
        var encoding = new UTF8Encoding(false);
        return (new StreamReader(stream, encoding, false, 1024, true),
            new StreamWriter(stream, encoding, 1024, true) { NewLine = "\r\n", AutoFlush = true });
    }

    // "MAIL FROM:<a@b.c> SIZE=10" gives a@b.c.
    private static string Address(string line)
    {
        var start = line.IndexOf('<');
        var end = line.IndexOf('>', start + 1);
        return start < 0 || end < 0 ? line[(line.IndexOf(':') + 1)..].Trim() : line[(start + 1)..end];
    }

    public void Dispose()
    {
        _listener.Stop();
        _certificate.Dispose();
    }
}
