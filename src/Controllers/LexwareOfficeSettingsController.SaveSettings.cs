/*
 * ValidateAndProcessConfigure writes the posted configuration into LexwareOfficeSettings for a
 * store scope. It normalizes each value first: text is trimmed and null becomes empty, numbers are
 * clamped, and enum ids are converted by ToEnum. LogRetentionDays, showDebugInfo and SerialNumber
 * are saved for all stores; every other field is saved or removed per store according to its
 * override flag. A newly entered API key also resets the organization id and the plugin's cache.
 * Each save skips cache clearing, and the settings caches are cleared once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;

namespace MelveVo.Plugin.Misc.LexwareOffice.Controllers;

/// <summary>
/// represents the base Lexware Office plugin controller
/// </summary>
public partial class LexwareOfficeSettingsController : BaseAdminController
{
    /// <summary>
    /// Validate the input configuration
    /// </summary>
    /// <param name="model">configuration model</param>
    /// <param name="storeScope">store scope</param>
    /// <returns>true if a new API key was entered.</returns>
    private async Task<bool> ValidateAndProcessConfigure(ConfigurationModel model, int storeScope)
    {
        // load settings
        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(storeScope);
        // Every field is assigned onto the loaded settings object first; nothing is persisted
        // until the save calls further down.
        settings.Enabled = model.Enabled;
        // Only a non-blank key that differs after trimming counts as new, and the comparison is
        // case-sensitive. A stored "abc" with a posted " abc " is therefore unchanged, and so is a
        // blank field.
        var changedCredentials = !string.IsNullOrWhiteSpace(model.ApiKey)
            && !string.Equals(model.ApiKey.Trim(), settings.ApiKey?.Trim(), StringComparison.Ordinal);
        // A blank field keeps the stored key, so the form can be saved without entering the key
        // again.
        if (!string.IsNullOrWhiteSpace(model.ApiKey))
            settings.ApiKey = model.ApiKey.Trim();
        settings.DocumentType = ToEnum(model.DocumentTypeId, DocumentType.Invoice);
        settings.ExportTrigger = ToEnum(model.ExportTriggerId, ExportTrigger.OrderPaid);
        settings.ExportFromDateUtc = model.ExportFromDateUtc;
        settings.FinalizeInvoices = model.FinalizeInvoices;
        settings.InvoiceDateSource = ToEnum(model.InvoiceDateSourceId, InvoiceDateSource.ExportDate);
        settings.ShippingDateSource = ToEnum(model.ShippingDateSourceId, ShippingDateSource.ShippedDate);
        settings.SalesType = ToEnum(model.SalesTypeId, SalesType.Goods);
        settings.TaxMode = ToEnum(model.TaxModeId, TaxMode.Auto);
        settings.DocumentLanguage = ToEnum(model.DocumentLanguageId, DocumentLanguage.German);
        settings.PrintLayoutId = model.PrintLayoutId?.Trim() ?? string.Empty;
        // The title is trimmed first and then cut to MaxTitleLength, so surrounding spaces do not
        // use up the limit.
        settings.InvoiceTitle = CommonHelper.EnsureMaximumLength(model.InvoiceTitle?.Trim() ?? string.Empty, LexwareOfficeDefaults.MaxTitleLength);
        settings.InvoiceIntroduction = model.InvoiceIntroduction?.Trim() ?? string.Empty;
        settings.InvoiceRemark = model.InvoiceRemark?.Trim() ?? string.Empty;
        settings.PaidPaymentTermLabel = model.PaidPaymentTermLabel?.Trim() ?? string.Empty;
        settings.UnpaidPaymentTermLabel = model.UnpaidPaymentTermLabel?.Trim() ?? string.Empty;
        // The value is clamped to 0..365, so 400 is saved as 365 and -5 as 0.
        settings.PaymentTermDays = Math.Clamp(model.PaymentTermDays, 0, 365);
        settings.UnitName = model.UnitName?.Trim() ?? string.Empty;
        settings.VoucherNumberPrefix = model.VoucherNumberPrefix?.Trim() ?? string.Empty;
        settings.AttachPdfToVoucher = model.AttachPdfToVoucher;
        settings.PostingCategoryId = model.PostingCategoryId?.Trim() ?? string.Empty;
        // This is stored as one comma list without blanks and deduplicated ignoring case, keeping
        // the first spelling. ["A"," a ",""] becomes "A". The preparation code splits the list
        // back on commas.
        settings.ExcludedPaymentMethods = string.Join(",", (model.SelectedExcludedPaymentMethods ?? new List<string>())
            .Where(systemName => !string.IsNullOrWhiteSpace(systemName))
            .Select(systemName => systemName.Trim())
            .Distinct(StringComparer.InvariantCultureIgnoreCase));
        settings.SkipZeroTotalOrders = model.SkipZeroTotalOrders;
        // The value is clamped to 1..100, so 0 becomes 1 and at least one attempt is allowed.
        settings.MaxUploadAttempts = Math.Clamp(model.MaxUploadAttempts, 1, 100);
        settings.ContactMode = ToEnum(model.ContactModeId, ContactMode.CollectiveContact);
        settings.UseCompanyAsContact = model.UseCompanyAsContact;
        settings.ItemSyncMode = ToEnum(model.ItemSyncModeId, ItemSyncMode.CustomLines);
        settings.ProductKey = ToEnum(model.ProductKeyId, ProductKey.Sku);
        settings.UseDistanceSales = model.UseDistanceSales;
        settings.MarkOrdersPaid = model.MarkOrdersPaid;
        settings.SyncRefunds = model.SyncRefunds;
        settings.VoidCancelledOrders = model.VoidCancelledOrders;
        settings.SendInvoiceEmail = model.SendInvoiceEmail;
        settings.AddInvoiceToOrderNotes = model.AddInvoiceToOrderNotes;
        settings.LogMode = ToEnum(model.LogModeId, IntegrationLogMode.All);
        // Negative values become 0; there is no upper limit.
        settings.LogRetentionDays = Math.Max(0, model.LogRetentionDays);
        settings.showDebugInfo = model.showDebugInfo;
        settings.SerialNumber = model.SerialNumber?.Trim() ?? string.Empty;

        // These three are saved without a store id, so they apply to all stores even when a store
        // scope is being edited. The preparation code reads them the same way.
        await _settingService.SaveSettingAsync(settings, x => x.LogRetentionDays, clearCache: false);
        await _settingService.SaveSettingAsync(settings, x => x.showDebugInfo, clearCache: false);
        await _settingService.SaveSettingAsync(settings, x => x.SerialNumber, clearCache: false);

        // SaveSettingOverridablePerStoreAsync stores the value when the override flag is set or
        // the scope is 0; otherwise it removes the store-specific value so the store inherits.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Enabled, model.Enabled_OverrideForStore,
            storeScope, clearCache: false);

        // In a store scope, a newly entered key is stored for that store even when its override
        // box is unticked.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ApiKey,
            model.ApiKey_OverrideForStore || storeScope > 0 && changedCredentials, storeScope, clearCache: false);
        if (changedCredentials)
        {
            // The organization id is cleared whenever the key changes, and it is stored at the
            // same level as the new key.
            settings.OrganizationId = string.Empty;
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings,
                x => x.OrganizationId,
                model.ApiKey_OverrideForStore || storeScope > 0,
                storeScope,
                clearCache: false);
            // The plugin's own cache is cleared here, separately from the settings caches cleared
            // at the end.
            await _lexwareOfficeService.ClearCacheAsync();
        }

        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DocumentType,
            model.DocumentTypeId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ExportTrigger,
            model.ExportTriggerId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ExportFromDateUtc,
            model.ExportFromDateUtc_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FinalizeInvoices,
            model.FinalizeInvoices_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.InvoiceDateSource,
            model.InvoiceDateSourceId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShippingDateSource,
            model.ShippingDateSourceId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SalesType,
            model.SalesTypeId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TaxMode,
            model.TaxModeId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DocumentLanguage,
            model.DocumentLanguageId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PrintLayoutId,
            model.PrintLayoutId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.InvoiceTitle,
            model.InvoiceTitle_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.InvoiceIntroduction,
            model.InvoiceIntroduction_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.InvoiceRemark,
            model.InvoiceRemark_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PaidPaymentTermLabel,
            model.PaidPaymentTermLabel_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UnpaidPaymentTermLabel,
            model.UnpaidPaymentTermLabel_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PaymentTermDays,
            model.PaymentTermDays_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UnitName,
            model.UnitName_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.VoucherNumberPrefix,
            model.VoucherNumberPrefix_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AttachPdfToVoucher,
            model.AttachPdfToVoucher_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PostingCategoryId,
            model.PostingCategoryId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ExcludedPaymentMethods,
            model.ExcludedPaymentMethods_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SkipZeroTotalOrders,
            model.SkipZeroTotalOrders_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MaxUploadAttempts,
            model.MaxUploadAttempts_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ContactMode,
            model.ContactModeId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseCompanyAsContact,
            model.UseCompanyAsContact_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ItemSyncMode,
            model.ItemSyncModeId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ProductKey,
            model.ProductKeyId_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseDistanceSales,
            model.UseDistanceSales_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MarkOrdersPaid,
            model.MarkOrdersPaid_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SyncRefunds,
            model.SyncRefunds_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.VoidCancelledOrders,
            model.VoidCancelledOrders_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SendInvoiceEmail,
            model.SendInvoiceEmail_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AddInvoiceToOrderNotes,
            model.AddInvoiceToOrderNotes_OverrideForStore, storeScope, clearCache: false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.LogMode, model.LogModeId_OverrideForStore,
            storeScope, clearCache: false);
        // One settings cache clear follows all the saves, because every save passed clearCache:
        // false. The all-settings dictionary key is removed explicitly as well.
        await _settingService.ClearCacheAsync();
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
        // Returns true only when a new, different API key was entered.
        return changedCredentials;
    }
}
