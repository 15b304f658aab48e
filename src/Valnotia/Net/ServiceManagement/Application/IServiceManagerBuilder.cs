/*
 * Exposes the dependency-injection collection that registrations are added to.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Valnotia.Net.ServiceManagement.Application;

public interface IServiceManagerBuilder
{
    IServiceCollection Services { get; }
}
