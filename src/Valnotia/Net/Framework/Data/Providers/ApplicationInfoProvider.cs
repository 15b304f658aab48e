/*
 * Builds a description of the running application once, in the constructor, from the entry
 * assembly and configuration. Every call then returns that same instance.
 */
using System.IO;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Valnotia.Net.Framework.Domain.Entities.Software;
using Valnotia.Net.Framework.Domain.Services;

namespace Valnotia.Net.Framework.Data.Providers;

public class ApplicationInfoProvider : IApplicationInfoProvider
{
    private readonly ApplicationInfo _applicationInfo;

    public ApplicationInfoProvider(IConfiguration configuration)
    {
        _applicationInfo = LoadApplicationInfo(configuration);
    }

    public ApplicationInfo GetCurrentApplicationInfo()
    {
        return _applicationInfo;
    }

    private static ApplicationInfo LoadApplicationInfo(IConfiguration configuration)
    {
        var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();

        // The version prefers the informational version, then the assembly version, and falls back
        // to "0.0.0" when neither exists.
        var version = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                     ?? assembly?.GetName().Version?.ToString()
                     ?? "0.0.0";

        var companyName = assembly?.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company
                         ?? string.Empty;

        var assemblyName = assembly?.GetName().Name ?? "Unknown.Application";

        // The build date is the assembly file's last write time, not a value stamped into the
        // assembly.
        var releaseDate = File.GetLastWriteTime(assembly!.Location);

        // When the environment setting is missing it is treated as "Production".
        var environment = configuration.GetValue<string>("ASPNETCORE_ENVIRONMENT") ?? "Production";

        return new ApplicationInfo(
            assemblyName,
            version,
            releaseDate,
            companyName,
            environment
        );
    }
}
