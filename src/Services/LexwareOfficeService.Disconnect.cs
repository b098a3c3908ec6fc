using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Services.Configuration;
using Task = System.Threading.Tasks.Task;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    /// <summary>
    /// Disconnects from the Lexware Office API by removing the stored connection settings.
    /// </summary>
    /// <returns>Whether the disconnect was successful and an error message otherwise.</returns>
    public async Task<(bool Success, string ErrorText)> DisconnectAsync(int storeScope)
    {
        //Load settings
        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(storeScope);

        //Check if we are in a store-specific context
        if (storeScope > 0 && await GetSettingStoreAsync(settings, settings => settings.ApiKey, storeScope) == 0)
            return (false, "errors.settings.store");

        //Make sure we are saving the default value for store-specific fields
        if (storeScope == 0)
        {
            settings.ApiKey = string.Empty;
            await _settingService.SaveSettingAsync(settings, settings => settings.ApiKey, 0, false);
            await ConnectAsync(0, null);
        }
        else
        {
            //Delete store-specific settings
            await _settingService.DeleteSettingAsync(settings, settings => settings.ApiKey, storeScope);
            await _settingService.DeleteSettingAsync(settings, settings => settings.OrganizationId, storeScope);
            await _settingService.DeleteSettingAsync(settings, settings => settings.CompanyName, storeScope);
            await _settingService.DeleteSettingAsync(settings, settings => settings.ProfileTaxType, storeScope);
            await _settingService.DeleteSettingAsync(settings, settings => settings.SmallBusiness, storeScope);
            await _settingService.DeleteSettingAsync(settings, settings => settings.DistanceSalesPrinciple, storeScope);
            await _settingService.DeleteSettingAsync(settings, settings => settings.BusinessFeatures, storeScope);
            await _settingService.DeleteSettingAsync(settings, settings => settings.ConnectionCreatedOnUtc, storeScope);
        }

        //Clear settings cache
        await _settingService.ClearCacheAsync();
        await ClearCacheAsync();

        //Log the disconnect action
        await _logService.LogAsync(settings, storeScope, LexwareLogType.Connection, LexwareLogLevel.Success,
            storeScope == 0 ? "Disconnected from Lexware Office API" : "Disconnected from Lexware Office API for store scope. Global connection details remain unchanged.");

        return (true, null);
    }
}
