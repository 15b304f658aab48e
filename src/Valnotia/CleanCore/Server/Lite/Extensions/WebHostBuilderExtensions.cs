/*
 * Finds controller classes by reflection, registers each in dependency injection and maps every
 * action that carries an HTTP verb attribute. Each mapping first adds an operation to the
 * builder's OpenApiDocument and then adds a route. The route's delegate resolves the controller
 * from a request scope keyed by the client IP address and binds the arguments. It then invokes the
 * action, unwraps a Task and turns the value or the error into an IActionResult, which
 * SendResponseAsync writes out. HostServiceContext.Current is state shared across all of this: its
 * root provider supplies JsonSerializerOptions, and its schema generator and repository build
 * every OpenAPI schema.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;

using WatsonWebserver.Core;

using Valnotia.CleanCore.Server.Lite.Attributes;
using Valnotia.CleanCore.Server.Lite.Controllers;
using Valnotia.CleanCore.Server.Lite.Host;
using Valnotia.CleanCore.Server.Lite.Models;
using Valnotia.CleanCore.Server.Lite.OpenApiSchemaGenerator;

using RequestDelegate = Valnotia.CleanCore.Server.Lite.Models.RequestDelegate;
using RequestHandler = Valnotia.CleanCore.Server.Lite.Models.RequestHandler;

namespace Valnotia.CleanCore.Server.Lite.Extensions
{
    /// <summary>
    /// Web host builder extensions.
    /// </summary>
    public static class WebHostBuilderExtensions
    {
        /// <summary>
        /// True only for string and Nullable&lt;T&gt;, so typeof(int?) gives true while typeof(int)
        /// and typeof(object) both give false.
        /// </summary>
        internal static bool AllowsNull(this Type type)
        {
            return type == typeof(string) || Nullable.GetUnderlyingType(type) != null;
        }

        /// <summary>
        /// A route value takes priority over the query, which is read only when the route lookup
        /// returns null. For example, route id=5 with ?id=7 binds 5. A route value that fails to
        /// convert throws rather than falling back to the query.
        /// </summary>
        internal static object? FindByConventions(this string paramName, Type paramType, HttpContextBase ctx)
        {
            object? parameter = paramName.FindInRoute(paramType, ctx);
            parameter ??= paramName.FindInQuery(paramType, ctx);
            return parameter;
        }

        internal static object? FindInRoute(this string paramName, Type paramType, HttpContextBase ctx)
        {
            object? parameter;
            // The key test ignores case, but the value is then read through the collection's own
            // indexer with the declared parameter name.
            if (ctx.Request.Url.Parameters.AllKeys.Contains(paramName, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    // The target type's TypeConverter turns text such as "42" into int or int?,
                    // and also makes Guid and DateTimeOffset values. Text it cannot convert throws,
                    // and that exception is rewrapped as ArgumentException so ExecuteAction
                    // returns 400 with this parameter name as Field.
                    parameter = TypeDescriptor.GetConverter(Nullable.GetUnderlyingType(paramType) ?? paramType).ConvertFromString(ctx.Request.Url.Parameters[paramName]);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException($"Parameter {paramName} cannot be converted to {paramType}", paramName, ex);
                }
            }
            else
            {
                // Null means "not present", which lets FindByConventions fall through and lets
                // ResolveMethodParameters enforce IsRequired.
                return null;
            }

            return parameter;
        }

        internal static object? FindInQuery(this string paramName, Type paramType, HttpContextBase ctx)
        {
            object? parameter;
            if (ctx.Request.Query.Elements.AllKeys.Contains(paramName, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    // Same conversion and error mapping as the route lookup, applied to the query
                    // string value.
                    parameter = TypeDescriptor.GetConverter(Nullable.GetUnderlyingType(paramType) ?? paramType).ConvertFromString(ctx.Request.Query.Elements[paramName]);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException($"Parameter {paramName} cannot be converted to {paramType}", paramName, ex);
                }
            }
            else
            {
                return null;
            }

            return parameter;
        }

        internal static object? FindInHeader(this string paramName, Type paramType, HttpContextBase ctx)
        {
            object? parameter;
            if (ctx.Request.Headers.AllKeys.Contains(paramName, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    // Same conversion and error mapping, applied to the raw header value.
                    parameter = TypeDescriptor.GetConverter(Nullable.GetUnderlyingType(paramType) ?? paramType).ConvertFromString(ctx.Request.Headers[paramName]);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException($"Parameter {paramName} cannot be converted to {paramType}", paramName, ex);
                }
            }
            else
            {
                return null;
            }

            return parameter;
        }

        /// <summary>
        /// Bad JSON becomes an ArgumentException (a 400 response). Every other failure ends in
        /// null: missing JsonSerializerOptions and even the ArgumentException thrown for an empty
        /// body are caught here. Whether null is acceptable is left to the IsRequired check.
        /// </summary>
        internal static object? FindInBody(this string paramName, Type paramType, byte[] requestData)
        {
            try
            {
                if (requestData is not null && requestData.Any())
                {
                    // The options come from the root provider, so every request deserializes with
                    // the same settings that SendResponseAsync uses for output.
                    var jsonSerializerOptions = HostServiceContext.Current.ServiceProvider.GetRequiredService<JsonSerializerOptions>();
                    return JsonSerializer.Deserialize(requestData, paramType, jsonSerializerOptions);
                }
                else
                {
                    throw new ArgumentException($"Parameter {paramName} cannot be converted to {paramType}", paramName);
                }
            }
            catch (JsonException ex)
            {
                throw new ArgumentException($"Parameter {paramName} cannot be converted to {paramType}", paramName, ex);
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static object? FindInServices(this string paramName, Type paramType, HttpContextBase ctx)
        {
            // The scope is looked up by client IP address, the same key ExecuteAction uses.
            // Without a scope or a registration the result is null, since GetService does not
            // throw.
            var serviceProvider = HostServiceContext.Current.GetRequestScope(ctx.Request.Source.IpAddress)?.ServiceProvider;
            return serviceProvider?.GetService(paramType);
        }

        internal static ActionParameterInfo[] GetParametersInfo(this System.Reflection.MethodInfo method)
        {
            // Each ParameterInfo is cast to ActionParameterInfo, which supplies the Name, Type,
            // Source and IsRequired values used for binding and for OpenAPI.
            return method.GetParameters().Select(a => (ActionParameterInfo)a).ToArray();
        }

        public static object?[] ResolveMethodParameters(this HttpContextBase ctx, System.Reflection.MethodInfo method)
        {
            ActionParameterInfo[] actionParameters = method.GetParametersInfo();
            // Slot i matches the method's parameter i, so the array can go straight to
            // MethodInfo.Invoke.
            object?[] parameters = new object?[actionParameters.Length];

            // The body bytes are read once and shared by every FromBody parameter.
            var requestData = ctx.Request.DataAsBytes;
            for (int i = 0; i < actionParameters.Length; i++)
            {
                object? parameter = null;
                var actionParameterInfo = actionParameters[i];

                // Context and request parameters are injected directly whatever their declared
                // Source is.
                if (actionParameterInfo.Type == typeof(HttpContextBase) || actionParameterInfo.Type == typeof(WatsonWebserver.Lite.HttpContext))
                {
                    parameter = ctx;
                }
                else if (actionParameterInfo.Type == typeof(HttpRequestBase) || actionParameterInfo.Type == typeof(WatsonWebserver.Lite.HttpRequest))
                {
                    parameter = ctx.Request;
                }
                else
                {
                    // A source with no case here binds null, which only fails if the parameter is
                    // required.
                    parameter = actionParameterInfo.Source switch
                    {
                        ActionParameterSource.FromConventions => actionParameterInfo.Name.FindByConventions(actionParameterInfo.Type, ctx),
                        ActionParameterSource.FromBody => actionParameterInfo.Name.FindInBody(actionParameterInfo.Type, requestData),
                        ActionParameterSource.FromQuery => actionParameterInfo.Name.FindInQuery(actionParameterInfo.Type, ctx),
                        ActionParameterSource.FromRoute => actionParameterInfo.Name.FindInRoute(actionParameterInfo.Type, ctx),
                        ActionParameterSource.FromHeader => actionParameterInfo.Name.FindInHeader(actionParameterInfo.Type, ctx),
                        ActionParameterSource.FromServices => actionParameterInfo.Name.FindInServices(actionParameterInfo.Type, ctx),
                        _ => null
                    };
                }

                // ArgumentNullException derives from ArgumentException, so a missing required
                // value becomes a 400 whose Field is the parameter name.
                if (parameter is null && actionParameterInfo.IsRequired)
                {
                    throw new ArgumentNullException(actionParameterInfo.Name, $"Parameter {actionParameterInfo.Name} cannot be null");
                }

                parameters[i] = parameter;
            }

            return parameters;
        }

        /// <summary>
        /// Map all controllers
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        public static WebHostBuilder MapControllers(this WebHostBuilder builder)
        {
            // Only assemblies already loaded when this runs are scanned. IsSubclassOf leaves out
            // ApiController itself, and abstract controllers are skipped.
            foreach (var controllerType in AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsSubclassOf(typeof(ApiController)) && !t.IsAbstract)
                .ToList())
            {
                MapController(builder, controllerType);
            }

            return builder;
        }

        /// <summary>
        /// Map a specific controller
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="controllerType"></param>
        /// <returns></returns>
        public static WebHostBuilder MapController(this WebHostBuilder builder, Type controllerType)
        {
            // Transient registration gives ExecuteAction its own controller instance for every
            // request, so overlapping requests from one address (which share a request scope) do
            // not overwrite each other's HttpContext.
            builder.Services.AddTransient(controllerType);
            // GetMethods returns public instance and static methods, inherited ones included.
            // Property accessors (special names) and statics are skipped below.
            var methods = controllerType.GetMethods();
            var routeAttribute = controllerType.GetCustomAttribute<RouteAttribute>();
            var routePrefix = DetermineRoutePrefix(controllerType, routeAttribute);
            // Every occurrence of "Controller" is removed, so OrderController gives the tag
            // "Order". Unlike the route prefix, the tag keeps its case.
            var tag = controllerType.Name.Replace("Controller", String.Empty);
            foreach (var method in methods)
            {
                if (method.IsSpecialName ||
                    method.IsStatic)
                {
                    continue;
                }

                // Each verb attribute maps its own route, so a method marked with both HttpGet and
                // HttpPost answers both verbs. Passing true also picks up inherited attributes.
                foreach (var attribute in method.GetCustomAttributes(true))
                {
                    if (attribute is HttpGetAttribute getAttribute)
                    {
                        // The prefix and path are joined as is: "/orders" + "/{id}" gives
                        // "/orders/{id}", while a path without a leading slash gives
                        // "/orders{id}".
                        var route = routePrefix + getAttribute.Path;
                        // The OpenAPI operation is registered before the route, and it returns the
                        // builder so the mapping can chain.
                        builder.RegisterOpenApiOperation(OperationType.Get, route, method, tag).MapGet(route, ExecuteAction(controllerType, method));
                    }
                    else if (attribute is HttpPostAttribute postAttribute)
                    {
                        var route = routePrefix + postAttribute.Path;
                        builder.RegisterOpenApiOperation(OperationType.Post, route, method, tag).MapPost(route, ExecuteAction(controllerType, method));
                    }
                    else if (attribute is HttpPutAttribute putAttribute)
                    {
                        var route = routePrefix + putAttribute.Path;
                        builder.RegisterOpenApiOperation(OperationType.Put, route, method, tag).MapPut(route, ExecuteAction(controllerType, method));
                    }
                    else if (attribute is HttpDeleteAttribute deleteAttribute)
                    {
                        var route = routePrefix + deleteAttribute.Path;
                        builder.RegisterOpenApiOperation(OperationType.Delete, route, method, tag).MapDelete(route, ExecuteAction(controllerType, method));
                    }
                    else if (attribute is HttpPatchAttribute patchAttribute)
                    {
                        var route = routePrefix + patchAttribute.Path;
                        builder.RegisterOpenApiOperation(OperationType.Patch, route, method, tag).MapPatch(route, ExecuteAction(controllerType, method));
                    }
                }
            }
            return builder;
        }

        /// <summary>
        /// With [Route("api/[controller]/")] on OrdersController, the steps give "api/orders/",
        /// then "/api/orders/", then "/api/orders". The whole template is lowercased, not just the
        /// controller name. With no attribute the result is "/orders".
        /// </summary>
        private static string DetermineRoutePrefix(Type controllerType, RouteAttribute? routeAttribute)
        {
            string routePrefix;
            if (routeAttribute is not null)
            {
                routePrefix = routeAttribute.Name
                    .Replace("[controller]", controllerType.Name.Replace("Controller", string.Empty))
                    .ToLower();
            }
            else
            {
                var routeName = controllerType.Name.Replace("Controller", string.Empty);
                routePrefix = "/" + routeName.ToLower();
            }

            if (!routePrefix.StartsWith("/"))
            {
                routePrefix = "/" + routePrefix;
            }

            if (routePrefix.EndsWith("/"))
            {
                // Only one trailing slash is removed, so a route of "/" becomes the empty prefix
                // and each action path is used alone.
                routePrefix = routePrefix.Substring(0, routePrefix.Length - 1);
            }

            // A template such as "api//v1" fails at mapping time, not on the first request.
            if (routePrefix.Contains("//"))
            {
                throw new ArgumentException($"Route prefix {routePrefix} contains double slashes", nameof(routePrefix));
            }

            return routePrefix;
        }

        /// <summary>
        /// Map a specific controller
        /// </summary>
        /// <typeparam name="TController"></typeparam>
        /// <param name="builder"></param>
        /// <returns></returns>
        public static WebHostBuilder MapController<TController>(this WebHostBuilder builder) where TController : ApiController
        {
            return builder.MapController(typeof(TController));
        }

        private static RequestDelegate ExecuteAction(Type controllerType, System.Reflection.MethodInfo method)
        {
            // One delegate is built per mapped route. It captures controllerType and method and
            // reuses them for every request.
            return async (HttpContextBase context) =>
            {
                // Get the controller instance from the service provider
                var serviceProvider = HostServiceContext.Current.GetRequestScope(context.Request.Source.IpAddress)?.ServiceProvider;

                // If no scope exists for this client IP or the controller is not registered, the
                // response is a 404 and the action is not invoked.
                if (serviceProvider?.GetService(controllerType) is not ApiController controller)
                {
                    return Models.Results.NotFound(new Models.ControllerNotFoundResponse()
                    {
                        Message = $"Controller {controllerType.Name} not found",
                        ControllerType = controllerType.Name
                    });
                }

                // Set before the invoke so the action can read the current request.
                controller.HttpContext = context;
                try
                {
                    // Binding runs inside the try, so conversion errors and missing required
                    // values become 400 responses.
                    object? returnValue = method.Invoke(controller, context.ResolveMethodParameters(method));
                    if (returnValue is Task task)
                    {
                        await task;
                        // A public Result property, found by reflection on the runtime task type,
                        // supplies the value of a Task<T> action. A plain Task gives null.
                        returnValue = method.ReturnType.IsGenericType ? task.GetType().GetProperty("Result")?.GetValue(task) : null;
                    }

                    if (returnValue is Models.IActionResult result)
                    {
                        return result;
                    }
                    // Any value that is not an IActionResult, null included, is wrapped in an Ok
                    // result.
                    return Models.Results.Ok(returnValue!);
                }
                catch (ArgumentException ex)
                {
                    return Models.Results.BadRequest(new Models.ValidationErrorResponse()
                    {
                        Message = ex.Message,
                        Field = ex.ParamName
                    });
                }
                // Only an ArgumentException thrown by the action is the caller's fault (400); any
                // other exception falls through to the 500 below.
                catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException is ArgumentException)
                {
                    return Models.Results.BadRequest(new Models.ValidationErrorResponse()
                    {
                        Message = ex.InnerException?.Message ?? ex.Message,
                        Field = ex.InnerException?.TargetSite?.Name ?? "Unknown"
                    });
                }
                catch (Exception ex)
                {
                    return Models.Results.InternalServerError(ex.Message!);
                }
            };
        }

        private static async Task SendResponseAsync(HttpContextBase ctx, Models.IActionResult result)
        {
            // Status and content type are set before any body is sent.
            ctx.Response.StatusCode = result.StatusCode;
            ctx.Response.ContentType = result.ContentType;

            if (result.Payload is not null)
            {
                // The match is an exact string comparison, so "application/json; charset=utf-8"
                // takes the ToString path.
                if (result.ContentType == "application/json")
                {
                    // Use JsonSerializerOptions from the host service context
                    var jsonSerializerOptions = HostServiceContext.Current.ServiceProvider.GetRequiredService<JsonSerializerOptions>();

                    await ctx.Response.Send(JsonSerializer.Serialize(result.Payload, jsonSerializerOptions));
                    return;
                }

                await ctx.Response.Send(result.Payload.ToString()!);
            }
            else
            {
                // A null payload sends an empty body with the status already set.
                await ctx.Response.Send();
            }
        }

        public static WebHostBuilder UseCors(this WebHostBuilder builder, IEnumerable<string>? origins = null, IEnumerable<string>? methods = null, IEnumerable<string>? headers = null)
        {
            // With no arguments the preflight response allows origin "*", the six listed verbs and
            // the Content-Type and Authorization headers.
            origins ??= ["*"];
            methods ??= ["GET", "POST", "PUT", "DELETE", "PATCH", "OPTIONS"];
            headers ??= ["Content-Type", "Authorization"];

            // This replaces any earlier preflight handler. The Access-Control headers set here go
            // only on the preflight response; other responses carry the server's default headers.
            builder.Server.Routes.Preflight = async (ctx) =>
            {
                ctx.Response.StatusCode = 204;
                // Browsers take a single origin: the request's own when it is listed, else "*"
                // when any origin is allowed.
                var origin = ctx.Request.Headers["Origin"];
                ctx.Response.Headers.Add("Access-Control-Allow-Origin", origins.Contains(origin) ? origin : origins.Contains("*") ? "*" : origins.FirstOrDefault());
                ctx.Response.Headers.Add("Access-Control-Allow-Methods", string.Join(", ", methods));
                ctx.Response.Headers.Add("Access-Control-Allow-Headers", string.Join(", ", headers));
                await ctx.Response.Send();
                return;
            };

            return builder;
        }

        public static WebHostBuilder MapGet(this WebHostBuilder builder, string template, Delegate handler, string? tag = null)
        {
            // The tag defaults to the template. The handler must be a RequestHandler at runtime,
            // and that cast runs after the OpenAPI operation is registered.
            return builder.RegisterOpenApiOperation(OperationType.Get, template, handler.Method, tag).MapGet(template, (RequestDelegate)(RequestHandler)handler);
        }

        public static WebHostBuilder MapGet(this WebHostBuilder builder, string template, RequestDelegate handler)
        {
            // The handler's result is awaited and then written by SendResponseAsync. Exceptions
            // from the handler are not caught here.
            builder.MapParameterRoute(WatsonWebserver.Core.HttpMethod.GET, template, async (ctx) =>
            {
                var result = await handler(ctx);
                await SendResponseAsync(ctx, result);
                return;
            });
            return builder;
        }

        public static WebHostBuilder MapPost(this WebHostBuilder builder, string template, Delegate handler, string? tag = null)
        {
            // Same registration then cast as the GET overload, for POST.
            return builder.RegisterOpenApiOperation(OperationType.Post, template, handler.Method, tag).MapPost(template, (RequestDelegate)(RequestHandler)handler);
        }

        public static WebHostBuilder MapPost(this WebHostBuilder builder, string template, RequestDelegate handler)
        {
            // Same await-then-send wrapper as GET, for POST.
            builder.MapParameterRoute(WatsonWebserver.Core.HttpMethod.POST, template, async (ctx) =>
            {
                var result = await handler(ctx);
                await SendResponseAsync(ctx, result);
                return;
            });

            return builder;
        }

        public static WebHostBuilder MapPut(this WebHostBuilder builder, string template, Delegate handler, string? tag = null)
        {
            return builder.RegisterOpenApiOperation(OperationType.Put, template, handler.Method, tag).MapPut(template, (RequestDelegate)(RequestHandler)handler);
        }

        public static WebHostBuilder MapPut(this WebHostBuilder builder, string template, RequestDelegate handler)
        {
            builder.MapParameterRoute(WatsonWebserver.Core.HttpMethod.PUT, template, async (ctx) =>
            {
                var result = await handler(ctx);
                await SendResponseAsync(ctx, result);
                return;
            });

            return builder;
        }

        public static WebHostBuilder MapDelete(this WebHostBuilder builder, string template, Delegate handler, string? tag = null)
        {
            return builder.RegisterOpenApiOperation(OperationType.Delete, template, handler.Method, tag).MapDelete(template, (RequestDelegate)(RequestHandler)handler);
        }

        public static WebHostBuilder MapDelete(this WebHostBuilder builder, string template, RequestDelegate handler)
        {
            builder.MapParameterRoute(WatsonWebserver.Core.HttpMethod.DELETE, template, async (ctx) =>
            {
                var result = await handler(ctx);
                await SendResponseAsync(ctx, result);
                return;
            });

            return builder;
        }

        public static WebHostBuilder MapPatch(this WebHostBuilder builder, string template, Delegate handler, string? tag = null)
        {
            return builder.RegisterOpenApiOperation(OperationType.Patch, template, handler.Method, tag).MapPatch(template, (RequestDelegate)(RequestHandler)handler);
        }

        public static WebHostBuilder MapPatch(this WebHostBuilder builder, string template, RequestDelegate handler)
        {
            builder.MapParameterRoute(WatsonWebserver.Core.HttpMethod.PATCH, template, async (ctx) =>
            {
                var result = await handler(ctx);
                await SendResponseAsync(ctx, result);
                return;
            });
            return builder;
        }

        /// <summary>
        /// The schema options are stored on the shared host context that ToSchema reads from.
        /// </summary>
        public static WebHostBuilder UseOpenApi(
            this WebHostBuilder builder,
            Action<OpenApiInfo>? openApiInfo = null, 
            Action<IList<OpenApiServer>>? openApiServer = null,
            Action<SchemaGeneratorOptions>? schemaGeneratorOptions = null)
        {
            var host = HostServiceContext.Current;
            host.ConfigureSchemaGeneratorOptions = schemaGeneratorOptions;

            builder.OpenApiDocument.Info ??= new OpenApiInfo();
            openApiInfo?.Invoke(builder.OpenApiDocument.Info);
            
            if (openApiServer is not null)
            {
                // Servers is created only when a callback is given, so the callback can add
                // entries to it.
                builder.OpenApiDocument.Servers ??= [];
                openApiServer.Invoke(builder.OpenApiDocument.Servers);
            }
            else
            {
                // With no callback, any servers already on the document are dropped.
                builder.OpenApiDocument.Servers = null;
            }

            return builder;
        }

        private static OpenApiSchema ToSchema(this Type type)
        {
            var host = HostServiceContext.Current;
            // All schemas go through the one SchemaRepository held by the host context.
            return host.SchemaGenerator.GenerateSchema(
                type,
                host.SchemaRepository,
                memberInfo: default,
                parameterInfo: default);
        }

        /// <summary>
        /// Returning early skips only the documentation. Callers still chain the route mapping onto
        /// the builder returned here.
        /// </summary>
        private static WebHostBuilder RegisterOpenApiOperation(this WebHostBuilder builder, OperationType operationType, string template, MethodInfo? method, string? tag)
        {
            if (method is null || method.GetCustomAttribute<OpenApiIgnoreAttribute>() is not null)
            {
                return builder;
            }

            var parameters = method.GetParametersInfo();

            OpenApiOperation operation = new()
            {
                Tags = new List<OpenApiTag>(1)
                {
                    new() { Name = tag ?? template }
                },
            };


            Type returnType = method.ReturnType;
            Type? innerReturnType = default;
            // A 200 response is documented only for ActionResult<T> or Task<ActionResult<T>>. For
            // example, Task<ActionResult<Order>> documents an Order schema, while plain T, Task<T>
            // and IActionResult document no response at all.
            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var genericArgument = returnType.GenericTypeArguments[0];
                if (genericArgument.IsGenericType && genericArgument.GetGenericTypeDefinition() == typeof(Models.ActionResult<>))
                {
                    innerReturnType = genericArgument.GenericTypeArguments[0];
                }
            }

            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Models.ActionResult<>))
            {
                innerReturnType = returnType.GenericTypeArguments[0];
            }


            if (innerReturnType is not null)
            {
                // Add the default response.
                operation.Responses.Add("200", new OpenApiResponse
                {
                    Description = "OK",
                    Content = new Dictionary<string, OpenApiMediaType>
                    {
                        ["application/json"] = new OpenApiMediaType
                        {
                            Schema = innerReturnType.ToSchema()
                        }
                    }
                });
            }


            // Route, query and header sources map to their locations. Any other source that
            // IsParameter accepts is documented as a query parameter.
            foreach (var parameterInfo in parameters.Where(a => a.Source.IsParameter()))
            {
                OpenApiParameter parameter = new()
                {
                    Name = parameterInfo.Name,
                    In = parameterInfo.Source switch
                    {
                        Models.ActionParameterSource.FromRoute => ParameterLocation.Path,
                        Models.ActionParameterSource.FromQuery => ParameterLocation.Query,
                        Models.ActionParameterSource.FromHeader => ParameterLocation.Header,
                        _ => ParameterLocation.Query,
                    },
                    Required = parameterInfo.IsRequired,
                    Schema = parameterInfo.Type.ToSchema()
                };
                operation.Parameters.Add(parameter);
            }

            // Only the first body parameter is described; any further ones are left out of the
            // request body.
            var bodyParameter = parameters.FirstOrDefault(a => a.Source.IsBody());
            if (bodyParameter is not null)
            {
                var schema = bodyParameter.Type.ToSchema();
                OpenApiRequestBody requestBody = new()
                {
                    Content = new Dictionary<string, OpenApiMediaType>
                    {
                        ["application/json"] = new OpenApiMediaType
                        {
                            Schema = schema
                        }
                    }
                };

                operation.RequestBody = requestBody;
            }

            // Paths are keyed by the exact template string, so different verbs on one template
            // share a path item. Mapping the same verb and template twice throws from Add at
            // startup.
            if (builder.OpenApiDocument.Paths.ContainsKey(template))
            {
                builder.OpenApiDocument.Paths[template].Operations.Add(operationType, operation);
            }
            else
            {
                builder.OpenApiDocument.Paths.Add(template, new OpenApiPathItem
                {
                    Operations = new Dictionary<OperationType, OpenApiOperation>
                    {
                        [operationType] = operation
                    }
                });
            }

            return builder;
        }
    }
}
