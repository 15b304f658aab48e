/*
 * Maps ErrorOr operation results and raw payloads onto typed ActionResult responses for derived
 * controllers. The three ErrorOr wrappers for ok, created and accepted share one shape:
 * SwitchFirst picks a success helper or maps the first error's ErrorType to an error helper, and
 * the untyped result is then rebuilt as ActionResult<TValue>. ErrorOrNoContent follows the same
 * mapping but discards the success value. All helpers delegate to Results and fix the content type
 * to "application/json".
 */
using WatsonWebserver.Core;
using ErrorOr;
using Valnotia.CleanCore.Server.Lite.Models;

namespace Valnotia.CleanCore.Server.Lite.Controllers;

/// <summary>
/// Abstract, so endpoints inherit the protected helpers rather than instantiating this class; it
/// holds no state besides HttpContext.
/// </summary>
public abstract class ApiController
{
    /// <summary>
    /// The null! initializer only silences the nullable warning, so the property stays null until
    /// something assigns it; nothing in this class reads it.
    /// </summary>
    public HttpContextBase HttpContext { get; set; } = null!;
    
    /// <summary>
    /// Converte un risultato in un'actionResult a partire da un risultato ErrorOr
    /// </summary>
    /// <param name="result">Risultato dell'errorOr</param>
    /// <returns>ActionResult associato al tipo di errore</returns>
    protected ActionResult<TValue> ErrorOrOkResponse<TValue>(ErrorOr<TValue> result)
    {
        // Initial value so the variable is definitely assigned before the lambdas capture and
        // overwrite it; SwitchFirst always runs exactly one branch.
        ActionResult response = Results.BadRequest(new ValidationErrorResponse(), "application/json");
        // SwitchFirst passes only the first error, so with errors [Validation, NotFound] the
        // response is BadRequest carrying the Validation Error and the NotFound error is dropped.
        // Unexpected, Failure and any other ErrorType value all fall to UnprocessableEntity.
        result.SwitchFirst(
            value =>  response = this.Ok(value),
            error => response = error.Type switch
            {
                ErrorType.Conflict => this.Conflict(error),
                ErrorType.NotFound => this.NotFound(error),
                ErrorType.Validation => this.BadRequest(error),
                ErrorType.Unexpected => this.UnprocessableEntity(error),
                ErrorType.Failure => this.UnprocessableEntity(error),
                _ => this.UnprocessableEntity(error)
            });

        // The error arms yield results typed on Error, not TValue, so the status code, content
        // type and payload are copied into a new ActionResult<TValue> to give one return type for
        // both branches.
        return new ActionResult<TValue>(response.ContentType, response.Payload, response.StatusCode);
    }
    /// <summary>
    /// Converte un risultato in un'actionResult a partire da un risultato ErrorOr
    /// </summary>
    /// <param name="result">Risultato dell'errorOr</param>
    /// <returns>ActionResult associato al tipo di errore</returns>
    protected ActionResult<TValue> ErrorOrCreatedResponse<TValue>(ErrorOr<TValue> result)
    {
        // Same capture-and-overwrite default as in ErrorOrOkResponse.
        ActionResult response = Results.BadRequest(new ValidationErrorResponse(), "application/json");
        // Identical error mapping to ErrorOrOkResponse; only the success branch differs, using
        // Created.
        result.SwitchFirst(
            value =>  response = this.Created(value),
            error => response = error.Type switch
            {
                ErrorType.Conflict => this.Conflict(error),
                ErrorType.NotFound => this.NotFound(error),
                ErrorType.Validation => this.BadRequest(error),
                ErrorType.Unexpected => this.UnprocessableEntity(error),
                ErrorType.Failure => this.UnprocessableEntity(error),
                _ => this.UnprocessableEntity(error)
            });

        // Same rewrap into ActionResult<TValue> as in ErrorOrOkResponse, so callers get one type
        // whether creation succeeded or failed.
        return new ActionResult<TValue>(response.ContentType, response.Payload, response.StatusCode);
    }
    /// <summary>
    /// Converte un risultato in un'actionResult a partire da un risultato ErrorOr
    /// </summary>
    /// <param name="result">Risultato dell'errorOr</param>
    /// <returns>ActionResult associato al tipo di errore</returns>
    protected ActionResult<TValue> ErrorOrAcceptedResponse<TValue>(ErrorOr<TValue> result)
    {
        // Same capture-and-overwrite default as in the other wrappers.
        ActionResult response = Results.BadRequest(new ValidationErrorResponse(), "application/json");
        // Identical error mapping; the success value becomes an Accepted response.
        result.SwitchFirst(
            value =>  response = this.Accepted(value),
            error => response = error.Type switch
            {
                ErrorType.Conflict => this.Conflict(error),
                ErrorType.NotFound => this.NotFound(error),
                ErrorType.Validation => this.BadRequest(error),
                ErrorType.Unexpected => this.UnprocessableEntity(error),
                ErrorType.Failure => this.UnprocessableEntity(error),
                _ => this.UnprocessableEntity(error)
            });

        // Rewraps the chosen response into ActionResult<TValue>, as the other typed wrappers do.
        return new ActionResult<TValue>(response.ContentType, response.Payload, response.StatusCode);
    }
    
