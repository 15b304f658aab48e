/*
 * Checks an expression tree against one fixed set of rules given at construction. It runs a fresh
 * SecureExpressionVisitor over the whole tree and returns every collected error, or success if the
 * visitor found none.
 */
using System.Linq;
using System.Linq.Expressions;
using ErrorOr;
using Valnotia.CleanCore.Domain.Entities;

namespace Valnotia.CleanCore.Application.Services.QueryValidator
{
    public class ExpressionValidatorService : IExpressionValidatorService
    {
        private readonly ValidationRules _rules;

        public ExpressionValidatorService(ValidationRules rules)
        {
            _rules = rules;
        }

        public ErrorOr<Success> Validate(Expression expression)
        {
            var visitor = new SecureExpressionVisitor(_rules);
            visitor.Visit(expression);
            if (visitor.Errors.Any())
            {
                return visitor.Errors.ToList();
            }

            return Result.Success;
        }
    }
}
