/*
 * Builds ErrorOr Error values for domain, application and infrastructure failures, each with a
 * dotted code, an English description and, for parameterized errors, a metadata dictionary. Every
 * code is a prefix constant plus a suffix, and that same dotted string is the key of the matching
 * text in CleanCoreErrorsResources, whose {0}, {1} placeholders line up with the positional
 * arguments GetMetadata stores under ParamsKey. Caller-supplied IDictionary data is first
 * flattened to string keys by CreateMetadata, and Params is set on top of it. Parameterless errors
 * are expression-bodied properties, so each read builds a new Error; the class holds only
 * constants and no mutable state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using ErrorOr;
using Valnotia.CleanCore.Errors;

namespace System;

/// <summary>
/// Clean Core error catalog.
/// </summary>
public static class CleanCoreErrors
{
    /// <summary>
    /// Root prefix for the domain layer, used directly by DomainConcurrencyError,
    /// DomainUnexpectedError, DomainUpdateMissingIdError and DeletedEntityError. The nested
    /// prefixes below are concatenated from the roots at compile time, so changing a root renames
    /// every code under it.
    /// </summary>
    private const string _domain = "CleanCore.Domain";
    /// <summary>
    /// Application-layer root; the QueryValidator, QuerySecurity, Http and Synchronization prefixes
    /// are built on it, and so are plain application codes such as SecureQueryError and
    /// RemoteQueryError.
    /// </summary>
    private const string _application = "CleanCore.Application";
    /// <summary>
    /// Infrastructure-layer root, used directly for codes like EntityNotFoundError,
    /// FindByNullIdError and TenantNotFoundError, and as the base of the Tabular, EFCore and
    /// Elasticsearch prefixes.
    /// </summary>
    private const string _infrastructure = "CleanCore.Infrastructure";
    /// <summary>
    /// Compile-time concatenation gives "CleanCore.Application.QueryValidator", so
    /// SkipNegativeError's code becomes "CleanCore.Application.QueryValidator.SkipNegativeError",
    /// the exact key its resource string is looked up with; renaming a segment here breaks that
    /// pairing.
    /// </summary>
    private const string _queryValidator = _application + ".QueryValidator";
    /// <summary>
    /// Codes under this prefix cover depth, type, property, operator and method restrictions on
    /// queries, and all of them are created as Validation errors.
    /// </summary>
    private const string _querySecurity = _application + ".QuerySecurity";
    /// <summary>
    /// Tabular hangs off the infrastructure root, giving "CleanCore.Infrastructure.Tabular".
    /// </summary>
    private const string _tabular = _infrastructure + ".Tabular";
    /// <summary>
    /// Http, like QueryValidator, QuerySecurity and Synchronization, sits under the application
    /// root, while EFCore and Elasticsearch below sit under infrastructure.
    /// </summary>
    private const string _http = _application + ".Http";
    /// <summary>
    /// All synchronization errors are Failure except SynchronizationLocalPendingChangesError, which
    /// is a Conflict carrying the pending count as its single Params entry.
    /// </summary>
    private const string _synchronization = _application + ".Synchronization";
    /// <summary>
    /// The casing here is kept in the code string, giving
    /// "CleanCore.Infrastructure.EFCore.EfCoreDbUpdateError", which must match the resource key
    /// character for character.
    /// </summary>
    private const string _efcore = _infrastructure + ".EFCore";
    /// <summary>
    /// Only ElasticsearchError uses this prefix; its Params are [index, debugInformation], in the
    /// order of the {0} and {1} placeholders of its text.
    /// </summary>
    private const string _elasticsearch = _infrastructure + ".Elasticsearch";
    /// <summary>
    /// Metadata dictionary key used to attach the rendering arguments array (positional placeholder substitution) to an error instance.
    /// </summary>
    public const string ParamsKey = "Params";

    /// <summary>
    /// Builds the metadata for every parameterized error: a fresh dictionary holding the caller's
    /// entries, if any, plus the positional arguments under ParamsKey. Only the unexpected-error,
    /// concurrency and EFCore factories pass existing data. The args array is stored as given, so
    /// new[] { message } is stored as a string[], accepted as object[] through array covariance,
    /// while a collection expression such as [domainName, id] produces an object[].
    /// </summary>
    private static Dictionary<string, object>
    GetMetadata(object[] args, IDictionary existing = null)
    {
        // CreateMetadata returns null only for a null input, in which case an empty dictionary is
        // started here; otherwise it returns a new dictionary, so the caller's own dictionary is
        // never modified by this method.
        var md = CreateMetadata(existing) ?? new Dictionary<string, object>();
        // Assigned after copying, so a "Params" entry in the caller's data is overwritten rather
        // than kept; for example data {"Params": "x", "Table": "Orders"} ends as {"Params": args,
        // "Table": "Orders"}.
        md[ParamsKey] = args;
        // Each factory hands this dictionary straight to the ErrorOr factory as the error's
        // metadata.
        return md;
    }

    /// <summary>
    /// Error indicating a concurrency conflict in the domain.
    /// Represents conflicts that can arise during concurrent operations.
    /// </summary>
    /// <param name="domainName">The name of the domain where the conflict occurs.</param>
    /// <param name="id">The ID of the entity that is conflicting.</param>
    /// <param name="metadata">
    /// Additional metadata providing more context about the conflict.
    /// </param>
    public static Error
    DomainConcurrencyError(
        string domainName,
        object id,
        Dictionary<string, object> metadata)
    => Error.Conflict(
        _domain + ".DomainConcurrencyError",
        $"A concurrency conflict occurred in domain '{domainName}' for entity with ID '{id}'.",
        GetMetadata([domainName, id], metadata));

    /// <summary>
    /// Error indicating that a secure query feature is not supported by the infrastructure implementation.
    /// This error helps identify situations where the infrastructure does not support certain security features in query processing.
    /// </summary>
    /// <param name="infrastructureImplementation">The infrastructure layer implementation where the error occurred.</param>
    /// <param name="feature">The specific secure query feature that is not supported (e.g. "RemoteToLocalQuerying", "LocalToRemoteQueryValidating", etc.).</param>
    public static Error
    InfrastructureSecureQueryNotSupported(
        string infrastructureImplementation,
        string feature)
    => Error.Forbidden(
        _infrastructure + ".InfrastructureSecureQueryNotSupported",
        $"The infrastructure implementation '{infrastructureImplementation}' does not support secure query feature '{feature}'.",
        GetMetadata(new[] { infrastructureImplementation, feature }));

    /// <summary>
    /// Error indicating failure to create a local expression derived from a remote one.
    /// </summary>
    /// <returns>The error instance.</returns>
    public static Error
    SecureQueryLocalExpressionCreationFailed()
        => Error.Failure(
            _application + ".SecureQueryLocalExpressionCreationFailed",
            $"Failed to create local expression from remote expression.");

    /// <summary>
    /// Creates a generic application failure caused by a security evaluation step throwing.
    /// </summary>
    public static Error
    SecureQueryError(string message)
    => Error.Failure(
        _application + ".SecureQueryError",
        $"A security error occurred while executing the query. Message: {message}",
        GetMetadata(new[] { message }));

    /// <summary>
    /// Generic error produced when the remote query returns an issue but no specific details are available.
    /// </summary>
    public static Error RemoteQueryError => Error.Failure(
        _application + ".RemoteQueryError",
        "An error occurred while executing the remote query.");

    /// <summary>
    /// Error indicating that the tenant was not found.
    /// </summary>
    /// <returns>The error instance.</returns>
    public static Error
    TenantNotFoundError => Error.NotFound(
        _infrastructure + ".TenantNotFoundError",
        $"Tenant not found.");

    /// <summary>
    /// Error indicating that the entity was not found.
    /// </summary>
    /// <returns>The error instance</returns>
    public static Error EntityNotFoundError(string entityName, object id)
    => Error.NotFound(
        _infrastructure + ".EntityNotFoundError",
        $"Entity of type '{entityName}' with ID '{id}' was not found.",
        GetMetadata([entityName, id]));

    /// <summary>
    /// Error indicating that no specific query validator has been defined for the corresponding entity. Validation cannot proceed.
    /// </summary>
    /// <param name="entityTypeName">The name of the entity type lacking a query validator.</param>
    /// <returns>The error instance</returns>
    public static Error
    QueryValidatorNotFoundForEntityError(string entityTypeName)
    => Error.NotFound(
        _queryValidator + ".QueryValidatorNotFoundForEntityError",
        $"No query validator is configured for the entity type '{entityTypeName}'.",
        GetMetadata(new[] { entityTypeName }));

    /// <summary>
    /// Error encountered when attempting a search operation using a key identification value that holds the null reference.
    /// </summary>
    /// <param name="entityName">The name of defined entity class where the search occured.</param>
    /// <param name="id">The null input element serving as the requested lookup identifier.</param>
    /// <returns>An Error instance signaling the invalid lookup target status.</returns>
    public static Error
    FindByNullIdError(
        string entityName = null,
        object id = default)
    => Error.Validation(
        _infrastructure + ".FindByNullIdError",
        $"The identifier provided for the find operation on entity '{entityName}' is null. Id: {id}",
        GetMetadata([entityName, id]));

    /// <summary>
    /// Creates an application-layer error wrapping an <see cref="HttpRequestException"/>.
    /// The underlying <see cref="HttpRequestException.StatusCode"/> (when set) drives the resulting
    /// error type via <see cref="HttpGenericStatusCodeError(int, string)"/>; otherwise status code
    /// <c>500</c> is assumed. The exception message is passed along.
    /// </summary>
    /// <param name="ex">The originating <see cref="HttpRequestException"/> (e.g. caught while consuming a remote service).</param>
    /// <returns>An <see cref="Error"/> describing the HTTP failure.</returns>
    /// <seealso cref="HttpGenericStatusCodeError(int, string)"/>
    public static Error
    HttpRequestError(HttpRequestException ex)
    => HttpGenericStatusCodeError(
        ex.StatusCode is HttpStatusCode sc ? (int)sc : 500,
        ex.Message);

    /// <summary>
    /// Maps an HTTP status code to the matching Clean Core error type.
    /// The metadata returned by this method carries the <c>statusCode</c> and optional
    /// <c>message</c> in the standard <c>Params</c> envelope of the new error model.
    /// </summary>
    /// <param name="statusCode">The HTTP response status code (e.g. <c>400</c>, <c>401</c>, <c>404</c>, <c>500</c>).</param>
    /// <param name="message">
    /// Optional human-readable error message. When <see langword="null"/>, a canned default is used based
    /// on the status code; for unknown codes the resulting error message defaults to <c>An HTTP error occurred with status code {statusCode}.</c>.
    /// </param>
    /// <returns>
    /// An <see cref="Error"/>:
    /// <list type="bullet">
    /// <item><description>400 → conflict (<c>Conflict</c>) - <c>CleanCore.Application.Http.HttpGenericStatusCodeError.BadRequest</c></description></item>
    /// <item><description>401 → <c>Unauthorized</c></description></item>
    /// <item><description>403 → <c>Forbidden</c></description></item>
    /// <item><description>404 → <c>NotFound</c></description></item>
    /// <item><description>409 → conflict (<c>Conflict</c>)</description></item>
    /// <item><description>412 → <c>Failure</c> - <c>CleanCore.Application.Http.HttpGenericStatusCodeError.PreconditionFailed</c></description></item>
    /// <item><description>415 → <c>Failure</c> - <c>CleanCore.Application.Http.HttpGenericStatusCodeError.UnsupportedMediaType</c></description></item>
    /// <item><description>426 → <c>Failure</c> - <c>CleanCore.Application.Http.HttpGenericStatusCodeError.UpgradeRequired</c></description></item>
    /// <item><description>429 → <c>Failure</c> - <c>CleanCore.Application.Http.HttpGenericStatusCodeError.TooManyRequests</c></description></item>
    /// <item><description>500 → <c>Failure</c> - <c>CleanCore.Application.Http.HttpGenericStatusCodeError.InternalServerError</c></description></item>
    /// <item><description>other → <c>Unexpected</c> - <c>CleanCore.Application.Http.HttpGenericStatusCodeError.GenericError</c></description></item>
    /// </list>
    /// </returns>
    public static Error
    HttpGenericStatusCodeError(
        int statusCode,
        string message = null)
    {
        // Built once before the switch so every arm shares it. Params records the arguments as
        // received, so a null message stays null in metadata even when the description falls back
        // to a default text; HttpRequestError with no StatusCode arrives here as 500, giving
        // Params [500, ex.Message].
        var metadata =
        GetMetadata([statusCode, message]);

        // Constant patterns make the order of the arms irrelevant; each listed code selects both
        // the Error type and a code suffix, and message ?? default keeps a caller's text when one
        // is given. Trace: 404 with a null message yields Error.NotFound with code
        // "CleanCore.Application.Http.HttpGenericStatusCodeError.NotFound" and the canned
        // not-found sentence; 418, 0 or a negative value matches no arm, so the discard arm
        // returns Error.Unexpected with suffix GenericError and, for 418 without a message, the
        // description "An HTTP error occurred with status code 418."
        return statusCode switch
        {
            400 => Error.Conflict(
                _http + ".HttpGenericStatusCodeError.BadRequest",
                message ?? "The request could not be understood by the server due to malformed syntax.",
                metadata),

            401 => Error.Unauthorized(
                _http + ".HttpGenericStatusCodeError.Unauthorized",
                message ?? "The request requires user authentication.",
                metadata),

            404 => Error.NotFound(
                _http + ".HttpGenericStatusCodeError.NotFound",
                message ?? "The requested resource could not be found on the server.",
                metadata),

            403 => Error.Forbidden(
                _http + ".HttpGenericStatusCodeError.Forbidden",
                message ?? "The server understood the request, but refuses to authorize it.",
                metadata),

            409 => Error.Conflict(
                _http + ".HttpGenericStatusCodeError.Conflict",
                message ?? "The request could not be completed due to a conflict with the current state of the resource.",
                metadata),

            412 => Error.Failure(
                _http + ".HttpGenericStatusCodeError.PreconditionFailed",
                message ?? "The server does not meet one of the preconditions that the requester put on the request.",
                metadata),

            500 => Error.Failure(
                _http + ".HttpGenericStatusCodeError.InternalServerError",
                message ?? "The server encountered an unexpected condition which prevented it from fulfilling the request.",
                metadata),

            415 => Error.Failure(
                _http + ".HttpGenericStatusCodeError.UnsupportedMediaType",
                message ?? "The server refuses to accept the request because the payload format is in an unsupported format.",
                metadata),

            429 => Error.Failure(
                _http + ".HttpGenericStatusCodeError.TooManyRequests",
                message ?? "The user has sent too many requests in a given amount of time (rate limiting).",
                metadata),

            426 => Error.Failure(
                _http + ".HttpGenericStatusCodeError.UpgradeRequired",
                message ?? "The client must switch to a different protocol.",
                metadata),

            _ => Error.Unexpected(
                _http + ".HttpGenericStatusCodeError.GenericError",
                message ?? $"An HTTP error occurred with status code {statusCode}.",
                metadata),
        };
    }


    /// <summary>
    /// Creates an unexpected infrastructure error.
    /// </summary>
    /// <param name="message">The error message describing the unexpected condition.</param>
    /// <param name="data">Optional dictionary containing additional error data.</param>
    /// <returns>Returns an Error indicating an unexpected error in the infrastructure layer.</returns>
    public static Error
    InfrastructureUnexpectedError(
        string message,
        IDictionary data = null)
    => Error.Unexpected(
        _infrastructure + ".InfrastructureUnexpectedError",
        $"An unexpected error occurred in the infrastructure layer. Message: {message}",
        GetMetadata(new[] { message }, data));

    /// <summary>
    /// Creates an unexpected application error.
    /// </summary>
    /// <param name="message">The error message describing the unexpected condition.</param>
    /// <param name="data">Optional dictionary containing additional error data.</param>
    /// <returns>Returns an Error indicating an unexpected error in the application layer.</returns>
    public static Error ApplicationUnexpectedError(
        string message,
        IDictionary data = null
    ) => Error.Unexpected(
        _application + ".ApplicationUnexpectedError",
        $"An unexpected error occurred in the application layer. Message: {message}",
        GetMetadata(new[] { message }, data
    ));

    /// <summary>
    /// Creates an unexpected domain error.
    /// </summary>
    /// <param name="message">The error message describing the unexpected condition.</param>
    /// <param name="data">Optional dictionary containing additional error data.</param>
    /// <returns>Returns an Error indicating an unexpected error in the domain layer.</returns>
    public static Error
    DomainUnexpectedError(
        string message,
        IDictionary data = null)
    => Error.Unexpected(
        _domain + ".DomainUnexpectedError",
        $"An unexpected error occurred in the domain layer. Message: {message}",
        GetMetadata(new[] { message }, data));

    /// <summary>
    /// Creates an unexpected error with a dynamically provided code prefix and additional data.
    /// This method is useful when the error prefix is not known at compile time (e.g. infrastructure-specific error codes), allowing for more flexible error creation.
    /// It will return an Error with the code "[codePrefix].UnexpectedError", where [codePrefix] is the provided prefix, and the description will include the provided message and any additional data.
    /// </summary>
    /// <param name="codePrefix">The prefix code for error categorization.</param>
    /// <param name="message">The message describing the unexpected error.</param>
    /// <param name="data">Additional error data dictionary (optional).</param>
    /// <returns>Returns the generated error object.</returns>
    public static Error UnexpectedError(
        string codePrefix,
        string message,
        IDictionary data = null
    ) => Error.Unexpected(
        codePrefix + ".UnexpectedError",
        $"An unexpected error occurred. Message: {message}",
        GetMetadata(new[] { message }, data
    ));

    /// <summary>
    /// Helper method to convert an IDictionary to a Dictionary&lt;string, object&gt;.
    /// This is useful when attaching metadata to errors, as the ErrorOr library expects a Dictionary&lt;string, object&gt;.
    /// </summary>
    /// <param name="data">The IDictionary containing additional error data.</param>
    /// <returns>
    /// Returns a Dictionary&lt;string, object&gt; containing the data from the input IDictionary, or null if the input is null.
    /// If the input dictionary contains non-string keys, they will be converted to strings using ToString().
    /// </returns>
    public static Dictionary<string, object>
    CreateMetadata(IDictionary data)
    {
        // A null dictionary yields null rather than an empty dictionary, which is how GetMetadata
        // tells "no caller data" apart; an empty input yields a new empty Dictionary.
        if (data == null) return null;

        // Keys and Values are read as two separate collections and walked in step below, pairing
        // the n-th key with the n-th value.
        var keysCollection = data?.Keys;
        var valuesCollection = data?.Values;

        // Created before any copying, so a non-null input never produces null even when nothing is
        // copied.
        var md = new Dictionary<string, object>();

        // Copying happens only when both collections are present; otherwise the empty dictionary
        // is returned.
        if (keysCollection != null && valuesCollection != null)
        {
            // Non-generic enumerators are used because IDictionary exposes Keys and Values only as
            // ICollection, so keys arrive as object and need converting below.
            var keyEnumerator = keysCollection.GetEnumerator();
            var valueEnumerator = valuesCollection.GetEnumerator();
            // The && short-circuits: the value enumerator advances only after a key was found, and
            // the loop stops as soon as either side runs out, so only as many pairs as the shorter
            // sequence are copied.
            while (keyEnumerator.MoveNext() && valueEnumerator.MoveNext())
            {
                // Keys become strings through ToString(), so distinct keys that print alike
                // collide and the later one wins; for example int 1 and string "1" both land on
                // "1". Values are stored as they are, including null.
                md[keyEnumerator.Current.ToString()] = valueEnumerator.Current;
            }
        }

        // The result is always a new Dictionary<string, object>, so entries added later to either
        // the input or the result do not appear in the other.
        return md;
    }

    /// <summary>
    /// Creates an error indicating a failure reported by Elasticsearch.
    /// </summary>
    /// <param name="index">The name of the index (or endpoint) where the Elasticsearch error occurred.</param>
    /// <param name="debugInformation">Debug information describing the error.</param>
    /// <returns>The generated error object.</returns>
    public static Error
    ElasticsearchError(string index, string debugInformation)
    => Error.Failure(
        _elasticsearch + ".ElasticsearchError",
        $"An error occurred in Elasticsearch. Index: {index}, Debug Information: {debugInformation}",
        GetMetadata(new[] { index, debugInformation }));

    /// <summary>
    /// Creates an error indicating that an exception has occurred during a database update operation in EFCore.
    /// </summary>
    /// <param name="source">The source of the exception.</param>
    /// <param name="message">The message describing the exception.</param>
    /// <param name="entries">Additional data about the database entries involved in the exception.</param>
    /// <returns>The generated error object.</returns>
    public static Error
    EfCoreDbUpdateError(string source, string message, Dictionary<string, object> entries)
    => Error.Failure(
        _efcore + ".EfCoreDbUpdateError",
        $"An error occurred during database update. Source: {source}, Message: {message}",
        GetMetadata(new[] { source, message }, entries));

    /// <summary>
    /// An update operation requires the entity to have a valid identifier.
    /// This error occurs when attempting to update an entity that does not have an ID assigned,
    /// making it impossible to locate the correct record to update.
    /// </summary>
    public static Error
    DomainUpdateMissingIdError => Error.Validation(
        _domain + ".DomainUpdateMissingIdError",
        $"An update operation requires the entity to have a valid identifier.");

    /// <summary>
    /// Error indicating that synchronization can only be performed from local to remote.
    /// </summary>
    public static Error
    SynchronizationLocalToRemoteOnlyViolationError => Error.Failure(
        _synchronization + ".SynchronizationLocalToRemoteOnlyViolationError",
        $"Synchronization can only be performed from local to remote.");

    /// <summary>
    /// Error indicating that synchronization can only be performed from remote to local.
    /// </summary>
    public static Error
    SynchronizationRemoteToLocalOnlyViolationError => Error.Failure(
        _synchronization + ".SynchronizationRemoteToLocalOnlyViolationError",
        $"Synchronization can only be performed from remote to local.");

    /// <summary>
    /// Cannot synchronize while offline.
    /// </summary>
    public static Error
    SynchronizationOfflineError => Error.Failure(
        _synchronization + ".SynchronizationOfflineError",
        $"Cannot synchronize while offline.");

    /// <summary>
    /// There are local pending changes that need to be synchronized before pulling remote data.
    /// </summary>
    public static Error
    SynchronizationLocalPendingChangesError(int pendingChanges)
    => Error.Conflict(
        _synchronization + ".SynchronizationLocalPendingChangesError",
        $"Cannot synchronize because there are {pendingChanges} local pending changes.",
        GetMetadata([pendingChanges]));

    /// <summary>
    /// An error occurred while reading JSON from the HTTP response.
    /// </summary>
    public static Error
    HttpReadJsonError => Error.Failure(
        _http + ".HttpReadJsonError",
        $"An error occurred while reading JSON from the HTTP response.");

    /// <summary>
    /// Tabular data already exists. Seeding operation aborted.
    /// </summary>
    public static Error
    TabularDuplicateSeedError => Error.Conflict(
        _tabular + ".TabularDuplicateSeedError",
        $"Tabular data already exists. Seeding operation aborted.");

    /// <summary>
    /// Entity is deleted.
    /// </summary>
    public static Error
    DeletedEntityError(object id)
    => Error.Validation(
        _domain + ".DeletedEntityError",
        $"Entity {id} is deleted",
        GetMetadata([id]));

    /// <summary>
    /// ThenBy/ThenByDescending must be preceded by OrderBy/OrderByDescending or another ThenBy/ThenByDescending.
    /// </summary>
    public static Error
    ThenByOrderByPrecedenceError => Error.Validation(
        _queryValidator + ".ThenByOrderByPrecedenceError",
        $"ThenBy/ThenByDescending can only be used immediately after an OrderBy/OrderByDescending or another ThenBy/ThenByDescending operation.");

    /// <summary>
    /// Skip value cannot be negative.
    /// </summary>
    public static Error
    SkipNegativeError => Error.Validation(
        _queryValidator + ".SkipNegativeError",
        $"Skip value cannot be negative.");

    /// <summary>
    /// Take value cannot be negative.
    /// </summary>
    public static Error
    TakeNegativeError => Error.Validation(
        _queryValidator + ".TakeNegativeError",
        $"Take value cannot be negative.");

    /// <summary>
    /// Query exceeds maximum allowed depth.
    /// </summary>
    public static Error
    QueryMaxDepthExceededError(int maxDepth)
    => Error.Validation(
        _querySecurity + ".QueryMaxDepthExceededError",
        $"The query exceeds the maximum allowed depth of {maxDepth}.",
        GetMetadata([maxDepth]));

    /// <summary>
    /// Querying on this type is not allowed.
    /// </summary>
    public static Error
    QueryOnTypeNotAllowedError(string typeName)
    => Error.Validation(
        _querySecurity + ".QueryOnTypeNotAllowedError",
        $"Querying on type '{typeName}' is not allowed.",
        GetMetadata(new[] { typeName }));

    /// <summary>
    /// Access to the property is not allowed.
    /// </summary>
    public static Error
    QueryAccessToPropertyNotAllowedError(string propertyName, string typeName)
    => Error.Validation(
        _querySecurity + ".QueryAccessToPropertyNotAllowedError",
        $"Accessing property '{propertyName}' on type '{typeName}' is not allowed.",
        GetMetadata(new[] { propertyName, typeName }));

    /// <summary>
    /// Is/As operators are not allowed.
    /// </summary>
    public static Error
    QueryIsAsOperatorsNotAllowedError(string operatorUsed)
    => Error.Validation(
        _querySecurity + ".QueryIsAsOperatorsNotAllowedError",
        $"Using '{operatorUsed}' operator is not allowed in queries.",
        GetMetadata(new[] { operatorUsed }));

    /// <summary>
    /// Calling methods is not allowed.
    /// </summary>
    public static Error
    QueryMethodNotAllowedError(
        string methodName,
        string typeName)
    => Error.Validation(
        _querySecurity + ".QueryMethodNotAllowedError",
        $"Method '{methodName}' on type '{typeName}' is not allowed.",
        GetMetadata(new[] { methodName, typeName }));
}
