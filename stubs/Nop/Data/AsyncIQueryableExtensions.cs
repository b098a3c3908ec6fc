// Stand-in for nopCommerce's Nop.Data.AsyncIQueryableExtensions: async forms of the queries callers run on IRepository<T>.Table.
using Nop.Core;

namespace Nop.Data;

/// <summary>
/// Represents async extensions of IQueryable (the stand-in's queries run in memory)
/// </summary>
public static class AsyncIQueryableExtensions
{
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
