/*
 * Small working replacement of the Concordia mediator package, which NuGet doesn't serve here:
 * request/handler and notification contracts, a mediator that resolves the registered
 * IRequestHandler for Send and hands a notification to every registered INotificationHandler of
 * its type, and AddMediator to register it.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Concordia;

public interface IRequest<TResponse>
{
}

public interface IRequestHandler<in TRequest, TResponse> where TRequest : IRequest<TResponse>
{
    Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}

public interface INotification
{
}

public interface INotificationHandler<in TNotification> where TNotification : INotification
{
    Task Handle(TNotification notification, CancellationToken cancellationToken);
}

public interface ISender
{
    Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default);
}

public interface IMediator : ISender
{
    Task Publish(INotification notification, CancellationToken cancellationToken = default);
}

public class Mediator(IServiceProvider services) : IMediator
{
    public async Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
    {
        var handlerType = typeof(IRequestHandler<,>).MakeGenericType(request.GetType(), typeof(TResponse));
        var handler = services.GetRequiredService(handlerType);
        return await (Task<TResponse>)Invoke(handlerType, handler, request, cancellationToken);
    }

    public async Task Publish(INotification notification, CancellationToken cancellationToken = default)
    {
        var handlerType = typeof(INotificationHandler<>).MakeGenericType(notification.GetType());
        foreach (var handler in services.GetServices(handlerType))
        {
            await (Task)Invoke(handlerType, handler!, notification, cancellationToken);
        }
    }

    private static object Invoke(Type handlerType, object handler, object message, CancellationToken cancellationToken)
    {
        try
        {
            return handlerType.GetMethod("Handle")!.Invoke(handler, [message, cancellationToken])!;
        }
        catch (TargetInvocationException ex) when (ex.InnerException is not null)
        {
            throw ex.InnerException;
        }
    }
}

public static class MediatorServiceCollectionExtensions
{
    /// <summary>
    /// Registers IMediator and ISender; handlers are registered by the caller.
    /// </summary>
    public static IServiceCollection AddMediator(this IServiceCollection services)
    {
        services.AddTransient<IMediator, Mediator>();
        services.AddTransient<ISender>(sp => sp.GetRequiredService<IMediator>());
        return services;
    }
}
