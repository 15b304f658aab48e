/*
 * Builds a service provider over an in-memory configuration and checks that the application info
 * takes its environment from the ASPNETCORE_ENVIRONMENT key, its name from the entry assembly and
 * a non-empty version.
 */
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Valnotia.Net.Framework.Domain.Services;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class ApplicationInfoProviderTests
{
    [Fact]
    public void Application_info_comes_from_the_entry_assembly_and_configuration()
    {
        IConfiguration configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ASPNETCORE_ENVIRONMENT"] = "Staging" }).Build();
        using var provider = new ServiceCollection().AddSingleton(configuration).AddApplicationInfoProvider().BuildServiceProvider();

        var info = provider.GetRequiredService<IApplicationInfoProvider>().GetCurrentApplicationInfo();

        Assert.Equal("Staging", info.Environment);
        Assert.Equal(Assembly.GetEntryAssembly()!.GetName().Name, info.Name);
        Assert.NotEmpty(info.Version);
        // A second lookup returns the very same info object, not a new one.
        Assert.Same(info, provider.GetRequiredService<IApplicationInfoProvider>().GetCurrentApplicationInfo());
    }
}
