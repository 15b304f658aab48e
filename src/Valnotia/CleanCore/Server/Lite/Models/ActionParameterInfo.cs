/*
 * Describes where an action's parameter is read from and whether it must be present. The source
 * comes from the parameter's From* attribute; without one, the route and then the query are tried.
 */
using System.Reflection;
using Valnotia.CleanCore.Server.Lite.Attributes;
using Valnotia.CleanCore.Server.Lite.Extensions;

namespace Valnotia.CleanCore.Server.Lite.Models;

public enum ActionParameterSource
{
    FromConventions,
    FromRoute,
    FromQuery,
    FromHeader,
    FromBody,
    FromServices
}

public static class ActionParameterSourceExtensions
{
    /// <summary>Sources documented as OpenAPI parameters (route, query, header, conventions).</summary>
    public static bool IsParameter(this ActionParameterSource source)
        => source is ActionParameterSource.FromConventions or ActionParameterSource.FromRoute
            or ActionParameterSource.FromQuery or ActionParameterSource.FromHeader;

    public static bool IsBody(this ActionParameterSource source) => source == ActionParameterSource.FromBody;
}

public class ActionParameterInfo
{
    public string Name { get; init; } = "";
    public Type Type { get; init; } = typeof(object);
    public ActionParameterSource Source { get; init; }
    public bool IsRequired { get; init; }

    /// <summary>
    /// A parameter is required unless it has a default value or its type admits null
    /// (Nullable&lt;T&gt;, string or a nullable reference).
    /// </summary>
    public static explicit operator ActionParameterInfo(ParameterInfo parameter)
    {
        var attributes = parameter.GetCustomAttributes(true);
        var source = attributes switch
        {
            _ when attributes.OfType<FromBodyAttribute>().Any() => ActionParameterSource.FromBody,
            _ when attributes.OfType<FromRouteAttribute>().Any() => ActionParameterSource.FromRoute,
            _ when attributes.OfType<FromQueryAttribute>().Any() => ActionParameterSource.FromQuery,
            _ => ActionParameterSource.FromConventions
        };
        var nullable = parameter.ParameterType.AllowsNull()
            || (!parameter.ParameterType.IsValueType && new NullabilityInfoContext().Create(parameter).WriteState == NullabilityState.Nullable);
        return new ActionParameterInfo
        {
            Name = attributes.OfType<FromQueryAttribute>().FirstOrDefault()?.Name ?? parameter.Name ?? "",
            Type = parameter.ParameterType,
            Source = source,
            IsRequired = !parameter.HasDefaultValue && !nullable
        };
    }
}
