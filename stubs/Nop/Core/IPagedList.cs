// Stand-in for nopCommerce's Nop.Core.IPagedList<T>: one page of a list plus the paging figures.
namespace Nop.Core;

/// <summary>
/// Paged list interface
/// </summary>
/// <typeparam name="T">Item type</typeparam>
public partial interface IPagedList<T> : IList<T>
{
    /// <summary>
    /// Total count
    /// </summary>
    int TotalCount { get; }

    /// <summary>
    /// Has next age
    /// </summary>
    bool HasNextPage { get; }
}
