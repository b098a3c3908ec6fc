using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.LexwareOffice;

/// <summary>
/// Represents plugin constants
/// </summary>
public static class LexwareOfficeDefaults
{
    /// <summary>
    /// Specifies the type of the task that runs the plugin for order export
    /// </summary>
    public const string TaskType = "MelveVo.Plugin.Misc.LexwareOffice.LexwareOfficeTask";

    /// <summary>
    /// Specifies the name of the task that runs the plugin for order export
    /// </summary>
    public const string TaskName = "Lexware Office (export orders)";

    /// <summary>
    /// Specifies the base URL of the Lexware API
    /// </summary>
    public const string ApiBaseUrl = "https://api.lexware.io/v1/";

    /// <summary>
    /// Specifies the base URL of the Lexware application
    /// </summary>
    public const string AppBaseUrl = "https://app.lexware.de";

    /// <summary>
    /// Specifies the URL of the page in Lexware where API keys can be managed
    /// </summary>
    public const string ApiKeyPageUrl = "https://app.lexware.de/addons/public-api";

    /// <summary>
    /// Specifies the User-Agent header sent on requests to the Lexware API
    /// </summary>
    public const string UserAgent = "MelveVo-nopCommerce-LexwareOffice/1.00";

    /// <summary>
    /// Specifies the request timeout in seconds
    /// </summary>
    public const int RequestTimeoutSeconds = 60;

    /// <summary>
    /// Specifies the maximum number of attempts per request (the first attempt plus retries
    /// for transient failures)
    /// </summary>
    public const int MaxAttemptsPerRequest = 4;

    /// <summary>
    /// Specifies the minimum interval between two requests to the Lexware API (about two requests
    /// per second)
    /// </summary>
    public static TimeSpan MinRequestInterval => TimeSpan.FromMilliseconds(550);

    /// <summary>
    /// Specifies the maximum delay between two attempts when the Lexware API rate limit is reached
    /// </summary>
    public static TimeSpan MaxRetryDelay => TimeSpan.FromSeconds(30);

    /// <summary>
    /// Specifies the time the administration page waits for a manual run of the export task to start
    /// processing before the continuation call is sent
    /// </summary>
    public static TimeSpan ManualRunWait => TimeSpan.FromSeconds(60);

    /// <summary>
    /// Specifies the number of months after which the plugin warns that the API key should be replaced.
    /// The warning is based on the age of the API key
    /// </summary>
    public const int ApiKeyWarningMonths = 23;

    /// <summary>
    /// Specifies the currency of exported orders
    /// </summary>
    public const string Currency = "EUR";

    /// <summary>
    /// Specifies the time zone that determines the date of a voucher
    /// </summary>
    public const string TimeZoneId = "Europe/Berlin";

    /// <summary>
    /// Specifies the maximum number of line items of a single voucher
    /// </summary>
    public const int MaxLineItems = 300;

    /// <summary>
    /// Specifies the maximum length of a voucher title
    /// </summary>
    public const int MaxTitleLength = 25;

    /// <summary>
    /// Specifies the maximum length of free text fields of a voucher
    /// </summary>
    public const int MaxTextLength = 2000;

    /// <summary>
    /// Specifies the maximum length of the name of a single line item
    /// </summary>
    public const int MaxLineNameLength = 255;

    /// <summary>
    /// Specifies the maximum length of the description of a single line item
    /// </summary>
    public const int MaxLineDescriptionLength = 2000;

    /// <summary>
    /// Specifies the maximum length of a generated voucher number
    /// </summary>
    public const int MaxVoucherNumberLength = 100;

    /// <summary>
    /// Specifies the maximum size of a voucher file in bytes
    /// </summary>
    public const int MaxVoucherFileSize = 5 * 1024 * 1024;

    /// <summary>
    /// Specifies the page size used when reading lists of a Lexware resource
    /// </summary>
    public const int ListPageSize = 250;

    //voucher tax types (https://developers.lexware.io/docs/#public-api-shared-tax-types-default)
    /// <summary>
    /// Lexware UUID of the default tax type for domestic sales of goods
    /// </summary>
    public const string CategorySalesOfGoods = "8f8664a8-fd86-11e1-a21f-0800200c9a66";

