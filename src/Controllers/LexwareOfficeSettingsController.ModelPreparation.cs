/*
 * Builds the configuration page model for a store scope (0 means all stores) from the saved
 * LexwareOfficeSettings. Most fields come from the scope's settings; LogRetentionDays,
 * showDebugInfo and SerialNumber come from the all-store settings, matching how the save path
 * stores those three without a store override. When the service reports a connection, it fetches
 * print layouts and posting categories and turns them into select lists. Failures there become
 * warnings in ListsError rather than exceptions. After that, the saved ids are reconciled with the
 * lists and marked selected, and for a specific store the per-setting override flags are read.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using MelveVo.Plugin.Misc.LexwareOffice.Services;

namespace MelveVo.Plugin.Misc.LexwareOffice.Controllers;

public partial class LexwareOfficeSettingsController : BaseAdminController
{
    /// <summary>
    /// storeScope is the store id being edited; values greater than 0 add a second settings load
    /// and the override checks at the end.
    /// </summary>
    private async Task<ConfigurationModel> PrepareConfigurationModelAsync(int storeScope)
    {
        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(storeScope);
        // At scope 0 the same object is reused, so inherited and scoped values are identical.
        var inheritedSettings = storeScope > 0 ? await _settingService.LoadSettingAsync<LexwareOfficeSettings>() : settings;
        // Loaded up front, this text becomes the empty-value first entry of the print layout list.
        var noPrintLayoutWarning = await _localizationService.GetResourceAsync(LocalizationKeys.Lists.NoPrintLayouts);
        // Computed once, this value is reused for the model flag, the setup warnings and the
        // decision whether to call the remote list endpoints.
        var isConnected = _lexwareOfficeService.IsConnected(settings);

        // Only HasApiKey is set, never the key itself, so the stored key is not sent to the form.
        // ApiKeyExpiresSoon turns true once the connection date plus ApiKeyWarningMonths lies in
        // the past; if the constant were 12, a connection made 13 months ago would warn. The
        // excluded payment methods are split from a comma list, trimmed, with empties dropped, so
        // " a, ,b" becomes ["a","b"]. MessageTemplateId is the first template with the plugin's
        // name, or 0 when none exists.
        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            Enabled = settings.Enabled,
            HasApiKey = !string.IsNullOrWhiteSpace(settings.ApiKey),
            IsConnected = isConnected,
            CompanyName = settings.CompanyName,
            ProfileTaxType = settings.ProfileTaxType,
            SmallBusiness = settings.SmallBusiness,
            DistanceSalesPrinciple = settings.DistanceSalesPrinciple,
            BusinessFeatures = settings.BusinessFeatures,
            ConnectionCreatedOn = settings.ConnectionCreatedOnUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(settings.ConnectionCreatedOnUtc.Value, DateTimeKind.Utc)
                : null,
            ApiKeyExpiresSoon = settings.ConnectionCreatedOnUtc.HasValue
                && settings.ConnectionCreatedOnUtc.Value.AddMonths(LexwareOfficeDefaults.ApiKeyWarningMonths) < DateTime.UtcNow,
            SetupWarnings = await WarningsAsync(isConnected, settings),
            DocumentTypeId = (int)settings.DocumentType,
            ExportTriggerId = (int)settings.ExportTrigger,
            ExportFromDateUtc = settings.ExportFromDateUtc,
            FinalizeInvoices = settings.FinalizeInvoices,
            InvoiceDateSourceId = (int)settings.InvoiceDateSource,
            ShippingDateSourceId = (int)settings.ShippingDateSource,
            SalesTypeId = (int)settings.SalesType,
            TaxModeId = (int)settings.TaxMode,
            DocumentLanguageId = (int)settings.DocumentLanguage,
            PrintLayoutId = settings.PrintLayoutId,
            InvoiceTitle = settings.InvoiceTitle,
            InvoiceIntroduction = settings.InvoiceIntroduction,
            InvoiceRemark = settings.InvoiceRemark,
            PaidPaymentTermLabel = settings.PaidPaymentTermLabel,
            UnpaidPaymentTermLabel = settings.UnpaidPaymentTermLabel,
            PaymentTermDays = settings.PaymentTermDays,
            UnitName = settings.UnitName,
            VoucherNumberPrefix = settings.VoucherNumberPrefix,
            AttachPdfToVoucher = settings.AttachPdfToVoucher,
            PostingCategoryId = settings.PostingCategoryId,
            SelectedExcludedPaymentMethods = (settings.ExcludedPaymentMethods ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList(),
            SkipZeroTotalOrders = settings.SkipZeroTotalOrders,
            MaxUploadAttempts = settings.MaxUploadAttempts,
            ContactModeId = (int)settings.ContactMode,
            UseCompanyAsContact = settings.UseCompanyAsContact,
            ItemSyncModeId = (int)settings.ItemSyncMode,
            ProductKeyId = (int)settings.ProductKey,
            UseDistanceSales = settings.UseDistanceSales,
            MarkOrdersPaid = settings.MarkOrdersPaid,
            SyncRefunds = settings.SyncRefunds,
            VoidCancelledOrders = settings.VoidCancelledOrders,
            SendInvoiceEmail = settings.SendInvoiceEmail,
            AddInvoiceToOrderNotes = settings.AddInvoiceToOrderNotes,
            MessageTemplateId = (await _messageTemplateService
                .GetMessageTemplatesByNameAsync(LexwareOfficeDefaults.TemplateName))
                .FirstOrDefault()?.Id ?? 0,
            LogRetentionDays = inheritedSettings.LogRetentionDays,
            showDebugInfo = inheritedSettings.showDebugInfo,
            SerialNumber = inheritedSettings.SerialNumber,
            LogModeId = (int)settings.LogMode,
            LicenseStatus = await _testDataPlugin.GetLicenseStatusAsync(),
            StoreUrl = await _testDataPlugin.GetStoreUrlAsync(),
            TrialPeriodEnd = _testDataPlugin.GetTrialPeriodEnd()
        };

        // ToEnumItemsAsync receives the saved value of each enum setting to build the matching
        // dropdown.
        model.AvailableDocumentTypes = await ToEnumItemsAsync(settings.DocumentType);
        model.AvailableExportTriggers = await ToEnumItemsAsync(settings.ExportTrigger);
        model.AvailableInvoiceDateSources = await ToEnumItemsAsync(settings.InvoiceDateSource);
        model.AvailableShippingDateSources = await ToEnumItemsAsync(settings.ShippingDateSource);
        model.AvailableSalesTypes = await ToEnumItemsAsync(settings.SalesType);
        model.AvailableTaxModes = await ToEnumItemsAsync(settings.TaxMode);
        model.AvailableDocumentLanguages = await ToEnumItemsAsync(settings.DocumentLanguage);
        model.AvailableContactModes = await ToEnumItemsAsync(settings.ContactMode);
        model.AvailableItemSyncModes = await ToEnumItemsAsync(settings.ItemSyncMode);
        model.AvailableProductKeys = await ToEnumItemsAsync(settings.ProductKey);
        model.AvailableLogModes = await ToEnumItemsAsync(settings.LogMode);

        // This collects the warnings from both remote list calls so that a failure in one does not
        // hide the other.
        var listsWarnings = new List<string>();

        // When not connected, both lists keep the model's initial contents. The code below calls
        // Any, Add and Insert on them, so the model must create them non-null.
        if (isConnected)
        {
            // A warning does not stop the page; whatever layouts were returned are still listed,
            // and the warning is collected.
            var (layouts, layoutsWarning) = await _lexwareOfficeService.GetPrintLayoutsAsync(settings, storeScope);
            if (!string.IsNullOrEmpty(layoutsWarning))
                listsWarnings.Add(layoutsWarning);

            // The default layout is listed first and labelled "(default)", the rest are ordered by
            // name, and each value is the layout id.
            model.AvailablePrintLayouts = layouts
                .OrderByDescending(layout => layout.Default)
                .ThenBy(layout => layout.Name)
                .Select(layout => new SelectListItem(
                    layout.Default ? $"{layout.Name} (default)" : layout.Name,
                    layout.Id))
                .ToList();

            var (categories, categoriesWarning) = await _lexwareOfficeService.GetPostingCategoriesAsync(settings, storeScope);
            if (!string.IsNullOrEmpty(categoriesWarning))
                listsWarnings.Add(categoriesWarning);

            // Only categories of type "income" are kept, compared case-insensitively. The label
            // joins group and name, so group "Revenue" with name "Shop" reads "Revenue – Shop",
            // while a blank group, or a group equal to the name, shows just the name.
            model.AvailablePostingCategories = categories
                .Where(category => string.Equals(category.Type, "income", StringComparison.InvariantCultureIgnoreCase))
                .OrderBy(category => category.GroupName)
                .ThenBy(category => category.Name)
                .Select(category => new SelectListItem(
                    string.IsNullOrWhiteSpace(category.GroupName) || category.GroupName == category.Name
                        ? category.Name : $"{category.GroupName} – {category.Name}",
                    category.Id))
                .ToList();
        }

        // This is reached when not connected, when the call failed, or when no income category
        // exists. Two fixed entries, a localized "select" item and a "no posting categories" item,
        // give the dropdown usable values.
        if (!model.AvailablePostingCategories.Any())
        {
            model.AvailablePostingCategories.Add(new SelectListItem(
                await _localizationService.GetResourceAsync(LocalizationKeys.Select), LexwareOfficeDefaults.SelectValueNoCategory));
            model.AvailablePostingCategories.Add(new SelectListItem(
                await _localizationService.GetResourceAsync(LocalizationKeys.Lists.NoPostingCategories),
                LexwareOfficeDefaults.NoCategoryValue));
        }

        // This runs before MarkSelectedValue so that any item added here for the saved id is also
        // reached by the marking below.
        AddMissingItem(model.AvailablePrintLayouts, settings.PrintLayoutId);
        AddMissingItem(model.AvailablePostingCategories, settings.PostingCategoryId);
        MarkSelectedValue(model.AvailablePrintLayouts, settings.PrintLayoutId);
        MarkSelectedValue(model.AvailablePostingCategories, settings.PostingCategoryId);

        // The entry is inserted after marking, so MarkSelectedValue never marked this empty-value
        // entry, even when the saved layout id is empty.
        model.AvailablePrintLayouts.Insert(0, new SelectListItem(noPrintLayoutWarning, string.Empty));

        // Every payment plugin returned by the manager is offered, with its system name as the
        // stored value.
        foreach (var paymentMethod in await _paymentPluginManager.LoadAllPluginsAsync())
            model.AvailablePaymentMethods.Add(new SelectListItem(paymentMethod.PluginDescriptor.FriendlyName, paymentMethod.PluginDescriptor.SystemName));

        // Matching ignores case, so a saved name in different casing still marks its plugin; a
        // saved name with no plugin marks nothing.
        foreach (var selectedMethod in model.SelectedExcludedPaymentMethods)
            MarkSelectedValue(model.AvailablePaymentMethods, selectedMethod);

        // Distinct drops repeated warnings before they are joined with newlines.
        if (listsWarnings.Any())
            model.ListsError = string.Join('\n', listsWarnings.Distinct());

        // Override flags are only read for a specific store; at scope 0 they keep their defaults.
        // There are no flags for the three settings read from inheritedSettings.
        if (storeScope > 0)
        {
            // SettingExistsAsync reports whether a store-specific value exists for this key, which
            // is what the per-store override checkbox reflects.
            model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.Enabled, storeScope);
            model.ApiKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.ApiKey, storeScope);
            model.DocumentTypeId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.DocumentType, storeScope);
            model.ExportTriggerId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.ExportTrigger, storeScope);
            model.ExportFromDateUtc_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.ExportFromDateUtc, storeScope);
            model.FinalizeInvoices_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.FinalizeInvoices, storeScope);
            model.InvoiceDateSourceId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.InvoiceDateSource, storeScope);
            model.ShippingDateSourceId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.ShippingDateSource, storeScope);
            model.SalesTypeId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.SalesType, storeScope);
            model.TaxModeId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.TaxMode, storeScope);
            model.DocumentLanguageId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.DocumentLanguage, storeScope);
            model.PrintLayoutId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.PrintLayoutId, storeScope);
            model.InvoiceTitle_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.InvoiceTitle, storeScope);
            model.InvoiceIntroduction_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.InvoiceIntroduction, storeScope);
            model.InvoiceRemark_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.InvoiceRemark, storeScope);
            model.PaidPaymentTermLabel_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.PaidPaymentTermLabel, storeScope);
            model.UnpaidPaymentTermLabel_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.UnpaidPaymentTermLabel, storeScope);
            model.PaymentTermDays_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.PaymentTermDays, storeScope);
            model.UnitName_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.UnitName, storeScope);
            model.VoucherNumberPrefix_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.VoucherNumberPrefix, storeScope);
            model.AttachPdfToVoucher_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.AttachPdfToVoucher, storeScope);
            model.PostingCategoryId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.PostingCategoryId, storeScope);
            model.ExcludedPaymentMethods_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.ExcludedPaymentMethods, storeScope);
            model.SkipZeroTotalOrders_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.SkipZeroTotalOrders, storeScope);
            model.MaxUploadAttempts_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.MaxUploadAttempts, storeScope);
            model.ContactModeId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.ContactMode, storeScope);
            model.UseCompanyAsContact_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.UseCompanyAsContact, storeScope);
            model.ItemSyncModeId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.ItemSyncMode, storeScope);
            model.ProductKeyId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.ProductKey, storeScope);
            model.UseDistanceSales_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.UseDistanceSales, storeScope);
            model.MarkOrdersPaid_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.MarkOrdersPaid, storeScope);
            model.SyncRefunds_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.SyncRefunds, storeScope);
            model.VoidCancelledOrders_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.VoidCancelledOrders, storeScope);
            model.SendInvoiceEmail_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.SendInvoiceEmail, storeScope);
            model.AddInvoiceToOrderNotes_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.AddInvoiceToOrderNotes, storeScope);
            model.LogModeId_OverrideForStore = await _settingService.SettingExistsAsync(settings, setting => setting.LogMode, storeScope);
        }

        // The print layout list now starts with the empty entry, and the posting category list is
        // never empty.
        return model;
    }

    /// <summary>
    /// Marks the item whose value equals the given value (case-insensitive) as selected
    /// </summary>
    /// <param name="items">select list items</param>
    /// <param name="value">value to select</param>
    private static void MarkSelectedValue(IList<SelectListItem> items, string value)
    {
        // Every matching item is marked and existing selections are never cleared. A null value
        // matches an item whose Value is also null.
        foreach (var item in items)
        {
            if (string.Equals(item.Value, value, StringComparison.InvariantCultureIgnoreCase))
                item.Selected = true;
        }
    }
}
