/*
 * Serves create, list, fetch, update and delete endpoints over one repository, turning entities
 * into transfer objects and back with a mapper looked up on each request. Every call except
 * FindAll returns an ErrorOr result: on success the entity is projected, and on failure each error
 * is translated before the base controller's helpers form the reply.
 */
namespace Valnotia.Net.Framework.Services.Http.Controllers;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ErrorOr;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Application.Dtos;
using Valnotia.CleanCore.Server.Lite.Controllers;
using Valnotia.CleanCore.Server.Lite.Models;
using Valnotia.CleanCore.Server.Lite.Attributes;
using Valnotia.Net.Framework.Services.Http.Results;
using Valnotia.Net.Framework.Domain.Repositories;
using ProjectR.Services;
using Valnotia.CleanCore.Errors;

public abstract class BaseRepositoryController<TId, TEntity, TDto, TRepository> : ApiController
    where TId : System.IEquatable<TId>
    where TEntity : class, IEntity<TId, TEntity>
    where TDto : class, IEntityDto<TId, TDto>, new()
    where TRepository : IRepository<TId, TEntity>
{
    protected readonly TRepository _repository;
    protected readonly IMapperResolver _mapperResolver;
    protected readonly IErrorTranslator _errorTranslator;
    protected BaseRepositoryController(
        TRepository repository,
        IMapperResolver mapperResolver,
        IErrorTranslator errorTranslator)
    {
        this._repository = repository;
        this._mapperResolver = mapperResolver;
        this._errorTranslator = errorTranslator;
    }

    [HttpPost]
    public virtual async Task<ActionResult<TDto>> Add([FromBody] TDto dto)
    {
        // Build turns the incoming transfer object into an entity, and Project turns the stored
        // entity back into the reply.
        var mapper = this._mapperResolver.GetMapper<TEntity, TDto>();

        // Then and Else are chained on the pending repository task, and the whole chain is awaited
        // once before the created response is formed.
        return this.ErrorOrCreatedResponse(
            (await _repository.Add(mapper.Build(dto))
            .Then(mapper.Project)
            .Else(errors => errors.Select(e => this._errorTranslator.TranslateError(e)).ToList())));
    }




    [HttpDelete("{id}")]
    public virtual async Task<ActionResult<DeletedResult>> Delete([FromRoute] TId id)
    {
        // The repository's success value is discarded, so any successful delete replies with
        // Deleted set to true, while failures go back translated.
        return this.ErrorOrOkResponse((await _repository.Delete(id))
            .Then(_ => new DeletedResult
            {
                Deleted = true
            })
            .Else(errors => errors
                .Select(e => this._errorTranslator.TranslateError(e))
                .ToList()));
    }

    [HttpGet]
    public virtual async Task<ActionResult<IEnumerable<TDto>>> FindAll()
    {
        var mapper = _mapperResolver.GetMapper<TEntity, TDto>();
        // With no error path, the whole set is projected and collected into a list before Ok wraps
        // it.
        return Ok<IEnumerable<TDto>>((await _repository.FindAll()).Select(e => mapper.Project(e)).ToList());
    }

    [HttpGet("{id}")]
    public virtual async Task<ActionResult<TDto>> FindById([FromRoute] TId id)
    {
        var mapper = _mapperResolver.GetMapper<TEntity, TDto>();
        // A failed lookup comes back as errors, which are translated instead of projected.
        return ErrorOrOkResponse((await _repository.FindById(id)).
        Then(mapper.Project)
        .Else(errors => errors.Select(e => this._errorTranslator.TranslateError(e)).ToList()));

    }

    [HttpPut("{id}")]
    public virtual async Task<ActionResult<TDto>> Update([FromRoute] TId id, [FromBody] TDto dto)
    {
        var mapper = _mapperResolver.GetMapper<TEntity, TDto>();
        // The route id names the record, whatever id the body carries. As in Add, the update's
        // outcome is projected or its errors are translated within one awaited chain.
        dto.Id = id;
        return ErrorOrOkResponse(await _repository.Update(mapper.Build(dto))
            .Then(mapper.Project)
            .Else(errors => errors
            .Select(e => this._errorTranslator.TranslateError(e)).ToList()));
    }
}
