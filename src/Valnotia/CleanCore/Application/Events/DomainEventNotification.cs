/*
 * Carries one domain event through the mediator, so handlers of DomainEventNotification of a
 * concrete event type receive it.
 */
using Concordia;
using Valnotia.CleanCore.Domain.Common;

namespace Valnotia.CleanCore.Application.Events;

public class DomainEventNotification<TEvent> : INotification
    where TEvent : IDomainEvent
{
    public TEvent DomainEvent { get; }

    public DomainEventNotification(TEvent domainEvent)
    {
        DomainEvent = domainEvent;
    }
}
