/*
 * Holds SMTP server settings, defaulting to localhost, port 25 and empty credentials.
 */
namespace Valnotia.Net.Framework.Data.Providers;

public class SmtpConfigurationSection
{
    public string Host { get; set; } = "localhost";
    public int Port { get; set; } = 25;
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
}
