/*
 * Runs an SMTP server from the SmtpServer package on a free loopback port and sends two messages
 * through the e-mail sender: one with an attachment and one to an invalid address. It then checks
 * what the server stored. The server gets a throwaway certificate for STARTTLS, and the
 * process-wide certificate check is relaxed for the sends and restored in finally. Cancelling the
 * token stops the server, and its task is awaited last so it ends before the test does.
 */
using System.Buffers;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Valnotia.Net.Framework.Data.Providers;
using Valnotia.Net.Framework.Domain.Providers;
using Valnotia.Net.Pay.Tests.Host;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Libraries;

/// <summary>
/// The e-mail sender against an SMTP server (the SmtpServer package) on a loopback port, offering
/// STARTTLS with a self-signed certificate made here, since the sender always asks for TLS.
/// </summary>
public class EmailSenderTests
{
    /// <summary>
    /// Keeps each received message as sender, recipients and raw data; the lock guards the list
    /// against sessions saving at the same time.
    /// </summary>
    private sealed class ReceivedMessages : MessageStore
    {
        public List<(string From, List<string> To, string Data)> Messages { get; } = [];

        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            lock (Messages)
                Messages.Add(($"{transaction.From.User}@{transaction.From.Host}", transaction.To.Select(m => $"{m.User}@{m.Host}").ToList(), Encoding.UTF8.GetString(buffer.ToArray())));
            return Task.FromResult(SmtpResponse.Ok);
        }
    }

    /// <summary>
    /// The sender reads host, port and credentials from the Smtp section of configuration.
    /// </summary>
    private static IEmailSender Sender(int port) => new SoltaRixEmailSender(
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Smtp:Host"] = "127.0.0.1",
            ["Smtp:Port"] = port.ToString(),
            ["Smtp:Username"] = "cassa@valnotia.test",
            ["Smtp:Password"] = "secret",
        }).Build(),
        NullLogger<SoltaRixEmailSender>.Instance);

    private static X509Certificate2 Certificate()
    {
        using var rsa = RSA.Create(2048);
        using var cert = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // The using declarations dispose cert and its key when the method returns, so the
        // certificate is exported to PFX and loaded again as a separate copy that keeps its
        // private key.
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }

    [Fact(Timeout = 30000)]
    public async Task Email_reaches_the_smtp_server_with_subject_body_and_attachment()
    {
        var port = TestHost.FreePort();
        var store = new ReceivedMessages();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(store);
        var options = new SmtpServerOptionsBuilder().ServerName("localhost")
            .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).Certificate(Certificate())).Build();
        using var stop = new CancellationTokenSource();
        var server = new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token);
#pragma warning disable SYSLIB0014 // the sender always asks for TLS; the test's certificate is self-signed
        ServicePointManager.ServerCertificateValidationCallback = (_, _, _, _) => true;
        try
        {
            // A fresh temporary folder holds the attachment, so the file name checked below is the
            // one sent.
            var attachment = Path.Combine(Directory.CreateTempSubdirectory().FullName, "chiusura.txt");
            File.WriteAllText(attachment, "Totale 12,50");
            // The envelope sender checked below is the configured user name, not this first
            // argument.
            var result = await Sender(port).SendEmailAsync("ignored@valnotia.test", "Chiusura cassa", "<p>Totale 12,50</p>", [attachment], "a@valnotia.test", "b@valnotia.test");
            // An invalid recipient gives an error result with code Email.Failure instead of
            // throwing, and nothing reaches the store.
            var bad = await Sender(port).SendEmailAsync("x", "s", "m", null, "not an address");

            // If the send failed, the error description becomes the failure message.
            Assert.False(result.IsError, result.IsError ? result.FirstError.Description : null);
            var mail = Assert.Single(store.Messages);
            Assert.Equal("cassa@valnotia.test", mail.From);
            Assert.Equal(["a@valnotia.test", "b@valnotia.test"], mail.To);
            Assert.Contains("Subject: Chiusura cassa", mail.Data);
            Assert.Contains("<p>Totale 12,50</p>", mail.Data);
            Assert.Contains("Content-Disposition: attachment", mail.Data);
            Assert.Contains("name=chiusura.txt", mail.Data);
            // The attachment travels base64-encoded, so its bytes are looked for in that form.
            Assert.Contains(Convert.ToBase64String("Totale 12,50"u8.ToArray()), mail.Data);
            Assert.Equal("Email.Failure", bad.FirstError.Code);
        }
        finally
        {
            // The callback is process-wide, so it is cleared even when an assertion fails.
            ServicePointManager.ServerCertificateValidationCallback = null;
            stop.Cancel();
        }
#pragma warning restore SYSLIB0014
        await server;
    }
}
