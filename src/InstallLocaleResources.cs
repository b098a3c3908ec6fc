/*
 * Builds the plugin's table of English locale resources, keyed case-insensitively, and writes it
 * to or removes it from the localization service. GetResources merges five sources in a fixed
 * order: a hand-written table; the English texts localized by wording; display-name keys found by
 * reflection on model properties; tax type names from static string arrays of the tax-mapping
 * controller; and enum member names. The reflected sources only use TryAdd, so the hand-written
 * entries keep their wording. InstallAsync and UninstallAsync both call GetResources, so uninstall
 * removes the same key set the current assembly would install.
 */
using System.Reflection;
using System.Text;
using MelveVo.Plugin.Misc.LexwareOffice.Controllers;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.LexwareOffice;

/// <summary>
/// Represents the installation of the plugin's locale resources (English texts)
/// </summary>
public static class InstallLocaleResources
{
    #region Fields

    /// <summary>
    /// The English texts that the code localizes with TextLocalization.LocalizeAsync
    /// </summary>
    private static readonly string[] _englishTexts =
    [
        "The authorization will expire soon. Please authorize the plugin does not expire ({0}).",
        "Small business is no longer supported as of January 1st, 2025.",
        "Distance sales is enabled but you have not entered a distance sales method.",
        "You have selected 'Invoice' as a document type, but payment conditions aren't supported by this Lexware Office subscription.",
        "You have selected 'Sales voucher' as a document type, but the finalization of invoices isn't supported by this Lexware Office subscription.",
        "According to the accounting rules in Germany, invoices must be finalized."
    ];

    #endregion

    #region Utilities

    /// <summary>
    /// Splits a name in Pascal or camel case into words ("OrderPlaced" becomes "Order placed")
    /// </summary>
    private static string ToText(string name)
    {
        // The text is built one character at a time, and each character is either copied or
        // prefixed with a space and lowercased.
        var text = new StringBuilder();

        // An empty name skips the loop and yields an empty string.
        for (var i = 0; i < name.Length; i++)
        {
            var character = name[i];
            // The first character is always uppercased, so "showDebugInfo" becomes "Show debug
            // info".
            if (i == 0)
            {
                text.Append(char.ToUpperInvariant(character));
                // The continue keeps the first character out of the word-split check, which reads
                // name[i - 1] and needs i > 0.
                continue;
            }

            // A word starts only where an uppercase letter follows a non-uppercase one, so runs of
            // capitals stay together. For example, "SKUCode" stays "SKUCode", while
            // "AttachPdfToVoucher" becomes "Attach pdf to voucher". Digits are never uppercase, so
            // they are copied unchanged.
            if (char.IsUpper(character) && !char.IsUpper(name[i - 1]))
                text.Append(' ').Append(char.ToLowerInvariant(character));
            else
                text.Append(character);
        }

        return text.ToString();
    }

