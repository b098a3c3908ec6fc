using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.LexwareOffice.Infrastructure.Cache;

/// <summary>
/// Represents the cache keys of the plugin
/// </summary>
public static class LexwareCacheKeys
{
    /// <summary>
    /// Gets the key of the Lexware print layouts
    /// </summary>
    /// <remarks>
    /// {0} : hash of the API key
    /// </remarks>
    public static CacheKey PrintLayoutsCacheKey => new($"{LexwareCacheDefaults.Prefix}printlayouts.{{0}}", LexwareCacheDefaults.Prefix);

    /// <summary>
    /// Gets the key of the Lexware posting categories
    /// </summary>
    /// <remarks>
    /// {0} : hash of the API key
    /// </remarks>
    public static CacheKey PostingCategoriesCacheKey => new($"{LexwareCacheDefaults.Prefix}postingcategories.{{0}}", LexwareCacheDefaults.Prefix);

    /// <summary>
    /// Gets the key of the Lexware countries
    /// </summary>
    /// <remarks>
    /// {0} : hash of the API key
    /// </remarks>
    public static CacheKey CountriesCacheKey => new($"{LexwareCacheDefaults.Prefix}countries.{{0}}", LexwareCacheDefaults.Prefix);

    /// <summary>
    /// Gets the key of a Lexware contact identifier
    /// </summary>
    /// <remarks>
    /// {0} : hash of the API key
    /// {1} : contact key (kind and e-mail address)
    /// </remarks>
    public static CacheKey ContactIdCacheKey => new($"{LexwareCacheDefaults.Prefix}contact.{{0}}-{{1}}", LexwareCacheDefaults.Prefix);

    /// <summary>
    /// Gets the key of a Lexware article identifier
    /// </summary>
    /// <remarks>
    /// {0} : hash of the API key
    /// {1} : article number (lower case)
    /// </remarks>
    public static CacheKey ArticleIdCacheKey => new($"{LexwareCacheDefaults.Prefix}article.{{0}}-{{1}}", LexwareCacheDefaults.Prefix);
}
