// Stand-in for nopCommerce's Nop.Core.Caching.NopCachingDefaults: the default cache time.
namespace Nop.Core.Caching;

/// <summary>
/// Represents default values related to caching
/// </summary>
public static partial class NopCachingDefaults
{
    /// <summary>
    /// Gets the default cache time in minutes
    /// </summary>
    public static int CacheTime => 60;
}
