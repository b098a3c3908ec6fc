// Stand-in for the Lexware Office public REST API: the JSON shapes it reads and writes (those LexwareHttpClient and its Api models use).
// The shapes are the plug-in's Api models; the classes here add only the fields the server writes that the plug-in does not read.

namespace LexwareApi;

/// <summary>
/// Represents the fields the server sets on a resource it stores
/// </summary>
public interface IStored
{
    string Id { get; set; }

    string OrganizationId { get; set; }

    string CreatedDate { get; set; }

    string UpdatedDate { get; set; }

    int? Version { get; set; }
}

/// <summary>
/// Represents the fields invoices, credit notes and bookkeeping vouchers share
/// </summary>
public interface IStoredVoucher : IStored
{
    string VoucherStatus { get; set; }

    string VoucherNumber { get; set; }

    string VoucherDate { get; set; }
}

/// <summary>
/// Represents an error answer (the shape LexwareHttpClient.ParseError reads)
/// </summary>
public class ApiError : LexwareApiError
{
    public string Timestamp { get; set; }
}

/// <summary>
/// Represents a stored contact
/// </summary>
public class Contact : LexwareContact
{
    public string OrganizationId { get; set; }
}

/// <summary>
/// Represents a stored article
/// </summary>
public class Article : LexwareArticle, IStored
{
    public string OrganizationId { get; set; }

    public string CreatedDate { get; set; }

    public string UpdatedDate { get; set; }
}

/// <summary>
/// Represents a stored sales voucher (invoice or credit note)
/// </summary>
public class SalesVoucher : LexwareSalesVoucher, IStoredVoucher
{
    public new List<RelatedVoucher> RelatedVouchers { get; set; }

    public DocumentFiles Files { get; set; }
}

public class RelatedVoucher : LexwareRelatedVoucher
{
    public string VoucherNumber { get; set; }
}

public class DocumentFiles
{
    public string DocumentFileId { get; set; }
}

/// <summary>
/// Represents a stored bookkeeping voucher
/// </summary>
public class BookkeepingVoucher : LexwareBookkeepingVoucher, IStoredVoucher
{
    public string OrganizationId { get; set; }

    public string CreatedDate { get; set; }

    public string UpdatedDate { get; set; }

    public int? Version { get; set; }

    public List<string> Files { get; set; }
}

/// <summary>
/// Represents an entry of the voucher list (the voucher date as the API writes it)
/// </summary>
public class VoucherListItem : LexwareVoucherListItem
{
    public string VoucherType { get; set; }

    public new string VoucherDate { get; set; }

    public string CreatedDate { get; set; }

    public string DueDate { get; set; }

    public string ContactId { get; set; }

    public string ContactName { get; set; }

    public decimal? OpenAmount { get; set; }

    public string Currency { get; set; }

    public bool Archived { get; set; }
}

/// <summary>
/// Represents the payments of a voucher
/// </summary>
public class Payment : LexwarePayment
{
    public decimal OpenAmount { get; set; }

    public string Currency { get; set; }

    public string VoucherType { get; set; }

    public string VoucherStatus { get; set; }

    public new List<PaymentItem> PaymentItems { get; set; }
}

public class PaymentItem : LexwarePaymentItem
{
    public string PostingDate { get; set; }

    public decimal Amount { get; set; }

    public string Currency { get; set; }
}

/// <summary>
/// Represents the body of the stand-in's payment endpoint
/// </summary>
public class PaymentRequest
{
    public decimal? Amount { get; set; }

    public string PaymentItemType { get; set; }

    public string Date { get; set; }
}
