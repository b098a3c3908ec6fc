// Stand-in for the Lexware Office public REST API: the JSON shapes it reads and writes (those LexwareHttpClient and its Api models use).

using System.Text.Json.Serialization;

namespace LexwareApi;

#region Common

/// <summary>
/// Represents identifier and resource uri of a created resource
/// </summary>
public class CreatedResource
{
    public string Id { get; set; }

    public string ResourceUri { get; set; }

    public string CreatedDate { get; set; }

    public string UpdatedDate { get; set; }

    public int? Version { get; set; }
}

/// <summary>
/// Represents a page of a result list
/// </summary>
public class Page<T>
{
    public List<T> Content { get; set; }

    public bool First { get; set; }

    public bool Last { get; set; }

    public int TotalPages { get; set; }

    public int TotalElements { get; set; }

    public int NumberOfElements { get; set; }

    public int Size { get; set; }

    public int Number { get; set; }
}

/// <summary>
/// Represents an error answer (the shape LexwareHttpClient.ParseError reads)
/// </summary>
public class ApiError
{
    public string Timestamp { get; set; }

    public int Status { get; set; }

    public string Error { get; set; }

    public string Path { get; set; }

    public string TraceId { get; set; }

    public string Message { get; set; }

    public List<ErrorDetail> Details { get; set; }
}

/// <summary>
/// Represents one violation of a validation error
/// </summary>
public class ErrorDetail
{
    public string Violation { get; set; }

    public string Field { get; set; }

    public string Message { get; set; }
}

#endregion

#region Profile and lists

/// <summary>
/// Represents the organization profile referenced by the API key
/// </summary>
public class Profile
{
    public string OrganizationId { get; set; }

    public string CompanyName { get; set; }

    public ProfileCreated Created { get; set; }

    public string ConnectionId { get; set; }

    public List<string> BusinessFeatures { get; set; }

    public string SubscriptionStatus { get; set; }

    public string TaxType { get; set; }

    public bool SmallBusiness { get; set; }

    public string DistanceSalesPrinciple { get; set; }
}

public class ProfileCreated
{
    public string UserId { get; set; }

    public string UserName { get; set; }

    public string UserEmail { get; set; }

    public string Date { get; set; }
}

/// <summary>
/// Represents a country of the taxonomy
/// </summary>
public class Country
{
    public string CountryCode { get; set; }

    [JsonPropertyName("countryNameEN")]
    public string CountryNameEn { get; set; }

    [JsonPropertyName("countryNameDE")]
    public string CountryNameDe { get; set; }

    public string TaxClassification { get; set; }
}

/// <summary>
/// Represents a print layout
/// </summary>
public class PrintLayout
{
    public string Id { get; set; }

    public string Name { get; set; }

    public bool Default { get; set; }
}

/// <summary>
/// Represents a posting category
/// </summary>
public class PostingCategory
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string Type { get; set; }

    public bool ContactRequired { get; set; }

    public bool SplitAllowed { get; set; }

    public string GroupName { get; set; }
}

#endregion

#region Contacts

/// <summary>
/// Represents a contact
/// </summary>
public class Contact
{
    public string Id { get; set; }

    public string OrganizationId { get; set; }

    public int? Version { get; set; }

    public ContactRoles Roles { get; set; }

    public ContactCompany Company { get; set; }

    public ContactPerson Person { get; set; }

    public ContactAddresses Addresses { get; set; }

    public ContactEmails EmailAddresses { get; set; }

    public ContactPhones PhoneNumbers { get; set; }

    public string Note { get; set; }

    public bool? Archived { get; set; }
}

public class ContactRoles
{
    public ContactRole Customer { get; set; }

    public ContactRole Vendor { get; set; }
}

public class ContactRole
{
    public int? Number { get; set; }

    public List<string> Tags { get; set; }
}

public class ContactCompany
{
    public string Name { get; set; }

    public string TaxNumber { get; set; }

    public string VatRegistrationId { get; set; }

    public bool? AllowTaxFreeInvoices { get; set; }

    public List<ContactPerson> ContactPersons { get; set; }
}

public class ContactPerson
{
    public string Salutation { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public bool? Primary { get; set; }

    public string EmailAddress { get; set; }

    public string PhoneNumber { get; set; }
}

public class ContactAddresses
{
    public List<ContactAddress> Billing { get; set; }

    public List<ContactAddress> Shipping { get; set; }
}

public class ContactAddress
{
    public string Supplement { get; set; }

    public string Street { get; set; }

    public string Zip { get; set; }

    public string City { get; set; }

    public string CountryCode { get; set; }
}

public class ContactEmails
{
    public List<string> Business { get; set; }

    public List<string> Office { get; set; }

    public List<string> Private { get; set; }

    public List<string> Other { get; set; }
}

public class ContactPhones
{
    public List<string> Business { get; set; }

    public List<string> Office { get; set; }

    public List<string> Mobile { get; set; }

    public List<string> Private { get; set; }

    public List<string> Fax { get; set; }

    public List<string> Other { get; set; }
}

#endregion

#region Articles

/// <summary>
/// Represents an article
/// </summary>
public class Article
{
    public string Id { get; set; }

    public string OrganizationId { get; set; }

    public string CreatedDate { get; set; }

    public string UpdatedDate { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Type { get; set; }

    public string ArticleNumber { get; set; }

    public string Gtin { get; set; }

    public string Note { get; set; }

    public string UnitName { get; set; }

    public ArticlePrice Price { get; set; }

    public int? Version { get; set; }

    public bool? Archived { get; set; }
}

public class ArticlePrice
{
    public decimal? NetPrice { get; set; }

    public decimal? GrossPrice { get; set; }

    public string LeadingPrice { get; set; }