    /// <summary>
    /// Gets the resource keys of the display names of the plugin's models
    /// </summary>
    private static IEnumerable<string> GetDisplayNameKeys(Assembly assembly)
    {
        // Only public instance properties declared on each type are scanned, so a property is seen
        // once, on the type that declares it. Attribute data is read without creating the
        // attributes, and the resource key is taken from the first constructor argument.
        return assembly.GetTypes()
            .SelectMany(type => type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            .SelectMany(property => property.GetCustomAttributesData())
            .Where(attribute => attribute.AttributeType == typeof(NopResourceDisplayNameAttribute))
            .Select(attribute => (string)attribute.ConstructorArguments[0].Value);
    }

    /// <summary>
    /// Gets the locale resources of the plugin
    /// </summary>
    /// <returns>The English texts by resource key</returns>
    private static IDictionary<string, string> GetResources()
    {
        // The comparer treats keys that differ only in case as one entry. A later TryAdd with a
        // key differing only in case therefore adds nothing.
        var resources = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
        {
            //settings
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ApiKey"] = "API key",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ExportTrigger"] = "Export when",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ExportFromDateUtc"] = "Export orders from",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.InvoiceDateSource"] = "Invoice date",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ShippingDateSource"] = "Delivery date",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.SalesType"] = "Type of sales",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.PrintLayoutId"] = "Print layout",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.InvoiceIntroduction"] = "Introduction",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.InvoiceRemark"] = "Closing remark",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.PaidPaymentTermLabel"] = "Payment terms (paid orders)",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.UnpaidPaymentTermLabel"] = "Payment terms (unpaid orders)",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.PaymentTermDays"] = "Payment term (days)",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.AttachPdfToVoucher"] = "Attach the order PDF to the voucher",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.PostingCategoryId"] = "Posting category",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.SkipZeroTotalOrders"] = "Skip orders with a zero total",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.MaxUploadAttempts"] = "Maximum upload attempts",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ContactMode"] = "Contacts",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.UseCompanyAsContact"] = "Use the company as contact",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ItemSyncMode"] = "Articles",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ProductKey"] = "Article number",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.MarkOrdersPaid"] = "Mark orders as paid",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.SyncRefunds"] = "Create credit notes for refunds",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.VoidCancelledOrders"] = "Void invoices of cancelled orders",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.SendInvoiceEmail"] = "Send the invoice by e-mail",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.AddInvoiceToOrderNotes"] = "Add the invoice to the order notes",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.LogMode"] = "Log",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.LogRetentionDays"] = "Keep log entries (days)",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.showDebugInfo"] = "Write the debug log file",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.StoreUrl"] = "Store URL",

            //log
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.LogType"] = "Type",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.LogLevel"] = "Level",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.OrderId"] = "Order",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Sku"] = "SKU",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.LogType"] = "Type",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.LogLevel"] = "Level",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.OrderId"] = "Order ID",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.SearchText"] = "Text",

            //sync state of an order
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.OrderId"] = "Order",
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.MarkedPaidOn"] = "Marked as paid on",

            //tax mappings
            ["Admin.MelveVo.Plugin.Misc.LexwareOffice.TaxMapping.Fields.PostingCategoryId"] = "Posting category",
            ["Plugins.Misc.LexwareOffice.TaxMapping.Saved"] = "The tax mapping has been added.",
            ["Plugins.Misc.LexwareOffice.TaxMapping.Updated"] = "The tax mapping has been updated.",
            ["Plugins.Misc.LexwareOffice.TaxMapping.Deleted"] = "The tax mapping has been deleted.",
            ["Plugins.Misc.LexwareOffice.TaxMapping.Validation.MappingValue.Required"] = "Enter a tax type, a tax sub type, a note or a posting category.",
            ["Plugins.Misc.LexwareOffice.Any"] = "Any",
            ["Plugins.Misc.LexwareOffice.Unknown"] = "Unknown",

            //connection
            ["Plugins.Misc.LexwareOffice.Connection.Success"] = "Connected to Lexware Office: {0}, tax type {1}, distance sales {2}.",
            ["Plugins.Misc.LexwareOffice.Connection.Error"] = "The connection to Lexware Office failed: {0}",

            //order and refund actions
            ["Plugins.MelveVo.Misc.LexwareOffice.Order.NoSyncRecord"] = "This order has no Lexware Office invoice.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Order.NotReady"] = "Only invoices can be sent.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Order.NotConfigured"] = "The plugin is not enabled or not connected for this store.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Sync.Unexpected"] = "The document could not be sent.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Refund.NotFound"] = "The refund was not found.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Refund.AlreadyUploaded"] = "The credit note has already been created.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Order.Exported"] = "The order has been exported to Lexware Office ({0}).",
            ["Plugins.MelveVo.Misc.LexwareOffice.Order.NotExported"] = "The order has not been exported to Lexware Office.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Order.StatusRefreshed"] = "The Lexware Office status has been refreshed.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Order.DocumentSent"] = "The document has been sent.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Order.Queued"] = "Orders queued: {0}, skipped: {1}.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Refund.Sent"] = "The credit note has been created in Lexware Office.",
            ["Plugins.MelveVo.Misc.LexwareOffice.Pdf.NotAvailable"] = "The PDF is not available.",

            //configuration page
            [LocalizationKeys.Select] = "Select",
            [LocalizationKeys.Lists.NoPrintLayouts] = "Lexware Office default layout",
            [LocalizationKeys.Lists.NoPostingCategories] = "No posting categories available",
            [LexwareOfficeDefaults.LocalesKeys.OBJECT_SAVED] = "The settings have been saved.",
            [LexwareOfficeDefaults.LocalesKeys.API_KEY_REMOVED] = "The API key has been removed.",
            [LexwareOfficeDefaults.LocalesKeys.LISTS_RELOADED] = "The lists have been reloaded from Lexware Office.",
            [LexwareOfficeDefaults.LocalesKeys.MANUAL_RUN_BUSY] = "An export run is already in progress. Please try again later.",
            [LexwareOfficeDefaults.LocalesKeys.MANUAL_RUN_RESULT] = "Processed: {0}, uploaded: {1}, failed: {2}, skipped: {3}, documents sent: {4}, credit notes created: {5}, orders marked as paid: {6}.",
            [LexwareOfficeDefaults.LocalesKeys.DEFAULT_RESOURCES_RESTORED] = "The default texts have been restored."
        };

        //texts the code localizes by their English wording
        foreach (var text in _englishTexts)
            resources[TextLocalization.TextResourceKey(text)] = text;

        // The resources below come from reflection over this assembly. Each is added with TryAdd,
        // so an entry already present keeps its text.
        var assembly = typeof(InstallLocaleResources).Assembly;

        //display names not listed above, from the last part of the key
        foreach (var key in GetDisplayNameKeys(assembly))
            resources.TryAdd(key, ToText(key[(key.LastIndexOf('.') + 1)..]));

        //names of the tax types and sub types that the tax-mapping page lists
        foreach (var field in typeof(LexwareOfficeTaxMappingController).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
        {
            // Only static non-public fields holding a string array contribute; any other field
            // gives null from the cast and falls back to an empty array. Each tax type value is
            // both the last part of its key and its English text.
            foreach (var taxType in field.GetValue(null) as string[] ?? [])
                resources.TryAdd($"Plugins.Misc.LexwareOffice.TaxTypes.{taxType}", taxType);
        }

        //values of the enums the pages show
        foreach (var enumType in assembly.GetTypes().Where(type => type.IsEnum && !type.IsNested && type.Namespace == typeof(LexwareLog).Namespace))
        {
            // Only top-level enums in the namespace of LexwareLog are scanned. Each member becomes
            // "Enums.<full enum name>.<member>" with ToText of the member name, so a member
            // "CollectiveContact" gets the text "Collective contact".
            foreach (var name in Enum.GetNames(enumType))
                resources.TryAdd($"Enums.{enumType.FullName}.{name}", ToText(name));
        }

        // The result holds the hand-written entries and the English texts set with the indexer.
        // Reflected keys already present under any casing are not added again.
        return resources;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Installs (adds or updates) the English locale resources of the plugin
    /// </summary>
    public static async Task InstallAsync()
    {
        // The class is static and has no constructor injection, so the localization service is
        // resolved from the engine's container.
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

        // The whole table is written in one call. Keys already present get these English texts,
        // and missing keys are added.
        await localizationService.AddOrUpdateLocaleResourceAsync(GetResources());
    }

    /// <summary>
    /// Deletes the locale resources of the plugin
    /// </summary>
    public static async Task UninstallAsync()
    {
        // The keys to delete are rebuilt with the same reflection, so they match what InstallAsync
        // of this assembly would add.
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

        // One delete call is made per key, awaited in sequence.
        foreach (var key in GetResources().Keys)
            await localizationService.DeleteLocaleResourcesAsync(key);
    }

    #endregion
}
