/*
 * Delegates for mapped routes. A RequestDelegate answers a request with an action result; a
 * RequestHandler wraps any delegate, binds its parameters from the request and turns its return
 * value into an action result.
 */
using WatsonWebserver.Core;
using Valnotia.CleanCore.Server.Lite.Extensions;

namespace Valnotia.CleanCore.Server.Lite.Models;

public delegate Task<IActionResult> RequestDelegate(HttpContextBase context);

public sealed class RequestHandler
{
    private readonly Delegate _handler;

    private RequestHandler(Delegate handler) => _handler = handler;

    public static explicit operator RequestHandler(Delegate handler) => new(handler);

    public static implicit operator RequestDelegate(RequestHandler handler) => async context =>
    {
        object? value = handler._handler.DynamicInvoke(context.ResolveMethodParameters(handler._handler.Method));
        if (value is Task task)
        {
            await task;
            value = task.GetType().GetProperty("Result")?.GetValue(task);
        }
        return value as IActionResult ?? Results.Ok(value);
    };
}
