/*
 * Turns a paged entity result into a paged DTO result that keeps the same paging figures.
 */
using ErrorOr;
using ProjectR;
using Valnotia.CleanCore.Application.Dtos;
using Valnotia.CleanCore.Domain.Common;

namespace Valnotia.CleanCore.Server.Lite.Extensions;


internal static class HttpRequestExtensions
{
    public static PagedResponse<TDto> OkPagedResponse<TId, TEntity, TDto>(this PagedResponse<TEntity> response, Mapper<TEntity, TDto> mapper)
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
        where TDto : class, IEntityDto<TId, TDto>, new()
    {
        // Each entity goes through mapper.Project into a new list. The paging values are copied
        // unchanged: page 2 of size 10 with 35 records stays at 4 total pages.
        var pagedResponse = new PagedResponse<TDto>()
        {
            Data = new List<TDto>(response.Data.Select(mapper.Project))
        };
        pagedResponse.PageNumber = response.PageNumber;
        pagedResponse.PageSize = response.PageSize;
        pagedResponse.TotalPages = response.TotalPages;
        pagedResponse.TotalRecords = response.TotalRecords;
        return pagedResponse;
    }

}
