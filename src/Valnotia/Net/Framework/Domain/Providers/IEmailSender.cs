/*
 * Declares the single operation that sends an e-mail message to one or more recipients.
 */
using ErrorOr;

namespace Valnotia.Net.Framework.Domain.Providers;

public interface IEmailSender
{
    Task<ErrorOr<Success>> SendEmailAsync(string from, string subject, string message, List<string>? attachemnts = null, params string[] to);
}
