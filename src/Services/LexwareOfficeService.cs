/*
 * Connects the shop's orders to a Lexware Office account through a shared HTTP client and the
 * platform's settings, cache, order-note and file services. Connection checks read the per-store
 * plugin settings, build a trimmed connection object and pass it to the HTTP client. Reference
 * lists from the account are cached for an hour under a key derived from a hash of the API key.
 * Invoice PDFs are kept on disk beside the application after the first download. Failed document
 * uploads are written back to the order's sync record and to the plugin log.
 */
using System.Collections.Concurrent;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Infrastructure;
using MelveVo.Plugin.Misc.LexwareOffice.Infrastructure.Cache;
using MelveVo.Plugin.Misc.LexwareOffice.Logger;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Represents Lexware Office service
/// </summary>
public partial class LexwareOfficeService : ILexwareOfficeService
{
    #region Fields

    private readonly EmailAccountSettings _emailAccountSettings;
    private readonly ZENDATRALogger _zendatraLogger;
    private readonly IAddressService _addressService;
    private readonly ICustomerService _customerService;
    private readonly IDownloadService _downloadService;
    private readonly IEmailAccountService _emailAccountService;
    private readonly ILanguageService _languageService;
    private readonly ILexwareLogService _logService;
    private readonly ILexwareOrderSyncService _orderSyncService;
    private readonly ILocalizationService _localizationService;
    private readonly ILogger _logger;
    private readonly IMessageTemplateService _messageTemplateService;
    private readonly IMessageTokenProvider _messageTokenProvider;
    private readonly INopFileProvider _nopFileProvider;
    private readonly IOrderProcessingService _orderProcessingService;
    private readonly IOrderService _orderService;
    private readonly IPdfService _pdfService;
    private readonly ISettingService _settingService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly IStoreService _storeService;
    private readonly IWorkflowMessageService _workflowMessageService;
    private readonly LexwareHttpClient _lexwareHttpClient;
    private readonly LexwareInvoiceBuilder _invoiceBuilder;
    private readonly LexwareOfficePlugin _testDataPlugin;
    /// <summary>
    /// Holds the debug-logging flag after LogMessageAsync first reads it, so settings are loaded
    /// once per service instance and later changes are not seen by that instance.
    /// </summary>
    private bool? _debugLoggingEnabled;
    protected const int MaxLookupPages = 10;
    protected const int MaxLookupCandidates = 30;
    /// <summary>
    /// Static, so every instance of the service shares one semaphore per store id; entries are
    /// added on demand and never removed.
    /// </summary>
    private static readonly ConcurrentDictionary<int, SemaphoreSlim> _storeLocks = new();
    private const string VatIdContact = "yellow";
    private const string TaxFreeContact = "taxfree";
    private const string CompanyContact = "company";
    private const string PrivateContact = "private";
    private const string Tag = "shop";

    #endregion

    #region Ctor

    public LexwareOfficeService(EmailAccountSettings emailAccountSettings,
        ZENDATRALogger zendatraLogger,
        IAddressService addressService,
        ICustomerService customerService,
        IDownloadService downloadService,
        IEmailAccountService emailAccountService,
        ILanguageService languageService,
        ILexwareLogService logService,
        ILexwareOrderSyncService orderSyncService,
        ILocalizationService localizationService,
        ILogger logger,
        IMessageTemplateService messageTemplateService,
        IMessageTokenProvider messageTokenProvider,
        INopFileProvider fileProvider,
        IOrderProcessingService orderProcessingService,
        IOrderService orderService,
        IPdfService pdfService,
        ISettingService settingService,
        IStaticCacheManager staticCacheManager,
        IStoreService storeService,
        IWorkflowMessageService workflowMessageService,
        LexwareHttpClient lexwareHttpClient,
        LexwareInvoiceBuilder invoiceBuilder,
        LexwareOfficePlugin vsn)
    {
        _emailAccountSettings = emailAccountSettings;
        _zendatraLogger = zendatraLogger;
        _addressService = addressService;
        _customerService = customerService;
        _downloadService = downloadService;
        _emailAccountService = emailAccountService;
        _languageService = languageService;
        _logService = logService;
        _localizationService = localizationService;
        _logger = logger;
        _messageTemplateService = messageTemplateService;
        _messageTokenProvider = messageTokenProvider;
        _nopFileProvider = fileProvider;
        _orderProcessingService = orderProcessingService;
        _orderSyncService = orderSyncService;
        _orderService = orderService;
        _pdfService = pdfService;
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
        _storeService = storeService;
        _workflowMessageService = workflowMessageService;
        _lexwareHttpClient = lexwareHttpClient;
        _invoiceBuilder = invoiceBuilder;
        _testDataPlugin = vsn;
    }

