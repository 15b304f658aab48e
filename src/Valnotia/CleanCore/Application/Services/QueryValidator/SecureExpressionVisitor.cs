/*
 * Walks an expression tree without changing it and records a violation for every member access,
 * method call or type test that the given rules do not allow. Each check runs before the base
 * visitor descends, so outer nodes report first, and one node can add several errors. Errors and
 * the depth counter live on the instance, so each validation creates a new visitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ErrorOr;
using Valnotia.CleanCore.Domain.Entities;

namespace Valnotia.CleanCore.Application.Services.QueryValidator
{
    /// <summary>
    /// Custom expression visitor that validates the expression tree against security rules.
    /// </summary>
    internal class SecureExpressionVisitor : ExpressionVisitor
    {
        /// <summary>
        /// Only ever grows during a visit; nothing in this class clears it.
        /// </summary>
        private readonly List<Error> _errors = new List<Error>();
        /// <summary>
        /// Gets the list of errors encountered during validation.
        /// </summary>
        public IReadOnlyList<Error> Errors => _errors.AsReadOnly();

        private readonly ValidationRules _rules;
        /// <summary>
        /// Counts how many member accesses enclose the node being visited. It rises on entry to
        /// VisitMember and falls after that node's children are done.
        /// </summary>
        private int _currentDepth = 0;

        public SecureExpressionVisitor(ValidationRules rules)
        {
            _rules = rules;
        }

        /// <summary>
        /// Visits member access expressions (e.g., property accesses) to validate access.
        /// </summary>
        /// <param name="node">The member expression to visit.</param>
        /// <returns>The unmodified expression.</returns>
        protected override Expression VisitMember(MemberExpression node)
        {
            // Increase depth for the current member access.
            _currentDepth++;
            // Example: with MaxDepth 2, visiting x.A.B.C reaches .C at depth 1, .B at depth 2 and
            // .A at depth 3, so one depth error is added. Each deeper level adds another error,
            // since the check runs on every node past the limit.
            if (_currentDepth > _rules.MaxDepth)
            {
                this._errors.Add(CleanCoreErrors.QueryMaxDepthExceededError(this._rules.MaxDepth));
            }

            // Get the declaring type of the member.
            Type declaringType = node.Member.DeclaringType;

            // Check if the type is allowed.
            if (declaringType == null || !this._rules.AllowedTypes.Contains(declaringType))
            {
                this._errors.Add(CleanCoreErrors.QueryOnTypeNotAllowedError(declaringType?.Name ?? string.Empty));
            }
            else
            {
                // If the type is allowed, check the allowed properties for that type.
                if (this._rules.AllowedProperties.TryGetValue(declaringType, out HashSet<string> allowedPropsForType))
                {
                    if (!allowedPropsForType.Contains(node.Member.Name))
                    {
                        this._errors.Add(CleanCoreErrors.QueryAccessToPropertyNotAllowedError(node.Member.Name, declaringType.Name));
                    }
                }
                else
                {
                    // No rules defined for the actual type; deny access by default.
                    this._errors.Add(CleanCoreErrors.QueryAccessToPropertyNotAllowedError(node.Member.Name, declaringType.Name));
                }
            }

            // Children are still visited after an error, so every violation in the tree is
            // reported. The depth is restored afterwards so sibling branches start from the same
            // level.
            var result = base.VisitMember(node);
            _currentDepth--;
            return result;
        }

        /// <summary>
        /// Visits method call expressions to validate the method is allowed.
        /// </summary>
        /// <param name="node">The method call expression to visit.</param>
        /// <returns>The unmodified expression.</returns>
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {

            var typedMethodInfo = node.Method;
            // Generic methods are compared by their open definition, so allowing Where once allows
            // it for every element type. A non-generic method, including one on a closed generic
            // type, must match its MethodInfo exactly.
            var genericDefinition = typedMethodInfo.IsGenericMethod
                ? typedMethodInfo.GetGenericMethodDefinition()
                : typedMethodInfo;

            // Check if the method is in the allowed methods.
            bool isAllowed = this._rules.AllowedMethods.Contains(genericDefinition);
            if (!isAllowed)
            {
                this._errors.Add(CleanCoreErrors.QueryMethodNotAllowedError(typedMethodInfo.Name, (typedMethodInfo.DeclaringType?.Name ?? string.Empty)));
            }

            // The base visit walks the call's target object and arguments, so member accesses and
            // calls inside them are checked too.
            return base.VisitMethodCall(node);
        }

        /// <summary>
        /// Visits type binary expressions (e.g., 'is' checks) to block disallowed usage (e.g., type casts).
        /// </summary>
        /// <param name="node">The type binary expression to visit.</param>
        /// <returns>The unmodified expression.</returns>
        protected override Expression VisitTypeBinary(TypeBinaryExpression node)
        {
            // Type casts are disallowed; add an error.
            this._errors.Add(CleanCoreErrors.QueryIsAsOperatorsNotAllowedError(node.TypeOperand.Name));
            // Every is or TypeEqual test is reported, whatever its type. Its operand is still
            // visited, so violations inside it are recorded as well.
            return base.VisitTypeBinary(node);
        }
    }
}