    /// <summary>
    /// Lexware UUID of the default tax type for domestic services
    /// </summary>
    public const string CategoryServices = "8f8664a0-fd86-11e1-a21f-0800200c9a66";
    public const string CategoryIntraCommunitySupply = "9075a4e3-66de-4795-a016-3889feca0d20";
    public const string CategoryExternalService13b = "380a20cb-d04c-426e-b49c-84c22adfa362";
    public const string CategoryConstructionService13b = "be32ceb3-684a-485e-b628-4bcc748bac4b";
    public const string CategoryThirdPartyCountryDelivery = "93d24c20-ea84-424e-a731-5e1b78d1e6a9";
    public const string CategoryThirdPartyCountryService = "ef5b1a6e-f690-4004-9a19-91276348894f";
    public const string CategorySmallBusiness = "f5c7fee8-f184-4e7a-ab04-8f7e7ad6c207";
    public const string CategoryDistanceSalesOrigin = "7c112b66-0565-479c-bc18-5845e080880a";
    public const string CategoryElectronicServicesOrigin = "d73b880f-c24a-41ea-a862-18d90e1c3d82";
    public const string CategoryDistanceSalesDestination = "4ebd965a-7126-416c-9d8c-a5c9366ee473";
    public const string CategoryElectronicServicesDestination = "7ecea006-844c-4c98-a02d-aa3142640dd5";

    /// <summary>
    /// Specifies the German tax rates that are used without an explicit tax type mapping
    /// </summary>
    public static IReadOnlyList<decimal> GermanTaxRates { get; } = [0, 7, 19];

    //data
    /// <summary>
    /// Specifies the number of days the upload is retried. An order that remains in a failed state
    /// longer is only reported in the log
    /// </summary>
    public const int UploadRecoveryDays = 30;

    /// <summary>
    /// Specifies the number of orders loaded per database query when the queue is filled
    /// </summary>
    public const int ScanPageSize = 200;

    /// <summary>
    /// Specifies the number of queue rows that are synchronized in one database transaction
    /// </summary>
    public const int QueueBatchSize = 50;

    /// <summary>
    /// Specifies the maximum length of a Lexware identifier stored with an order or a sync state
    /// </summary>
    public const int MaxIdLength = 100;

    /// <summary>
    /// Specifies the length of a SHA-256 hash in hexadecimal
    /// </summary>
    public const int TextHashLength = 64;

    /// <summary>
    /// Specifies the maximum number of characters of a voucher that are logged
    /// </summary>
    public const int MaxLoggedDetailsLength = 100000;

    //notes
    /// <summary>
    /// Specifies the prefix of notes written on an order
    /// </summary>
    public const string OrderNotePrefix = "Lexware Office.";

    //status sync
    /// <summary>
    /// Specifies the minutes the Lexware voucher lists are cached per server instance
    /// </summary>
    public const int ListCacheMinutes = 60;

    /// <summary>
    /// Specifies the days every status check re-reads, in addition to the time since the last
    /// successful check
    /// </summary>
    public const int StatusCheckOverlapDays = 1;

    /// <summary>
    /// Specifies the days a status check reaches back when there was no successful check before
    /// </summary>
    public const int StatusCheckInitialDays = 30;

    /// <summary>
    /// Specifies the days after the last attempt a failed payment marking is attempted again
    /// </summary>
    public const int MarkPaidRetryDays = 7;

    /// <summary>
    /// Specifies the number of vouchers whose recorded payment is retried in one status check
    /// </summary>
    public const int MarkPaidRetryBatchSize = 20;

    /// <summary>
    /// Gets the public permalink of a Lexware voucher or contact, or null when no identifier is given
    /// </summary>
    /// <param name="kind">The path segment of the Lexware API: invoices or contacts</param>
    /// <param name="id">The Lexware identifier</param>
    public static string GetPermalink(string kind, string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return null;

        return $"{AppBaseUrl}/web/permalink/{kind}/{Uri.EscapeDataString(id.Trim())}";
    }

    /// <summary>
    /// Specifies the tolerance of the order total check before uploading a voucher
    /// </summary>
    public static readonly decimal RoundingTolerance = 0.05m;

    /// <summary>
    /// Gets the maximum rounding adjustment of a voucher
    /// </summary>
    public static readonly decimal MaxAdjustment = 1.00m;

    /// <summary>
    /// Specifies the delay after the first, second, ... failed attempt before it is scanned again
    /// </summary>
    public static TimeSpan[] RetryDelays { get; } =
    [
        TimeSpan.FromMinutes(5),
        TimeSpan.FromMinutes(15),
        TimeSpan.FromMinutes(30),
        TimeSpan.FromHours(1),
        TimeSpan.FromHours(2),
        TimeSpan.FromHours(4),
        TimeSpan.FromHours(8),
        TimeSpan.FromHours(12),
        TimeSpan.FromHours(24)
    ];

    /// <summary>
    /// Specifies the system name of the message template of the notification to the customer
    /// </summary>
    public const string InvoiceEmailTemplateName = "MelveVo.LexwareOffice.InvoiceCustomerNotification";