    /// <summary>
    /// Converte un risultato in un'actionResult a partire da un risultato ErrorOr
    /// </summary>
    /// <param name="result">Risultato dell'errorOr</param>
    /// <returns>ActionResult associato al tipo di errore</returns>
    protected ActionResult ErrorOrNoContent(ErrorOr<object> result)
    {
        // Takes ErrorOr<object> because the success value is ignored; callers wrap whatever they
        // have as object.
        ActionResult response = Results.BadRequest(new ValidationErrorResponse(), "application/json");
        // The success branch discards its value and builds a NoContent response; errors map
        // exactly as in the typed wrappers.
        result.SwitchFirst(
            _ =>  response = this.NoContent(),
            error => response = error.Type switch
            {
                ErrorType.Conflict => this.Conflict(error),
                ErrorType.NotFound => this.NotFound(error),
                ErrorType.Validation => this.BadRequest(error),
                ErrorType.Unexpected => this.UnprocessableEntity(error),
                ErrorType.Failure => this.UnprocessableEntity(error),
                _ => this.UnprocessableEntity(error)
            });

        // No rewrap is needed because the method returns the untyped ActionResult.
        return response;
    }
    
    #region OkResults

    /// <summary>
    /// WebApi Success
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> Ok<T>(T payload)
    {
        // Every helper below passes "application/json" as the content type, so derived controllers
        // never pick it themselves.
        return Results.Ok(payload, "application/json");
    }
    /// <summary>
    /// WebApi Success
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> Created<T>(T payload)
    {
        return Results.Created(payload, "application/json");
    }
    /// <summary>
    /// WebApi Success
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> Accepted<T>(T payload)
    {
        return Results.Accepted(payload, "application/json");
    }
    /// <summary>
    /// WebApi Success
    /// </summary>
    protected ActionResult NoContent()
    {
        // Passes no payload, only the JSON content type.
        return Results.NoContent("application/json");
    }
    #endregion
    
    #region ErrorResults

    /// <summary>
    /// Risorsa non trovata
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> NotFound<T>(T payload)
    {
        // Used by the ErrorOr wrappers for ErrorType.NotFound, with the Error itself as payload.
        return Results.NotFound(payload, "application/json");
    }
    /// <summary>
    /// Richiesta non valida
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> BadRequest<T>(T payload)
    {
        // Used by the wrappers for ErrorType.Validation.
        return Results.BadRequest(payload, "application/json");
    }
    /// <summary>
    /// Risorsa in conflitto
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> Conflict<T>(T payload)
    {
        // Used by the wrappers for ErrorType.Conflict.
        return Results.Conflict(payload, "application/json");
    }
    /// <summary>
    /// Errore interno della webapi
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> InternalServerError<T>(T payload)
    {
        // Not reached by the ErrorOr wrappers; derived controllers call it directly.
        return Results.InternalServerError(payload, "application/json");
    }
    /// <summary>
    /// WebApi non autorizzata
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> Unauthorized<T>(T payload)
    {
        // Calls Results.UnAuthorized, whose capitalization differs from this helper's name.
        return Results.UnAuthorized(payload, "application/json");
    }
    /// <summary>
    /// WebApi vietata
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> Forbidden<T>(T payload)
    {
        return Results.Forbidden(payload, "application/json");
    }
    /// <summary>
    /// WebApi content non accettato
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> NotAcceptable<T>(T payload)
    {
        return Results.NotAcceptable(payload, "application/json");
    }
    /// <summary>
    /// WebApi content type non supportato
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> UnsupportedMediaType<T>(T payload)
    {
        return Results.UnsupportedMediaType(payload, "application/json");
    }
    /// <summary>
    /// Entità non processabile
    /// </summary>
    /// <param name="payload">Payload di risposta</param>
    protected ActionResult<T> UnprocessableEntity<T>(T payload)
    {
        // Fallback target of the wrappers for Unexpected, Failure and every unlisted ErrorType.
        return Results.UnprocessableEntity(payload, "application/json");
    }
    #endregion
}
