// Stand-in for nopCommerce's Nop.Core.Caching.CacheKey: a cache key pattern with its prefixes and cache time.
namespace Nop.Core.Caching;

/// <summary>
/// Represents key for caching objects
/// </summary>
public partial class CacheKey
{
    #region Ctor

    /// <summary>
    /// Initialize a new instance with key and prefixes
    /// </summary>
    /// <param name="key">Key; may hold {0}, {1}… placeholders for the key parameters</param>
    /// <param name="prefixes">Prefixes to remove by prefix functionality</param>
    public CacheKey(string key, params string[] prefixes)
    {
        Key = key;
        Prefixes.AddRange(prefixes.Where(prefix => !string.IsNullOrEmpty(prefix)));
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets a cache key
    /// </summary>
    public string Key { get; protected set; }

    /// <summary>
    /// Gets or sets prefixes to remove by prefix functionality
    /// </summary>
    public List<string> Prefixes { get; protected set; } = new();

    /// <summary>
    /// Gets or sets a cache time in minutes
    /// </summary>
    public int CacheTime { get; set; } = NopCachingDefaults.CacheTime;

    #endregion
}
