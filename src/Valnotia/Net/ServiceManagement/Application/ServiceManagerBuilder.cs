/*
 * Holds the service collection that the registration extensions write to, so every call chained on
 * the returned builder registers into the same container.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Valnotia.Net.ServiceManagement.Application;

/// <summary>
///     Implementation of the service manager builder
///     used internally by the library to build the service manager.
/// </summary>
/// <remarks>
///     Initializes a new instance of the <see cref="ServiceManagerBuilder" /> class.
/// </remarks>
/// <param name="services">Reference to the service collection.</param>
internal class ServiceManagerBuilder(IServiceCollection services) : IServiceManagerBuilder
{
    public IServiceCollection Services { get; } = services;
}
