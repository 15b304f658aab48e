/*
 * Transfer shapes of entities: the key and audit fields every entity dto carries, and the change
 * feed of FetchUpdatedSince in dto form.
 */
namespace Valnotia.CleanCore.Application.Dtos;

public interface IEntityDto<TId, TDto>
{
    TId Id { get; set; }
}

public abstract class EntityDto<TId, TDto> : IEntityDto<TId, TDto>
{
    public TId Id { get; set; } = default!;
    public DateTimeOffset CreatedAt { get; set; }
    public string CreatedBy { get; set; } = default!;
    public DateTimeOffset LastModifiedAt { get; set; }
    public string LastModifiedBy { get; set; } = default!;
    public DateTimeOffset? DeletedAt { get; set; }
    public string DeletedBy { get; set; } = default!;
    public int RowVersion { get; set; }
}

public class EntityUpdatedSinceDateDto<TId, TDto>
{
    public DateTimeOffset? Date { get; set; }
    public List<TDto> Updated { get; set; } = new();
    public List<TId> Deleted { get; set; } = new();
}