    #endregion

    #region Protected methods

    protected async Task LogMessageAsync(string message)
    {
        // Loads the settings without a store id, so the flag comes from the default scope and not
        // from any store override.
        var enabled = _debugLoggingEnabled ??= (await _settingService.LoadSettingAsync<LexwareOfficeSettings>()).showDebugInfo;
        if (enabled)
            await _zendatraLogger.LogMessageAsync(message);
    }

    /// <summary>
    /// Each semaphore admits one holder at a time. Callers must release it after waiting, or later
    /// work for that store blocks.
    /// </summary>
    protected static SemaphoreSlim GetStoreLock(int storeId)
    {
        return _storeLocks.GetOrAdd(storeId, _ => new SemaphoreSlim(1, 1));
    }

    protected static string GetKeyHash(string apiKey)
    {
        // A null key is hashed as an empty string, and surrounding whitespace is ignored, so " abc
        // " and "abc" give the same hash.
        var bytes = System.Text.Encoding.UTF8.GetBytes(apiKey?.Trim() ?? string.Empty);
        var hash = System.Security.Cryptography.SHA256.HashData(bytes);
        // SHA-256 yields 64 uppercase hex characters, and only the first 32 are kept. The API key
        // can then tell cache entries apart without appearing in the cache key itself.
        return Convert.ToHexString(hash)[..32];
    }

    /// <summary>
    /// Returns null when the license state is anything other than expired or trial-expired.
    /// Otherwise it returns the plugin's license message, or a fixed text when that message is
    /// blank.
    /// </summary>
    protected async Task<string> CheckLicenseAsync()
    {
        var licenseState = await _testDataPlugin.GetLicenseStatusAsync();

        if (licenseState is LicenseStatus.Expired or LicenseStatus.TrialExpired)
        {
            var licenseMessage = await _testDataPlugin.GetMessageAboutLicenceAsync();
            return string.IsNullOrWhiteSpace(licenseMessage) ? "License expired." : licenseMessage;
        }

        return null;
    }

    protected async Task<int> AddOrderNoteAsync(int orderId, string note, bool displayToCustomer = false, int downloadId = 0)
    {
        try
        {
            // Notes hidden from the customer get a fixed plugin prefix so they can be told apart
            // in the order history. Notes shown to the customer are stored exactly as given.
            var orderNote = new OrderNote
            {
                OrderId = orderId,
                Note = displayToCustomer ? note : "ZENDATRA-NOPStation: LexwareOffice plugin was triggered, Step: " + note,
                DisplayToCustomer = displayToCustomer,
                DownloadId = downloadId,
                CreatedOnUtc = DateTime.UtcNow
            };

            await _orderService.InsertOrderNoteAsync(orderNote);
            return orderNote.Id;
        }
        catch (Exception exception)
        {
            await LogMessageAsync($"order {orderId}: notify error: {exception.Message}");
            return 0;
        }
    }

    /// <summary>
    /// Returns the given store id only when that store has its own value for the selected setting.
    /// Otherwise it returns 0, meaning the default scope, and zero or negative ids also give 0.
    /// </summary>
    protected async Task<int> GetSettingStoreAsync<TPropType>(LexwareOfficeSettings settings,
        System.Linq.Expressions.Expression<Func<LexwareOfficeSettings, TPropType>> keySelector,
        int storeId)
    {
        if (storeId > 0 && await _settingService.SettingExistsAsync(settings, keySelector, storeId))
            return storeId;

        return 0;
    }

    protected virtual async Task<(IList<T> Items, string Error)> GetCachedListAsync<T>(
        LexwareOfficeSettings settings,
        int storeId,
        CacheKey cacheKey,
        Func<LexwareConnection, Task<LexwareResponse<List<T>>>> request)
    {
        // Without an API key and organization id there is nothing to ask, so an empty list is
        // returned with no error.
        if (!IsConnected(settings))
            return (new List<T>(), null);

        // The cache key varies only by API key hash and not by store. Two stores that use the same
        // key therefore share one cached list.
        var key = _staticCacheManager.PrepareKeyForDefaultCache(cacheKey, GetKeyHash(settings.ApiKey));
        // Cache time is in minutes, so each list is fetched again at most hourly unless
        // ClearCacheAsync runs first.
        key.CacheTime = 60;

        var cached = await _staticCacheManager.GetAsync<List<T>>(key);
        if (cached is not null)
            return (cached, null);

        var response = await request(CreateConnection(settings, storeId));
        // Failed responses are not cached, so the next call tries the request again.
        if (!response.IsSuccess)
            return (new List<T>(), response.Error);

        // A successful response with no data is cached as an empty list, so the request is not
        // repeated within the hour.
        var items = response.Data ?? new List<T>();
        await _staticCacheManager.SetAsync(key, items);

        return (items, null);
    }