    /// <summary>
    /// Specifies the virtual path of the folder that holds the voucher documents
    /// </summary>
    public const string DocumentsFolder = "~/App_Data/MelveVo.LexwareOffice/";

    /// <summary>
    /// Specifies the admin page block attribute for the order block
    /// </summary>
    public const string HideOrderBlockAttribute = "ZENDATRALexwareOfficePage.HideOrderBlock";

    /// <summary>
    /// Specifies the admin page block attribute for the sync state search block
    /// </summary>
    public const string HideSyncSearchBlockAttribute = "ZENDATRALexwareOfficePage.HideSyncSearchBlock";

    /// <summary>
    /// Specifies the admin page block attribute for the log search block
    /// </summary>
    public const string HideLogSearchBlockAttribute = "ZENDATRALexwareOfficePage.HideLogSearchBlock";

    /// <summary>
    /// Specifies the admin page attribute prefix
    /// </summary>
    public const string AdminPageAttributePrefix = "ZENDATRALexwareOfficePage";

    /// <summary>
    /// Specifies the prefix of the setting that holds the time of the last successful status check
    /// of a store
    /// </summary>
    public const string StatusCheckSettingPrefix = "LexwareOfficeSettings.LastStatusCheck.";

    /// <summary>
    /// Gets the system name of the plugin
    /// </summary>
    public static string SystemName => PluginLog.SystemName;

    //API
    /// <summary>
    /// Gets the base URL of the Lexware API (ends with "/"). The environment variable LEXWARE_API_URL
    /// overrides the default <see cref="ApiBaseUrl"/>
    /// </summary>
    public static string ApiUrl
    {
        get
        {
            var url = Environment.GetEnvironmentVariable("LEXWARE_API_URL");
            if (string.IsNullOrWhiteSpace(url))
                return ApiBaseUrl;

            url = url.Trim();
            return url.EndsWith('/') ? url : url + "/";
        }
    }

    /// <summary>
    /// Specifies the media type of JSON requests and responses
    /// </summary>
    public const string JsonMediaType = "application/json";

    /// <summary>
    /// Specifies the media type of voucher documents
    /// </summary>
    public const string PdfMediaType = "application/pdf";

    /// <summary>
    /// Specifies the media type of uploaded voucher files
    /// </summary>
    public const string OctetStreamMediaType = "application/octet-stream";

    /// <summary>
    /// Specifies the API path of the organization profile
    /// </summary>
    public const string ProfilePath = "profile";

    /// <summary>
    /// Specifies the API path of the countries
    /// </summary>
    public const string CountryPath = "countries";

    /// <summary>
    /// Specifies the API path of the print layouts
    /// </summary>
    public const string PrintLayoutPath = "print-layouts";

    /// <summary>
    /// Specifies the API path of the posting categories
    /// </summary>
    public const string PostingCategoryPath = "posting-categories";

    /// <summary>
    /// Specifies the API path of the contacts (followed by the contact id)
    /// </summary>
    public const string ContactPath = "contacts/";

    /// <summary>
    /// Specifies the API path of the articles
    /// </summary>
    public const string ArticlePath = "articles";

    /// <summary>
    /// Specifies the API path of the invoices (followed by the invoice id)
    /// </summary>
    public const string InvoicePath = "invoices/";

    /// <summary>
    /// Specifies the API path of the credit notes (followed by the credit note id)
    /// </summary>
    public const string CreditNotePath = "credit-notes/";

    /// <summary>
    /// Specifies the API path of the bookkeeping vouchers (followed by the voucher id)
    /// </summary>
    public const string VoucherPath = "vouchers/";

    /// <summary>
    /// Specifies the API path of the voucher list
    /// </summary>
    public const string VoucherListPath = "voucherlist";

    /// <summary>
    /// Specifies the API path of the payments (followed by the voucher id)
    /// </summary>
    public const string PaymentPath = "payments/";

    /// <summary>
    /// Specifies the path segment of the files of a bookkeeping voucher (after the voucher id)
    /// </summary>
    public const string FilePath = "files";

    /// <summary>
    /// Specifies the path segment of the document file of an invoice (after the invoice id)
    /// </summary>
    public const string DocumentPath = "file";

    /// <summary>
    /// Specifies the path segment that renders the document of an invoice (after the invoice id)
    /// </summary>
    public const string DocumentFileIdPath = "document";

    /// <summary>
    /// Specifies the path segment of the document file of a credit note (after the credit note id)
    /// </summary>
    public const string PdfMediaPath = "file";

    //permalinks
    /// <summary>
    /// Specifies the permalink kind of an invoice
    /// </summary>
    public const string InvoicePermalink = "invoices";

