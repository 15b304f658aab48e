/*
 * Mutable restart settings with defaults: auto-restart off, 3 attempts, a 5-second initial delay,
 * a 2.0 backoff factor and a nullable 60-second cap.
 */
namespace Valnotia.Net.ServiceManagement.Application;

public class ServiceManagerOptions
{
    public bool EnableAutoRestart { get; set; } = false;

    public int MaxRestartAttempts { get; set; } = 3;

    public int InitialRestartDelaySeconds { get; set; } = 5;

    public double RestartBackoffFactor { get; set; } = 2.0;

    public int? MaxRestartDelaySeconds { get; set; } = 60;
}