    #endregion

    #region Utilities

    public virtual bool IsConnected(LexwareOfficeSettings settings)
    {
        return settings is not null
            && !string.IsNullOrWhiteSpace(settings.ApiKey)
            && !string.IsNullOrWhiteSpace(settings.OrganizationId);
    }

    public virtual bool IsEnabledAndConfigured(LexwareOfficeSettings settings)
    {
        // Safe to call with null settings: the null-conditional comparison gives false.
        return settings?.Enabled == true && IsConnected(settings);
    }

    /// <summary>
    /// Settings must not be null. Whitespace around the key and id is trimmed, and null values stay
    /// null.
    /// </summary>
    public virtual LexwareConnection CreateConnection(LexwareOfficeSettings settings, int storeId)
    {
        return new LexwareConnection
        {
            StoreId = storeId,
            ApiKey = settings.ApiKey?.Trim(),
            OrganizationId = settings.OrganizationId?.Trim()
        };
    }

    public virtual async Task<(LexwareProfile Profile, string ErrorMessage)> TestConnectionAsync(int storeScope)
    {
        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(storeScope);

        // Only the API key is required here, because the organization id comes from the profile
        // response.
        if (string.IsNullOrWhiteSpace(settings.ApiKey))
            return (null, "API Key is required.");

        var connection = CreateConnection(settings, storeScope);
        var response = await _lexwareHttpClient.GetProfileAsync(connection);
        var profile = response.Data;

        // A successful call whose profile has no organization id is also treated as a failure, and
        // it gets its own explanatory error.
        if (!response.IsSuccess || string.IsNullOrWhiteSpace(profile?.OrganizationId))
        {
            var error = response.IsSuccess ? "Profile request did not return an organisation ID. Check the API key permissions." : response.Error;

            await _logService.LogAsync(settings, storeScope, LexwareLogType.Connection, LexwareLogLevel.Error,
                "Profile test failed: " + error,
                response.FormatDetails());

            return (null, error);
        }

        // The comparison ignores case. If the account now reports a different organization than
        // the one stored, all cached lists are dropped before the profile is handed to
        // ConnectAsync.
        if (!string.Equals(profile.OrganizationId, settings.OrganizationId, StringComparison.InvariantCultureIgnoreCase))
        {
            await ClearCacheAsync();
        }

        await ConnectAsync(storeScope, profile);

        // Optional parts appear only when present. For example, a small business with no
        // distance-sales value and features A and B logs "..., Small Business: Yes, Business
        // features: A, B and fetch required data".
        await _logService.LogAsync(settings, storeScope, LexwareLogType.Connection,
            LexwareLogLevel.Information,
            $"Profile test succeeded: {profile.CompanyName}, Tax: {profile.TaxType}{(profile.SmallBusiness == true ? ", Small Business: Yes" : string.Empty)}{(string.IsNullOrWhiteSpace(profile.DistanceSalesPrinciple) ? string.Empty : ", Distance Sales: " + profile.DistanceSalesPrinciple)}{(profile.BusinessFeatures?.Any() ?? false ? ", Business features: " + string.Join(", ", profile.BusinessFeatures) : string.Empty)} and fetch required data",
            response.FormatDetails());

        return (profile, null);
    }

    public virtual async Task<(IList<LexwarePrintLayout> Layouts, string ErrorMessage)>
        GetPrintLayoutsAsync(LexwareOfficeSettings settings, int storeId)
    {
        return await GetCachedListAsync(settings, storeId, LexwareCacheKeys.PrintLayoutsCacheKey,
            connection => _lexwareHttpClient.GetPrintLayoutsAsync(connection));
    }

    public virtual async Task<(IList<LexwarePostingCategory> Categories, string ErrorMessage)>
        GetPostingCategoriesAsync(LexwareOfficeSettings settings, int storeId)
    {
        return await GetCachedListAsync(settings, storeId, LexwareCacheKeys.PostingCategoriesCacheKey,
            connection => _lexwareHttpClient.GetPostingCategoriesAsync(connection));
    }

    public virtual async Task<IDictionary<string, string>> GetCountryClassificationsAsync(LexwareOfficeSettings settings, int storeId)
    {
        var result = await GetCachedListAsync(settings, storeId, LexwareCacheKeys.CountriesCacheKey,
            connection => _lexwareHttpClient.GetCountriesAsync(connection));

        // Returns null rather than an empty dictionary, both on a request error and on an empty
        // list.
        if (!string.IsNullOrEmpty(result.Error) || !result.Items.Any())
            return null;

        // Blank country codes are dropped. Codes that differ only by case or surrounding spaces
        // are merged, keeping the first entry's tax classification. For example, "de" followed by
        // "DE " yields one key "de", and later lookups ignore case.
        return result.Items
            .Where(country => !string.IsNullOrWhiteSpace(country.CountryCode))
            .GroupBy(country => country.CountryCode.Trim(), StringComparer.InvariantCultureIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First().TaxClassification, StringComparer.InvariantCultureIgnoreCase);
    }

