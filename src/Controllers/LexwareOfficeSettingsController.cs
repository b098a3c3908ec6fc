/*
 * Admin controller behind the Lexware Office plugin's settings page; each public action requires
 * the settings-management permission. The GET Configure builds the model for the active store
 * scope and calls NotifyLicenseAsync. A plain POST saves the settings. The other POST actions
 * share the Configure route and are told apart by which submit button's value the form carries:
 * test connection, disconnect or reload lists. Most actions finish by redirecting back to
 * Configure, so their outcome reaches the user as a notification; ManualRunTask instead answers
 * with JSON, and GetLogFile may return the file itself.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Logger;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.LexwareOffice.Controllers
{
    /// <summary>
    /// Provides actions to configure the Lexware Office plugin.
    /// </summary>
    public partial class LexwareOfficeSettingsController : BaseAdminController
    {
        #region Fields

        private readonly ZENDATRALogger _zendatraLogger;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly ILexwareOfficeService _lexwareOfficeService;
        private readonly ILocalizationService _localizationService;
        private readonly IMessageTemplateService _messageTemplateService;
        private readonly INopFileProvider _fileProvider;
        private readonly INotificationService _notificationService;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly ISettingService _settingService;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IStoreContext _storeContext;
        /// <summary>
        /// The plugin instance is injected by its concrete type, because the register refresh,
        /// trial renewal and error list used below are called on it directly.
        /// </summary>
        private readonly LexwareOfficePlugin _testDataPlugin;

        #endregion // Fields

        #region Ctor

        public LexwareOfficeSettingsController(
            ZENDATRALogger zendatraLogger,
            IDateTimeHelper dateTimeHelper,
            ILexwareOfficeService lexwareOfficeService,
            ILocalizationService localizationService,
            IMessageTemplateService messageTemplateService,
            INopFileProvider fileProvider,
            INotificationService notificationService,
            IPaymentPluginManager paymentPluginManager,
            ISettingService settingService,
            IStaticCacheManager staticCacheManager,
            IStoreContext storeContext,
            LexwareOfficePlugin testDataPlugin)
        {
            _zendatraLogger = zendatraLogger;
            _dateTimeHelper = dateTimeHelper;
            _lexwareOfficeService = lexwareOfficeService;
            _localizationService = localizationService;
            _messageTemplateService = messageTemplateService;
            _fileProvider = fileProvider;
            _notificationService = notificationService;
            _paymentPluginManager = paymentPluginManager;
            _settingService = settingService;
            _staticCacheManager = staticCacheManager;
            _storeContext = storeContext;
            _testDataPlugin = testDataPlugin;
        }

        #endregion // Ctor

        #region Private methods

        private static string GetViewPath(string viewName)
        {
            // For example, "Configure" becomes ~/Plugins/{SYSTEM_NAME}/Views/Configure.cshtml, so
            // views are resolved from the plugin folder instead of the admin area's own view
            // locations.
            return $"~/Plugins/{Defaults.SYSTEM_NAME}/Views/{viewName}.cshtml";
        }

        private IActionResult BackToConfiguration()
        {
            // Redirecting to the GET action rather than returning a view makes the browser reload
            // the page, so notifications queued earlier appear after the redirect.
            return RedirectToAction(
                nameof(Configure),
                Defaults.CONTROLLER_NAME_SETTINGS,
                new { area = AreaNames.ADMIN });
        }

        private static async Task<IList<SelectListItem>> ToEnumItemsAsync<TEnum>(TEnum value)
            where TEnum : struct, Enum
        {
            // The generic enum's values become select items with nothing preselected; the selected
            // entry is left to the view's bound value.
            var items = await value.ToSelectListAsync(markCurrentAsSelected: false);

            // Each item is copied into a new SelectListItem that keeps only Text and Value, and
            // the copies are returned as a fresh list.
            return [.. items.Select(item => new SelectListItem(item.Text, item.Value))];
        }

        private static void AddMissingItem(IList<SelectListItem> items, string? value)
        {
            // Nothing is added for a null, empty or blank value, or when the list already holds
            // it; values are compared case-insensitively, so "b2" counts as present in a list
            // holding "B2".
            if (string.IsNullOrWhiteSpace(value) ||
                items.Any(item => string.Equals(item.Value, value, StringComparison.InvariantCultureIgnoreCase)))
            {
                return;
            }

            // A stored value absent from the fetched list is kept selectable, shown with an "(A)"
            // suffix; for example "X" is added with the text "X (A)".
            items.Add(new SelectListItem($"{value} (A)", value));
        }

        private static TEnum ToEnum<TEnum>(int value, TEnum fallback)
            where TEnum : struct, Enum
        {
            // Integers outside the enum's defined values map to the fallback; with a fallback of
            // F, an undefined 99 yields F rather than a cast value that has no name.
            return Enum.IsDefined(typeof(TEnum), value) ? (TEnum)(object)value : fallback;
        }

        #endregion // Private methods

        #region Methods

        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> Configure()
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var model = await PrepareConfigurationModelAsync(storeScope);

            await NotifyLicenseAsync();

            return View(GetViewPath("Configure"), model);
        }

        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // On validation errors nothing is saved; the page is rendered again through the GET
            // action, which prepares a new model for the current scope.
            if (!ModelState.IsValid)
            {
                return await Configure();
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // The returned flag says whether a new API key was submitted, and it decides whether
            // the connection is tested below.
            var newApiKey = await ValidateAndProcessConfigure(model, storeScope);
            // The register refresh runs after every successful save, whether or not the key
            // changed.
            await _testDataPlugin.RefreshRegisterAsync();

            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync(LexwareOfficeDefaults.LocalesKeys.OBJECT_SAVED));

            if (newApiKey)
            {
                // The success notice is queued first, so the connection test's own notices appear
                // after it on the redirected page.
                await TestConnectionAsync(storeScope);
            }

            return BackToConfiguration();
        }

        /// <summary>
        /// FormValueRequired selects this action when the posted form contains a "testconnection"
        /// field, and ActionName keeps it on the Configure URL.
        /// </summary>
        [HttpPost]
        [ActionName(nameof(Configure))]
        [FormValueRequired("testconnection")]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> TestConnection(ConfigurationModel model)
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // The submitted values are saved before the test, so the test runs against what the
            // user just entered; the new-key flag is ignored here.
            await ValidateAndProcessConfigure(model, storeScope);
            await TestConnectionAsync(storeScope);

            return BackToConfiguration();
        }

        [HttpPost]
        [ActionName(nameof(Configure))]
        [FormValueRequired("disconnect")]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> Disconnect()
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // The service returns a success flag with a message, and only a failed disconnect
            // shows that message.
            var (disconnected, message) = await _lexwareOfficeService.DisconnectAsync(storeScope);

            if (!disconnected)
            {
                _notificationService.ErrorNotification(message);
                return BackToConfiguration();
            }

            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync(
                    LexwareOfficeDefaults.LocalesKeys.API_KEY_REMOVED));

            return BackToConfiguration();
        }

        [HttpPost]
        [ActionName(nameof(Configure))]
        [FormValueRequired("reloadlists")]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> ReloadLists()
        {
            // The cached lists are cleared, so the next page load fetches them again from the
            // service.
            await _lexwareOfficeService.ClearCacheAsync();
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync(LexwareOfficeDefaults.LocalesKeys.LISTS_RELOADED));

            return BackToConfiguration();
        }

        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> ManualRunTask()
        {
            try
            {
                // Calls ExportOrdersAsync with null and true, as a manual run, and turns the
                // counts it returns into one status message.
                var runResult = await _lexwareOfficeService.ExportOrdersAsync(null, true);
                string message;

                // Busy with nothing processed means the run did no work, so only the busy text is
                // returned and the counts are left out.
                if (runResult.IsBusy && runResult.Processed == 0)
                {
                    message = await _localizationService.GetResourceAsync(LexwareOfficeDefaults.LocalesKeys.MANUAL_RUN_BUSY);
                }
                else
                {
                    // The localized format string receives seven counts in this order: processed,
                    // succeeded, failed, skipped, documents sent, refunds created and orders
                    // marked paid, as placeholders {0} to {6}.
                    message = string.Format(
                        await _localizationService.GetResourceAsync(LexwareOfficeDefaults.LocalesKeys.MANUAL_RUN_RESULT),
                            runResult.Processed,
                            runResult.Succeeded,
                            runResult.Failed,
                            runResult.Skipped,
                            runResult.DocumentsSent,
                            runResult.RefundsCreated,
                            runResult.OrdersMarkedPaid);

                    // When a run processed some orders yet still reports busy, the busy note is
                    // appended after the counts.
                    if (runResult.IsBusy)
                    {
                        message += " " + await _localizationService.GetResourceAsync(LexwareOfficeDefaults.LocalesKeys.MANUAL_RUN_BUSY);
                    }
                }

                // Each error text is appended, separated by spaces, and any error makes success
                // false even when orders were processed.
                if (runResult.Errors.Any())
                {
                    message += " " + string.Join(" ", runResult.Errors);
                }

                return Json(new { success = !runResult.Errors.Any(), message });
            }
            catch (Exception exception)
            {
                // Exceptions are not rethrown; the caller always receives JSON with success false
                // and the exception message.
                return Json(new { success = false, message = $"Lexware Office Sync error: {exception.Message}" });
            }
        }

        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> RestoreDefaultResources()
        {
            try
            {
                // The plugin's locale resources are installed again, and a failure becomes an
                // error notification instead of an error page.
                await InstallLocaleResources.InstallAsync();
                _notificationService.SuccessNotification(
                    await _localizationService.GetResourceAsync(
                        LexwareOfficeDefaults.LocalesKeys.DEFAULT_RESOURCES_RESTORED));
            }
            catch (Exception exception)
            {
                await _notificationService.ErrorNotificationAsync(exception);
            }

            return BackToConfiguration();
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public IActionResult ClearLogFile()
        {
            // The log is cleared without any confirmation notice before the redirect.
            _zendatraLogger.ClearLogFile();

            return BackToConfiguration();
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> GetLogFile()
        {
            var logFile = await _zendatraLogger.ReadAllBytesAsync();

            // The download is named after the log file's path; when the logger returns null bytes,
            // the user is sent back to the settings page.
            return logFile is not null
                ? File(logFile, LexwareOfficeDefaults.ContentTypes.TEXT_PLAIN, _fileProvider.GetFileName(_zendatraLogger.GetLogFilePath()))
                : BackToConfiguration();
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> ExtendTrial()
        {
            // When renewal fails but the plugin reports no errors, no notification is shown at
            // all.
            if (!await _testDataPlugin.RenewTrialPeriodAsync())
            {
                if (_testDataPlugin.HasErrors())
                {
                    foreach (var error in _testDataPlugin.GetErrors())
                    {
                        _notificationService.ErrorNotification(error);
                    }
                }
            }
            else
            {
                // The success text is fixed English and is not taken from the locale resources.
                _notificationService.SuccessNotification("Extended Trial-Period by 14 days");
            }

            return BackToConfiguration();
        }

        #endregion // Methods
    }
}
