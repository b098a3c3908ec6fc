// Stand-in for nopCommerce's Nop.Data.AsyncIQueryableExtensions: async forms of the queries callers run on IRepository<T>.Table.
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Data;

/// <summary>
/// Represents async extensions of IQueryable (the stand-in's queries run in memory)
/// </summary>
public static class AsyncIQueryableExtensions
{
    /// <summary>
    /// Determines whether any element of a sequence satisfies a condition
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of source</typeparam>
    /// <param name="source">A sequence whose elements to test for a condition</param>
    /// <param name="predicate">A function to test each element for a condition</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains true if any elements pass the test</returns>
    public static Task<bool> AnyAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate = null)
    {
        return Task.FromResult(predicate == null ? source.Any() : source.Any(predicate));
    }

    /// <summary>
    /// Returns the number of elements in the specified sequence that satisfies a condition
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of source</typeparam>
    /// <param name="source">An sequence that contains the elements to be counted</param>
    /// <param name="predicate">A function to test each element for a condition</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the number of matching elements</returns>
    public static Task<int> CountAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate = null)
    {
        return Task.FromResult(predicate == null ? source.Count() : source.Count(predicate));
    }

    /// <summary>
    /// Returns the first element of a sequence that satisfies a specified condition or a default value if no such element is found
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of source</typeparam>
    /// <param name="source">A sequence to return an element from</param>
    /// <param name="predicate">A function to test each element for a condition</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the first matching element or default</returns>
    public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate = null)
    {
        return Task.FromResult(predicate == null ? source.FirstOrDefault() : source.FirstOrDefault(predicate));
    }

    /// <summary>
    /// Asynchronously loads data from query to a list
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of source</typeparam>
    /// <param name="source">Source</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the list of items</returns>
    public static Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source)
    {
        return Task.FromResult(source.ToList());
    }

    /// <summary>
    /// Returns a page of the source
    /// </summary>
    /// <typeparam name="T">Source type</typeparam>
    /// <param name="source">Source</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <param name="getOnlyTotalCount">Whether to get only the total number of records without actually loading data</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the paged list</returns>
    public static Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize, bool getOnlyTotalCount = false)
    {
        if (source == null)
            return Task.FromResult<IPagedList<T>>(new PagedList<T>(new List<T>(), pageIndex, pageSize));

        pageSize = Math.Max(pageSize, 1);

        var count = source.Count();
        var skip = (long)pageIndex * pageSize;

        var data = getOnlyTotalCount || skip >= count
            ? new List<T>()
            : source.Skip((int)skip).Take(pageSize).ToList();

        return Task.FromResult<IPagedList<T>>(new PagedList<T>(data, pageIndex, pageSize, count));
    }
}
