/*
 * The outcome of an action: status code, content type and payload, which the host writes out.
 * ActionResult<T> carries a typed payload, and a plain T converts to it as a 200 JSON answer.
 */
namespace Valnotia.CleanCore.Server.Lite.Models;

public interface IActionResult
{
    int StatusCode { get; }
    string ContentType { get; }
    object? Payload { get; }
}

public class ActionResult : IActionResult
{
    public ActionResult(string contentType, object? payload, int statusCode)
    {
        ContentType = contentType;
        Payload = payload;
        StatusCode = statusCode;
    }

    public int StatusCode { get; }
    public string ContentType { get; }
    public object? Payload { get; }
}

public class ActionResult<T> : ActionResult
{
    public ActionResult(string contentType, object? payload, int statusCode) : base(contentType, payload, statusCode)
    {
    }

    public static implicit operator ActionResult<T>(T value) => Results.Ok(value);
}
