/*
 * Validates an expression against the rules registered for an entity type. It asks the registry
 * for that type's provider, takes its rules and runs SecureExpressionVisitor over the tree. The
 * result is a flag plus text rather than an ErrorOr value. A missing provider yields the registry
 * error's description, and rule violations are joined into one message: a heading line followed by
 * one dash-prefixed line per violation.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Valnotia.CleanCore.Domain.Providers;
using Valnotia.CleanCore.Domain.Entities;

namespace Valnotia.CleanCore.Application.Services.QueryValidator;

/// <summary>
/// Concrete implementation for validating secure query expressions.
/// </summary>
public class QueryValidatorService : IQueryValidatorService
{
    private readonly IValidationRulesRegistry _registry;
    public QueryValidatorService(IValidationRulesRegistry registry)
    {
        _registry = registry;
    }
    /// <summary>
    /// Validates the provided expression against the security rules.
    /// </summary>
    /// <param name="expression">The expression to validate.</param>
    /// <returns>A tuple with a boolean indicating validity and an error message if invalid.</returns>
    public (bool isValid, string errorMessage) Validate<TEntity>(Expression expression)
    {

        // Rules are looked up by the TEntity type argument, not by the types inside the
        // expression, so the caller's type argument decides which provider applies.
        var value = this._registry.GetProviderForType(typeof(TEntity));
            
        if (value.IsError)
            return (false, value.FirstError.Description);
        var provider = value.Value;
       
        var rules = provider.GetRules();
        // Create a new instance of the expression visitor with the provided rules.
        var visitor = new SecureExpressionVisitor(rules);
        // Visit the expression tree to check for any disallowed constructs.
        visitor.Visit(expression);

        if (visitor.Errors.Any())
        {
            // If there are errors, compose an error message.
            var errorBuilder = new StringBuilder();
            errorBuilder.AppendLine("The query is not valid due to the following security violations:");
            foreach (var error in visitor.Errors)
            {
                errorBuilder.AppendLine("- " + error.Description);
            }
            return (false, errorBuilder.ToString());
        }

        // A valid result always comes with an empty message.
        return (true, string.Empty);
    }
}
