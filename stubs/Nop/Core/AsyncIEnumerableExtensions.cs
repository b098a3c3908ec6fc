// Stand-in for nopCommerce (Nop.Core): the async projection over plain sequences that nopCommerce code calls as SelectAwait.
namespace System.Linq;

/// <summary>
/// Async projections of plain sequences
/// </summary>
public static class AsyncIEnumerableExtensions
{
    /// <summary>
    /// Projects each element of a sequence with an async selector, in order
    /// </summary>
    public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source,
        Func<TSource, ValueTask<TResult>> selector)
    {
        foreach (var item in source)
            yield return await selector(item);
    }
}
