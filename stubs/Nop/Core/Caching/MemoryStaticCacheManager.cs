// Stand-in for nopCommerce's Nop.Core.Caching.MemoryCacheManager: an in-process cache with per-key expiry.
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;

namespace Nop.Core.Caching;

/// <summary>
/// Represents an in-memory manager for caching between HTTP requests (long term caching)
/// </summary>
public partial class MemoryStaticCacheManager : IStaticCacheManager
{
    #region Fields

    private readonly ConcurrentDictionary<string, CacheEntry> _entries = new(StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Utilities

    /// <summary>
    /// Converts the key parameters to the text they take in a key
    /// </summary>
    /// <param name="parameter">Key parameter</param>
    /// <returns>Parameter text</returns>
    protected virtual object CreateCacheKeyParameter(object parameter)
    {
        return parameter switch
        {
            null => "null",
            BaseEntity entity => entity.Id,
            decimal number => number.ToString(CultureInfo.InvariantCulture),
            string text => text,
            IEnumerable<BaseEntity> entities => string.Join(",", entities.Select(entity => entity.Id)),
            IEnumerable values => string.Join(",", values.Cast<object>().Select(value => CreateCacheKeyParameter(value))),
            _ => parameter
        };
    }

    /// <summary>
    /// Fills the key pattern and its prefixes with the passed parameters
    /// </summary>
    /// <param name="cacheKey">Initial cache key</param>
    /// <param name="cacheKeyParameters">Parameters to create cache key</param>
    /// <returns>Cache key keeping the initial cache time</returns>
    protected virtual CacheKey PrepareKey(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        if (cacheKeyParameters == null || cacheKeyParameters.Length == 0)
            return new CacheKey(cacheKey.Key, cacheKey.Prefixes.ToArray()) { CacheTime = cacheKey.CacheTime };

        var parameters = cacheKeyParameters.Select(CreateCacheKeyParameter).ToArray();

        return new CacheKey(string.Format(CultureInfo.InvariantCulture, cacheKey.Key, parameters),
            cacheKey.Prefixes.Select(prefix => string.Format(CultureInfo.InvariantCulture, prefix, parameters)).ToArray())
        {
            CacheTime = cacheKey.CacheTime
        };
    }

    /// <summary>
    /// Gets the live entry of a key, dropping it when it has expired
    /// </summary>
    /// <param name="key">Cache key</param>
    /// <param name="entry">Live entry</param>
    /// <returns>True when a live entry exists</returns>
    protected virtual bool TryGetEntry(CacheKey key, out CacheEntry entry)
    {
        if (_entries.TryGetValue(key.Key, out entry))
        {
            if (entry.ExpiresOnUtc > DateTime.UtcNow)
                return true;

            _entries.TryRemove(key.Key, out _);
        }

        entry = null;
        return false;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Create a copy of cache key using the default cache time and fills it by passed parameters
    /// </summary>
    /// <param name="cacheKey">Initial cache key</param>
    /// <param name="cacheKeyParameters">Parameters to create cache key</param>
    /// <returns>Cache key</returns>
    public virtual CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        var key = PrepareKey(cacheKey, cacheKeyParameters);
        key.CacheTime = NopCachingDefaults.CacheTime;

        return key;
    }

    /// <summary>
    /// Get a cached item. If it's not in the cache yet, then load and cache it
    /// </summary>
    /// <typeparam name="T">Type of cached item</typeparam>
    /// <param name="key">Cache key</param>
    /// <param name="acquire">Function to load item if it's not in the cache yet</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the cached value associated with the specified key</returns>
    public virtual async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
    {
        if ((key?.CacheTime ?? 0) <= 0)
            return await acquire();

        if (TryGetEntry(key, out var entry))
            return (T)entry.Value;

        var result = await acquire();
        await SetAsync(key, result);

        return result;
    }

    /// <summary>
    /// Get a cached item as an instance of T
    /// </summary>
    /// <typeparam name="T">Type of cached item</typeparam>
    /// <param name="key">Cache key</param>
    /// <param name="defaultValue">A default value to return if the key is not present in the cache</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the cached value, or the default value if the key is not in the cache</returns>
    public virtual Task<T> GetAsync<T>(CacheKey key, T defaultValue = default)
    {
        return Task.FromResult(TryGetEntry(key, out var entry) && entry.Value is T value ? value : defaultValue);
    }

    /// <summary>
    /// Add the specified key and object to the cache
    /// </summary>
    /// <param name="key">Key of cached item</param>
    /// <param name="data">Value for caching</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual Task SetAsync<T>(CacheKey key, T data)
    {
        if ((key?.CacheTime ?? 0) <= 0 || data == null)
            return Task.CompletedTask;

        _entries[key.Key] = new CacheEntry(data, DateTime.UtcNow.AddMinutes(key.CacheTime), key.Prefixes.ToArray());

        return Task.CompletedTask;
    }

    /// <summary>
    /// Remove the value with the specified key from the cache
    /// </summary>
    /// <param name="cacheKey">Cache key</param>
    /// <param name="cacheKeyParameters">Parameters to create cache key</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        _entries.TryRemove(PrepareKey(cacheKey, cacheKeyParameters).Key, out _);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Remove items by cache key prefix: every key that starts with the prefix or was cached under a prefix that starts with it
    /// </summary>
    /// <param name="prefix">Cache key prefix</param>
    /// <param name="prefixParameters">Parameters to create cache key prefix</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
    {
        var keyPrefix = PrepareKey(new CacheKey(prefix), prefixParameters).Key;

        foreach (var (key, entry) in _entries)
        {
            if (key.StartsWith(keyPrefix, StringComparison.OrdinalIgnoreCase)
                || entry.Prefixes.Any(entryPrefix => entryPrefix.StartsWith(keyPrefix, StringComparison.OrdinalIgnoreCase)))
                _entries.TryRemove(key, out _);
        }

        return Task.CompletedTask;
    }

    #endregion

    #region Nested classes

    /// <summary>
    /// Represents a cached value with its expiry and prefixes
    /// </summary>
    /// <param name="Value">Cached value</param>
    /// <param name="ExpiresOnUtc">Expiry time</param>
    /// <param name="Prefixes">Prefixes the value was cached under</param>
    protected record CacheEntry(object Value, DateTime ExpiresOnUtc, string[] Prefixes);

    #endregion
}
