/*
 * Wraps an IQueryable of entities so that every filter, sort key and aggregate selector is checked
 * by a validator built from per-entity rules before it is used. Builder calls change this same
 * instance and return it. They never throw on a rejected expression: the errors go into a shared
 * list and the query is left as it was. Terminal calls run the composed query only while that list
 * is empty; otherwise they return every gathered error. A flag tracks whether the last accepted
 * step was a sort, so ThenBy is accepted only straight after OrderBy, OrderByDescending or another
 * ThenBy.
 */
using ErrorOr;
using System.Linq.Expressions;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.DataSources.Interfaces;
using Valnotia.CleanCore.Domain.Entities;

namespace Valnotia.CleanCore.Application.Services.QueryValidator;

/// <summary>
/// Instances are stateful and every builder returns this, so all holders of one instance see the
/// same query and errors.
/// </summary>
public class SecureQueryable<TId, TEntity> : ISecureQueryable<TId, TEntity>
    where TId : IEquatable<TId>
    where TEntity : class, IEntity<TId, TEntity>
{
    /// <summary>
    /// Reassigned on each accepted step, because Queryable operators return a new query rather than
    /// changing the old one.
    /// </summary>
    private IQueryable<TEntity> _currentQuery;
    private readonly IExpressionValidatorService _validator;
    /// <summary>
    /// Errors from every rejected step and validated terminal selector; once it is non-empty, no
    /// terminal operation runs the query.
    /// </summary>
    private readonly List<Error> _accumulatedErrors = new();
    /// <summary>
    /// True only while the last accepted step was a sort. Where, Skip and Take clear it.
    /// </summary>
    private bool _isOrdered = false;

    public SecureQueryable(IQueryable<TEntity> sourceQuery, ValidationRules rules)
    {
        _currentQuery = sourceQuery;
        _validator = new ExpressionValidatorService(rules);
    }

    /// <summary>
    /// Error-state instance: it starts from an empty in-memory query and no validator, preloaded
    /// with the given errors, so the parameterless terminal calls return those errors without
    /// running anything.
    /// </summary>
    public SecureQueryable(List<Error> errors)
    {
        _currentQuery = Enumerable.Empty<TEntity>().AsQueryable();
        _validator = null;
        _accumulatedErrors.AddRange(errors);
    }

    /// <summary>
    /// Gate for all terminal calls. With any error gathered, the whole list becomes the error
    /// result through ErrorOr's implicit List&lt;Error&gt; conversion. Otherwise the operation runs
    /// on the current query and its value is wrapped as success.
    /// </summary>
    private async Task<ErrorOr<TResult>> ExecuteTerminalOperation<TResult>(
        Func<IQueryable<TEntity>, Task<TResult>> operation,
        CancellationToken cancellationToken)
    {
        if (_accumulatedErrors.Any())
        {
            return _accumulatedErrors;
        }
        return await operation(_currentQuery);
    }

    /// <summary>
    /// Records any validation errors in the shared list as a side effect, so callers may ignore the
    /// returned value and still have the gate refuse to run.
    /// </summary>
    private ErrorOr<Success> ValidateExpression(Expression expression)
    {
        // The error-state instance has no validator: its preloaded errors already stop the gate.
        var validation = _validator?.Validate(expression) ?? Result.Success;
        if (validation.IsError)
        {
            _accumulatedErrors.AddRange(validation.Errors);
        }
        return validation;
    }

    /// <summary>
    /// Clears the ordering flag even when the predicate is rejected. For example,
    /// OrderBy(a).Where(b).ThenBy(c) adds the precedence error.
    /// </summary>
    public ISecureQueryable<TId, TEntity> Where(Expression<Func<TEntity, bool>> predicate)
    {
        _isOrdered = false;
        var validation = ValidateExpression(predicate);
        if (!validation.IsError)
        {
            _currentQuery = _currentQuery.Where(predicate);
        }
        return this;
    }

    /// <summary>
    /// On rejection, both the query and the ordering flag stay as they were, so an earlier valid
    /// sort can still be extended with ThenBy.
    /// </summary>
    public ISecureQueryable<TId, TEntity> OrderBy<TKey>(Expression<Func<TEntity, TKey>> keySelector)
    {
        var validation = ValidateExpression(keySelector);
        if (!validation.IsError)
        {
            _currentQuery = _currentQuery.OrderBy(keySelector);
            _isOrdered = true;
        }
        return this;
    }

    public ISecureQueryable<TId, TEntity> OrderByDescending<TKey>(Expression<Func<TEntity, TKey>> keySelector)
    {
        var validation = ValidateExpression(keySelector);
        if (!validation.IsError)
        {
            _currentQuery = _currentQuery.OrderByDescending(keySelector);
            _isOrdered = true;
        }
        return this;
    }

    public ISecureQueryable<TId, TEntity> ThenBy<TKey>(Expression<Func<TEntity, TKey>> keySelector)
    {
        // Both checks are needed: the flag shows the last step was a sort, and the type test
        // yields the IOrderedQueryable that ThenBy requires. Failing either adds the precedence
        // error and leaves the query unchanged.
        if (!_isOrdered || _currentQuery is not IOrderedQueryable<TEntity> orderedQuery)
        {
            _accumulatedErrors.Add(System.CleanCoreErrors.ThenByOrderByPrecedenceError);
            _isOrdered = false;
            return this;
        }

        // A rejected key leaves the flag set, so a later ThenBy can still extend the same sort.
        var validation = ValidateExpression(keySelector);
        if (!validation.IsError)
        {
            _currentQuery = orderedQuery.ThenBy(keySelector);
        }
        return this;
    }

    public ISecureQueryable<TId, TEntity> ThenByDescending<TKey>(Expression<Func<TEntity, TKey>> keySelector)
    {
        if (!_isOrdered || _currentQuery is not IOrderedQueryable<TEntity> orderedQuery)
        {
            _accumulatedErrors.Add(System.CleanCoreErrors.ThenByOrderByPrecedenceError);
            _isOrdered = false;
            return this;
        }

        var validation = ValidateExpression(keySelector);
        if (!validation.IsError)
        {
            _currentQuery = orderedQuery.ThenByDescending(keySelector);
        }
        return this;
    }

    public ISecureQueryable<TId, TEntity> Skip(int count)
    {
        // Paging ends the sort chain. Zero is applied normally, while a negative count only
        // records an error and leaves the query unchanged.
        _isOrdered = false;
        if (count < 0)
        {
            _accumulatedErrors.Add(System.CleanCoreErrors.SkipNegativeError);
        }
        else
        {
            _currentQuery = _currentQuery.Skip(count);
        }
        return this;
    }

    public ISecureQueryable<TId, TEntity> Take(int count)
    {
        // Same rule as Skip: Take(0) is applied, while Take(-1) only adds TakeNegativeError.
        _isOrdered = false;
        if (count < 0)
        {
            _accumulatedErrors.Add(System.CleanCoreErrors.TakeNegativeError);
        }
        else
        {
            _currentQuery = _currentQuery.Take(count);
        }
        return this;
    }

    /// <summary>
    /// Runs synchronously through ToList on the calling thread and wraps the list in a completed
    /// task.
    /// </summary>
    public Task<ErrorOr<List<TEntity>>> ToListAsync(CancellationToken cancellationToken = default)
        => ExecuteTerminalOperation(q => Task.FromResult(q.ToList()), cancellationToken);

    /// <summary>
    /// On an empty query the success value is null, the default for a class, not an error.
    /// </summary>
    public Task<ErrorOr<TEntity>> FirstOrDefaultAsync(CancellationToken cancellationToken = default)
        => ExecuteTerminalOperation(q => Task.FromResult(q.FirstOrDefault()), cancellationToken);

    public Task<ErrorOr<bool>> AnyAsync(CancellationToken cancellationToken = default)
        => ExecuteTerminalOperation(q => Task.FromResult(q.Any()), cancellationToken);

    /// <summary>
    /// The predicate is validated first, so a rejected predicate reaches the error list and the
    /// gate returns it instead of evaluating Any.
    /// </summary>
    public Task<ErrorOr<bool>> AnyAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
    {
        ValidateExpression(predicate);
        return ExecuteTerminalOperation(q => Task.FromResult(q.Any(predicate)), cancellationToken);
    }

    public Task<ErrorOr<int>> CountAsync(CancellationToken cancellationToken = default)
        => ExecuteTerminalOperation(q => Task.FromResult(q.Count()), cancellationToken);

    public Task<ErrorOr<int>> CountAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
    {
        ValidateExpression(predicate);
        return ExecuteTerminalOperation(q => Task.FromResult(q.Count(predicate)), cancellationToken);
    }

    /// <summary>
    /// Every selector aggregate follows this pattern: validate, then run through the gate. Sum over
    /// an empty query succeeds with zero.
    /// </summary>
    public Task<ErrorOr<decimal>> SumAsync(Expression<Func<TEntity, decimal>> selector, CancellationToken cancellationToken = default)
    {
        ValidateExpression(selector);
        return ExecuteTerminalOperation(q => Task.FromResult(q.Sum(selector)), cancellationToken);
    }

    public Task<ErrorOr<decimal?>> SumAsync(Expression<Func<TEntity, decimal?>> selector, CancellationToken cancellationToken = default)
    {
        ValidateExpression(selector);
        return ExecuteTerminalOperation(q => Task.FromResult(q.Sum(selector)), cancellationToken);
    }

    /// <summary>
    /// Average over an empty query throws InvalidOperationException, which is faulted into the
    /// returned task rather than becoming an error value. The nullable overload below yields null
    /// instead.
    /// </summary>
    public Task<ErrorOr<decimal>> AverageAsync(Expression<Func<TEntity, decimal>> selector, CancellationToken cancellationToken = default)
    {
        ValidateExpression(selector);
        return ExecuteTerminalOperation(q => Task.FromResult(q.Average(selector)), cancellationToken);
    }

    public Task<ErrorOr<decimal?>> AverageAsync(Expression<Func<TEntity, decimal?>> selector, CancellationToken cancellationToken = default)
    {
        ValidateExpression(selector);
        return ExecuteTerminalOperation(q => Task.FromResult(q.Average(selector)), cancellationToken);
    }

    public Task<ErrorOr<TResult>> MinAsync<TResult>(Expression<Func<TEntity, TResult>> selector, CancellationToken cancellationToken = default)
    {
        ValidateExpression(selector);
        return ExecuteTerminalOperation(q => Task.FromResult(q.Min(selector)), cancellationToken);
    }

    public Task<ErrorOr<TResult>> MaxAsync<TResult>(Expression<Func<TEntity, TResult>> selector, CancellationToken cancellationToken = default)
    {
        ValidateExpression(selector);
        return ExecuteTerminalOperation(q => Task.FromResult(q.Max(selector)), cancellationToken);
    }

    /// <summary>
    /// Runs a caller-built expression tree against the current query, for example a Queryable
    /// method call whose source argument is a placeholder parameter. Gathered errors short-circuit
    /// it. Any exception, including the one thrown when no root is found, is caught and returned as
    /// a single SecureQueryError carrying the exception message.
    /// </summary>
    public Task<ErrorOr<object>> ExecuteAsync(Expression localExpression, CancellationToken cancellationToken = default)
    {
        if (_accumulatedErrors.Any())
        {
            return Task.FromResult<ErrorOr<object>>(_accumulatedErrors);
        }

        try
        {
            // 1. Troviamo il parametro radice dell'espressione locale
            ParameterExpression? localRoot = null;

            // Only two shapes are accepted: a call whose first argument is the placeholder, such
            // as Queryable.Count(p), or the bare placeholder p. A nested source such as
            // Count(Where(p, ...)) leaves the root null.
            if (localExpression is MethodCallExpression mce && mce.Arguments[0] is ParameterExpression param)
            {
                localRoot = param;
            }
            else if (localExpression is ParameterExpression directParam)
            {
                localRoot = directParam;
            }

            if (localRoot == null)
            {
                throw new InvalidOperationException("Impossibile trovare il parametro radice della query remota.");
            }

            // The caller's own predicates and selectors (every argument after the source) are
            // checked against the rules, as those of the other terminal calls are.
            foreach (var argument in (localExpression as MethodCallExpression)?.Arguments.Skip(1) ?? [])
            {
                ValidateExpression(argument);
            }
            if (_accumulatedErrors.Any())
            {
                return Task.FromResult<ErrorOr<object>>(_accumulatedErrors);
            }

            // 2. Utilizziamo il Visitor per sostituire il parametro locale
            // con l'espressione radice della query corrente.
            var visitor = new QueryRootVisitor(localRoot, _currentQuery.Expression);

            var finalExpression = visitor.Visit(localExpression);

            // 3. Eseguiamo la query sul provider della query corrente
            var result = _currentQuery.Provider.Execute(finalExpression);

            // The provider's untyped result is kept as object and wrapped as success.
            return Task.FromResult(result.ToErrorOr());
        }
        catch (Exception ex)
        {
            var error = System.CleanCoreErrors.SecureQueryError(ex.Message);
            return Task.FromResult<ErrorOr<object>>(new List<Error> { error });
        }
    }
}

/// <summary>
/// Rebinds a placeholder parameter to a concrete expression. Matching is by reference, so only that
/// exact ParameterExpression instance is replaced and lambda parameters inside the tree stay
/// untouched.
/// </summary>
public class QueryRootVisitor : ExpressionVisitor
{
    private readonly ParameterExpression _rootParameter;
    private readonly Expression _replacement;

    public QueryRootVisitor(ParameterExpression rootParameter, Expression replacement)
    {
        _rootParameter = rootParameter;
        _replacement = replacement;
    }

    protected override Expression VisitParameter(ParameterExpression node)
    {
        if (node == _rootParameter)
        {
            return _replacement;
        }
        return base.VisitParameter(node);
    }
}
