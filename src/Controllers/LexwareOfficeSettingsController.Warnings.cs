/*
 * Builds the warnings that the settings page shows for a connected plugin, and raises a licence
 * notification. WarningsAsync runs its checks one after another, and each failing check adds one
 * localized message through a local helper that shares the warnings list. NotifyLicenseAsync is
 * separate: it sends its message to the notification service instead of returning it.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Nop.Services.Catalog;
using Nop.Services.Orders;
using static MelveVo.Plugin.Misc.LexwareOffice.Services.TextLocalization;
using static Nop.Web.Framework.Models.DataTablesModel;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Controllers;

public partial class LexwareOfficeSettingsController : BaseAdminController
{
    public async Task<IList<string>> WarningsAsync(bool isConnected, LexwareOfficeSettings settings)
    {
        var warnings = new List<string>();

        // A disconnected plugin gets no warnings at all, not even for local settings such as small
        // business.
        if (!isConnected)
        {
            return warnings;
        }

        // For example, "paymentconditions, finalizeInvoices," yields two trimmed entries. A null
        // or blank value yields none, which turns off both subscription checks below.
        var businessFeatures = (settings.BusinessFeatures ?? string.Empty).Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // The warning starts ApiKeyWarningMonths after connecting, but the shown date is the
        // connection date plus 24 months, as a short date in the current culture.
        if (settings.ConnectionCreatedOnUtc.HasValue && (settings.ConnectionCreatedOnUtc.Value.AddMonths(LexwareOfficeDefaults.ApiKeyWarningMonths) < DateTime.UtcNow))
        {
            await LocalizeAndInsertAsync("The authorization will expire soon. Please authorize the plugin does not expire ({0}).", settings.ConnectionCreatedOnUtc.Value.AddMonths(24).ToString("d"));
        }

        if (settings.SmallBusiness)
        {
            await LocalizeAndInsertAsync("Small business is no longer supported as of January 1st, 2025.");
        }

        if (string.IsNullOrWhiteSpace(settings.DistanceSalesPrinciple) && settings.UseDistanceSales)
        {
            await LocalizeAndInsertAsync("Distance sales is enabled but you have not entered a distance sales method.");
        }

        // Feature names are matched case-insensitively, so "PaymentConditions" also counts.
        if (businessFeatures.Any() && !businessFeatures.Contains("paymentconditions", StringComparer.InvariantCultureIgnoreCase) && settings.DocumentType == DocumentType.Invoice)
        {
            await LocalizeAndInsertAsync("You have selected 'Invoice' as a document type, but payment conditions aren't supported by this Lexware Office subscription.");
        }

        if (businessFeatures.Any() && !businessFeatures.Contains("finalizeinvoices", StringComparer.InvariantCultureIgnoreCase) && settings.DocumentType == DocumentType.SalesVoucher)
        {
            await LocalizeAndInsertAsync("You have selected 'Sales voucher' as a document type, but the finalization of invoices isn't supported by this Lexware Office subscription.");
        }

        if (!settings.FinalizeInvoices && settings.DocumentType == DocumentType.Invoice)
        {
            await LocalizeAndInsertAsync("According to the accounting rules in Germany, invoices must be finalized.");
        }

        return warnings;

        async Task LocalizeAndInsertAsync(string text, params object[] args)
        {
            // The localized text is the format string, so a translation must keep its {0}
            // placeholder; stray braces would make string.Format throw.
            var localized = await LocalizeAsync(text);
            warnings.Add(string.Format(localized, args));
        }
    }

    public async Task NotifyLicenseAsync()
    {
        var messageAboutLicence = await _testDataPlugin.GetMessageAboutLicenceAsync();

        // A null or empty message shows no notification.
        if (!string.IsNullOrEmpty(messageAboutLicence))
            _notificationService.ErrorNotification(message: messageAboutLicence);
    }
}