    public virtual async Task ClearCacheAsync()
    {
        // Removes every entry under the plugin's cache prefix, for all API key hashes and stores
        // at once.
        await _staticCacheManager.RemoveByPrefixAsync(LexwareCacheDefaults.Prefix);
    }

    protected static string GetPdfFileName(string prefix, string number, int orderId)
    {
        // Splitting on invalid file-name characters and joining again strips them out. For
        // example, a number " RE/100 " gives "Lexware_Rechnung_RE100.pdf", and a blank number for
        // order 42 gives "Lexware_Rechnung_42.pdf".
        var safeName = string.Concat((prefix + "_" + (string.IsNullOrWhiteSpace(number) ? orderId.ToString() : number.Trim()))
            .Split(Path.GetInvalidFileNameChars()));

        return safeName + ".pdf";
    }

    protected virtual string GetPdfPath(string documentId, string fileName)
    {
        // The folder is resolved against the application root and created on first use.
        var folder = _nopFileProvider.MapPath("Plugins/WK.PdfGenerator/lexware-documents");

        if (!_nopFileProvider.DirectoryExists(folder))
            _nopFileProvider.CreateDirectory(folder);

        // The document id is prefixed so that equal file names from different documents do not
        // overwrite each other.
        return _nopFileProvider.Combine(folder, documentId + "_" + fileName);
    }

    protected virtual async Task<(byte[] Content, string FilePath, string FileName, string Error, bool RetryableError, DateTime? RetryAtUtc, bool IsConflict)>
        GetInvoicePdfAsync(LexwareOrderSync record, LexwareConnection connection)
    {
        var fileName = GetPdfFileName("Lexware_Rechnung", record.InvoiceNumber, record.OrderId);
        var path = GetPdfPath(record.InvoiceId, fileName);

        // A file already on disk is returned without contacting the API. The folder therefore acts
        // as a permanent cache keyed by invoice id and file name.
        if (_nopFileProvider.FileExists(path))
        {
            var content = await _nopFileProvider.ReadAllBytesAsync(path);
            return (content, path, fileName, null, false, null, false);
        }

        var (response, downloadedContent, _) = await _lexwareHttpClient.DownloadInvoicePdfAsync(connection, record.InvoiceId);

        // On failure, content and path are null but the file name is still returned. The retry
        // flag, the retry time and the conflict flag come straight from the response, and a
        // default message covers a missing error text.
        if (!response.IsSuccess || downloadedContent is null || downloadedContent.Length == 0)
            return (null, null, fileName, response.Error ?? "Invoice PDF is unavailable.", response.IsConnectionProblem, response.RetryAtUtc, response.IsConflict);

        // The PDF is written to disk only after a non-empty download, so a failed or empty
        // response leaves no file behind.
        await _nopFileProvider.WriteAllBytesAsync(path, downloadedContent);
        return (downloadedContent, path, fileName, null, false, null, false);
    }

    protected virtual async Task FailDocumentAsync(LexwareOrderSync record, Order order, LexwareOfficeSettings settings,
        string error, string details, bool retryable = true)
    {
        if (string.IsNullOrWhiteSpace(error))
            error = "Document upload failed.";
        // Clamped to at least 1 so the log message never reports a zero or negative limit.
        var maxAttempts = Math.Max(1, settings.MaxUploadAttempts);
        // RegisterFailedAttempt decides whether the record is abandoned. An abandoned record is
        // marked Failed, and any other record is marked Caution so it stays open for a retry.
        var abandoned = RegisterFailedAttempt(record, settings, error, retryable);

        record.DocumentStatus = abandoned ? LexwareDocumentStatus.Failed : LexwareDocumentStatus.Caution;
        // The record is saved before the log entry is written. Attempts is read after
        // RegisterFailedAttempt has run, for example "failed after 3/5 attempts".
        await _orderSyncService.UpdateAsync(record);
        await _logService.LogAsync(settings, record.StoreId, LexwareLogType.Document, LexwareLogLevel.Error,
            $"Invoice '{record.InvoiceNumber}' for order '{GetOrderNumber(order, record)}' failed after {record.Attempts}/{maxAttempts} attempts: {error}",
            details, record.OrderId);
    }
    #endregion
}
