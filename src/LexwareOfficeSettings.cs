/*
 * Holds the plugin's configuration as a nopCommerce settings class: implementing ISettings lets
 * the platform's setting service load and save each public property as a stored setting, keyed by
 * the class and property name. The comments group the properties into connection data, document
 * export options, contact handling, item and business rules, email and notes, and technical
 * options. The class has no logic of its own and reads or checks none of the values.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.LexwareOffice;

public class LexwareOfficeSettings : ISettings
{
    //General
    public bool Enabled { get; set; }
    public string ApiKey { get; set; }
    public string OrganizationId { get; set; }
    public string CompanyName { get; set; }
    public string ProfileTaxType { get; set; }          //"net" or "gross"
    public bool SmallBusiness { get; set; }
    public string DistanceSalesPrinciple { get; set; }  //"EU_DELIVERY_PRINCIPLE", "EU_STORE_ORIGIN_PRINCIPLE", "NON_EU_DELIVERY"
    public string BusinessFeatures { get; set; }        //comma-separated, e.g. "COMMUNITY_VOUCHERS_ENABLED"
    /// <summary>
    /// Nullable, so it can hold no value at all, whereas a plain DateTime would always carry some
    /// date.
    /// </summary>
    public DateTime? ConnectionCreatedOnUtc { get; set; }

    //Documents
    public DocumentType DocumentType { get; set; }
    public ExportTrigger ExportTrigger { get; set; }
    public DateTime ExportFromDateUtc { get; set; }          //Filter: only export orders after this date
    public bool FinalizeInvoices { get; set; }
    public InvoiceDateSource InvoiceDateSource { get; set; }
    public ShippingDateSource ShippingDateSource { get; set; }
    public SalesType SalesType { get; set; }
    public TaxMode TaxMode { get; set; }
    public DocumentLanguage DocumentLanguage { get; set; }
    public string PrintLayoutId { get; set; }
    public string InvoiceTitle { get; set; }
    public string InvoiceIntroduction { get; set; }
    public string InvoiceRemark { get; set; }
    public string PaidPaymentTermLabel { get; set; }        //"Thank you"
    public string UnpaidPaymentTermLabel { get; set; }      //"Please transfer the amount due within 14 days"
    public int PaymentTermDays { get; set; }
    public string UnitName { get; set; }
    public string VoucherNumberPrefix { get; set; }
    public bool AttachPdfToVoucher { get; set; }
    public string PostingCategoryId { get; set; }           //Lexware posting category for all orders
    /// <summary>
    /// Held as one string, so any splitting into single system names happens in the code that reads
    /// it.
    /// </summary>
    public string ExcludedPaymentMethods { get; set; }      //System names excluded from export
    public bool SkipZeroTotalOrders { get; set; }
    /// <summary>
    /// An int, so zero and negative values are not ruled out here; any bound on attempts is left to
    /// the code that reads it.
    /// </summary>
    public int MaxUploadAttempts { get; set; }

    //Contacts
    public ContactMode ContactMode { get; set; }
    public bool UseCompanyAsContact { get; set; }

    //Items and business rules
    public ItemSyncMode ItemSyncMode { get; set; }
    public ProductKey ProductKey { get; set; }
    public bool UseDistanceSales { get; set; }
    public bool MarkOrdersPaid { get; set; }
    public bool SyncRefunds { get; set; }
    public bool VoidCancelledOrders { get; set; }

    //Email and notes
    public bool SendInvoiceEmail { get; set; }
    public bool AddInvoiceToOrderNotes { get; set; }

    //Technical
    public IntegrationLogMode LogMode { get; set; }
    public int LogRetentionDays { get; set; }
    /// <summary>
    /// Unlike the other properties, this name starts with a lower-case letter, and the stored
    /// setting key is formed from the name as it stands.
    /// </summary>
    public bool showDebugInfo { get; set; }
    public string SerialNumber { get; set; }
    public int Version { get; set; }
}