    /// <summary>
    /// Specifies the permalink kind of a bookkeeping voucher
    /// </summary>
    public const string SalesVoucherPermalink = "vouchers";

    /// <summary>
    /// Specifies the permalink kind of a credit note
    /// </summary>
    public const string CreditNotePermalink = "credit-notes";

    /// <summary>
    /// Specifies the permalink kind of a contact
    /// </summary>
    public const string ContactPermalink = "contacts";

    //message templates
    /// <summary>
    /// Specifies the system name of the message template of the notification to the customer
    /// </summary>
    public const string NotificationTemplateSystemName = InvoiceEmailTemplateName;

    /// <summary>
    /// Specifies the name of the message template shown on the configuration page
    /// </summary>
    public const string TemplateName = InvoiceEmailTemplateName;

    //posting categories
    /// <summary>
    /// Specifies the value of the "select" entry of an empty posting category list
    /// </summary>
    public const string SelectValueNoCategory = "";

    /// <summary>
    /// Specifies the value of the "no posting categories" entry of an empty posting category list
    /// </summary>
    public const string NoCategoryValue = "";

    /// <summary>
    /// Specifies the type of the posting categories a tax mapping can book sales documents with
    /// </summary>
    public const string IncomePostingCategoryType = "income";

    /// <summary>
    /// Specifies the text shown for a tax mapping without a posting category
    /// </summary>
    public const string UnknownText = "-";

    //admin pages
    /// <summary>
    /// Specifies the generic attribute that shows the debug information on the order page
    /// </summary>
    public const string ShowDebugInfoAttribute = "ZENDATRALexwareOfficePage.ShowDebugInfo";

    /// <summary>
    /// Specifies the view of the order block
    /// </summary>
    public const string ViewComponentViewPageName = "~/Plugins/MelveVo.Misc.LexwareOffice/Views/OrderBlock.cshtml";

    /// <summary>
    /// Specifies the view of the buttons on the order page
    /// </summary>
    public const string ButtonsViewComponentViewPageName = "~/Plugins/MelveVo.Misc.LexwareOffice/Views/OrderButtons.cshtml";

    /// <summary>
    /// Specifies the view of the buttons on the order list
    /// </summary>
    public const string OrderListButtonsViewComponentViewPageName = "~/Plugins/MelveVo.Misc.LexwareOffice/Views/OrderListButtons.cshtml";

    #region Nested classes

    /// <summary>
    /// Represents the keys of the texts written on Lexware documents and order notes
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Gets the text of the order note the invoice is attached to ({0}: invoice number)
        /// </summary>
        public const string InvoiceAttached = "Lexware Office invoice {0}";
    }

    /// <summary>
    /// Represents the locale resource keys of the configuration page messages
    /// </summary>
    public static class LocalesKeys
    {
        /// <summary>
        /// Gets the key of the message that the settings were saved
        /// </summary>
        public const string OBJECT_SAVED = "Plugins.MelveVo.Misc.LexwareOffice.Configuration.Saved";

        /// <summary>
        /// Gets the key of the message that the API key was removed
        /// </summary>
        public const string API_KEY_REMOVED = "Plugins.MelveVo.Misc.LexwareOffice.Configuration.ApiKeyRemoved";

        /// <summary>
        /// Gets the key of the message that the lists were loaded from Lexware Office again
        /// </summary>
        public const string LISTS_RELOADED = "Plugins.MelveVo.Misc.LexwareOffice.Lists.Reloaded";

        /// <summary>
        /// Gets the key of the message that a run is already in progress
        /// </summary>
        public const string MANUAL_RUN_BUSY = "Plugins.MelveVo.Misc.LexwareOffice.Manual.AlreadyRunning";

        /// <summary>
        /// Gets the key of the result of a manual run ({0}: processed, {1}: succeeded, {2}: failed, {3}: skipped,
        /// {4}: documents sent, {5}: refunds created, {6}: orders marked as paid)
        /// </summary>
        public const string MANUAL_RUN_RESULT = "Plugins.MelveVo.Misc.LexwareOffice.Manual.Result";

        /// <summary>
        /// Gets the key of the message that the default locale resources were restored
        /// </summary>
        public const string DEFAULT_RESOURCES_RESTORED = "Plugins.MelveVo.Misc.LexwareOffice.Resources.Restored";
    }

    /// <summary>
    /// Represents the content types of files returned by the plugin
    /// </summary>
    public static class ContentTypes
    {
        /// <summary>
        /// Gets the content type of plain text
        /// </summary>
        public const string TEXT_PLAIN = "text/plain";
    }

    #endregion
}
