// Stand-in for nopCommerce's Nop.Services.Configuration.NopSettingsDefaults: cache keys of the settings.
using Nop.Core.Caching;

namespace Nop.Services.Configuration;

/// <summary>
/// Represents default values related to settings
/// </summary>
public static partial class NopSettingsDefaults
{
    #region Caching defaults

    /// <summary>
    /// Gets a key for caching all settings as a dictionary
    /// </summary>
    public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.", SettingsPrefix);

    /// <summary>
    /// Gets the prefix of the settings cache keys
    /// </summary>
    public static string SettingsPrefix => "Nop.setting.";

    #endregion
}
