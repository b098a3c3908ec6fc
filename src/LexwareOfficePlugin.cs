using System.Globalization;
using Licensing;
using MelveVo.Plugin.Misc.LexwareOffice.Components;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.LexwareOffice;

/// <summary>
/// Represents the Lexware Office plugin
/// </summary>
public class LexwareOfficePlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    #region Constants

    /// <summary>
    /// Specifies the key of the setting that holds the date of the first installation (UTC)
    /// </summary>
    private const string InstalledOnUtcSettingKey = "MelveVo.LexwareOffice.InstalledOnUtc";

    /// <summary>
    /// Specifies the length of the trial period in days
    /// </summary>
    private const int TrialPeriodDays = 14;

    /// <summary>
    /// Specifies the number of seconds between two runs of the export task
    /// </summary>
    private const int TaskSeconds = 300;

    #endregion

    #region Fields

    private readonly EmailAccountSettings _emailAccountSettings;
    private readonly IMessageTemplateService _messageTemplateService;
    private readonly IPermissionService _permissionService;
    private readonly IScheduleTaskService _scheduleTaskService;
    private readonly ISettingService _settingService;
    private readonly IWebHelper _webHelper;
    private readonly LicenseServer _licenseServer = new();
    private readonly List<string> _errors = new();
    private LicenseStatus? _licenseStatus;
    private DateTime? _trialPeriodEndUtc;

    #endregion

    #region Ctor

    public LexwareOfficePlugin(EmailAccountSettings emailAccountSettings,
        IMessageTemplateService messageTemplateService,
        IPermissionService permissionService,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService,
        IWebHelper webHelper)
    {
        _emailAccountSettings = emailAccountSettings;
        _messageTemplateService = messageTemplateService;
        _permissionService = permissionService;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
        _webHelper = webHelper;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the permission records of the plugin
    /// </summary>
    private static IList<PermissionRecord> GetPermissionRecords()
    {
        return new List<PermissionRecord>
        {
            new() { Name = "Admin area. Lexware Office. View", SystemName = LexwareOfficePermissions.View, Category = "Orders" },
            new() { Name = "Admin area. Lexware Office. Edit", SystemName = LexwareOfficePermissions.Edit, Category = "Orders" },
            new() { Name = "Admin area. Lexware Office. View log", SystemName = LexwareOfficePermissions.ViewLog, Category = "Orders" }
        };
    }

    /// <summary>
    /// Records an error message
    /// </summary>
    private void AddError(string error)
    {
        if (!string.IsNullOrWhiteSpace(error) && !_errors.Contains(error))
            _errors.Add(error);
    }

    /// <summary>
    /// Gets the date of the first installation (UTC), or null when it is unknown
    /// </summary>
    private async Task<DateTime?> GetInstalledOnUtcAsync()
    {
        var value = await _settingService.GetSettingByKeyAsync<string>(key: InstalledOnUtcSettingKey, defaultValue: string.Empty);

        return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var installedOnUtc)
            ? installedOnUtc
            : null;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the licence state; the licence server confirms a serial number or a running trial period
    /// </summary>
    /// <returns>The licence state</returns>
    public async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        if (_licenseStatus.HasValue)
            return _licenseStatus.Value;

        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>();
        var storeUrl = await GetStoreUrlAsync();
        var installedOnUtc = await GetInstalledOnUtcAsync();
        _trialPeriodEndUtc = installedOnUtc?.AddDays(TrialPeriodDays);

        if (!string.IsNullOrWhiteSpace(settings.SerialNumber))
        {
            var answer = await _licenseServer.CheckSerialNumberAsync(PluginLog.SystemName, storeUrl, settings.SerialNumber.Trim());
            if (!answer.Granted)
                AddError(answer.Message);

            _licenseStatus = answer.Granted ? LicenseStatus.Licensed : LicenseStatus.Expired;
            return _licenseStatus.Value;
        }

        if (!_trialPeriodEndUtc.HasValue || _trialPeriodEndUtc.Value < DateTime.UtcNow)
        {
            AddError("The trial period has ended.");
            _licenseStatus = LicenseStatus.TrialExpired;
            return _licenseStatus.Value;
        }

        var trialAnswer = await _licenseServer.RegisterAsync(PluginLog.SystemName, storeUrl, null);
        if (!trialAnswer.Granted)
            AddError(trialAnswer.Message);

        _licenseStatus = trialAnswer.Granted ? LicenseStatus.Trial : LicenseStatus.TrialExpired;
        return _licenseStatus.Value;
    }

    /// <summary>
    /// Gets a message about the licence
    /// </summary>
    /// <returns>The message; empty when there is nothing to say</returns>
    public async Task<string> GetMessageAboutLicenceAsync()
    {
        var licenseStatus = await GetLicenseStatusAsync();
        var reasons = string.Join(" ", GetErrors());
        var trialPeriodEnd = GetTrialPeriodEnd();
        var until = string.IsNullOrEmpty(trialPeriodEnd) ? string.Empty : $" (until {trialPeriodEnd})";

        return licenseStatus switch
        {
            LicenseStatus.Expired => $"The licence could not be confirmed. {reasons} The export to Lexware Office is stopped.",
            LicenseStatus.TrialExpired => $"The trial period{until} is over or could not be confirmed. {reasons} Enter a serial number on the configuration page.",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Gets the URL of the store the licence is registered for
    /// </summary>
    /// <returns>The store URL</returns>
    public Task<string> GetStoreUrlAsync()
    {
        return Task.FromResult(_webHelper.GetStoreLocation());
    }

    /// <summary>
    /// Gets the end of the trial period as text (known after the licence state was read)
    /// </summary>
    /// <returns>The end of the trial period; empty when it is unknown</returns>
    public string GetTrialPeriodEnd()
    {
        return _trialPeriodEndUtc?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
    }

    /// <summary>
    /// Registers the installation with the licence server again (after the serial number changed)
    /// </summary>
    public async Task RefreshRegisterAsync()
    {
        _licenseStatus = null;
        _errors.Clear();

        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>();
        var answer = await _licenseServer.RegisterAsync(PluginLog.SystemName, await GetStoreUrlAsync(), settings.SerialNumber?.Trim());
        if (!answer.Granted)
            AddError(answer.Message);
    }

    /// <summary>
    /// Asks the licence server to renew the trial period
    /// </summary>
    /// <returns>True when the licence server renewed the trial period</returns>
    public async Task<bool> RenewTrialPeriodAsync()
    {
        var answer = await _licenseServer.RenewTrialAsync(PluginLog.SystemName, await GetStoreUrlAsync());
        if (!answer.Granted)
        {
            AddError(answer.Message);
            return false;
        }

        _licenseStatus = null;
        return true;
    }

    /// <summary>
    /// Gets a value indicating whether the licence server refused a request
    /// </summary>
    public bool HasErrors()
    {
        return _errors.Any();
    }

    /// <summary>
    /// Gets the refusals of the licence server
    /// </summary>
    public IEnumerable<string> GetErrors()
    {
        return _errors.ToList();
    }

    /// <summary>
    /// Gets widget zones where this widget should be rendered
    /// </summary>
    /// <returns>The widget zones</returns>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        return Task.FromResult<IList<string>>(new List<string>
        {
            AdminWidgetZones.OrderListButtons,
            AdminWidgetZones.OrderDetailsButtons,
            AdminWidgetZones.OrderDetailsBlock
        });
    }

    /// <summary>
    /// Gets a type of a view component for displaying widget
    /// </summary>
    /// <param name="widgetZone">Name of the widget zone</param>
    /// <returns>View component type</returns>
    public Type GetWidgetViewComponent(string widgetZone)
    {
        return typeof(LexwareOfficeViewComponent);
    }

    /// <summary>
    /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
    /// </summary>
    public bool HideInWidgetList => true;

    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        return $"{_webHelper.GetStoreLocation()}Admin/LexwareOfficeSettings/Configure";
    }

    /// <summary>
    /// Install the plugin
    /// </summary>
    public override async Task InstallAsync()
    {
        //settings
        await _settingService.SaveSettingAsync(new LexwareOfficeSettings
        {
            Enabled = false,
            DocumentType = DocumentType.Invoice,
            ExportTrigger = ExportTrigger.OrderPaid,
            ExportFromDateUtc = DateTime.UtcNow,
            FinalizeInvoices = true,
            InvoiceDateSource = InvoiceDateSource.ExportDate,
            ShippingDateSource = ShippingDateSource.ShippedDate,
            SalesType = SalesType.Goods,
            TaxMode = TaxMode.Auto,
            DocumentLanguage = DocumentLanguage.German,
            PaidPaymentTermLabel = "Thank you",
            UnpaidPaymentTermLabel = "Please transfer the amount due within {DueDays} days",
            PaymentTermDays = 14,
            MaxUploadAttempts = LexwareOfficeDefaults.RetryDelays.Length + 1,
            ContactMode = ContactMode.CollectiveContact,
            ItemSyncMode = ItemSyncMode.CustomLines,
            ProductKey = ProductKey.Sku,
            LogMode = IntegrationLogMode.All,
            LogRetentionDays = 30,
            Version = PluginLog.ReleaseVersion
        });

        //the date of the first installation stays, so the trial period is not restarted by a new installation
        if (!(await GetInstalledOnUtcAsync()).HasValue)
            await _settingService.SetSettingAsync(InstalledOnUtcSettingKey, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));

        //locales
        await InstallLocaleResources.InstallAsync();

        //schedule task
        if (await _scheduleTaskService.GetTaskByTypeAsync(LexwareOfficeDefaults.TaskType) is null)
        {
            await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Name = LexwareOfficeDefaults.TaskName,
                Type = LexwareOfficeDefaults.TaskType,
                Seconds = TaskSeconds,
                Enabled = true,
                StopOnError = false
            });
        }

        //message template
        if (!(await _messageTemplateService.GetMessageTemplatesByNameAsync(LexwareOfficeDefaults.InvoiceEmailTemplateName)).Any())
        {
            await _messageTemplateService.InsertMessageTemplateAsync(new MessageTemplate
            {
                Name = LexwareOfficeDefaults.InvoiceEmailTemplateName,
                Subject = "%Store.Name%. Your invoice %LexwareOffice.Invoice.Number% for order #%Order.OrderNumber%",
                Body = "<p>Hello %Order.CustomerFullName%,</p><p>please find attached the invoice %LexwareOffice.Invoice.Number% for your order #%Order.OrderNumber% (total %LexwareOffice.Invoice.Total%).</p><p>%Store.Name%</p>",
                IsActive = true,
                EmailAccountId = _emailAccountSettings.DefaultEmailAccountId
            });
        }

        //permissions
        foreach (var permissionRecord in GetPermissionRecords())
        {
            if (await _permissionService.GetPermissionRecordBySystemNameAsync(permissionRecord.SystemName) is null)
                await _permissionService.InsertPermissionRecordAsync(permissionRecord);
        }

        await base.InstallAsync();
    }

    /// <summary>
    /// Uninstall the plugin
    /// </summary>
    public override async Task UninstallAsync()
    {
        //settings
        await _settingService.DeleteSettingAsync<LexwareOfficeSettings>();

        //locales
        await InstallLocaleResources.UninstallAsync();

        //schedule task
        var task = await _scheduleTaskService.GetTaskByTypeAsync(LexwareOfficeDefaults.TaskType);
        if (task is not null)
            await _scheduleTaskService.DeleteTaskAsync(task);

        //message template
        foreach (var messageTemplate in await _messageTemplateService.GetMessageTemplatesByNameAsync(LexwareOfficeDefaults.InvoiceEmailTemplateName))
            await _messageTemplateService.DeleteMessageTemplateAsync(messageTemplate);

        //permissions
        foreach (var permissionRecord in GetPermissionRecords())
        {
            var existing = await _permissionService.GetPermissionRecordBySystemNameAsync(permissionRecord.SystemName);
            if (existing is not null)
                await _permissionService.DeletePermissionRecordAsync(existing);
        }

        await base.UninstallAsync();
    }

    #endregion
}
