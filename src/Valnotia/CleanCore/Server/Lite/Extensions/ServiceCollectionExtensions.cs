/*
 * Provides the default JSON settings and registers them once as a singleton JsonSerializerOptions.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valnotia.CleanCore.Server.Lite.Extensions;
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Returns a new instance on every read, so changes made by a setupAction never leak into later
    /// callers. Names are snake_case lower, reads ignore case, and enums are written as snake_case
    /// strings while integer values are still accepted.
    /// </summary>
    public static JsonSerializerOptions DefaultJsonSerializerOptions => new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
        Converters =
        {
            new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower, allowIntegerValues: true)
        }
    };


    public static IServiceCollection AddJsonOptions(this IServiceCollection services, Action<JsonSerializerOptions>? setupAction = null)
    {
        // The first registration wins: when options are already registered, setupAction is not
        // applied.
        if (!services.Any(x => x.ServiceType == typeof(JsonSerializerOptions)))
        {
            var options = DefaultJsonSerializerOptions;
            setupAction?.Invoke(options);

            services.AddSingleton(options);
        }
        return services;
    }

}
