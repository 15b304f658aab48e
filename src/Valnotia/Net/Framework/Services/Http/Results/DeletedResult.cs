/*
 * Wraps a deletion outcome as a yes/no reply that can be made directly from a bool or an ErrorOr
 * Deleted marker.
 */
namespace Valnotia.Net.Framework.Services.Http.Results;

using ErrorOr;

public class DeletedResult
{
    public static implicit operator DeletedResult(bool deleted)
    {
        return new DeletedResult
        {
            Deleted = deleted
        };
    }

    /// <summary>
    /// The Deleted marker carries no flag, so it always maps to true.
    /// </summary>
    public static implicit operator DeletedResult(Deleted deleted)
    {
        return new DeletedResult
        {
            Deleted = true
        };
    }

    public bool Deleted { get; set; } = true;
}
