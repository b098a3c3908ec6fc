// Stand-in for nopCommerce's Nop.Services.Localization.LocalizationService: LocaleStringResource rows of the working language
// (the published language of the current UI culture, else the first published one).
using System.Globalization;
using System.Linq.Expressions;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

/// <summary>
/// Provides information about localization
/// </summary>
public partial class LocalizationService : ILocalizationService
{
    #region Fields

    private readonly ILanguageService _languageService;
    private readonly IRepository<LocaleStringResource> _lsrRepository;
    private readonly IStaticCacheManager _staticCacheManager;

    #endregion

    #region Ctor

    public LocalizationService(ILanguageService languageService,
        IRepository<LocaleStringResource> lsrRepository,
        IStaticCacheManager staticCacheManager)
    {
        _languageService = languageService;
        _lsrRepository = lsrRepository;
        _staticCacheManager = staticCacheManager;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the identifier of the working language: the published language of the current UI culture, else the first published one
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the language identifier, 0 when there is none</returns>
    protected virtual async Task<int> GetWorkingLanguageIdAsync()
    {
        var languages = await _languageService.GetAllLanguagesAsync();
        var culture = CultureInfo.CurrentUICulture;

        var language = languages.FirstOrDefault(item => string.Equals(item.LanguageCulture, culture.Name, StringComparison.InvariantCultureIgnoreCase))
            ?? languages.FirstOrDefault(item => item.LanguageCulture?.Split('-')[0]
                .Equals(culture.TwoLetterISOLanguageName, StringComparison.InvariantCultureIgnoreCase) == true)
            ?? languages.FirstOrDefault();

        return language?.Id ?? 0;
    }

    /// <summary>
    /// Gets all locale string resources of a language
    /// </summary>
    /// <param name="languageId">Language identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the values by lower-case resource name</returns>
    protected virtual async Task<IDictionary<string, string>> GetAllResourceValuesAsync(int languageId)
    {
        var key = _staticCacheManager.PrepareKeyForDefaultCache(NopLocalizationDefaults.LocaleStringResourcesAllCacheKey, languageId);

        return await _staticCacheManager.GetAsync(key, async () =>
        {
            var resources = await _lsrRepository.GetAllAsync(query => query
                .Where(resource => resource.LanguageId == languageId && resource.ResourceName != null)
                .OrderBy(resource => resource.Id));

            IDictionary<string, string> values = new Dictionary<string, string>();
            foreach (var resource in resources)
                values[resource.ResourceName.Trim().ToLowerInvariant()] = resource.ResourceValue;

            return values;
        });
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a resource string based on the specified ResourceKey property, for the working language
    /// </summary>
    /// <param name="resourceKey">A string representing a ResourceKey</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the resource value, or the key when there is none</returns>
    public virtual async Task<string> GetResourceAsync(string resourceKey)
    {
        return await GetResourceAsync(resourceKey, await GetWorkingLanguageIdAsync());
    }

    /// <summary>
    /// Gets a resource string based on the specified ResourceKey property
    /// </summary>
    /// <param name="resourceKey">A string representing a ResourceKey</param>
    /// <param name="languageId">Language identifier</param>
    /// <param name="logIfNotFound">A value indicating whether to log error if locale string resource is not found</param>
    /// <param name="defaultValue">Default value</param>
    /// <param name="returnEmptyIfNotFound">A value indicating whether an empty string will be returned if a resource is not found and default value is set to empty string</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the resource value</returns>
    public virtual async Task<string> GetResourceAsync(string resourceKey, int languageId,
        bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
    {
        var result = string.Empty;
        resourceKey ??= string.Empty;

        var values = await GetAllResourceValuesAsync(languageId);
        if (values.TryGetValue(resourceKey.Trim().ToLowerInvariant(), out var value))
            result = value;

        if (!string.IsNullOrEmpty(result))
            return result;

        if (!string.IsNullOrEmpty(defaultValue))
            return defaultValue;

        //return resource key when nothing is found
        return returnEmptyIfNotFound ? string.Empty : resourceKey;
    }

    /// <summary>
    /// Add locale resources
    /// </summary>
    /// <param name="resources">Resource name-value pairs</param>
    /// <param name="languageId">Language identifier; pass null to add the passed resources for all languages</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
    {
        var languageIds = languageId.HasValue
            ? new List<int> { languageId.Value }
            : (await _languageService.GetAllLanguagesAsync(true)).Select(language => language.Id).ToList();

        foreach (var id in languageIds)
        {
            var existing = (await _lsrRepository.GetAllAsync(query => query.Where(resource => resource.LanguageId == id && resource.ResourceName != null)))
                .GroupBy(resource => resource.ResourceName.Trim().ToLowerInvariant())
                .ToDictionary(group => group.Key, group => group.First());

            var toInsert = new List<LocaleStringResource>();
            foreach (var (name, value) in resources)
            {
                if (existing.TryGetValue(name.Trim().ToLowerInvariant(), out var resource))
                {
                    if (resource.ResourceValue == value)
                        continue;

                    resource.ResourceValue = value;
                    await _lsrRepository.UpdateAsync(resource);
                }
                else
                {
                    toInsert.Add(new LocaleStringResource { LanguageId = id, ResourceName = name.Trim(), ResourceValue = value });
                }
            }

            if (toInsert.Any())
                await _lsrRepository.InsertAsync(toInsert);
        }

        await _staticCacheManager.RemoveByPrefixAsync(NopLocalizationDefaults.LocaleStringResourcePrefix);
    }

    /// <summary>
    /// Delete locale resources by the passed name prefix
    /// </summary>
    /// <param name="resourceNamePrefix">Resource name prefix</param>
    /// <param name="languageId">Language identifier; pass null to delete the passed resources from all languages</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
    {
        await _lsrRepository.DeleteAsync(resource => (!languageId.HasValue || resource.LanguageId == languageId.Value)
            && resource.ResourceName != null
            && resource.ResourceName.StartsWith(resourceNamePrefix, StringComparison.InvariantCultureIgnoreCase));

        await _staticCacheManager.RemoveByPrefixAsync(NopLocalizationDefaults.LocaleStringResourcePrefix);
    }

    /// <summary>
    /// Get localized property of an entity (the stand-in keeps no localized properties: the entity's value)
    /// </summary>
    /// <typeparam name="TEntity">Entity type</typeparam>
    /// <typeparam name="TPropType">Property type</typeparam>
    /// <param name="entity">Entity</param>
    /// <param name="keySelector">Key selector</param>
    /// <param name="languageId">Language identifier; pass null to use the current working language</param>
    /// <param name="returnDefaultValue">A value indicating whether to return default value (if localized is not found)</param>
    /// <param name="ensureTwoPublishedLanguages">A value indicating whether to ensure that we have at least two published languages; otherwise, load only default value</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the localized property</returns>
    public virtual Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
        int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
        where TEntity : BaseEntity, ILocalizedEntity
    {
        ArgumentNullException.ThrowIfNull(entity);

        return Task.FromResult(returnDefaultValue ? keySelector.Compile()(entity) : default);
    }

    /// <summary>
    /// Get localized value of enum: the resource "Enums.{Type}.{Value}", else the value's name
    /// </summary>
    /// <typeparam name="TEnum">Enum type</typeparam>
    /// <param name="enumValue">Enum value</param>
    /// <param name="languageId">Language identifier; pass null to use the current working language</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the localized value</returns>
    public virtual async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct
    {
        if (!typeof(TEnum).IsEnum)
            throw new ArgumentException("T must be an enumerated type");

        //localized value
        var resourceName = $"{NopLocalizationDefaults.EnumLocaleStringResourcesPrefix}{typeof(TEnum).FullName}.{enumValue}";
        var result = await GetResourceAsync(resourceName, languageId ?? await GetWorkingLanguageIdAsync(), false, string.Empty, true);

        //set default value if required
        if (string.IsNullOrEmpty(result))
            result = enumValue.ToString();

        return result;
    }

    #endregion
}
