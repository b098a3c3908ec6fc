// Stand-in for nopCommerce's Nop.Core.PagedList<T>: a list holding one page of items.
namespace Nop.Core;

/// <summary>
/// Paged list
/// </summary>
/// <typeparam name="T">Item type</typeparam>
[Serializable]
public partial class PagedList<T> : List<T>, IPagedList<T>
{
    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="source">Source; the whole list, or only the page when totalCount is passed</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <param name="totalCount">Total count; null when the source is the whole list</param>
    public PagedList(IList<T> source, int pageIndex, int pageSize, int? totalCount = null)
    {
        pageSize = Math.Max(pageSize, 1);

        TotalCount = totalCount ?? source.Count;
        TotalPages = TotalCount / pageSize;

        if (TotalCount % pageSize > 0)
            TotalPages++;

        PageIndex = pageIndex;

        if (totalCount != null)
            AddRange(source);
        else
        {
            var skip = (long)pageIndex * pageSize;
            AddRange(skip >= source.Count ? Enumerable.Empty<T>() : source.Skip((int)skip).Take(pageSize));
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Page index
    /// </summary>
    public int PageIndex { get; }

    /// <summary>
    /// Total count
    /// </summary>
    public int TotalCount { get; }

    /// <summary>
    /// Total pages
    /// </summary>
    public int TotalPages { get; }

    /// <summary>
    /// Has next page
    /// </summary>
    public bool HasNextPage => PageIndex + 1 < TotalPages;

    #endregion
}
