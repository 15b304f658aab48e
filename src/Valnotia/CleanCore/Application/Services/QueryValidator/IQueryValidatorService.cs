/*
 * Contracts of the query validators: one checks an expression against fixed rules, the other
 * against the rules registered for an entity type.
 */
using System.Linq.Expressions;
using ErrorOr;

namespace Valnotia.CleanCore.Application.Services.QueryValidator;

public interface IExpressionValidatorService
{
    ErrorOr<Success> Validate(Expression expression);
}

public interface IQueryValidatorService
{
    (bool isValid, string errorMessage) Validate<TEntity>(Expression expression);
}
