/*
 * Builds action results for each HTTP status the controllers answer with.
 */
namespace Valnotia.CleanCore.Server.Lite.Models;

/// <summary>
/// Each factory only pairs a fixed status code with the payload and content type; nothing here
/// serializes or checks the payload.
/// </summary>
public static class Results
{
    public const string Json = "application/json";

    /// <summary>
    /// ActionResult&lt;T&gt;'s implicit conversion and RequestHandler's fallback both call Ok, so a
    /// plain returned value, even null, becomes a 200 answer.
    /// </summary>
    public static ActionResult<T> Ok<T>(T payload, string contentType = Json) => new(contentType, payload, 200);
    public static ActionResult<T> Created<T>(T payload, string contentType = Json) => new(contentType, payload, 201);
    public static ActionResult<T> Accepted<T>(T payload, string contentType = Json) => new(contentType, payload, 202);
    /// <summary>
    /// A 204 carries no body, so this factory alone takes no payload and returns the non-generic
    /// ActionResult.
    /// </summary>
    public static ActionResult NoContent(string contentType = Json) => new(contentType, null, 204);
    public static ActionResult<T> BadRequest<T>(T payload, string contentType = Json) => new(contentType, payload, 400);
    public static ActionResult<T> UnAuthorized<T>(T payload, string contentType = Json) => new(contentType, payload, 401);
    public static ActionResult<T> Forbidden<T>(T payload, string contentType = Json) => new(contentType, payload, 403);
    public static ActionResult<T> NotFound<T>(T payload, string contentType = Json) => new(contentType, payload, 404);
    public static ActionResult<T> NotAcceptable<T>(T payload, string contentType = Json) => new(contentType, payload, 406);
    public static ActionResult<T> Conflict<T>(T payload, string contentType = Json) => new(contentType, payload, 409);
    public static ActionResult<T> UnsupportedMediaType<T>(T payload, string contentType = Json) => new(contentType, payload, 415);
    public static ActionResult<T> UnprocessableEntity<T>(T payload, string contentType = Json) => new(contentType, payload, 422);
    public static ActionResult<T> InternalServerError<T>(T payload, string contentType = Json) => new(contentType, payload, 500);
}

/// <summary>
/// Error payload pairing a message with a field name; either may be left null.
/// </summary>
public class ValidationErrorResponse
{
    public string? Message { get; set; }
    public string? Field { get; set; }
}

/// <summary>
/// Error payload naming a controller type with a message; both properties are optional.
/// </summary>
public class ControllerNotFoundResponse
{
    public string? Message { get; set; }
    public string? ControllerType { get; set; }
}
