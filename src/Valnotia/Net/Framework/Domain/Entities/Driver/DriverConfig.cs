/*
 * Holds connection settings for a fiscal printer driver. Its defaults describe a TCP link to the
 * local machine, and serial-port values sit in the same object.
 */
using Valnotia.Net.Framework.Enums;

namespace Valnotia.Net.Framework.Domain.Entities.Driver;

public class DriverConfig : IDriverConfig
{
    /// <summary>
    /// Has no initializer, so a new instance starts at the enum's zero value rather than a chosen
    /// default.
    /// </summary>
    public PaperSize PaperSize { get; set; } 
    public string Host { get; set; } = "127.0.0.1";

    public int Port { get; set; } = 9001;

    public Manufacturer? Manufacturer { get; set; } = Enums.Manufacturer.ChampionNew;


    public int ConnectTimeout { get; set; } = 5000;
    public int ReadTimeout { get; set; } = 60000;
    public int WriteTimeout { get; set; } = 5000;
    public int MaxRetries { get; set; } = 3;
    public ConnectionType ConnectionType { get; set; } = ConnectionType.Tcp;
    public string ComPort { get; set; } = "COM1";
    public int BaudRate { get; set; } = 9600;
    public string Device { get; set; } = string.Empty;
}
