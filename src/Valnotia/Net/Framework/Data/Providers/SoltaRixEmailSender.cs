/*
 * Sends an HTML message over SSL, using SMTP settings read from the "Smtp" configuration section
 * on every call. Any exception while building or sending the message is logged and returned as an
 * Email.Failure error carrying the exception message. Otherwise the result is Success. Each file
 * listed in attachemnts goes with the message as an attachment.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Valnotia.Net.Framework.Domain.Providers;

namespace Valnotia.Net.Framework.Data.Providers;

public class SoltaRixEmailSender(IConfiguration configuration,
ILogger<SoltaRixEmailSender> logger) : IEmailSender
{
    readonly IConfiguration _configuration = configuration;
    readonly ILogger<SoltaRixEmailSender> _logger = logger;

    public async Task<ErrorOr<Success>> SendEmailAsync(string from, string subject, string message, List<string>? attachemnts = null, params string[] to)
    {
        var smtpSection = _configuration.GetSection("Smtp");

        if (smtpSection == null)
            return Error.Failure("Email.Failure", "Smtp configuration not found");

        var section = new SmtpConfigurationSection();

        // The port stays at the default 25 unless the value parses as an integer: "587" gives 587,
        // but "abc" keeps 25.
        if (int.TryParse(smtpSection["Port"], out var port))
            section.Port = port;

        // A missing key gives an empty string that replaces the class default, so a missing Host
        // becomes "" rather than "localhost".
        section.Host = smtpSection["Host"] ?? "";
        section.Username = smtpSection["Username"] ?? "";
        section.Password = smtpSection["Password"] ?? "";

        using var smtpClient = new System.Net.Mail.SmtpClient();

        try
        {
            smtpClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;

            smtpClient.Host = section.Host;
            smtpClient.Port = section.Port;
            smtpClient.UseDefaultCredentials = false;
            smtpClient.Credentials = new NetworkCredential(section.Username, section.Password);
            smtpClient.EnableSsl = true;

            using System.Net.Mail.MailMessage email = new System.Net.Mail.MailMessage();

            email.IsBodyHtml = true;
            // The sender address is the SMTP username, with a fixed display name.
            email.From = new System.Net.Mail.MailAddress(section.Username, "Soltarix SRL");

            // Each recipient is added one at a time, and a malformed address throws, which becomes
            // a failure result.
            foreach (string recipient in to)
                email.To.Add(recipient);

            email.Subject = subject;
            email.Body = message;

            foreach (string attachment in attachemnts ?? [])
                email.Attachments.Add(new System.Net.Mail.Attachment(attachment));

            smtpClient.Send(email);

            return Result.Success;
        }
        catch (System.Exception ex)
        {

            _logger.LogError(ex, "Error sending email");

            return Error.Failure("Email.Failure", ex.Message);
        }

    }
}
