// Stand-in for the Lexware Office public REST API: the values it writes, the same strings the plug-in writes or compares.
// The values the plug-in declares (LexwareConstants.cs) are used from there.

namespace LexwareApi;

/// <summary>
/// Voucher states besides the plug-in's LexwareVoucherStatuses.Draft
/// </summary>
public static class VoucherStatuses
{
    public const string Open = "open";

    public const string Paid = "paid";

    public const string Voided = "voided";
}

/// <summary>
/// The voucher list filters as the plug-in sends them, mapped to the stored documents
/// </summary>
public static class VoucherListFilters
{
    /// <summary>
    /// Voucher types: "invoice" (status sync and lookup of an uncertain invoice) finds invoices, "salesinvoice" (lookup of a
    /// bookkeeping voucher) finds bookkeeping vouchers
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Kinds = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
    {
        ["invoice"] = StoredDocument.InvoiceKind,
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
