namespace MelveVo.Plugin.Misc.LexwareOffice.Infrastructure.Cache;

/// <summary>
/// Represents the cache defaults of the plugin
/// </summary>
public static class LexwareCacheDefaults
{
    /// <summary>
    /// Gets the prefix of every cache key of the plugin (removing it clears the plugin's cache)
    /// </summary>
    public static string Prefix => "MelveVo.LexwareOffice.";
}