    public decimal? TaxRate { get; set; }
}

#endregion

#region Sales vouchers

/// <summary>
/// Represents a sales voucher (invoice or credit note)
/// </summary>
public class SalesVoucher
{
    public string Id { get; set; }

    public string OrganizationId { get; set; }

    public string CreatedDate { get; set; }

    public string UpdatedDate { get; set; }

    public int? Version { get; set; }

    public string Language { get; set; }

    public bool? Archived { get; set; }

    public string VoucherStatus { get; set; }

    public string VoucherNumber { get; set; }

    public string VoucherDate { get; set; }

    public string DueDate { get; set; }

    public VoucherAddress Address { get; set; }

    public List<LineItem> LineItems { get; set; }

    public TotalPrice TotalPrice { get; set; }

    public List<TaxAmount> TaxAmounts { get; set; }

    public TaxConditions TaxConditions { get; set; }

    public PaymentConditions PaymentConditions { get; set; }

    public ShippingConditions ShippingConditions { get; set; }

    public List<RelatedVoucher> RelatedVouchers { get; set; }

    public string PrintLayoutId { get; set; }

    public string Title { get; set; }

    public string Introduction { get; set; }

    public string Remark { get; set; }

    public DocumentFiles Files { get; set; }
}

public class VoucherAddress
{
    public string ContactId { get; set; }

    public string Name { get; set; }

    public string Supplement { get; set; }

    public string Street { get; set; }

    public string City { get; set; }

    public string Zip { get; set; }

    public string CountryCode { get; set; }
}

public class LineItem
{
    public string Id { get; set; }

    public string Type { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public decimal? Quantity { get; set; }

    public string UnitName { get; set; }

    public UnitPrice UnitPrice { get; set; }

    public decimal? DiscountPercentage { get; set; }

    public decimal? LineItemAmount { get; set; }
}

public class UnitPrice
{
    public string Currency { get; set; }

    public decimal? NetAmount { get; set; }

    public decimal? GrossAmount { get; set; }

    public decimal? TaxRatePercentage { get; set; }
}

public class TotalPrice
{
    public string Currency { get; set; }

    public decimal? TotalNetAmount { get; set; }

    public decimal? TotalGrossAmount { get; set; }

    public decimal? TotalTaxAmount { get; set; }

    public decimal? TotalDiscountAbsolute { get; set; }

    public decimal? TotalDiscountPercentage { get; set; }
}

public class TaxAmount
{
    public decimal TaxRatePercentage { get; set; }

    [JsonPropertyName("taxAmount")]
    public decimal Amount { get; set; }

    public decimal NetAmount { get; set; }
}

public class TaxConditions
{
    public string TaxType { get; set; }

    public string TaxSubType { get; set; }

    public string TaxTypeNote { get; set; }
}

public class PaymentConditions
{
    public string PaymentTermLabel { get; set; }

    public int? PaymentTermDuration { get; set; }
}

public class ShippingConditions
{
    public string ShippingType { get; set; }

    public string ShippingDate { get; set; }
}

public class RelatedVoucher
{
    public string Id { get; set; }

    public string VoucherNumber { get; set; }

    public string VoucherType { get; set; }
}

public class DocumentFiles
{
    public string DocumentFileId { get; set; }
}

#endregion

#region Bookkeeping vouchers

/// <summary>
/// Represents a bookkeeping voucher
/// </summary>
public class BookkeepingVoucher
{
    public string Id { get; set; }

    public string OrganizationId { get; set; }

    public string CreatedDate { get; set; }

    public string UpdatedDate { get; set; }

    public int? Version { get; set; }

    public string Type { get; set; }

    public string VoucherStatus { get; set; }

    public string VoucherNumber { get; set; }

    public string VoucherDate { get; set; }

    public string ShippingDate { get; set; }

    public string DueDate { get; set; }

    public decimal? TotalGrossAmount { get; set; }

    public decimal? TotalTaxAmount { get; set; }

    public string TaxType { get; set; }

    public bool? UseCollectiveContact { get; set; }

    public string ContactId { get; set; }

    public string ContactName { get; set; }

    public string Remark { get; set; }

    public List<VoucherItem> VoucherItems { get; set; }

    public List<string> Files { get; set; }
}

public class VoucherItem
{
    public decimal? Amount { get; set; }

    public decimal? TaxAmount { get; set; }

    public decimal? TaxRatePercent { get; set; }

    public string CategoryId { get; set; }
}

/// <summary>
/// Represents the answer to a file upload
/// </summary>
public class FileUpload
{
    public string Id { get; set; }
}

#endregion

#region Voucher list and payments

/// <summary>
/// Represents an entry of the voucher list
/// </summary>
public class VoucherListItem
{
    public string Id { get; set; }

    public string VoucherType { get; set; }

    public string VoucherStatus { get; set; }

    public string VoucherNumber { get; set; }

    public string VoucherDate { get; set; }

    public string CreatedDate { get; set; }

    public string UpdatedDate { get; set; }

    public string DueDate { get; set; }

    public string ContactId { get; set; }

    public string ContactName { get; set; }

    public decimal? TotalAmount { get; set; }

    public decimal? OpenAmount { get; set; }

    public string Currency { get; set; }

    public bool Archived { get; set; }
}

/// <summary>
/// Represents the payments of a voucher
/// </summary>
public class Payment
{
    public decimal OpenAmount { get; set; }

    public string Currency { get; set; }

    public string VoucherType { get; set; }

    public string VoucherStatus { get; set; }

    public string PaidDate { get; set; }

    public List<PaymentItem> PaymentItems { get; set; }
}

public class PaymentItem
{
    public string PaymentItemType { get; set; }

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

#endregion
