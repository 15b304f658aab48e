/*
 * Exposes generic create, read, update, delete, search and sync endpoints for one kind of stored
 * record. Each action gets an entity-to-DTO mapper from the resolver and turns incoming DTOs into
 * entities with Build. It sends a command through the sender and turns returned entities back into
 * DTOs with Project. Failures travel inside ErrorOr values, and the inherited ErrorOrOkResponse
 * and ErrorOrAcceptedResponse helpers turn them into responses. The only shared state is the two
 * services set in the constructor, and every action is virtual so a derived controller can replace
 * any of them.
 */
using Concordia;

using ErrorOr;

using ProjectR;
using ProjectR.Services;

using WatsonWebserver.Lite;

using Valnotia.CleanCore.Application.Commands;
using Valnotia.CleanCore.Application.Dtos;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.Entities;
using Valnotia.CleanCore.Server.Lite.Attributes;
using Valnotia.CleanCore.Server.Lite.Extensions;
using Valnotia.CleanCore.Server.Lite.Models;

namespace Valnotia.CleanCore.Server.Lite.Controllers;

/// <summary>
/// TDto must have a parameterless constructor and match TEntity on the same TId, so one mapper can
/// convert in both directions.
/// </summary>
public abstract class BaseEntityController<TId, TEntity, TDto> : ApiController
  where TId : IEquatable<TId>
  where TEntity : class, IEntity<TId, TEntity>
  where TDto : class, IEntityDto<TId, TDto>, new()
{
  /// <summary>
  /// All reads and writes go through this sender as command objects; the controller never touches
  /// storage itself.
  /// </summary>
  protected readonly ISender _sender;
  /// <summary>
  /// Supplies the TEntity/TDto mapper that each action fetches again on every request.
  /// </summary>
  protected readonly IMapperResolver _mapperResolver;
  protected BaseEntityController(ISender sender, IMapperResolver mapperResolver)
  {
    _sender = sender;
    _mapperResolver = mapperResolver;
  }

  /// <summary>
  /// Retrieves entities updated since a specified date (URL component)
  /// </summary>
  ///
  /// <remarks>
  /// A collection of entities and deleted entities is the returned result if successful.
  /// </remarks>
  ///
  /// <response code="200">OK. Returns a collection of entities and deleted entities.</response>
  /// <response code="400">Bad Request. Returned when problems are encountered parsing date.</response>
  [HttpGet("updated-since/{date?}")]
  public virtual async Task<ActionResult<EntityUpdatedSinceDateDto<TId, TDto>>> UpdatedSince([FromRoute] DateTimeOffset? date)
  {
    // The route segment is optional, so a request without a date passes null straight to the
    // command and leaves its meaning to the handler.
    var updated = await _sender.Send(new FetchUpdatedSinceDateCommand<TId, TEntity>(date));
    var mapper = _mapperResolver.GetMapper<TEntity, TDto>();

    return new EntityUpdatedSinceDateDto<TId, TDto>
    {
      Date = updated.Date,
      Updated = [.. updated.Updated.Select(mapper.Project)],
      Deleted = updated.Deleted
    };
  }

  /// <summary>
  /// Retrieves a paginated list of entities for the specified <see cref="TEntity"/> type.
  /// </summary>
  ///
  /// <remarks>
  /// A collection of entities is the returned result if successful.
  /// </remarks>
  ///
  /// <response code="200">OK. Returns a paginated list of entities.</response>
  [HttpGet]
  public virtual async Task<ActionResult<PagedResponse<TDto>>> Fetch(HttpRequest request, [FromQuery(Name = "page_number")] int? pageNumber, [FromQuery(Name = "page_size")] int? pageSize, [FromQuery(Name = "sort_by")] string? sortBy, [FromQuery(Name = "ascending")] bool? ascending, [FromQuery(Name = "search_by")] string? searchBy)
  {
    var mapper = _mapperResolver.GetMapper<TEntity, TDto>();
    // A paging filter is built when either query value is present: page_number=2 alone gives
    // PaginationFilter(2, null), and sending neither gives null, so the command receives no paging
    // at all.
    var paginationFilter = pageNumber.HasValue || pageSize.HasValue
      ? new PaginationFilter(pageNumber, pageSize)
      : null;
    return (await _sender
      .Send(new FindManyEntityCommand<TId, TEntity>(paginationFilter, sortBy, ascending, searchBy)))
      .OkPagedResponse<TId, TEntity, TDto>(mapper);
  }

  /// <summary>
  /// Retrieves a paginated list of entities for the specified <see cref="TEntity"/> type and filters.
  /// </summary>
  ///
  /// <remarks>
  /// A collection of entities is the returned result if successful.
  /// </remarks>
  ///
  /// <response code="200">OK. Returns a paginated list of entities.</response>
  [HttpGet("filter")]
  public virtual async Task<ActionResult<PagedResponse<TDto>>> Filter(HttpRequest request, [FromBody] IEnumerable<Filter>? filter, [FromQuery(Name = "page_number")] int? pageNumber, [FromQuery(Name = "page_size")] int? pageSize, [FromQuery(Name = "sort_by")] string? sortBy, [FromQuery(Name = "ascending")] bool? ascending, [FromQuery(Name = "search_by")] string? searchBy)
  {
    var mapper = _mapperResolver.GetMapper<TEntity, TDto>();
    var paginationFilter = pageNumber.HasValue || pageSize.HasValue
      ? new PaginationFilter(pageNumber, pageSize)
      : null;
    // The same flow as Fetch, but the filter list from the body is also forwarded, and a missing
    // body reaches the command as null.
    return (await _sender
      .Send(new FindManyEntityCommand<TId, TEntity>(paginationFilter, sortBy, ascending, searchBy, filter)))
      .OkPagedResponse<TId, TEntity, TDto>(mapper);
  }

  /// <summary>
  /// Retrieves an entity of type <see cref="TEntity"/> with the specified identifier.
  /// </summary>
  /// <param name="id">The unique identifier of the entity to be found.</param>
  /// <returns>An <see cref="ActionResult"/> containing the found entity if found, or an error status.</returns>
  [HttpGet("{id}")]
  public virtual async Task<ActionResult<TDto>> Find([FromRoute] TId id)
  {
    var mapper = _mapperResolver.GetMapper<TEntity, TDto>();
    ErrorOr<TEntity> entity = await _sender
      .Send(new FindEntityCommand<TId, TEntity>(id));

    // Then projects only a successful entity; an error result skips the mapper and reaches the
    // response helper unchanged.
    return ErrorOrOkResponse(entity.Then(mapper.Project));
  }

  /// <summary>
  /// Creates and persists a new entity in source store.
  /// </summary>
  /// <param name="dto">The entity to be persisted.</param>
  /// <returns>Returns a response containing the created entity on success, or error details on failure.</returns>
  [HttpPost]
  public virtual async Task<ActionResult<TDto>> Create([FromBody] TDto dto)
  {
    var mapper = _mapperResolver.GetMapper<TEntity, TDto>();
    // The DTO becomes an entity before the command is sent, so the command handler never sees the
    // transfer type.
    TEntity entity = mapper.Build(dto);
    // Then here continues the awaited command result, so the DTO is built only when creation
    // succeeded.
    ErrorOr<TDto> response = await _sender
      .Send(new CreateEntityCommand<TId, TEntity>(entity))
      .Then(mapper.Project);
    return ErrorOrOkResponse(response);
  }

  /// <summary>
  /// Modifies and persists an existing entity in source store
  /// </summary>
  /// <param name="id">Unique identifier of the entity to be updated.</param>
  /// <param name="dto">The entity information to be updated and persisted.</param>
  /// <returns>Returns a response containing the updated entity on success, or error details on failure.</returns>
  [HttpPut("{id}")]
  public virtual async Task<ActionResult<TDto>> Modify([FromRoute] TId id, [FromBody] TDto dto)
  {
    var mapper = _mapperResolver.GetMapper<TEntity, TDto>();
    // The route id names the record, whatever id the body carries.
    dto.Id = id;
    ErrorOr<TEntity> modified = await _sender
      .Send(new ModifyEntityCommand<TId, TEntity>(mapper.Build(dto)));
    return ErrorOrOkResponse(modified.Then(mapper.Project));
  }

  /// <summary>
  /// Updates an existing entity or inserts a new one if the entity does not exist.
  /// </summary>
  /// <param name="dto">The entity to be updated or inserted.</param>
  /// <returns>Returns a response containing the updated or inserted entity on success, or error details on failure.</returns>
  [HttpPatch]
  public virtual async Task<ActionResult<TDto>> Upsert([FromBody] TDto dto)
  {
    var mapper = _mapperResolver.GetMapper<TEntity, TDto>();
    TEntity entity = mapper.Build(dto);

    // An id equal to default(TId) picks create, otherwise update: for an int key, 0 creates a
    // record and 42 updates record 42, for a Guid key, Guid.Empty creates one, and for a string
    // key, a missing (null) id creates one.
    ErrorOr<TEntity> response = EqualityComparer<TId>.Default.Equals(entity.Id, default)
      ? await _sender
        .Send(new CreateEntityCommand<TId, TEntity>(entity))
      : await _sender
        .Send(new ModifyEntityCommand<TId, TEntity>(entity));

    return ErrorOrOkResponse(response.Then(mapper.Project));
  }

  /// <summary>
  /// Synchronizes a collection of entities by creating new records or updating existing ones.
  /// </summary>
  ///
  /// <response code="200">OK. Collection of updated entities.</response>
  /// <response code="400">Returned when problems are encountered updating entities.</response>
  [HttpPatch("many")]
  public virtual async Task<ActionResult<IEnumerable<TDto>>> UpsertMany([FromBody] IEnumerable<TDto> dtos)
  {
    var mapper = _mapperResolver.GetMapper<TEntity, TDto>();
    // Select is lazy, so Build runs for each DTO only when the sync handler enumerates this
    // sequence, and again on every further enumeration.
    var entities = dtos.Select(dto => mapper.Build(dto));

    ErrorOr<IEnumerable<TEntity>> results = await _sender
      .Send(new UpsertManyEntityCommand<TId, TEntity>(entities));
    // The projection is also lazy, so each record is turned into a DTO only when the result is
    // enumerated, after the command has finished.
    return ErrorOrOkResponse(results.Then(records => records.Select(record => mapper.Project(record))));
  }

  /// <summary>
  /// Deletes an entity with the specified identifier.
  /// </summary>
  /// <param name="id">The unique identifier of the entity to be deleted.</param>
  /// <param name="softDelete">Exclude entity from query by toggling soft deleted flag on.</param>
  /// <returns>An <see cref="ActionResult"/> containing the name of the deleted entity if deleted, or an error status.</returns>
  [HttpDelete("{id}")]
  public virtual async Task<ActionResult<string>> Delete([FromRoute] TId id, [FromQuery] bool softDelete = false)
  {
    // softDelete comes from the query string and is false when absent, and the string the command
    // returns goes back as the accepted response body.
    ErrorOr<string> name = await _sender.Send(new DeleteEntityCommand<TId, TEntity>(id, softDelete));
    return ErrorOrAcceptedResponse(name);
  }

  /// <summary>
  /// Batch deletes entities with the specified identifier.
  /// </summary>
  /// <param name="ids">The collection of entity identifiers.</param>
  /// <param name="softDelete">Exclude entities from query by toggling soft deleted flag on.</param>
  /// <returns>An <see cref="ActionResult"/> containing boolean success or error status.</returns>
  [HttpDelete("many")]
  public virtual async Task<ActionResult<BatchResult>> DeleteMany([FromBody] IEnumerable<TId> ids, [FromQuery] bool softDelete = false)
  {
    // The value from a successful delete is dropped and replaced by a BatchResult with Success set
    // to true, while any error passes through Then to the response unchanged.
    ErrorOr<BatchResult> batch = await _sender
      .Send(new DeleteManyEntityCommand<TId, TEntity>(ids, softDelete))
      .Then(deleted => new BatchResult { Success = true });
    return ErrorOrAcceptedResponse(batch);
  }
}
