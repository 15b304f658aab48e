/*
 * Wraps RestSharp calls to a JSON service so that each GET, POST, PUT or DELETE returns an ErrorOr
 * value instead of throwing. Every call builds its own client from BaseUrl, so derived classes
 * must set BaseUrl before the first request. The client uses snake_case property names and enum
 * strings. A null deserialized result becomes a NotFound error. Any exception becomes a Failure
 * error, with the exception message as its code and the stack trace as its description.
 */
using ErrorOr;

using RestSharp;
using RestSharp.Serializers.Json;

using System.Text.Json;
using System.Text.Json.Serialization;

using Valnotia.Net.Framework.Services.Http.Results;

namespace Valnotia.Net.Pay.Infrastructure.Data.Http.Repositories;
public class BaseApiRepository
{
    /// <summary>
    /// Root address every client is built against; relative paths such as api/pos are resolved
    /// against it.
    /// </summary>
    protected string BaseUrl { get; set; }

    /// <summary>
    /// A new instance is built on each access. Property names map as snake_case in both directions
    /// (for example BaseUrl becomes base_url), and enum values are sent as snake_case strings.
    /// </summary>
    protected JsonSerializerOptions SerializerOptions => new JsonSerializerOptions()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower) }
    };

    protected RestClient GetClient()
    {
        var options = new RestClientOptions(BaseUrl);

        var client = new RestClient(options, configureSerialization: s =>
        {
            s.UseSystemTextJson(SerializerOptions);
        });

        // Limits the Accept header to JSON, matching the System.Text.Json serializer configured
        // above.
        client.AcceptedContentTypes = new string[] { "application/json" };

        return client;
    }

    protected async Task<ErrorOr<T>> HttpGet<T>(string url)
    {
        try
        {
            using (var httpClient = GetClient())
            {
                var result = await httpClient.GetAsync<T>(url);

                // A null deserialized result is reported as NotFound rather than returned as a
                // value.
                return result == null ? Error.NotFound() : result;
            }
        }
        catch (Exception ex)
        {
            return Error.Failure(ex.Message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Shortcut for endpoints that answer with the same type they receive.
    /// </summary>
    protected async Task<ErrorOr<T>> HttpPost<T>(string url, T entity)
        where T : class
        => await HttpPost<T, T>(url, entity);

    protected async Task<ErrorOr<TOut>> HttpPost<TOut, TIn>(string url, TIn entity)
        where TOut : class
        where TIn : class
    {
        try
        {
            using (var httpClient = GetClient())
            {
                var request = new RestRequest(url).AddJsonBody(entity);

                var result = await httpClient.PostAsync<TOut>(request);

                return result == null ? Error.NotFound() : result;

            }
        }
        catch (Exception ex)
        {
            return Error.Failure(ex.Message, ex.StackTrace);
        }
    }
    protected async Task<ErrorOr<T>> HttpPut<T>(string url, T entity)
        where T : class
        => await HttpPut<T, T>(url, entity);

    protected async Task<ErrorOr<TOut>> HttpPut<TOut, TIn>(string url, TIn entity)
        where TOut : class
        where TIn : class
    {
        try
        {
            using (var httpClient = GetClient())
            {
                var request = new RestRequest(url).AddJsonBody(entity);

                var result = await httpClient.PutAsync<TOut>(request);

                return result == null ? Error.NotFound() : result;
            }
        }
        catch (Exception ex)
        {
            return Error.Failure(ex.Message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Success only needs some body that deserializes to DeletedResult; its contents are never
    /// inspected, and a null result becomes NotFound.
    /// </summary>
    protected async Task<ErrorOr<Deleted>> HttpDelete(string url)
    {
        try
        {
            using (var httpClient = GetClient())
            {
                var result = await httpClient.DeleteAsync<DeletedResult>(url);

                if (result != null)
                    return Result.Deleted;

                return Error.NotFound();
            }
        }
        catch (Exception ex)
        {
            return Error.Failure(ex.Message, ex.StackTrace);
        }
    }
}
