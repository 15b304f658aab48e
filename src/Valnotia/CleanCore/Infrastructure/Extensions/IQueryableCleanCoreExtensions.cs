/*
 * Turns filter trees, a free-text search term, a sort field name and page settings into LINQ
 * expression trees over an entity query, resolving property names by reflection. Filter folds each
 * Filter and its nested Filters into one predicate through FilterExpressionBuilder, which shares a
 * single parameter so bodies can be merged. SortBy delegates to the string-based OrderBy helpers,
 * which close Queryable's generic methods at run time. Paginate should follow sorting, because
 * Skip and Take need a stable order. The Fill methods count a separate unpaginated query, so
 * totals cover every matching row.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using CaseExtensions;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.Attributes;
using Valnotia.CleanCore.Application.Dtos;
using Valnotia.CleanCore.Domain.Extensions;

namespace Valnotia.CleanCore.Infrastructure.Extensions;

public static class IQueryableCleanCoreExtensions
{
    /// <summary>
    /// Returns the query unchanged when there are no filters or every filter is skipped; otherwise
    /// applies one combined predicate with a single Where. A filter whose FieldKey matches no
    /// property contributes only its nested filters.
    /// </summary>
    public static IQueryable<TEntity> Filter<TEntity>(this IQueryable<TEntity> query,
            IEnumerable<Filter> filters) where TEntity : class
    {
        // internal filters for any property
        if (filters == null || filters?.Count() == 0)
        {
            return query;
        }

        // get all entity properties
        PropertyInfo[] entityProperties = typeof(TEntity).GetProperties();

        // The seed is neutral for the first filter's join: an always-true start for And, an
        // always-false start for Or. If every filter is then skipped, the seed comes back alone
        // and the query is returned unchanged, since an Or seed alone would filter out all rows.
        Expression<Func<TEntity, bool>> result = filters.FirstOrDefault()?.FilterLogic == FilterLogic.And
                ? PredicateBuilder.True<TEntity>()
                : PredicateBuilder.False<TEntity>();
        var seed = result;

        // This one parameter is passed down the recursion, so every generated body refers to the
        // same x.
        var parameter = Expression.Parameter(typeof(TEntity), "x");
        result = FilterExpressionBuilder(filters, entityProperties, result, parameter);
        return result == seed ? query : query.Where(result);
    }


    // generates an expression based on entity property type and search filter action
    private static Expression<Func<TEntity, bool>> FilterExpressionBuilder<TEntity>
            (IEnumerable<Filter> filters, PropertyInfo[] entityProperties, Expression<Func<TEntity, bool>> result, ParameterExpression parameter) where TEntity : class
    {
        // Each filter is joined onto the running result in order; see the fold example below.
        foreach (var filter in filters)
        {
            // The property lookup is exact and case-sensitive. An unmatched key leaves
            // hasPredicate false.
            PropertyInfo prop = entityProperties.FirstOrDefault(p => p.Name == filter.FieldKey);
            object value = filter.FieldValue;
            Expression predicateBody = Expression.Constant(true);
            bool hasPredicate = false;

            if (prop != null)
            {
                // Handle enums
                if (prop.PropertyType.IsEnum)
                {
                    if (value == null)
                    {
                        continue;
                    }

                    // Enum.Parse accepts enum names or numeric strings. A null or unparsable value
                    // drops the whole filter, its nested filters included.
                    try
                    {
                        value = Enum.Parse(prop.PropertyType, value.ToString());
                    }
                    catch
                    {
                        continue;
                    }
                }
                
                // For a collection property the test becomes x.Prop.Contains(value), using the
                // property type's own Contains. The value's type must match that method's
                // parameter or Expression.Call throws; a type with no Contains skips the filter.
                if (prop.IsCollectionProperty())
                {
                    if (value == null)
                    {
                        continue;
                    }

                    var containsMethod = prop.PropertyType.GetMethod("Contains");
                    if (containsMethod == null)
                    {
                        continue;
                    }

                    predicateBody = Expression.Call(
                        Expression.Property(parameter, prop.Name),
                        containsMethod,
                        Expression.Constant(value));
                    hasPredicate = true;
                }
                else
                {
                    // Skip if the property is a value-type and has a null value because the value can never be null
                    if (value == null && prop.PropertyType.IsValueType)
                    {
                        continue;
                    }

                    // Each comparison needs the value's runtime type to match the property type.
                    // For example, an int property compared with a long value makes
                    // Expression.Constant throw ArgumentException. A JSON value from a request
                    // body is therefore read as the property's type. The constant takes the
                    // property's type, so an int value compares with an int? property.
                    if (value is JsonElement json)
                    {
                        value = json.Deserialize(prop.PropertyType);
                    }
                    switch (filter.FilterAction)
                    {
                        case FilterAction.Equals:
                            predicateBody = Expression.Equal(Expression.Property(parameter, prop.Name), Expression.Constant(value, prop.PropertyType));
                            hasPredicate = true;
                            break;
                        case FilterAction.NotEquals:
                            predicateBody = Expression.NotEqual(Expression.Property(parameter, prop.Name), Expression.Constant(value, prop.PropertyType));
                            hasPredicate = true;
                            break;
                        case FilterAction.GreaterThan:
                            predicateBody = Expression.GreaterThan(Expression.Property(parameter, prop.Name), Expression.Constant(value, prop.PropertyType));
                            hasPredicate = true;
                            break;
                        case FilterAction.GreaterThanOrEqual:
                            predicateBody = Expression.GreaterThanOrEqual(Expression.Property(parameter, prop.Name), Expression.Constant(value, prop.PropertyType));
                            hasPredicate = true;
                            break;
                        case FilterAction.LesserThan:
                            predicateBody = Expression.LessThan(Expression.Property(parameter, prop.Name), Expression.Constant(value, prop.PropertyType));
                            hasPredicate = true;
                            break;
                        case FilterAction.LesserThanOrEqual:
                            predicateBody = Expression.LessThanOrEqual(Expression.Property(parameter, prop.Name), Expression.Constant(value, prop.PropertyType));
                            hasPredicate = true;
                            break;
                        case FilterAction.Contains:
                            // On a non-string property this continue acts on the foreach, so it
                            // skips the filter entirely, nested filters included.
                            if (prop.PropertyType != typeof(string))
                            {
                                continue; // Skip if not a string property
                            }
                            predicateBody = Expression.Call(Expression.Property(parameter, prop.Name),
                                    typeof(string).GetMethod("Contains", new[] { typeof(string) }), Expression.Constant(value));
                            hasPredicate = true;
                            break;
                        case FilterAction.NotContains:
                            if (prop.PropertyType != typeof(string))
                            {
                                continue; // Skip if not a string property
                            }
                            predicateBody = Expression.Not(
                                Expression.Call(Expression.Property(parameter, prop.Name),
                                        typeof(string).GetMethod("Contains", new[] { typeof(string) }), Expression.Constant(value)));
                            hasPredicate = true;
                            break;
                        // Any action not listed falls back to equality.
                        default:
                            predicateBody = Expression.Equal(Expression.Property(parameter, prop.Name), Expression.Constant(value, prop.PropertyType));
                            hasPredicate = true;
                            break;
                    }
                }
            }

            // Nested filters form a bracketed group, folded recursively with their own seed. The
            // group is then joined to this filter's own predicate using the first nested filter's
            // logic; with no own predicate, the group stands alone.
            if ((filter.Filters?.Count ?? 0) > 0)
            {
                Expression<Func<TEntity, bool>> embeddedFilter = filter.Filters.First().FilterLogic == FilterLogic.And
                       ? PredicateBuilder.True<TEntity>()
                       : PredicateBuilder.False<TEntity>();

                embeddedFilter = FilterExpressionBuilder(filter.Filters, entityProperties, embeddedFilter, parameter);

                // Combine the embedded filter predicateBody with the existing filter predicateBody using the filter.Filters FilterLogic
                switch (filter.Filters.First().FilterLogic)
                {
                    case FilterLogic.And:
                        predicateBody = hasPredicate
                                ? Expression.AndAlso(predicateBody, embeddedFilter.Body)
                                : embeddedFilter.Body;
                        break;
                    case FilterLogic.Or:
                        predicateBody = hasPredicate
                                ? Expression.OrElse(predicateBody, embeddedFilter.Body)
                                : embeddedFilter.Body;
                        break;
                    default:
                        break;
                }

                hasPredicate = true;
            }

            if (hasPredicate)
            {
                // The filter's own FilterLogic decides how it joins the running result; any value
                // other than And or Or leaves the result unchanged.
                switch (filter.FilterLogic)
                {
                    case FilterLogic.And:
                        // The new predicate goes on the left, so filters A(And) then B(Or) on a
                        // True seed give B || (A && True). There is no precedence beyond this
                        // left-to-right fold.
                        result = PredicateBuilder.And<TEntity>(Expression.Lambda<Func<TEntity, bool>>(predicateBody, parameter), result);
                        break;
                    case FilterLogic.Or:
                        result = PredicateBuilder.Or<TEntity>(Expression.Lambda<Func<TEntity, bool>>(predicateBody, parameter), result);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                continue;
            }
        }
        return result;
    }

    /// <summary>
    /// ORs a Contains test over every string property marked with SearchByAttribute. A null, empty
    /// or one-character term, or an entity with no such property, returns the query unchanged.
    /// </summary>
    public static IQueryable<TEntity> SearchBy<TEntity>(this IQueryable<TEntity> query, string value)
    {
        var properties = typeof(TEntity).GetProperties().Where(m =>
                        // only string properties
                        m.PropertyType == typeof(string)
                        // exclude properties without SearchByAttribute
                        && m.GetCustomAttribute<SearchByAttribute>() != null);

        if (!string.IsNullOrEmpty(value) && properties.Any())
        {
            var result = PredicateBuilder.False<TEntity>();
            var parameter = Expression.Parameter(typeof(TEntity), "x");
            var orFilters = new List<Expression<Func<TEntity, bool>>>();

            foreach (PropertyInfo prop in properties)
            {
                var customAttribute = prop.GetCustomAttribute<SearchByAttribute>();

                // search string with min 2 chars length
                string searchTerm = value;
                // A one-character term adds no tests, so the query is returned unchanged rather
                // than filtered by the False seed alone.
                if (searchTerm != null && searchTerm.Length >= 2)
                {
                    orFilters.Add(Expression.Lambda<Func<TEntity, bool>>(
                            Expression.Call(Expression.Property(parameter, prop.Name),
                            typeof(string).GetMethod("Contains", new[] { typeof(string) }),
                            Expression.Constant(searchTerm)), parameter));
                }
            }

            if (orFilters.Count > 0)
            {
                foreach (var expression in orFilters)
                {
                    result = result.Or(expression);
                }
            }

            query = orFilters.Count > 0 ? query.Where(result) : query;
        }

        return query;
    }

    /// <summary>
    /// Builds x =&gt; x.Prop, picks Queryable.OrderBy's two-parameter overload (the one without a
    /// comparer), closes it over the entity and property types, and invokes it. propertyName must
    /// be an exact public property name, otherwise Expression.Property throws ArgumentException.
    /// </summary>
    public static IOrderedQueryable<TSource> OrderBy<TSource>(this IQueryable<TSource> query, string propertyName)
    {
        //How to OrderBy using Expressions.
        var type = typeof(TSource);
        var property = type.GetProperty(propertyName);
        var parameter = Expression.Parameter(type, "x");
        var propertyAccess = Expression.Property(parameter, propertyName);
        var orderByExp = Expression.Lambda(propertyAccess, parameter);
        var queryableType = typeof(Queryable);
        var queryableMethods = queryableType.GetMethods();
        var orderByDefinitions = queryableMethods.Where(m => m.Name == "OrderBy" && m.IsGenericMethodDefinition);
        var twoParameterDefinitions = orderByDefinitions.Where(m => m.GetParameters().ToList().Count == 2);
        var genericMethodDefinition = twoParameterDefinitions.Single();
        MethodInfo genericMethod = genericMethodDefinition
            .MakeGenericMethod(type, property.PropertyType);
        // Queryable.OrderBy is static, so the first Invoke argument is ignored as the target.
        return (IOrderedQueryable<TSource>)genericMethod
            .Invoke(genericMethod, new object[] { query, orderByExp });
    }

    /// <summary>
    /// Works like OrderBy but selects Queryable.OrderByDescending, with the same name requirement.
    /// </summary>
    public static IOrderedQueryable<TSource> OrderByDescending<TSource>(this IQueryable<TSource> query, string propertyName)
    {
        //How to OrderBy using Expressions.
        var type = typeof(TSource);
        var property = type.GetProperty(propertyName);
        var parameter = Expression.Parameter(type, "x");
        var propertyAccess = Expression.Property(parameter, propertyName);
        var orderByExp = Expression.Lambda(propertyAccess, parameter);
        var queryableType = typeof(Queryable);
        var queryableMethods = queryableType.GetMethods();
        var orderByDescendingDefinitions = queryableMethods.Where(m => m.Name == "OrderByDescending" && m.IsGenericMethodDefinition);
        var twoParameterDefinitions = orderByDescendingDefinitions.Where(m => m.GetParameters().ToList().Count == 2);
        var genericMethodDefinition = twoParameterDefinitions.Single();
        MethodInfo genericMethod = genericMethodDefinition
            .MakeGenericMethod(type, property.PropertyType);
        return (IOrderedQueryable<TSource>)genericMethod
            .Invoke(genericMethod, new object[] { query, orderByExp });
    }


    /// <summary>
    /// The name is converted to PascalCase before lookup, e.g. createdAt or created_at becomes
    /// CreatedAt. An unknown name, or any exception while ordering, returns the query unsorted.
    /// </summary>
    public static IQueryable<TEntity> SortBy<TEntity>(this IQueryable<TEntity> query, string value, bool ascending) where TEntity : class
    {
        //  search first by sortBy
        if (value != null)
        {
            try
            {
                var pascalCasePropertyName = value?.ToPascalCase();
                PropertyInfo prop = typeof(TEntity).GetProperty(pascalCasePropertyName);
                if (prop != null)
                {
                    // search by other properties provided by sortBy
                    if (ascending)
                    {
                        query = query.OrderBy(pascalCasePropertyName);
                    }
                    else
                    {
                        query = query.OrderByDescending(pascalCasePropertyName);
                    }
                }
            }
            catch (Exception)
            {
                // ORDER MUST BE APPLIED AFTER QUERY!!! (except for count and some special Aggregations)
            }
        }
        else
        {
            // This call sits outside the try, so an entity with no Id property throws here when
            // value is null.
            query = query.OrderBy("Id");
        }

        return query;
    }

    /// <summary>
    /// PageNumber is 1-based: page 3 with size 10 skips 20 rows and takes 10. A null filter returns
    /// the query unchanged.
    /// </summary>
    public static IQueryable<TEntity> Paginate<TEntity>(this IQueryable<TEntity> query, PaginationFilter paginationFilter) where TEntity : class
    {
        if (paginationFilter != null)
        {
            query = query
                    .Skip((paginationFilter.PageNumber - 1) * paginationFilter.PageSize)
                    .Take(paginationFilter.PageSize);
        }

        return query;
    }

    /// <summary>
    /// Executes the query with ToList and wraps the rows. TId cannot be inferred from the
    /// arguments, so callers name both type arguments. Without a filter the response reports page 1
    /// and a page size equal to the row count.
    /// </summary>
    public static PagedResponse<TEntity> ToPagedResponse<TId, TEntity>(this IQueryable<TEntity> query, PaginationFilter paginationFilter)
            where TId : IEquatable<TId>
            where TEntity : class, IEntity<TId, TEntity>
    {
        var entityList = query.ToList();
        return new PagedResponse<TEntity>(entityList,
                paginationFilter?.PageNumber ?? 1, paginationFilter?.PageSize ?? entityList.Count);
    }

    public static PagedResponse<TEntity> FillTotals<TId, TEntity>(this PagedResponse<TEntity> response, PaginationFilter paginationFilter, IQueryable<TEntity> context)
            where TId : IEquatable<TId>
            where TEntity : class, IEntity<TId, TEntity>
    {
        // context should be the filtered but unpaginated query, because its Count becomes
        // TotalRecords.
        response.TotalRecords = context.Count();
        // 25 records at size 10 give ceil(2.5) = 3 pages, and zero records give 1. A null filter
        // divides by the total, giving 1. A PageSize of 0 yields infinity, which Convert.ToInt32
        // rejects with OverflowException.
        response.TotalPages = Convert.ToInt32(Math.Ceiling(response.TotalRecords == 0
                ? 1.0
                : (double)response.TotalRecords / (paginationFilter?.PageSize ?? response.TotalRecords)));

        return response;
    }

    /// <summary>
    /// Awaits the paged DTO response, then counts context after re-applying the same filters
    /// through Filter, so totals exclude filtered-out rows. SearchBy terms are not re-applied.
    /// TotalPages follows the FillTotals rule.
    /// </summary>
    public static async Task<PagedResponse<TDto>> FillFilterableTotals<TId, TEntity, TDto>(this Task<PagedResponse<TDto>> response, PaginationFilter paginationFilter, IEnumerable<Filter> filter, IQueryable<TEntity> context)
            where TId : IEquatable<TId>
            where TEntity : class, IEntity<TId, TEntity>
            where TDto : class, IEntityDto<TId, TDto>, new()
    {
        var result = await response;
        result.TotalRecords = context.Filter(filter).Count();
        result.TotalPages = Convert.ToInt32(Math.Ceiling(result.TotalRecords == 0
                ? 1.0
                : (double)result.TotalRecords / (paginationFilter?.PageSize ?? result.TotalRecords)));

        return result;
    }
}
