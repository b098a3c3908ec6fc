/*
 * Copies the connected Lexware profile into the plugin settings and saves each field. A null
 * profile resets every field to an empty string or its default value, which clears the stored
 * connection details. Each field is saved without clearing the cache, and the settings cache is
 * cleared once at the end.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Api;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    public async Task ConnectAsync(int storeScope, LexwareProfile? profile)
    {
        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(storeScope);

        // Every save below uses the store id returned for the ApiKey setting in this scope.
        var storeId = await GetSettingStoreAsync(settings, s => s.ApiKey, storeScope);

        settings.OrganizationId = profile?.OrganizationId ?? string.Empty;
        settings.CompanyName = profile?.CompanyName ?? string.Empty;
        settings.ProfileTaxType = profile?.TaxType ?? string.Empty;
        settings.SmallBusiness = profile?.SmallBusiness ?? default;
        settings.DistanceSalesPrinciple = profile?.DistanceSalesPrinciple ?? string.Empty;
        // Business features are stored as one comma-joined string. A null list is stored as an
        // empty string.
        settings.BusinessFeatures = profile?.BusinessFeatures == null ? string.Empty : string.Join(",", profile.BusinessFeatures);
        settings.ConnectionCreatedOnUtc = LexwareHttpClient.ParseDateTime(profile?.Created?.Date);

        // Passing false skips the per-save cache clear. The single ClearCacheAsync call afterwards
        // covers all seven saves.
        await _settingService.SaveSettingAsync(settings, s => s.OrganizationId, storeId, false);
        await _settingService.SaveSettingAsync(settings, s => s.CompanyName, storeId, false);
        await _settingService.SaveSettingAsync(settings, s => s.ProfileTaxType, storeId, false);
        await _settingService.SaveSettingAsync(settings, s => s.SmallBusiness, storeId, false);
        await _settingService.SaveSettingAsync(settings, s => s.DistanceSalesPrinciple, storeId, false);
        await _settingService.SaveSettingAsync(settings, s => s.BusinessFeatures, storeId, false);
        await _settingService.SaveSettingAsync(settings, s => s.ConnectionCreatedOnUtc, storeId, false);

        await _settingService.ClearCacheAsync();
    }
}
