// Stand-in for nopCommerce's Nop.Core.IPagedList<T>: one page of a list plus the paging figures.
namespace Nop.Core;

/// <summary>
/// Paged list interface
/// </summary>
/// <typeparam name="T">Item type</typeparam>
public partial interface IPagedList<T> : IList<T>
{
    /// <summary>
    /// Page index
    /// </summary>
    int PageIndex { get; }

    /// <summary>
    /// Page size
    /// </summary>
    int PageSize { get; }

    /// <summary>
    /// Total count
    /// </summary>
    int TotalCount { get; }

    /// <summary>
    /// Total pages
    /// </summary>
    int TotalPages { get; }

    /// <summary>
    /// Has previous page
    /// </summary>
    bool HasPreviousPage { get; }

    /// <summary>
    /// Has next age
    /// </summary>
    bool HasNextPage { get; }
}
