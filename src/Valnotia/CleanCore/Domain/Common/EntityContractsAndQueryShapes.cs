/*
 * Contracts and plain data shapes of the domain: the entity interfaces that BaseEntity and
 * AuditableEntity implement, the Entity root that queues domain events, the string-keyed
 * UuidEntity, tabular rows, and the paging, filtering and change-feed shapes that data sources
 * take and return.
 */
using ErrorOr;

namespace Valnotia.CleanCore
{
    using Valnotia.CleanCore.Domain.Common;

    /// <summary>
    /// Audit trail of an entity and its pending events. ReflectionExtensions.GetChangedValues skips
    /// these names when comparing two copies, so RowVersion is deliberately not one of them.
    /// </summary>
    public interface ITrackableEntity
    {
        DateTimeOffset CreatedAt { get; }
        string CreatedBy { get; }
        DateTimeOffset LastModifiedAt { get; }
        string LastModifiedBy { get; }
        DateTimeOffset? DeletedAt { get; }
        string DeletedBy { get; }
        IReadOnlyCollection<BaseEntityEvent> DomainEvents { get; }
    }
}

namespace Valnotia.CleanCore.Domain.Common
{
    /// <summary>
    /// Marker of the events an entity queues.
    /// </summary>
    public interface IDomainEvent
    {
    }

    /// <summary>
    /// Audit stamps and event queue of an entity, without its key.
    /// </summary>
    public interface IEntity
    {
        void Created(string? by = null, DateTimeOffset? when = null);
        void Modified(string? by = null, DateTimeOffset? when = null);
        void Deleted(string? by = null, DateTimeOffset? when = null);
        void ClearDomainEvents();
    }

    /// <summary>
    /// Entity keyed by TId that validates and updates itself into TEntity.
    /// </summary>
    public interface IEntity<TId, TEntity> : IEntity
        where TEntity : class, IEntity<TId, TEntity>
    {
        TId Id { get; set; }
        TId GenerateId();
        ErrorOr<TEntity> Validate();
        ErrorOr<TEntity> InnerUpdate(TEntity entity);
        ErrorOr<TEntity> Update(TEntity entity);
        IReadOnlyCollection<BaseEntityEvent> DomainEvents { get; }
        DateTimeOffset? DeletedAt { get; }
        DateTimeOffset LastModifiedAt { get; }
        int RowVersion { get; set; }
    }

    /// <summary>
    /// Root of every entity: holds the domain events queued until a data source publishes them.
    /// </summary>
    public abstract class Entity
    {
        protected List<BaseEntityEvent> _domainEvents = new();

        public IReadOnlyCollection<BaseEntityEvent> DomainEvents => (_domainEvents ??= new()).AsReadOnly();

        protected void AddDomainEvent(BaseEntityEvent domainEvent) => (_domainEvents ??= new()).Add(domainEvent);

        public void ClearDomainEvents() => _domainEvents?.Clear();
    }

    /// <summary>
    /// Entity keyed by a string holding a new Guid.
    /// </summary>
    public abstract class UuidEntity<TEntity> : BaseEntity<string, TEntity>
        where TEntity : class, IEntity<string, TEntity>
    {
        public override string GenerateId() => Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Row of a lookup table: a key and its description.
    /// </summary>
    public interface ITabular
    {
        string Key { get; }
        string Description { get; }
    }

    /// <summary>
    /// One page of results with the figures of the whole result.
    /// </summary>
    public class PagedResponse<T>
    {
        public List<T> Data { get; set; } = new();
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalRecords { get; set; }
        public int TotalPages { get; set; }

        public PagedResponse() { }

        public PagedResponse(List<T> data, int pageNumber, int pageSize)
        {
            Data = data;
            PageNumber = pageNumber;
            PageSize = pageSize;
        }
    }

    /// <summary>
    /// 1-based page number and page size; a missing value gives page 1 or size 10, the figures
    /// FindMany reports when no filter is given.
    /// </summary>
    public class PaginationFilter
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }

        public PaginationFilter(int? pageNumber, int? pageSize)
        {
            PageNumber = pageNumber ?? 1;
            PageSize = pageSize ?? 10;
        }
    }

    public enum FilterAction
    {
        Equals,
        NotEquals,
        GreaterThan,
        GreaterThanOrEqual,
        LesserThan,
        LesserThanOrEqual,
        Contains,
        NotContains
    }

    public enum FilterLogic
    {
        And,
        Or
    }

    /// <summary>
    /// Test of one property against a value, joined to the others by FilterLogic; Filters holds a
    /// nested group.
    /// </summary>
    public class Filter
    {
        public string FieldKey { get; set; } = default!;
        public object? FieldValue { get; set; }
        public FilterAction FilterAction { get; set; }
        public FilterLogic FilterLogic { get; set; }
        public List<Filter>? Filters { get; set; }
    }

    /// <summary>
    /// Entities changed after Date, and the ids of those deleted since.
    /// </summary>
    public class EntityUpdatedSinceDate<TId, TEntity>
        where TEntity : class, IEntity<TId, TEntity>
    {
        public DateTimeOffset? Date { get; set; }
        public List<TEntity> Updated { get; set; } = new();
        public List<TId> Deleted { get; set; } = new();
    }
}
