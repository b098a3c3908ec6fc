// Stand-in for the Lexware Office public REST API: the values it writes, the same strings the plug-in writes or compares.

namespace LexwareApi;

/// <summary>
/// Voucher states
/// </summary>
public static class VoucherStatuses
{
    public const string Draft = "draft";

    public const string Open = "open";

    public const string Paid = "paid";

    public const string Voided = "voided";
}

/// <summary>
/// Voucher types of the voucher list and of related vouchers (bookkeeping vouchers list their own type)
/// </summary>
public static class VoucherTypes
{
    public const string Invoice = "invoice";

    public const string CreditNote = "creditnote";
}

/// <summary>
/// Tax classifications of the countries (the plug-in's LexwareCountryCodes.Klassifizierungen)
/// </summary>
public static class TaxClassifications
{
    public const string Domestic = "Domestic";

    public const string EuOss = "EuOss";

    public const string Other = "Other";
}

/// <summary>
/// Payment item types (the plug-in's LexwarePaymentItemTypes)
/// </summary>
public static class PaymentItemTypes
{
    public const string PaymentDifference = "paymentDifference";

    public const string CashDifference = "cashDifference";

    public const string DebitWithdrawal = "debitWithdrawal";

    public const string FullChargeOff = "fullChargeOff";
}

/// <summary>
/// Tax types the totals are computed for; any other tax type is booked free of VAT
/// </summary>
public static class TaxTypes
{
    public const string Net = "net";

    public const string Gross = "gross";
}

/// <summary>
/// The voucher list filters as the plug-in sends them, mapped to the stored documents
/// </summary>
public static class VoucherListFilters
{
    /// <summary>
    /// Voucher types: "invoice" (status sync) and "quotation" (lookup of an uncertain invoice) find invoices, "salesinvoice" (lookup of a
    /// bookkeeping voucher) finds bookkeeping vouchers
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Kinds = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
    {
        ["invoice"] = StoredDocument.InvoiceKind,
        ["quotation"] = StoredDocument.InvoiceKind,
        ["creditnote"] = StoredDocument.CreditNoteKind,
        ["salesinvoice"] = StoredDocument.VoucherKind
    };

    /// <summary>
    /// Voucher states: "openInvoice" and "paidInvoice" (status sync) are open and paid; other values are states as stored
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Statuses = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
    {
        ["openInvoice"] = VoucherStatuses.Open,
        ["paidInvoice"] = VoucherStatuses.Paid
    };

    /// <summary>
    /// The state filter that finds documents in any state
    /// </summary>
    public const string AnyStatus = "created";
}
