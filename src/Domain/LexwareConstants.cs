namespace MelveVo.Plugin.Misc.LexwareOffice.Domain;

/// <summary>
/// Represents the values of a Lexware document that decide its currency, language, tax type and shipping type
/// </summary>
public static class BrandTokens
{
    /// <summary>
    /// Gets the currency of Lexware documents
    /// </summary>
    public const string Currency = "EUR";

    /// <summary>
    /// Gets the empty text (the language of a bookkeeping voucher)
    /// </summary>
    public const string EmptyText = "";

    /// <summary>
    /// Gets the code of the English document language
    /// </summary>
    public const string LanguageEnglish = "en";

    /// <summary>
    /// Gets the gross tax type
    /// </summary>
    public const string TaxTypeGross = "gross";

    /// <summary>
    /// Gets a tax type that requires a company contact with a VAT number
    /// </summary>
    public const string TaxTypeNet = "taxTypeNet";

    /// <summary>
    /// Gets a tax type that requires a company contact with a VAT number
    /// </summary>
    public const string TaxTypeGoods = "taxTypeGoods";

    /// <summary>
    /// Gets a tax type that requires a company contact with a VAT number
    /// </summary>
    public const string TaxTypeNz = "taxTypeNz";

    /// <summary>
    /// Gets a tax type that requires a contact allowing tax-free invoices
    /// </summary>
    public const string TaxTypeExport = "taxTypeExport";

    /// <summary>
    /// Gets a tax type that requires a contact allowing tax-free invoices
    /// </summary>
    public const string TaxTypeIntra = "taxTypeIntra";

    /// <summary>
    /// Gets the business feature of the Lexware profile that allows English documents
    /// </summary>
    public const string ActivePlanFeature = "activePlan";

    /// <summary>
    /// Gets the shipping type of a sale of services
    /// </summary>
    public const string ShippingTypeService = "service";

    /// <summary>
    /// Gets the shipping type of a sale of goods
    /// </summary>
    public const string ShippingTypeDelivery = "delivery";
}

/// <summary>
/// Represents the country codes and the tax classifications of destination countries
/// </summary>
public static class LexwareCountryCodes
{
    /// <summary>
    /// Gets the country code of Germany
    /// </summary>
    public const string Deutschland = "DE";

    /// <summary>
    /// Represents the tax classifications of a destination country
    /// </summary>
    public static class Klassifizierungen
    {
        /// <summary>
        /// Gets the classification of Germany
        /// </summary>
        public const string Inland = "Domestic";

        /// <summary>
        /// Gets the classification of the other EU member states
        /// </summary>
        public const string EuInnergemeinschaftlich = "EuOss";

        /// <summary>
        /// Gets the classification of the countries outside the EU
        /// </summary>
        public const string Drittlandgeschaeft = "Other";
    }
}

/// <summary>
/// Represents the tax types of the Lexware profile
/// </summary>
public static class TaxTypes
{
    /// <summary>
    /// Gets the net tax type
    /// </summary>
    public const string Net = "net";
}

/// <summary>
/// Represents the leading price of a Lexware article
/// </summary>
public static class LeadingPrice
{
    /// <summary>
    /// Gets the value of a net leading price
    /// </summary>
    public const string Net = "NET";

    /// <summary>
    /// Gets the value of a gross leading price
    /// </summary>
    public const string Gross = "GROSS";
}

/// <summary>
/// Represents the types of Lexware articles
/// </summary>
public static class LexwareRecordTypes
{
    /// <summary>
    /// Gets the type of a physical product
    /// </summary>
    public const string Product = "PHYSICAL";
}

/// <summary>
/// Represents the types of line items that reference a Lexware article
/// </summary>
public static class LexwareLineTypes
{
    /// <summary>
    /// Gets the line type of a product article
    /// </summary>
    public const string Product = "material";

    /// <summary>
    /// Gets the line type of a service article
    /// </summary>
    public const string Service = "service";
}

/// <summary>
/// Represents the statuses of Lexware vouchers
/// </summary>
public static class LexwareVoucherStatuses
{
    /// <summary>
    /// Gets the status of a draft
    /// </summary>
    public const string Draft = "draft";
}

/// <summary>
/// Represents the types of the payment items of a Lexware voucher
/// </summary>
public static class LexwarePaymentItemTypes
{
    /// <summary>
    /// Gets the type of a payment received and booked on the voucher
    /// </summary>
    public const string ManualPayment = "manualPayment";

    /// <summary>
    /// Gets the type of a payment difference
    /// </summary>
    public const string PaymentDifference = "paymentDifference";

    /// <summary>
    /// Gets the type of a debit withdrawal
    /// </summary>
    public const string DebitWithdrawal = "debitWithdrawal";

    /// <summary>
    /// Gets the type of a full charge-off
    /// </summary>
    public const string FullChargeOff = "fullChargeOff";
}

/// <summary>
/// Represents the invoice statuses the plugin writes itself
/// </summary>
public static class LexwareInvoiceStatus
{
    /// <summary>
    /// Gets the status of an order whose invoice was skipped
    /// </summary>
    public const string Skipped = "skipped";
}
