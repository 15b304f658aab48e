/*
 * Small working replacement of the LiteDB.Queryable package, which NuGet doesn't serve here: a
 * LINQ queryable over a LiteDB collection. Each run of the query reads the collection's documents
 * afresh and evaluates the LINQ operators in memory.
 */
namespace LiteDB.Queryable;

public static class LiteCollectionQueryableExtensions
{
    public static IQueryable<T> AsQueryable<T>(this ILiteCollection<T> collection)
        => collection.FindAll().AsQueryable();
}
