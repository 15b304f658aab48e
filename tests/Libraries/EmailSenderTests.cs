using System.Net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Valnotia.Net.Framework.Data.Providers;
using Valnotia.Net.Framework.Domain.Providers;
using Valnotia.Stubs.Smtp;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class EmailSenderTests
{
    private static IEmailSender Sender(int port) => new SoltaRixEmailSender(
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Smtp:Host"] = "127.0.0.1",
            ["Smtp:Port"] = port.ToString(),
            ["Smtp:Username"] = "cassa@valnotia.test",
            ["Smtp:Password"] = "secret",
        }).Build(),
        NullLogger<SoltaRixEmailSender>.Instance);

    [Fact]
    public async Task Email_reaches_the_smtp_server_with_subject_and_body()
    {
        using var server = new SmtpStandIn();
#pragma warning disable SYSLIB0014 // the sender always asks for TLS; the stand-in's certificate is self-signed
        ServicePointManager.ServerCertificateValidationCallback = (_, _, _, _) => true;
        try
        {
            var result = await Sender(server.Port).SendEmailAsync("ignored@valnotia.test", "Chiusura cassa", "<p>Totale 12,50</p>", null, "a@valnotia.test", "b@valnotia.test");
            var bad = await Sender(server.Port).SendEmailAsync("x", "s", "m", null, "not an address");

            Assert.False(result.IsError);
            var mail = Assert.Single(server.Messages);
            Assert.Equal("cassa@valnotia.test", mail.From);
            Assert.Equal(["a@valnotia.test", "b@valnotia.test"], mail.To);
            Assert.Contains("Subject: Chiusura cassa", mail.Data);
            Assert.Contains("<p>Totale 12,50</p>", mail.Data);
            Assert.Equal("Email.Failure", bad.FirstError.Code);
        }
        finally
        {
            ServicePointManager.ServerCertificateValidationCallback = null;
        }
#pragma warning restore SYSLIB0014
    }
}
