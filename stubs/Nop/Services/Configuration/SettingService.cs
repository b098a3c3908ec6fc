// Stand-in for nopCommerce's Nop.Services.Configuration.SettingService: Setting rows "{TypeName}.{Property}" (lower case, as nopCommerce stores them),
// the store's value over the all-stores value; read from the database on every call.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration;

/// <summary>
/// Setting manager
/// </summary>
public partial class SettingService : ISettingService
{
    #region Fields

    private readonly IRepository<Setting> _settingRepository;
    private readonly IStaticCacheManager _staticCacheManager;

    #endregion

    #region Ctor

    public SettingService(IRepository<Setting> settingRepository,
        IStaticCacheManager staticCacheManager)
    {
        _settingRepository = settingRepository;
        _staticCacheManager = staticCacheManager;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Normalize a setting key as nopCommerce stores it
    /// </summary>
    /// <param name="key">Key</param>
    /// <returns>Trimmed lower-case key</returns>
    protected static string NormalizeKey(string key)
    {
        return key.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Gets all settings with a key
    /// </summary>
    /// <param name="key">Key</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the settings of every store</returns>
    protected virtual async Task<IList<Setting>> GetSettingsByKeyAsync(string key)
    {
        key = NormalizeKey(key);

        return await _settingRepository.GetAllAsync(query => query
            .Where(setting => string.Equals(setting.Name, key, StringComparison.InvariantCultureIgnoreCase))
            .OrderBy(setting => setting.Id));
    }

    /// <summary>
    /// Pick the setting of a store from the settings of one key
    /// </summary>
    /// <param name="settings">Settings of one key</param>
    /// <param name="storeId">Store identifier</param>
    /// <param name="loadSharedValueIfNotFound">A value indicating whether the shared (for all stores) setting is taken when the store has none</param>
    /// <returns>Setting, or null</returns>
    protected static Setting PickSetting(IEnumerable<Setting> settings, int storeId, bool loadSharedValueIfNotFound)
    {
        var list = settings.ToList();
        var setting = list.FirstOrDefault(item => item.StoreId == storeId);

        if (setting == null && storeId > 0 && loadSharedValueIfNotFound)
            setting = list.FirstOrDefault(item => item.StoreId == 0);

        return setting;
    }

    /// <summary>
    /// Convert a value to its stored text
    /// </summary>
    /// <param name="type">Value type</param>
    /// <param name="value">Value</param>
    /// <returns>Text in the invariant culture</returns>
    protected static string ConvertToString(Type type, object value)
    {
        if (value == null)
            return string.Empty;

        return TypeDescriptor.GetConverter(type).ConvertToInvariantString(value) ?? string.Empty;
    }

    /// <summary>
    /// Convert a stored text to a value
    /// </summary>
    /// <param name="type">Value type</param>
    /// <param name="text">Stored text</param>
    /// <param name="value">Value</param>
    /// <returns>True when the text converts to the type</returns>
    protected static bool TryConvertFromString(Type type, string text, out object value)
    {
        value = null;
        var converter = TypeDescriptor.GetConverter(type);
        if (!converter.CanConvertFrom(typeof(string)) || !converter.IsValid(text))
            return false;

        value = converter.ConvertFromInvariantString(text);

        return true;
    }

    /// <summary>
    /// Get the key of a settings property
    /// </summary>
    /// <typeparam name="TSettings">Settings type</typeparam>
    /// <typeparam name="T">Property type</typeparam>
    /// <param name="keySelector">Key selector</param>
    /// <returns>Key "{TypeName}.{Property}" and the property</returns>
    protected static (string Key, PropertyInfo Property) GetSettingKey<TSettings, T>(Expression<Func<TSettings, T>> keySelector)
    {
        if (keySelector.Body is not MemberExpression member)
            throw new ArgumentException($"Expression '{keySelector}' refers to a method, not a property.");

        if (member.Member is not PropertyInfo propInfo)
            throw new ArgumentException($"Expression '{keySelector}' refers to a field, not a property.");

        return ($"{typeof(TSettings).Name}.{propInfo.Name}", propInfo);
    }

    /// <summary>
    /// Set setting value
    /// </summary>
    /// <param name="type">Value type</param>
    /// <param name="key">Key</param>
    /// <param name="value">Value</param>
    /// <param name="storeId">Store identifier</param>
    /// <param name="clearCache">A value indicating whether to clear cache after setting update</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task SetSettingAsync(Type type, string key, object value, int storeId, bool clearCache)
    {
        ArgumentNullException.ThrowIfNull(key);

        key = NormalizeKey(key);
        var valueStr = ConvertToString(type, value);

        var setting = PickSetting(await GetSettingsByKeyAsync(key), storeId, false);
        if (setting != null)
        {
            setting.Value = valueStr;
            await _settingRepository.UpdateAsync(setting);
        }
        else
        {
            await _settingRepository.InsertAsync(new Setting
            {
                Name = key,
                Value = valueStr,
                StoreId = storeId
            });
        }

        if (clearCache)
            await ClearCacheAsync();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get setting value by key
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    /// <param name="key">Key</param>
    /// <param name="defaultValue">Default value</param>
    /// <param name="storeId">Store identifier</param>
    /// <param name="loadSharedValueIfNotFound">A value indicating whether a shared (for all stores) value should be loaded if a value specific for a certain is not found</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the setting value</returns>
    public virtual async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
    {
        if (string.IsNullOrEmpty(key))
            return defaultValue;

        var setting = PickSetting(await GetSettingsByKeyAsync(key), storeId, loadSharedValueIfNotFound);
        if (setting == null || !TryConvertFromString(typeof(T), setting.Value, out var value))
            return defaultValue;

        return (T)value;
    }

    /// <summary>
    /// Set setting value
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    /// <param name="key">Key</param>
    /// <param name="value">Value</param>
    /// <param name="storeId">Store identifier</param>
    /// <param name="clearCache">A value indicating whether to clear cache after setting update</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true)
    {
        await SetSettingAsync(typeof(T), key, value, storeId, clearCache);
    }

    /// <summary>
    /// Determines whether a setting exists
    /// </summary>
    /// <typeparam name="T">Entity type</typeparam>
    /// <typeparam name="TPropType">Property type</typeparam>
    /// <param name="settings">Entity</param>
    /// <param name="keySelector">Key selector</param>
    /// <param name="storeId">Store identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains true - setting exists; false - does not exist</returns>
    public virtual async Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
        where T : ISettings, new()
    {
        var (key, _) = GetSettingKey(keySelector);

        return PickSetting(await GetSettingsByKeyAsync(key), storeId, false) != null;
    }

    /// <summary>
    /// Load settings
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    /// <param name="storeId">Store identifier for which settings should be loaded</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the settings</returns>
    public virtual async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
    {
        return (T)await LoadSettingAsync(typeof(T), storeId);
    }

    /// <summary>
    /// Load settings: each property from the store's setting, else the all-stores setting, else the property's default
    /// </summary>
    /// <param name="type">Type</param>
    /// <param name="storeId">Store identifier for which settings should be loaded</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the settings</returns>
    public virtual async Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
    {
        var settings = Activator.CreateInstance(type);
        var prefix = NormalizeKey(type.Name) + ".";
        var allSettings = await _settingRepository.GetAllAsync(query => query
            .Where(setting => setting.Name != null && setting.Name.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
            .OrderBy(setting => setting.Id));

        foreach (var prop in type.GetProperties())
        {
            //get properties we can read and write to
            if (!prop.CanRead || !prop.CanWrite)
                continue;

            var key = NormalizeKey($"{type.Name}.{prop.Name}");
            var setting = PickSetting(allSettings.Where(item => string.Equals(item.Name, key, StringComparison.InvariantCultureIgnoreCase)),
                storeId, true);
            if (setting == null || !TryConvertFromString(prop.PropertyType, setting.Value, out var value))
                continue;

            //set property
            prop.SetValue(settings, value, null);
        }

        return settings as ISettings;
    }

    /// <summary>
    /// Save settings object
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    /// <param name="settings">Setting instance</param>
    /// <param name="storeId">Store identifier</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
    {
        //We should be sure that an appropriate ISettings object will be saved
        foreach (var prop in typeof(T).GetProperties())
        {
            //get properties we can read and write to
            if (!prop.CanRead || !prop.CanWrite)
                continue;

            if (!TypeDescriptor.GetConverter(prop.PropertyType).CanConvertFrom(typeof(string)))
                continue;

            await SetSettingAsync(prop.PropertyType, $"{typeof(T).Name}.{prop.Name}", prop.GetValue(settings, null), storeId, false);
        }

        //and now clear cache
        await ClearCacheAsync();
    }

    /// <summary>
    /// Save settings object
    /// </summary>
    /// <typeparam name="T">Entity type</typeparam>
    /// <typeparam name="TPropType">Property type</typeparam>
    /// <param name="settings">Settings</param>
    /// <param name="keySelector">Key selector</param>
    /// <param name="storeId">Store ID</param>
    /// <param name="clearCache">A value indicating whether to clear cache after setting update</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task SaveSettingAsync<T, TPropType>(T settings,
        Expression<Func<T, TPropType>> keySelector,
        int storeId = 0, bool clearCache = true) where T : ISettings, new()
    {
        var (key, propInfo) = GetSettingKey(keySelector);

        await SetSettingAsync(propInfo.PropertyType, key, propInfo.GetValue(settings, null), storeId, clearCache);
    }

    /// <summary>
    /// Save settings object (per store). If the setting is not overridden per store then it'll be deleted
    /// </summary>
    /// <typeparam name="T">Entity type</typeparam>
    /// <typeparam name="TPropType">Property type</typeparam>
    /// <param name="settings">Settings</param>
    /// <param name="keySelector">Key selector</param>
    /// <param name="overrideForStore">A value indicating whether to setting is overridden in some store</param>
    /// <param name="storeId">Store ID</param>
    /// <param name="clearCache">A value indicating whether to clear cache after setting update</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings,
        Expression<Func<T, TPropType>> keySelector,
        bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
    {
        if (overrideForStore || storeId == 0)
            await SaveSettingAsync(settings, keySelector, storeId, false);
        else if (storeId > 0)
            await DeleteSettingAsync(settings, keySelector, storeId);

        if (clearCache)
            await ClearCacheAsync();
    }

    /// <summary>
    /// Delete all settings
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        var keys = typeof(T).GetProperties()
            .Select(prop => NormalizeKey($"{typeof(T).Name}.{prop.Name}"))
            .ToHashSet(StringComparer.InvariantCultureIgnoreCase);

        await _settingRepository.DeleteAsync(setting => setting.Name != null && keys.Contains(setting.Name));

        await ClearCacheAsync();
    }

    /// <summary>
    /// Delete settings object
    /// </summary>
    /// <typeparam name="T">Entity type</typeparam>
    /// <typeparam name="TPropType">Property type</typeparam>
    /// <param name="settings">Settings</param>
    /// <param name="keySelector">Key selector</param>
    /// <param name="storeId">Store ID</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task DeleteSettingAsync<T, TPropType>(T settings,
        Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new()
    {
        var (key, _) = GetSettingKey(keySelector);

        var setting = PickSetting(await GetSettingsByKeyAsync(key), storeId, false);
        if (setting != null)
            await _settingRepository.DeleteAsync(setting);
    }

    /// <summary>
    /// Clear cache
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task ClearCacheAsync()
    {
        await _staticCacheManager.RemoveByPrefixAsync(NopSettingsDefaults.SettingsPrefix);
    }

    #endregion
}
