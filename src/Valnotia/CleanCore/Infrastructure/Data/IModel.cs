/*
 * Declares the audit and concurrency fields of a persisted model: a string key, creation,
 * modification and soft-deletion stamps, and a row version.
 */
namespace Valnotia.CleanCore.Infrastructure.Data;

public interface IModel
{
    public string Id { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public string CreatedBy { get; set; }
    public DateTimeOffset LastModifiedAt { get; set; }
    public string LastModifiedBy { get; set; }
    public DateTimeOffset? DeletedAt { get; set; }
    public string DeletedBy { get; set; }
    public int RowVersion { get; set; }
}
