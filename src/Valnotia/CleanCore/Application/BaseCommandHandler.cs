/*
 * Holds the shared steps behind every entity command. Each Process method logs the request, calls
 * one operation on the injected data source and, through ErrorOr's Then and Else chains, logs
 * every error of a failed result and passes the errors back unchanged. UpdateAsync, CreateAsync
 * and DeleteAsync also wrap the call in a try block that turns any thrown exception into an
 * application error. The Process methods that call the data source directly let exceptions reach
 * the caller. All steps except the fetch-since one are virtual, so a subclass can replace a single
 * step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.Extensions.Logging;
using Valnotia.CleanCore.Application.Commands;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Valnotia.CleanCore.Domain.Entities;

/// <summary>
/// Gestore di comandi per operazioni su entità.
/// </summary>
public abstract class BaseCommandHandler<TId, TEntity>
    where TId : IEquatable<TId>
    where TEntity : class, IEntity<TId, TEntity>
{
    /// <summary>
    /// Every operation goes through this data source; it is set once in the constructor and shared
    /// with subclasses.
    /// </summary>
    protected readonly IBaseEntityDatasource<TId, TEntity> _context;
    protected readonly ILogger _logger;
    public BaseCommandHandler(IBaseEntityDatasource<TId, TEntity> context, ILogger logger)
    {
        _context = context;
        _logger = logger;
    }

    #region Helper


    /// <summary>
    /// On success the updated entity is logged and returned. On failure LogError writes each error
    /// and the same errors are returned. A thrown exception is logged together with the entity and
    /// returned as an unexpected application error carrying the exception's message and data.
    /// </summary>
    protected virtual async Task<ErrorOr<TEntity>> UpdateAsync(TEntity entity, CancellationToken cancellationToken)
    {
        try
        {
            // Log the entity update operation
           
            _logger.LogInformation("Updating entity {entity}", entity);
            return await _context.Update(entity)
                .Then(c => LogInformation(c, "Converted Entity {entity} to dto", c))
                .Else<TEntity>(LogError);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,"Error updating entity {entity}", entity);
            // Handle any unexpected exceptions and return a failure response
            return CleanCoreErrors.ApplicationUnexpectedError(ex.Message, ex.Data);
        }
    }

    /// <summary>
    /// Follows the same flow as UpdateAsync but adds the entity through the data source instead of
    /// updating it.
    /// </summary>
    protected virtual async Task<ErrorOr<TEntity>> CreateAsync(TEntity entity, CancellationToken cancellationToken)
    {
        try
        {
            // Log the entity create operation 
            
            _logger.LogInformation("Creating entity {entity}", entity);
            return await _context.Add(entity)
                .Then(c => LogInformation(c, "Converted Entity {entity} to dto", c))
                .Else<TEntity>(LogError);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating entity {entity}", entity);
            // Handle any unexpected exceptions and return a failure response
            return CleanCoreErrors.ApplicationUnexpectedError(ex.Message, ex.Data);
        }
    }

    /// <summary>
    /// The data source deletes by the entity's Id, and its own result value is discarded by the
    /// first Then. A successful call therefore returns the entity that was passed in, not a copy
    /// reloaded from the store.
    /// </summary>
    protected virtual async Task<ErrorOr<TEntity>> DeleteAsync(TEntity entity, bool softDelete, CancellationToken cancellationToken)
    {
        try
        {
            // Log the entity delete operation 
            
            _logger.LogInformation("Deleting entity {entity}", entity);
            return await _context.Delete(entity.Id, softDelete)
                .Then(_ => entity)
                .Then(c => LogInformation(c, "Converted Entity {entity} to dto", c))
                .Else<TEntity>(LogError);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting entity {entity}", entity);
            // Handle any unexpected exceptions and return a failure response
            return CleanCoreErrors.ApplicationUnexpectedError(ex.Message, ex.Data);
        }
    }

    /// <summary>
    /// Works as a Then step: it writes the message with its arguments and returns the value wrapped
    /// in ErrorOr, so the chain keeps its success value.
    /// </summary>
    protected virtual ErrorOr<TValue> LogInformation<TValue>(TValue result, string message, params object[] args)
    {
        _logger.LogInformation(message, args);
        return result;
    }

    /// <summary>
    /// Works as an Else step: it writes one line per error in the form code: description and
    /// returns the same list, so the failure result is unchanged. An empty list logs nothing.
    /// </summary>
    protected List<Error> LogError(List<Error> errors)
    {
        foreach (Error error in errors)
        {
            _logger.LogError("{code}: {description}", error.Code, error.Description);
        }
        return errors;
    }

    #endregion
    /// <summary>
    /// The upsert goes through UpdateAsync alone; no separate create step is taken here.
    /// </summary>
    protected virtual async Task<ErrorOr<TEntity>> ProcessUpsertEntityAsync(UpsertEntityCommand<TId,TEntity> request, CancellationToken cancellationToken)
    {
        // Extract the entity from the request
        var entity = request.Entity;

        // Perform the update operation using the base Update method

        return await UpdateAsync(entity, cancellationToken);
    }
    /// <summary>
    /// Sends all ids and the soft-delete flag to the data source in one call. A success returns the
    /// data source's BatchResult unchanged. No try block wraps this call, so exceptions propagate.
    /// </summary>
    protected virtual async Task<ErrorOr<BatchResult>> ProcessDeleteEntitiesAsync(DeleteManyEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        // Log the command processing start
        _logger.LogInformation("Deleting entities with ids {ids}", request.Ids);


        // Perform the delete operation using the base Delete method

        return await _context.DeleteMany(request.Ids, request.SoftDelete)
            .Else<BatchResult>(LogError);
    }


    /// <summary>
    /// The request is logged here and the entity is logged again inside CreateAsync. Failures pass
    /// through LogError both in CreateAsync and in the Else below, so each error is written twice.
    /// </summary>
    protected virtual async Task<ErrorOr<TEntity>> ProcessCreateEntityAsync(CreateEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        // Log the command processing start
        _logger.LogInformation("Creating entity {entity}", request.Entity);

        // Extract the entity from the request
        var entity = request.Entity;

        // Perform the create operation using the base CreateAsync method
        return await CreateAsync(entity,cancellationToken)
            .Else<TEntity>(LogError);
    }

    /// <summary>
    /// Calls the data source's Update directly rather than UpdateAsync, so there is no success log
    /// and no exception handling on this path.
    /// </summary>
    protected virtual async Task<ErrorOr<TEntity>> ProcessModifyCommandAsync(ModifyEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        // Log the command processing start
        _logger.LogInformation("Modifying entity {entity}", request.Entity);

        // Extract the entity from the request
        var entity = request.Entity;

        // Perform the update operation using the data source Update method
        return await _context.Update(entity)
            .Else<TEntity>(LogError);
    }

    /// <summary>
    /// Only the id is needed here, not the entity, and the data source's string result is returned
    /// as it is.
    /// </summary>
    protected virtual async Task<ErrorOr<string>> ProcessDeleteCommandAsync(DeleteEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        // Log the command processing start
        _logger.LogInformation("Deleting entity with id {id}", request.Id);


        // Perform the delete operation using the data source Delete method
        return await _context.Delete(request.Id, request.SoftDelete)
            .Else<string>(LogError);
    }

    /// <summary>
    /// The result is not wrapped in ErrorOr: the paged response comes straight from the data
    /// source. The sort field is passed through without being logged.
    /// </summary>
    protected virtual async Task<PagedResponse<TEntity>> ProcessFindManyCommandAsync(FindManyEntityCommand<TId, TEntity> request)
    {
        // Extract relevant filters and search criteria from the request
        var filter = request.Filter;
        var searchBy = request.SearchBy;
        var ascending = request.Ascending;
        var paginationFilter = request.PaginationFilter;




        _logger.LogInformation("Fetching many entities.\n"
            +"\t\tFilter: {filter}\n"
            +"\t\tSearchBy: {searchby}\n"
            + "\t\tAscending: {ascending}\n"
            + "\t\tPagination Filter: {pagination}\n"
            + "\t\tIncludes: {includes}"
            , filter, searchBy, ascending, paginationFilter, request.Includes);
        // Call the base FindMany method with the processed parameters
        return await _context.FindMany(paginationFilter, request.SortBy, ascending, searchBy, filter, request.Includes);
    }

    /// <summary>
    /// Looks up the entity by id with the requested includes; a failed lookup has its errors logged
    /// and returned.
    /// </summary>
    protected virtual async Task<ErrorOr<TEntity>> ProcessFindCommandAsync(FindEntityCommand<TId, TEntity> request)
    {
        // Log the command processing start
        _logger.LogInformation("Finding entity {id}", request.Id);

        return await _context.FindById(request.Id, request.Includes)
            .Else<TEntity>(LogError);
    }

    /// <summary>
    /// This method is not virtual, and the data source's result is returned without any error
    /// handling.
    /// </summary>
    protected async Task<EntityUpdatedSinceDate<TId, TEntity>> ProcessFetchUpdatedSinceCommandAsync(FetchUpdatedSinceDateCommand<TId, TEntity> request)
    {
        _logger.LogInformation("Fetching entities updated since {updatedSinceDate}", request.UpdatedSinceDate);
        return await _context.FetchUpdatedSince(request.UpdatedSinceDate);
    }

    /// <summary>
    /// Sends the whole collection to the data source's UpdateMany in one call, using the same
    /// update path as the single upsert.
    /// </summary>
    protected virtual async Task<ErrorOr<IEnumerable<TEntity>>> ProcessUpsertManyEntitiesAsync(UpsertManyEntityCommand<TId, TEntity> request, CancellationToken cancellationToken)
    {
        return await _context.UpdateMany(request.Entities)
            .Else<IEnumerable<TEntity>>(LogError);
    }
}
