// Stand-in for nopCommerce's Nop.Services.Localization.NopLocalizationDefaults: resource name prefixes and cache keys of the localization.
using Nop.Core.Caching;

namespace Nop.Services.Localization;

/// <summary>
/// Represents default values related to localization services
/// </summary>
public static partial class NopLocalizationDefaults
{
    /// <summary>
    /// Gets a prefix of locale resources for enumerations 
    /// </summary>
    public static string EnumLocaleStringResourcesPrefix => "Enums.";

    /// <summary>
    /// Gets a key for caching the locale string resources of a language
    /// </summary>
    /// <remarks>
    /// {0} : language ID
    /// </remarks>
    public static CacheKey LocaleStringResourcesAllCacheKey => new("Nop.localestringresource.all.{0}", LocaleStringResourcePrefix);

    /// <summary>
    /// Gets the prefix of the locale string resource cache keys
    /// </summary>
    public static string LocaleStringResourcePrefix => "Nop.localestringresource.";
}
