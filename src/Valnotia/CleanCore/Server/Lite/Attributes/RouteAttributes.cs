/*
 * Attributes that map controllers and actions to routes and tell where parameters are read from.
 * An action path gets a leading "/" so that it joins the controller's route prefix.
 */
namespace Valnotia.CleanCore.Server.Lite.Attributes;

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class RouteAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
public abstract class HttpMethodAttribute(string path) : Attribute
{
    public string Path { get; } = path.Length == 0 || path.StartsWith('/') ? path : "/" + path;
}

public class HttpGetAttribute(string path = "") : HttpMethodAttribute(path);
public class HttpPostAttribute(string path = "") : HttpMethodAttribute(path);
public class HttpPutAttribute(string path = "") : HttpMethodAttribute(path);
public class HttpDeleteAttribute(string path = "") : HttpMethodAttribute(path);
public class HttpPatchAttribute(string path = "") : HttpMethodAttribute(path);

[AttributeUsage(AttributeTargets.Parameter)]
public class FromBodyAttribute : Attribute;

[AttributeUsage(AttributeTargets.Parameter)]
public class FromRouteAttribute : Attribute;

[AttributeUsage(AttributeTargets.Parameter)]
public class FromQueryAttribute : Attribute
{
    public string? Name { get; set; }
}

/// <summary>Keeps an action out of the OpenAPI document.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class OpenApiIgnoreAttribute : Attribute;
